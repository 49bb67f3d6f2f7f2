/*
 * Registers HandleErrorAttribute globally, so unhandled action exceptions render the MVC error
 * view.
 */
namespace aaaa
{
    using System.Web;
    using System.Web.Mvc;

    public class FilterConfig
    {
        public static void RegisterGlobalFilters(GlobalFilterCollection filters)
        {
            filters.Add(new HandleErrorAttribute());
        }
    }
}
