/*
 * Holds one Caderno entry: its id, name, link, image, start and end dates, and a list of highlight
 * image strings that stays null until assigned.
 */
using System;
using System.Collections.Generic;

namespace Ecommerce.Models
{
    public class CadernoModel
    {
        public int ID { get; set; }
        public string Nome { get; set; }
        public string Link { get; set; }
        public string Imagem { get; set; }
        public DateTime DataInicio { get; set; }
        public DateTime DataTermino { get; set; }
        public List<string> ListaImagensDestaque { get; set; }
    }
}
