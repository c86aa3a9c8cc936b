/*
 * Entity with tb_Distrito, tb_Cliente and tb_CentroDistribuicao references; it also keeps its own
 * nmDistrito, nmDepartamento and nmRegiao strings.
 */
namespace Ecommerce.Data
{
    using System;
    
    public partial class tb_Endereco
    {
        public int cdEndereco { get; set; }
        public int cdDistrito { get; set; }
        public string nmEndereco { get; set; }
        public string dsEndereco { get; set; }
        /// <summary>
        /// These names are separate columns; nothing in this class keeps them in step with the
        /// related tb_Distrito, tb_Departamento or tb_Regiao rows.
        /// </summary>
        public string nmDistrito { get; set; }
        public string nmDepartamento { get; set; }
        public string nmRegiao { get; set; }
        /// <summary>
        /// latitude and longitude are Nullable&lt;double&gt;, so a row without coordinates holds
        /// null instead of zero.
        /// </summary>
        public Nullable<double> latitude { get; set; }
        public Nullable<double> longitude { get; set; }
        public System.DateTime dtCadastro { get; set; }
        /// <summary>
        /// cdCliente and cdCentroDistribuicao are both Nullable, and nothing here requires exactly
        /// one of them to be set.
        /// </summary>
        public Nullable<int> cdCliente { get; set; }
        public Nullable<int> cdCentroDistribuicao { get; set; }
        public bool idPrincipal { get; set; }
        public bool idEnderecoEntrega { get; set; }
    
        public virtual tb_CentroDistribuicao tb_CentroDistribuicao { get; set; }
        public virtual tb_Cliente tb_Cliente { get; set; }
        public virtual tb_Distrito tb_Distrito { get; set; }
    }
}
