/*
 * Result envelope for JSON answers: callers set Error and Message through setSucesso or setErro
 * and may add alerts, and Retorno<T> adds a payload in Object.
 */
using System.Collections.Generic;

namespace PelvofenUtil
{
    /// <summary>
    /// Envelope devolvido pelas ações JSON: erro, mensagem, código, URL de destino e alertas.
    /// </summary>
    public class Retorno
    {
        public bool Error { get; set; }
        public string Message { get; set; }
        public int Code { get; set; }
        public string URL { get; set; }
        /// <summary>
        /// Created with the object, so AddAlerta works without a null check.
        /// </summary>
        public RetornoAlertas Alerts { get; set; } = new RetornoAlertas();

        /// <summary>
        /// Leaves Message and Code as they were.
        /// </summary>
        public void setSucesso()
        {
            Error = false;
        }

        public void setSucesso(string mensagem)
        {
            Error = false;
            Message = mensagem;
        }

        public void setErro(string mensagem)
        {
            Error = true;
            Message = mensagem;
        }
    }

    public class Retorno<T> : Retorno
    {
        public T Object { get; set; }
    }

    public class RetornoAlerta
    {
        public string Mensagem { get; set; }
        public List<string> SubMensagens { get; set; } = new List<string>();

        public RetornoAlerta(string mensagem)
        {
            Mensagem = mensagem;
        }
    }

    /// <summary>
    /// Each AddAlerta appends one alert whose SubMensagens list starts empty.
    /// </summary>
    public class RetornoAlertas : List<RetornoAlerta>
    {
        public void AddAlerta(string mensagem)
        {
            Add(new RetornoAlerta(mensagem));
        }
    }
}
