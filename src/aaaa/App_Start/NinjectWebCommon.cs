/*
 * Registers Ninject's request modules before the application starts and builds the kernel that
 * supplies controllers with dependencies, binding Interface1 to Class1. The assembly attribute
 * makes ASP.NET call Start before application startup. Start registers both HTTP modules and then
 * hands CreateKernel to the bootstrapper, and Stop later shuts that bootstrapper down.
 */
[assembly: System.Web.PreApplicationStartMethod(typeof(aaaa.App_Start.NinjectWebCommon), "Start")]

namespace aaaa.App_Start
{
    using System;
    using System.Web;
    using Microsoft.Web.Infrastructure.DynamicModuleHelper;
    using aaaa.Models;

    using Ninject;
    using Ninject.Web.Common;

    public static class NinjectWebCommon
    {
        private static readonly Bootstrapper bootstrapper = new Bootstrapper();

        public static void Start()
        {
            DynamicModuleUtility.RegisterModule(typeof(OnePerRequestHttpModule));
            DynamicModuleUtility.RegisterModule(typeof(NinjectHttpModule));
            bootstrapper.Initialize(CreateKernel);
        }

        public static void Stop()
        {
            bootstrapper.ShutDown();
        }

        private static IKernel CreateKernel()
        {
            var kernel = new StandardKernel();
            try
            {
                kernel.Bind<Func<IKernel>>().ToMethod(ctx => () => new Bootstrapper().Kernel);
                kernel.Bind<IHttpModule>().To<HttpApplicationInitializationHttpModule>();

                RegisterServices(kernel);
                return kernel;
            }
            catch
            {
                // If any binding throws, the partly built kernel is disposed before the exception
                // is rethrown, so startup fails without leaving a live kernel behind.
                kernel.Dispose();
                throw;
            }
        }

        private static void RegisterServices(IKernel kernel)
        {
            kernel.Bind<Interface1>().To<Class1>();
        }        
    }
}
