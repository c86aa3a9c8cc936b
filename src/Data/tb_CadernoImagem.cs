/*
 * Entity with a single tb_Caderno navigation property, a required cdCaderno and an integer
 * nrOrdem.
 */
namespace Ecommerce.Data
{
    public partial class tb_CadernoImagem
    {
        public int cdCadernoImagem { get; set; }
        public int cdCaderno { get; set; }
        public int nrOrdem { get; set; }
        public string dsImagem { get; set; }
    
        public virtual tb_Caderno tb_Caderno { get; set; }
    }
}
