namespace Ecommerce.Models
{
    /// <summary>
    /// Uma categoria do menu vertical, com seu nível na árvore e o caminho desde a raiz.
    /// </summary>
    public class MenuVerticalModel
    {
        public int ID { get; set; }
        public int Nivel { get; set; }
        public int? IDCategoriaSuperior { get; set; }
        public string Nome { get; set; }
        public string Caminho { get; set; }
    }
}
