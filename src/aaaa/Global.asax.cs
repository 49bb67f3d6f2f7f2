/*
 * Sets up the web application when it starts: Web API configuration through WebApiConfig.Register,
 * the global MVC filters, and one default MVC route. When the application ends, it stops Ninject.
 */
using System.Web;
using System.Web.Http;
using System.Web.Mvc;
using System.Web.Routing;
using aaaa.App_Start;

namespace aaaa
{
    public class MvcApplication : HttpApplication
    {
        protected void Application_Start()
        {
            GlobalConfiguration.Configure(WebApiConfig.Register);
            FilterConfig.RegisterGlobalFilters(GlobalFilters.Filters);
            // An empty path falls back to Home/Index, and id may be left out, so "/" and "/Home"
            // both reach Index.
            RouteTable.Routes.MapRoute(
                name: "Default",
                url: "{controller}/{action}/{id}",
                defaults: new { controller = "Home", action = "Index", id = UrlParameter.Optional }
            );
        }

        protected void Application_End()
        {
            NinjectWebCommon.Stop();
        }
    }
}
