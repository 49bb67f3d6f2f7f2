// Stand-in for the Ninject.Web.Common, Ninject.Web.Common.WebHost and Ninject.MVC5 packages (not served):
// only the members that App_Start/NinjectWebCommon.cs uses, on top of the real Ninject kernel.
namespace Ninject.Web.Common
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Web;
    using System.Web.Mvc;
    using Ninject.Activation.Caching;

    public class Bootstrapper
    {
        private static IKernel kernelInstance;

        public IKernel Kernel
        {
            get { return kernelInstance; }
        }

        public void Initialize(Func<IKernel> createKernelCallback)
        {
            // Unlike Ninject.Web.Common, which throws when Initialize is called while a kernel is
            // already set, this stub replaces the earlier kernel. It also sets the MVC dependency
            // resolver itself.
            kernelInstance = createKernelCallback();
            DependencyResolver.SetResolver(new NinjectDependencyResolver(kernelInstance));
        }

        public void ShutDown()
        {
            if (kernelInstance != null)
            {
                kernelInstance.Dispose();
                kernelInstance = null;
            }
        }
    }

    public class NinjectDependencyResolver : IDependencyResolver
    {
        private readonly IKernel kernel;

        public NinjectDependencyResolver(IKernel kernel)
        {
            this.kernel = kernel;
        }

        public object GetService(Type serviceType)
        {
            return kernel.TryGet(serviceType);
        }

        public IEnumerable<object> GetServices(Type serviceType)
        {
            return kernel.GetAll(serviceType).ToList();
        }
    }

    // Releases the objects scoped to a request when the request ends.
    public class OnePerRequestHttpModule : IHttpModule
    {
        public void Init(HttpApplication context)
        {
            context.EndRequest += (sender, e) =>
            {
                IKernel kernel = new Bootstrapper().Kernel;
                if (kernel != null)
                {
                    kernel.Components.Get<ICache>().Clear(((HttpApplication)sender).Context);
                }
            };
        }

        public void Dispose()
        {
        }
    }

    // Initialises every IHttpModule bound in the kernel.
    public class NinjectHttpModule : IHttpModule
    {
        private List<IHttpModule> modules = new List<IHttpModule>();

        public void Init(HttpApplication context)
        {
            modules = new Bootstrapper().Kernel.GetAll<IHttpModule>().ToList();
            foreach (IHttpModule module in modules)
            {
                module.Init(context);
            }
        }

        public void Dispose()
        {
            modules.ForEach(m => m.Dispose());
            modules.Clear();
        }
    }

    // Injects the application instance.
    public class HttpApplicationInitializationHttpModule : IHttpModule
    {
        private readonly Func<IKernel> lazyKernel;

        public HttpApplicationInitializationHttpModule(Func<IKernel> lazyKernel)
        {
            this.lazyKernel = lazyKernel;
        }

        public void Init(HttpApplication context)
        {
            lazyKernel().Inject(context);
        }

        public void Dispose()
        {
        }
    }
}
