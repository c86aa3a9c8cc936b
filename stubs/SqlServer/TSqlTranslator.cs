// STAND-IN for SQL Server: turns the few T-SQL forms that the given SQL and the store-A model
// send into SQLite SQL, at command level, so the given SQL stays as it is. The functions' logic
// lives in the SQLite schema (database/StoreA.sql) as views; here a call only becomes a filter
// on its view.
using System.Data.Common;
using System.Data.Entity.Infrastructure.Interception;
using System.Linq;
using System.Text.RegularExpressions;

namespace Ecommerce.Stubs.SqlServer
{
    public class TSqlTranslator : IDbCommandInterceptor
    {
        private static readonly Regex Lahora = new Regex(@"select\s+hora\s*=\s*dbo\.Lahora\(\)", RegexOptions.IgnoreCase);
        private static readonly Regex Inferiores = new Regex(@"\[fnBuscaCategoriasInferioresVitrine\]\((@\w+)\)");
        private static readonly Regex Superiores = new Regex(@"\[fnBuscaCategoriasSuperioresVitrine\]\((@\w+)\)");
        private static readonly Regex Procedimento = new Regex(@"^\s*exec(?:ute)?\s+(?:dbo\.)?\[?spBuscaCategoriasProduto\]?\b", RegexOptions.IgnoreCase);

        public static string Traduzir(DbCommand command)
        {
            string sql = command.CommandText;
            sql = Lahora.Replace(sql, "select hora from vwLahora");
            sql = Inferiores.Replace(sql, "(select cdCategoriaMae, cdCategoria, nmCategoria, idStatus, Ordem from vwCategoriasInferioresVitrine where cdCategoriaRaiz = $1)");
            sql = Superiores.Replace(sql, "(select cdCategoriaMae, cdCategoria, nmCategoria, idStatus, Ordem from vwCategoriasSuperioresVitrine where cdCategoriaBase = $1)");
            // The model's function import sends "exec spBuscaCategoriasProduto @separador, @nivel, @status".
            if (Procedimento.IsMatch(sql))
            {
                command.CommandType = System.Data.CommandType.Text;
                string p(string nome) => command.Parameters.Cast<DbParameter>().Any(x => x.ParameterName.TrimStart('@') == nome) ? "@" + nome : "null";
                sql = "select cdCategoria, nrNivel, replace(dsCaminho, char(31), ifnull(" + p("separador") + ", '/')) as dsCaminho, nmCategoria, idStatus, cdCategoriaMae, NomeCategoriaSuperior, nrOrdem, dsCaminhoOrdem"
                    + " from vwCategoriasProduto where (" + p("nivel") + " is null or nrNivel <= " + p("nivel") + ") and (" + p("status") + " is null or idStatus = " + p("status") + ")"
                    + " order by dsCaminhoOrdem";
                foreach (DbParameter parametro in command.Parameters)
                {
                    if (!parametro.ParameterName.StartsWith("@"))
                    {
                        parametro.ParameterName = "@" + parametro.ParameterName;
                    }
                }
            }
            return sql;
        }

        private static void Preparar(DbCommand command)
        {
            command.CommandText = Traduzir(command);
            // The provider sends a uniqueidentifier compared in a query as fixed-length text,
            // while it stores Guids as blobs: send it as a Guid so the two compare equal.
            foreach (DbParameter parametro in command.Parameters)
            {
                if (parametro.DbType == System.Data.DbType.AnsiStringFixedLength && parametro.Value != null && System.Guid.TryParseExact(parametro.Value.ToString(), "D", out var guid))
                {
                    parametro.DbType = System.Data.DbType.Guid;
                    parametro.Value = guid;
                }
            }
        }

        public void NonQueryExecuting(DbCommand command, DbCommandInterceptionContext<int> interceptionContext) => Preparar(command);
        public void NonQueryExecuted(DbCommand command, DbCommandInterceptionContext<int> interceptionContext) { }
        public void ReaderExecuting(DbCommand command, DbCommandInterceptionContext<DbDataReader> interceptionContext) => Preparar(command);
        public void ReaderExecuted(DbCommand command, DbCommandInterceptionContext<DbDataReader> interceptionContext) { }
        public void ScalarExecuting(DbCommand command, DbCommandInterceptionContext<object> interceptionContext) => Preparar(command);
        public void ScalarExecuted(DbCommand command, DbCommandInterceptionContext<object> interceptionContext) { }
    }
}
