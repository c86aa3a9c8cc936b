/*
 * Registers the MVC routes in match order. Fixed paths for Login and Cadastro come first, then
 * id-plus-slug paths for Promocoes, Linha, Categoria and Produto, and then the Lojas path. After
 * those come a constrained one- or two-segment route to Site.ValidarIndicacao and the
 * controller/action/id fallback. Routing takes the first route that matches, so fixed paths must
 * come before the generic ones.
 */
namespace Ecommerce
{
    using Ecommerce.Classes;
    using System.Web.Mvc;
    using System.Web.Routing;
    public class RouteConfig
    {
        public static void RegisterRoutes(RouteCollection routes)
        {
            // Keeps .axd handler requests out of MVC routing.
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");

            // Login and Cadastro each match only their exact single-segment path; their URLs have
            // no {id} slot, so id never comes from the path.
            routes.MapRoute(
                name: "Login",
                url: "Login",
                defaults: new { controller = "Site", action = "Login", id = UrlParameter.Optional }
            );

            routes.MapRoute(
                "Cadastro",
                "Cadastro",
                new
                {
                    controller = "Site",
                    action = "Cadastro",
                    id = UrlParameter.Optional
                }
            );

            // Cadastro/ClienteFeliz and Cadastro/Distribuidor have two segments, so they must sit
            // above the LojaConsultor and Default routes, which would otherwise take them.
            routes.MapRoute(
                    "ClienteFeliz",
                    "Cadastro/ClienteFeliz",
                    new { controller = "Cliente", action = "CadastroClienteFeliz", id = UrlParameter.Optional }
            );

            routes.MapRoute(
                    "Distribuidor",
                    "Cadastro/Distribuidor",
                    new
                    {
                        controller = "Cliente",
                        action = "CadastroDistribuidor",
                        id = UrlParameter.Optional
                    }
            );

            // id is optional, so both Promocoes and Promocoes/5 reach Site.Promocoes.
            routes.MapRoute(
                "Promocao",
                "Promocoes/{id}",
                new
                {
                    controller = "Site",
                    action = "Promocoes",
                    id = UrlParameter.Optional
                }
            );

            // The catch-all takes the rest of the path: Linha/3/a/b gives id 3 and nome a/b, and
            // both may be absent.
            routes.MapRoute(
                "Linha",
                "Linha/{id}/{*nome}",
                new
                {
                    controller = "Site",
                    action = "Linha",
                    id = UrlParameter.Optional,
                    nome = UrlParameter.Optional
                }
            );

            routes.MapRoute(
                "Categoria",
                "Categoria/{id}/{*nome}",
                new
                {
                    controller = "Site",
                    action = "Categoria",
                    id = UrlParameter.Optional,
                    nome = UrlParameter.Optional
                }
            );

            // The URL segment is Produto but the route name is Produtos, so links built by route
            // name must use Produtos.
            routes.MapRoute(
                "Produtos",
                "Produto/{id}/{*nome}",
                new
                {
                    controller = "Site",
                    action = "Produto",
                    id = UrlParameter.Optional,
                    nome = UrlParameter.Optional
                }
            );

            // Lojas maps to Site.Localizar, so the action name never appears in the URL.
            routes.MapRoute(
               "Localizar",
               "Lojas",
               new
               {
                   controller = "Site",
                   action = "Localizar",
                   id = UrlParameter.Optional,
                   nome = UrlParameter.Optional
               }
           );

            // The first segment must pass PelvofenRouteConstraint. Redirect is optional, so a
            // single segment can also match. This route must stay above Default, which fits any
            // two segments.
            routes.MapRoute(
                "LojaConsultor",
                "{identificador}/{redirect}",
                new
                {
                    controller = "Site",
                    action = "ValidarIndicacao",
                    identificador = "",
                    redirect = UrlParameter.Optional
                },
                new { identificador = new PelvofenRouteConstraint() });

            // The fallback route: when no earlier route matches, Cliente/CadastroDistribuidor/7
            // gives controller Cliente, action CadastroDistribuidor and id 7.
            routes.MapRoute(
                name: "Default",
                url: "{controller}/{action}/{id}",
                defaults: new { controller = "Site", action = "Index", id = UrlParameter.Optional }
            );
        }
    }
}
