/*
 * Serializable view models for a customer record and its addresses. The customer carries personal
 * and contact data, sponsor and centre codes, and a list of EnderecoModel entries. Each address
 * adds its district, department and region names and optional coordinates to its own codes.
 */
using System;
using System.Collections.Generic;

namespace Ecommerce.Models
{
    [Serializable]
    public class CadastroClienteModel
    {
        public string token { get; set; }

        public bool isCadastro { get; set; }

        public int cdCliente { get; set; }

        public int cdSexo { get; set; }

        public int cdCentroDistribuicao { get; set; }

        public int cdPatrocinador { get; set; }

        public string nmPatrocinador { get; set; }

        public string dsUsuario { get; set; }

        /// <summary>
        /// cdTipoProposta is nullable, unlike the other int codes here, so a customer can carry no
        /// value for it.
        /// </summary>
        public int? cdTipoProposta { get; set; }

        public int cdTipoCliente { get; set; }

        public string nmPrimeiroNome { get; set; }

        public string nmSobrenome { get; set; }

        public string nmCliente { get; set; }

        public string nrIdentidade { get; set; }

        public string nrRUC { get; set; }

        public DateTime dtNascimento { get; set; }

        public string nrFoneRes { get; set; }

        public string nrFoneCom { get; set; }

        public string nrFoneCel { get; set; }

        public string dsEmail { get; set; }

        public bool idPendenteDocumento { get; set; }

        public bool idEndCorr { get; set; }

        /// <summary>
        /// This property has no initializer, so it stays null until set; callers must check for
        /// null before iterating.
        /// </summary>
        public List<EnderecoModel> Enderecos { get; set; }
    }

    [Serializable]
    public class EnderecoModel
    {
        public int cdEndereco { get; set; }
        public int cdDistrito { get; set; }
        public string nmEndereco { get; set; }
        public string dsEndereco { get; set; }
        public string nmDistrito { get; set; }
        public string nmDepartamento { get; set; }
        public string nmRegiao { get; set; }
        /// <summary>
        /// Latitude and longitude are nullable, so an address may have no coordinates at all.
        /// </summary>
        public double? latitude { get; set; }
        public double? longitude { get; set; }
        public DateTime dtCadastro { get; set; }
        /// <summary>
        /// Both links are nullable, so an address need not reference a customer or a
        /// cdCentroDistribuicao.
        /// </summary>
        public int? cdCliente { get; set; }
        public int? cdCentroDistribuicao { get; set; }
        /// <summary>
        /// tb_Endereco has flags with these same names, and CarrinhoConfirmacaoModel sorts on them
        /// to pick the delivery address.
        /// </summary>
        public bool idPrincipal { get; set; }
        public bool idEnderecoEntrega { get; set; }
    }
}
