/*
 * Magazine row holding a name, an image, a link and an active flag.
 */
namespace Ecommerce.Data
{
    public partial class tb_Magazine
    {
        public int cdMagazine { get; set; }
        public string nmMagazine { get; set; }
        public string dsImagem { get; set; }
        public string dsLink { get; set; }
        public bool idStatus { get; set; }
    }
}
