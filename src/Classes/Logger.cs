/*
 * Writes diagnostic rows to tb_Log through a new DBContext on every call. The public GravarLogInfo
 * and GravarLogErro overloads all funnel into GravarLog with a TipoLog value, an optional message
 * or exception, and optional parameter and session objects that ObjectDumper turns into text.
 * getStackTrace records the calling chain as Type.Method names joined by "/", outermost first.
 * Logging does not throw: any failure inside GravarLog returns 0 instead of the new cdLog.
 */
using Ecommerce.Data;
using PelvofenUtil;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Ecommerce.Classes
{
    public class Logger
    {
        public enum TipoLog
        {
            Erro = 1,
            Info = 2,
            Acesso = 3
        }

        /// <summary>
        /// With a message and one more argument, C# picks this overload over the three-parameter
        /// one, so that argument is stored as the session dump.
        /// </summary>
        public static int GravarLogInfo(string mensagem, object sessao = null)
        {
            return GravarLog(TipoLog.Info, mensagem, null, null, null, sessao);
        }

        public static int GravarLogInfo(string mensagem, object objeto, object sessao = null)
        {
            return GravarLog(TipoLog.Info, mensagem, null, null, objeto, sessao);
        }

        /// <summary>
        /// Two-argument calls such as GravarLogErro(ex, data) bind here rather than to the objeto
        /// overload, because this candidate needs no default value; the data then lands in
        /// dsSessao, not dsParametros.
        /// </summary>
        public static int GravarLogErro(Exception exception, object sessao = null)
        {
            return GravarLog(TipoLog.Erro, null, null, exception, null, sessao);
        }

        public static int GravarLogErro(Exception exception, object objeto, object sessao = null)
        {
            return GravarLog(TipoLog.Erro, null, null, exception, objeto, sessao);
        }

        private static int GravarLog(Logger.TipoLog tipo, string dsMensagem, string dsServico, Exception exception, object parametros, object sessao)
        {
            try
            {
                using DBContext db = new DBContext();
                tb_Log log = new tb_Log();

                log.dsServico = dsServico;
                // Settings.DateTimeNow opens its own DBContext, so the timestamp comes from the
                // database clock at the cost of a separate query.
                log.dtCadastro = Settings.DateTimeNow;
                log.idTipoLog = (int)tipo;
                log.dsMetodo = getStackTrace();
                log.dsServico = null;

                if (!string.IsNullOrEmpty(dsMensagem))
                {
                    log.dsMensagem = dsMensagem;
                }
                
                if (exception != null)
                {
                    // An exception's message replaces any passed message, and only the first inner
                    // exception's message is kept.
                    log.dsMensagem = exception.Message;
                    log.dsStackTrace = exception.StackTrace;

                    if (exception.InnerException != null)
                    {
                        log.dsInnerException = exception.InnerException.Message;
                    }
                }

                if (parametros != null)
                {
                    // Parameters and session objects are stored as ObjectDumper text, not as
                    // structured data.
                    log.dsParametros = ObjectDumper.Dump(parametros);
                }

                if (sessao != null)
                {
                    log.dsSessao = ObjectDumper.Dump(sessao);
                }

                db.tb_Log.Add(log);
                db.SaveChanges();

                return log.cdLog;
            }
            catch (Exception ex)
            {
                // Any failure, including a database outage, yields 0, so a 0 return is the only
                // sign the row was not written.
                return 0;
            }
        }

        public static string getStackTrace()
        {
            try
            {
                StackTrace stackTrace = new StackTrace();
                StackFrame[] frames = stackTrace.GetFrames();

                var stack = new Dictionary<int, string>();

                // Starts at 1 to skip getStackTrace's own frame, and stops at the first frame with
                // no declaring type.
                for (int i = 1; i < frames.Length; i++)
                {
                    var methodInfo = frames[i].GetMethod();
                    if (methodInfo.DeclaringType == null)
                    {
                        break;
                    }

                    // Key 0 is the direct caller. For frames getStackTrace, GravarLog,
                    // GravarLogErro, Enviar the keys are 0 GravarLog, 1 GravarLogErro, 2 Enviar,
                    // and sorting by descending key gives "Enviar/GravarLogErro/GravarLog".
                    stack.Add(i - 1, methodInfo.DeclaringType.Name + "." + methodInfo.Name);
                }

                return String.Join("/", stack.OrderByDescending(i => i.Key).Select(u => u.Value).ToArray());
            }
            catch (Exception ex)
            {
                return null;
            }
        }
    }
}
