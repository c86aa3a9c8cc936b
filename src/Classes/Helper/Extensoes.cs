namespace Ecommerce.Classes.Helper
{
    public static class Extensoes
    {
        /// <summary>
        /// O valor, ou o padrão dado quando o valor é nulo.
        /// </summary>
        public static decimal IsNull(this decimal? valor, decimal padrao)
        {
            return valor ?? padrao;
        }
    }
}
