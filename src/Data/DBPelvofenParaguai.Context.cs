/*
 * Exposes the database to Entity Framework 6 through one DbContext. The constructor binds it to a
 * named connection string, and each DbSet property gives LINQ access to one entity type. Three
 * wrapper methods call database-side routines through the underlying ObjectContext. The
 * stored-procedure wrapper runs at once and returns materialized rows, while the two function
 * wrappers return composable queries that run only when enumerated. All three wrappers build their
 * ObjectParameter objects the same way, so a null argument still produces a typed parameter.
 */
namespace Ecommerce.Data
{
    using System;
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    using System.Linq;
    using System.Data.Entity.Core.Objects;
    using System.Data.Entity.Core.Objects.DataClasses;
    using System.Data.SqlClient;

    public partial class DBPelvofenParaguai : DbContext
    {
        /// <summary>
        /// The "name=" prefix makes Entity Framework look the text up as a connection string in the
        /// application configuration and throw if no entry has that name, instead of treating the
        /// text as a database name.
        /// </summary>
        public DBPelvofenParaguai()
            : base("name=DBPelvofenParaguai")
        {
        }
    
        /// <summary>
        /// Entity Framework calls this only when it builds the model from the classes by
        /// convention. The throw turns that into an immediate failure, so the context works only
        /// with a connection string that supplies mapping metadata.
        /// </summary>
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            throw new UnintentionalCodeFirstException();
        }
    
        /// <summary>
        /// Each set is virtual, so a subclass or test double can replace it. Queries over a set run
        /// against the database when enumerated, and Add or Remove changes are written only by
        /// SaveChanges.
        /// </summary>
        public virtual DbSet<tb_Banner> tb_Banner { get; set; }
        public virtual DbSet<tb_Caderno> tb_Caderno { get; set; }
        public virtual DbSet<tb_Carrinho> tb_Carrinho { get; set; }
        public virtual DbSet<tb_CarrinhoItem> tb_CarrinhoItem { get; set; }
        public virtual DbSet<tb_CarrinhoMensagem> tb_CarrinhoMensagem { get; set; }
        public virtual DbSet<tb_Categoria> tb_Categoria { get; set; }
        public virtual DbSet<tb_CentroDistribuicao> tb_CentroDistribuicao { get; set; }
        public virtual DbSet<tb_Departamento> tb_Departamento { get; set; }
        public virtual DbSet<tb_Estoque> tb_Estoque { get; set; }
        public virtual DbSet<tb_Funcionalidade> tb_Funcionalidade { get; set; }
        public virtual DbSet<tb_Funcionario> tb_Funcionario { get; set; }
        public virtual DbSet<tb_GrupoAcesso> tb_GrupoAcesso { get; set; }
        public virtual DbSet<tb_GrupoAcessoFuncionalidade> tb_GrupoAcessoFuncionalidade { get; set; }
        public virtual DbSet<tb_LinhaProduto> tb_LinhaProduto { get; set; }
        public virtual DbSet<tb_Log> tb_Log { get; set; }
        public virtual DbSet<tb_Magazine> tb_Magazine { get; set; }
        public virtual DbSet<tb_Menu> tb_Menu { get; set; }
        public virtual DbSet<tb_MenuGrupoAcesso> tb_MenuGrupoAcesso { get; set; }
        public virtual DbSet<tb_ProdutoInfo> tb_ProdutoInfo { get; set; }
        public virtual DbSet<tb_ProdutoKitItem> tb_ProdutoKitItem { get; set; }
        public virtual DbSet<tb_PromocaoItem> tb_PromocaoItem { get; set; }
        public virtual DbSet<tb_PromocaoModelo> tb_PromocaoModelo { get; set; }
        public virtual DbSet<tb_PromocaoRegra> tb_PromocaoRegra { get; set; }
        public virtual DbSet<tb_PromocaoTipoCliente> tb_PromocaoTipoCliente { get; set; }
        public virtual DbSet<tb_PromocaoTipoItem> tb_PromocaoTipoItem { get; set; }
        public virtual DbSet<tb_Regiao> tb_Regiao { get; set; }
        public virtual DbSet<tb_Reserva> tb_Reserva { get; set; }
        public virtual DbSet<tb_TipoGrupoAcesso> tb_TipoGrupoAcesso { get; set; }
        public virtual DbSet<tb_TipoLancamentoEstoque> tb_TipoLancamentoEstoque { get; set; }
        public virtual DbSet<tb_TipoPagamento> tb_TipoPagamento { get; set; }
        public virtual DbSet<tb_Email> tb_Email { get; set; }
        public virtual DbSet<tb_Faq> tb_Faq { get; set; }
        public virtual DbSet<tb_FaqCategoria> tb_FaqCategoria { get; set; }
        public virtual DbSet<tb_FaqRelacionamento> tb_FaqRelacionamento { get; set; }
        public virtual DbSet<tb_CadernoImagem> tb_CadernoImagem { get; set; }
        public virtual DbSet<tb_CadernoItem> tb_CadernoItem { get; set; }
        public virtual DbSet<tb_EmailTemplate> tb_EmailTemplate { get; set; }
        public virtual DbSet<tb_ClienteStatusMes> tb_ClienteStatusMes { get; set; }
        public virtual DbSet<tb_Cliente> tb_Cliente { get; set; }
        public virtual DbSet<tb_ProdutoComentario> tb_ProdutoComentario { get; set; }
        public virtual DbSet<tb_Parametro> tb_Parametro { get; set; }
        public virtual DbSet<tb_Endereco> tb_Endereco { get; set; }
        public virtual DbSet<tb_PedidoHistorico> tb_PedidoHistorico { get; set; }
        public virtual DbSet<tb_PedidoItem> tb_PedidoItem { get; set; }
        public virtual DbSet<tb_PedidoItemKit> tb_PedidoItemKit { get; set; }
        public virtual DbSet<tb_PedidoStatus> tb_PedidoStatus { get; set; }
        public virtual DbSet<tb_Pedido> tb_Pedido { get; set; }
        public virtual DbSet<tb_PedidoEndereco> tb_PedidoEndereco { get; set; }
        public virtual DbSet<tb_Produto> tb_Produto { get; set; }
        public virtual DbSet<tb_Proposta> tb_Proposta { get; set; }
        public virtual DbSet<tb_PropostaItem> tb_PropostaItem { get; set; }
        public virtual DbSet<tb_Usuario> tb_Usuario { get; set; }
        public virtual DbSet<tb_Promocao> tb_Promocao { get; set; }
        public virtual DbSet<tb_PedidoPagamento> tb_PedidoPagamento { get; set; }
        public virtual DbSet<tb_Distrito> tb_Distrito { get; set; }
    
