/*
 * Entity with a tb_Cliente reference and an idAtivo flag stored with separate nrMes and nrAno
 * ints; sorting by period needs both, year first.
 */
namespace Ecommerce.Data
{
    using System;
    
    public partial class tb_ClienteStatusMes
    {
        public int cdClienteStatusMes { get; set; }
        public int cdCliente { get; set; }
        public bool idAtivo { get; set; }
        public int nrMes { get; set; }
        public int nrAno { get; set; }
        public System.DateTime dtAtualizacao { get; set; }
    
        public virtual tb_Cliente tb_Cliente { get; set; }
    }
}
