/*
 * Entity with six collections of related rows plus one single tb_CentroDistribuicao1 reference
 * alongside its scalar columns. Its tb_CentroDistribuicao collection and tb_CentroDistribuicao1
 * reference sit opposite the tb_Cliente reference and tb_Cliente1 collection on
 * tb_CentroDistribuicao, so the numbered names must be read together with that class. Required
 * value-type columns such as dtNascimento, dtCadastro and dtAtualizado need explicit values, since
 * an unset DateTime holds DateTime.MinValue.
 */
namespace Ecommerce.Data
{
    using System;
    using System.Collections.Generic;
    
    public partial class tb_Cliente
    {
        /// <summary>
        /// Initializing all six collections keeps navigation code free of null checks on new
        /// instances.
        /// </summary>
        public tb_Cliente()
        {
            this.tb_Carrinho = new HashSet<tb_Carrinho>();
            this.tb_CentroDistribuicao = new HashSet<tb_CentroDistribuicao>();
            this.tb_ClienteStatusMes = new HashSet<tb_ClienteStatusMes>();
            this.tb_Endereco = new HashSet<tb_Endereco>();
            this.tb_Pedido = new HashSet<tb_Pedido>();
            this.tb_Usuario = new HashSet<tb_Usuario>();
        }
    
        /// <summary>
        /// cdSexo, cdCentroDistribuicao, cdPatrocinador and cdTipoCliente are non-nullable ints
        /// that stay at zero until set, so a save that skips them writes zero rather than null.
        /// </summary>
        public int cdCliente { get; set; }
        public int cdSexo { get; set; }
        public int cdCentroDistribuicao { get; set; }
        public int cdPatrocinador { get; set; }
        public Nullable<int> cdTipoProposta { get; set; }
        public int cdTipoCliente { get; set; }
        /// <summary>
        /// nmPrimeiroNome, nmSobrenome and nmCliente are three independent strings; nothing here
        /// keeps nmCliente in step with the other two.
        /// </summary>
        public string nmPrimeiroNome { get; set; }
        public string nmSobrenome { get; set; }
        public string nmCliente { get; set; }
        public string nrIdentidade { get; set; }
        public string nrRUC { get; set; }
        public System.DateTime dtNascimento { get; set; }
        public string nrFoneRes { get; set; }
        public string nrFoneCom { get; set; }
        public string nrFoneCel { get; set; }
        public string dsEmail { get; set; }
        public bool idStatus { get; set; }
        public bool idMigrado { get; set; }
        public bool idEndCorr { get; set; }
        public bool idPendenteDocumento { get; set; }
        public string dsSobrePelvofen { get; set; }
        public string nrIP { get; set; }
        public System.DateTime dtAtualizado { get; set; }
        public System.DateTime dtCadastro { get; set; }
        /// <summary>
        /// dtUltimaCompra and dtAtivacao are the only nullable dates, so they can stay empty while
        /// the other dates always hold a value.
        /// </summary>
        public Nullable<System.DateTime> dtUltimaCompra { get; set; }
        public Nullable<System.DateTime> dtAtivacao { get; set; }
        public string dsFotoPerfil { get; set; }
    
        public virtual ICollection<tb_Carrinho> tb_Carrinho { get; set; }
        public virtual ICollection<tb_CentroDistribuicao> tb_CentroDistribuicao { get; set; }
        public virtual tb_CentroDistribuicao tb_CentroDistribuicao1 { get; set; }
        public virtual ICollection<tb_ClienteStatusMes> tb_ClienteStatusMes { get; set; }
        public virtual ICollection<tb_Endereco> tb_Endereco { get; set; }
        public virtual ICollection<tb_Pedido> tb_Pedido { get; set; }
        public virtual ICollection<tb_Usuario> tb_Usuario { get; set; }
        public string nmPatrocinador { get; set; }
    }
}