        /// <summary>
        /// Runs the function import through ObjectContext.ExecuteFunction, which executes
        /// immediately. The returned ObjectResult can be enumerated only once, so callers that need
        /// the rows twice should copy them into a list first.
        /// </summary>
        public virtual ObjectResult<spBuscaCategoriasProduto_Result> spBuscaCategoriasProduto(string separador, Nullable<int> nivel, Nullable<int> status)
        {
            // A null argument still gets a parameter of the declared type with no value, which is
            // sent as database NULL. For example, nivel = null yields ObjectParameter("nivel",
            // typeof(int)) rather than dropping the parameter, so the routine always receives all
            // three parameters.
            var separadorParameter = separador != null ?
                new ObjectParameter("separador", separador) :
                new ObjectParameter("separador", typeof(string));
    
            var nivelParameter = nivel.HasValue ?
                new ObjectParameter("nivel", nivel) :
                new ObjectParameter("nivel", typeof(int));
    
            var statusParameter = status.HasValue ?
                new ObjectParameter("status", status) :
                new ObjectParameter("status", typeof(int));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<spBuscaCategoriasProduto_Result>("spBuscaCategoriasProduto", separadorParameter, nivelParameter, statusParameter);
        }
    
        /// <summary>
        /// DbFunction maps this method to the store function in the DBPelvofenParaguai namespace,
        /// so a call inside a LINQ to Entities query is translated to SQL instead of running this
        /// body.
        /// </summary>
        [DbFunction("DBPelvofenParaguai", "fnBuscaCategoriasInferioresVitrine")]
        public virtual IQueryable<fnBuscaCategoriasInferioresVitrine_Result> fnBuscaCategoriasInferioresVitrine(Nullable<int> cdCategoria)
        {
            var cdCategoriaParameter = cdCategoria.HasValue ?
                new ObjectParameter("cdCategoria", cdCategoria) :
                new ObjectParameter("cdCategoria", typeof(int));
    
            // CreateQuery builds an Entity SQL query without executing it. The @cdCategoria name
            // in the text must match the ObjectParameter name above. Callers can filter or join
            // the result before it runs.
            return ((IObjectContextAdapter)this).ObjectContext.CreateQuery<fnBuscaCategoriasInferioresVitrine_Result>("[DBPelvofenParaguai].[fnBuscaCategoriasInferioresVitrine](@cdCategoria)", cdCategoriaParameter);
        }
    
        /// <summary>
        /// Built the same way as fnBuscaCategoriasInferioresVitrine: a null cdCategoria is sent as
        /// a typed NULL, and the query runs only when enumerated or composed into a larger query.
        /// </summary>
        [DbFunction("DBPelvofenParaguai", "fnBuscaCategoriasSuperioresVitrine")]
        public virtual IQueryable<fnBuscaCategoriasSuperioresVitrine_Result> fnBuscaCategoriasSuperioresVitrine(Nullable<int> cdCategoria)
        {
            var cdCategoriaParameter = cdCategoria.HasValue ?
                new ObjectParameter("cdCategoria", cdCategoria) :
                new ObjectParameter("cdCategoria", typeof(int));
    
            return ((IObjectContextAdapter)this).ObjectContext.CreateQuery<fnBuscaCategoriasSuperioresVitrine_Result>("[DBPelvofenParaguai].[fnBuscaCategoriasSuperioresVitrine](@cdCategoria)", cdCategoriaParameter);
        }
    
    }
}
