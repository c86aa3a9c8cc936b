/*
 * Bundles the data the home page shows: a code and message pair, two single strings, and lists of
 * banners, product groups, lines, categories and banner strings.
 */
using System;
using System.Collections.Generic;
using System.Web;

namespace Ecommerce.Models {
    /// <summary>
    /// Armazena as informações para serem exibidas na home.
    /// </summary>
    public class HomeModel {

        public int Codigo { get; set; }
        public string Mensagem { get; set; }
        public string PelvofenManiaAtual { get; set; }
        public string Magazine { get; set; }

        /// <summary>
        /// These banners are data-layer entities of type Data.tb_Banner, not view models like the
        /// other lists.
        /// </summary>
        public List<Data.tb_Banner> listaBanners { get; set; }
        /// <summary>
        /// All four product lists use ProdutoModel, which has its own date pairs for launches, best
        /// sellers and specials.
        /// </summary>
        public List<ProdutoModel> listaLancamentos { get; set; }
        public List<ProdutoModel> listaMaisVendidos { get; set; }
        public List<ProdutoModel> listaEspeciais { get; set; }
        public List<ProdutoModel> listaPromocoes { get; set; }
        public List<LinhaModel> listaLinhas { get; set; }
        public List<CategoriaModel> listaCategorias { get; set; }
        public List<String> listaPelvofenManiaBanners { get; set; }
        public List<String> listaMagazineBanners { get; set; }
    }
}
