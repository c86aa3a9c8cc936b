namespace Ecommerce.Resources
{
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// Textos do site, lidos de Language.resx.
    /// </summary>
    public class Language
    {
        private static ResourceManager resourceMan;

        public static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("Ecommerce.Resources.Language", typeof(Language).Assembly);
                }
                return resourceMan;
            }
        }

        public static CultureInfo Culture { get; set; }

        public static string Especial => ResourceManager.GetString("Especial", Culture);
        public static string Lancamentos => ResourceManager.GetString("Lancamentos", Culture);
        public static string LinhasPelvofen => ResourceManager.GetString("LinhasPelvofen", Culture);
        public static string MaisVendidos => ResourceManager.GetString("MaisVendidos", Culture);
        public static string Promocoes => ResourceManager.GetString("Promocoes", Culture);
        public static string Msg_InformeUmaQuantidadeValida => ResourceManager.GetString("Msg_InformeUmaQuantidadeValida", Culture);
        public static string Msg_QuantidadeMaxima50 => ResourceManager.GetString("Msg_QuantidadeMaxima50", Culture);
        public static string UsuarioNaoEncontrado => ResourceManager.GetString("UsuarioNaoEncontrado", Culture);
        public static string UsuarioOuSenhaInvalido => ResourceManager.GetString("UsuarioOuSenhaInvalido", Culture);
        public static string autorizoEntrega => ResourceManager.GetString("autorizoEntrega", Culture);
        public static string autorizoRetirada => ResourceManager.GetString("autorizoRetirada", Culture);
        public static string msgCadastroAtualizoSucesso => ResourceManager.GetString("msgCadastroAtualizoSucesso", Culture);
        public static string msgCadastroSucesso => ResourceManager.GetString("msgCadastroSucesso", Culture);
        public static string msgCedulaIdentidadeExistente => ResourceManager.GetString("msgCedulaIdentidadeExistente", Culture);
        public static string msgDtNascInvalida => ResourceManager.GetString("msgDtNascInvalida", Culture);
        public static string msgEmailSendoUsado => ResourceManager.GetString("msgEmailSendoUsado", Culture);
        public static string msgIdadeMinimaCadastro => ResourceManager.GetString("msgIdadeMinimaCadastro", Culture);
        public static string msgInformeNomeUsuario => ResourceManager.GetString("msgInformeNomeUsuario", Culture);
        public static string msgUsuarioTendaSendoUsada => ResourceManager.GetString("msgUsuarioTendaSendoUsada", Culture);
        public static string msgValidacaoCompraPendente => ResourceManager.GetString("msgValidacaoCompraPendente", Culture);
    }
}
