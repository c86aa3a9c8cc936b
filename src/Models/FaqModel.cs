/*
 * FAQ view models: one question with its answer, solution, date, related questions and usefulness
 * data, plus a save model that adds a category and access groups.
 */
using System;
using System.Collections.Generic;

namespace Ecommerce.Models
{
    public class FAQRelacionamento
    {
        public int cdFaqRelacionada { get; set; }
        public string dsPerguntaRelacionada { get; set; }
    }

    public class FAQIsUtilModel
    {
        public int qtUtil { get; set; }

        public bool isUtil { get; set; }
    }

    public class FAQViewModel
    {
        public int cdFaq { get; set; }
        public string dsPergunta { get; set; }
        public string dsResposta { get; set; }
        public string dsSolucao { get; set; }
        public DateTime dtFaq { get; set; }
        public List<FAQRelacionamento> listaRelacionados { get; set; }
        public FAQIsUtilModel utilObj { get; set; }
        public List<FAQIsUtilModel> listaUtil { get; set; }
        /// <summary>
        /// Nullable, so a question can carry no usefulness answer at all, unlike the plain bool in
        /// FAQIsUtilModel.
        /// </summary>
        public bool? isUtil { get; set; }
    }

    /// <summary>
    /// Inherits every FAQViewModel field, so saving uses the same shape plus cdCategoria and
    /// listaGrupoAcesso.
    /// </summary>
    public class FaqModelSalvar : FAQViewModel
    {
        public int cdCategoria { get; set; }

        public List<int> listaGrupoAcesso { get; set; }
    }
}
