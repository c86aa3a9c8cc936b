/*
 * Route constraint that accepts a route value only when it is not the start of any controller name
 * in this assembly, and on acceptance makes sure a Sessao exists and is saved. Match finds the
 * constrained value by a case-insensitive key lookup, tests it with VerificaIdentificadorSistema,
 * and touches the session as a side effect of matching.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

namespace Ecommerce.Classes
{
    public class PelvofenRouteConstraint : IRouteConstraint
    {
        public bool Match(HttpContextBase httpContext, Route route, string parameterName, RouteValueDictionary values, RouteDirection routeDirection)
        {
            if (!string.IsNullOrEmpty(parameterName))
            {
                // The route value key is matched ignoring case, and the first matching value is
                // used as text.
                string controllerName = values.Where(u => u.Key.Equals(parameterName, StringComparison.InvariantCultureIgnoreCase)).Select(u => u.Value.ToString()).FirstOrDefault();

                if (!string.IsNullOrEmpty(controllerName))
                {
                    // The check is a prefix match, so if a HomeController existed, both "home" and
                    // "h" would be rejected while an unrelated segment passes.
                    if (!VerificaIdentificadorSistema(controllerName))
                    {
                        Sessao sessao = Sessao.Buscar(true);

                        if (sessao == null)
                        {
                            // A missing session is replaced with a fresh one before saving, so
                            // every accepted request leaves a saved session behind.
                            sessao = new Sessao();
                        }

                        Sessao.Salvar(sessao, 30, true);

                        return true;
                    }
                }
            }

            return false;
        }

        public bool VerificaIdentificadorSistema(string id)
        {
            // Scans every type in the executing assembly on each call, keeping concrete Controller
            // subclasses whose names end in "Controller".
            var controllerList = Assembly.GetExecutingAssembly().GetTypes()
                      .Where(t => !t.IsAbstract && typeof(Controller).IsAssignableFrom(t) && t.Name.EndsWith("Controller", StringComparison.OrdinalIgnoreCase))
                      .Select(t => t.Name).ToList();

            return controllerList.Where(u => u.StartsWith(id, StringComparison.InvariantCultureIgnoreCase)).Any();
        }
    }
}
