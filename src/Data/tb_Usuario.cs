/*
 * User row keyed by a Guid. It holds login, password text, display name, status, an optional
 * access group, and last-login and email-activation times. It also has optional client, employee
 * and distribution centre codes, each with its own navigation property.
 */
namespace Ecommerce.Data
{
    using System;
    
    public partial class tb_Usuario
    {
        public System.Guid UserID { get; set; }
        public Nullable<int> cdCliente { get; set; }
        public Nullable<int> cdFuncionario { get; set; }
        public Nullable<int> cdCentroDistribuicao { get; set; }
        public string dsLogin { get; set; }
        public string dsSenha { get; set; }
        public string dsUsuario { get; set; }
        public bool idStatus { get; set; }
        public Nullable<int> cdGrupoAcesso { get; set; }
        public Nullable<System.DateTime> dtUltimoLogin { get; set; }
        public Nullable<System.DateTime> dtAtivacaoEmail { get; set; }
    
        public virtual tb_CentroDistribuicao tb_CentroDistribuicao { get; set; }
        public virtual tb_Cliente tb_Cliente { get; set; }
        public virtual tb_Funcionario tb_Funcionario { get; set; }
    }
}
