/*
 * Carries one product's catalogue data, prices, optional date windows and related lists for
 * product pages, with nested types for breadcrumbs, extra-information entries and comments.
 */
using System;
using System.Collections.Generic;
using System.Web;

namespace Ecommerce.Models {
    public class ProdutoModel {
        public int ID { get; set; }
        public string Codigo { get; set; }
        public string Nome { get; set; }
        public string Linha { get; set; }
        public string Imagem { get; set; }
        /// <summary>
        /// The nullable numeric fields let an unset value be told apart from zero.
        /// </summary>
        public decimal? Peso { get; set; }
        public string Unidade { get; set; }
        public string Descricao { get; set; }
        public int? IDCategoria { get; set; }
        /// <summary>
        /// The rating is a double, while the money fields are decimal.
        /// </summary>
        public double? MediaRating { get; set; }
        public decimal? Desconto { get; set; }
        public decimal? ValorRM { get; set; }
        public decimal? ValorProduto { get; set; }
        public string Tags { get; set; }
        public decimal? Pontos { get; set; }

        /// <summary>
        /// Each start and end pair bounds one period, and both are nullable, so a product may have
        /// no window for that group.
        /// </summary>
        public DateTime? DataInicioLancamento { get; set; }
        public DateTime? DataTerminoLancamento { get; set; }
        public DateTime? DataInicioMaisVendidos { get; set; }
        public DateTime? DataTerminoMaisVendidos { get; set; }
        public DateTime? DataInicioEspecial { get; set; }
        public DateTime? DataTerminoEspecial { get; set; }

        public List<Migalha> ListaMigalha { get; set; }
        public List<Info> ListaInfo { get; set; }
        /// <summary>
        /// Similar products are full ProdutoModel instances, so each one can carry its own nested
        /// lists.
        /// </summary>
        public List<ProdutoModel> ListaSimilares { get; set; }
        public List<Comentario> ListaComentarios { get; set; }
        /// <summary>
        /// Entries use the nested ItemPromocaoRelacionada type from PromocaoModel.
        /// </summary>
        public List<PromocaoModel.ItemPromocaoRelacionada> ListaPromocoes { get; set; }

        /// <summary>
        /// Class para armazenar o menu migalha para a página de produtos.
        /// </summary>
        public class Migalha {
            public int? ID { get; set; }
            public string Nome { get; set; }
        }

        /// <summary>
        /// Class para aramazenar o menu Mais informações na página de produtos (Visão de detalhes)
        /// </summary>
        public class Info {
            public int? ID { get; set; }
            public string Nome { get; set; }
            public string Descricao { get; set; }
        }

        public class Comentario {
            /// <summary>
            /// The comment's product is held as a string field, not as the int ID.
            /// </summary>
            public string cdProduto { get; set; }
            public string Nome { get; set; }
            public string Email { get; set; }
            /// <summary>
            /// Data is not nullable, so it stays at DateTime.MinValue when it is not set.
            /// </summary>
            public DateTime Data { get; set; }
            public String Mensagem { get; set; }
        }
    }
}
