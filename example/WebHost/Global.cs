// The example host's part: what the host web application sets up for the plug-in when it starts
// (route, MEF controller factory, view engines, JSON model binding) and its sign-in, here a stand-in
// that signs every request in as the host's operator.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.ComponentModel.Composition.ReflectionModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Web;
using System.Web.Configuration;
using System.Web.Mvc;
using System.Web.Routing;
using System.Web.SessionState;
using System.Web.WebPages;
using Newtonsoft.Json.Linq;

namespace WebHost
{
    public class Global : HttpApplication
    {
        protected void Application_Start()
        {
            var assemblies = Directory.GetFiles(HttpRuntime.BinDirectory, "*.dll")
                .Select(f => Assembly.Load(AssemblyName.GetAssemblyName(f))).ToList();

            RouteTable.Routes.MapRoute("Default", "{controller}/{action}/{id}",
                new { controller = "Home", action = "Index", id = UrlParameter.Optional });
            // MEF looks only at the assemblies that use it (the plug-ins): reflecting over every library
            // fails on Mono (System.Web.Helpers needs System.Web.DataVisualization, which Mono lacks).
            // WebHost.exe itself holds the host's own parts (the manual-sync runner).
            var parts = assemblies.Where(a => a.GetReferencedAssemblies().Any(r => r.Name == "System.ComponentModel.Composition")).Append(typeof(Global).Assembly);
            ControllerBuilder.Current.SetControllerFactory(
                new MefControllerFactory(new AggregateCatalog(parts.Select(a => new AssemblyCatalog(a)))));
            ViewEngines.Engines.Clear();
            ViewEngines.Engines.Add(new PrecompiledViewEngine(assemblies));
            ViewEngines.Engines.Add(new RazorViewEngine());
            ModelBinders.Binders.DefaultBinder = new JsonBodyModelBinder();
        }

        // Sign-in stand-in: every request runs as the host's operator named in Web.config.
        protected void Application_AuthenticateRequest(object sender, EventArgs e)
        {
            var operatorName = WebConfigurationManager.AppSettings["HostOperator"];
            Context.User = new GenericPrincipal(new GenericIdentity(operatorName, "HostOperator"), new string[0]);
        }
    }

    /// <summary>Binds an action's model from a JSON body with Json.NET, so the names the model's
    /// [JsonProperty] attributes give reach it (MVC's own JSON binding ignores them); the body, or its
    /// member named after the parameter, is the model. Other requests bind as MVC binds them.</summary>
    public class JsonBodyModelBinder : DefaultModelBinder
    {
        public override object BindModel(ControllerContext controllerContext, ModelBindingContext bindingContext)
        {
            var request = controllerContext.HttpContext.Request;
            if (!bindingContext.FallbackToEmptyPrefix || !bindingContext.ModelMetadata.IsComplexType || !(request.ContentType ?? "").StartsWith("application/json", StringComparison.OrdinalIgnoreCase))
                return base.BindModel(controllerContext, bindingContext);
            request.InputStream.Position = 0;
            var body = JToken.Parse(new StreamReader(request.InputStream).ReadToEnd());
            return ((body as JObject)?.GetValue(bindingContext.ModelName, StringComparison.OrdinalIgnoreCase) ?? body).ToObject(bindingContext.ModelType);
        }
    }

    /// <summary>Makes a new instance of the [Export(typeof(IController))] part named &lt;name&gt;Controller for each request.</summary>
    public class MefControllerFactory : IControllerFactory
    {
        static readonly string Contract = AttributedModelServices.GetContractName(typeof(IController));
        readonly ComposablePartCatalog catalog;
        readonly CompositionContainer container;

        public MefControllerFactory(ComposablePartCatalog catalog)
        {
            this.catalog = catalog;
            container = new CompositionContainer(catalog);
        }

        public IController CreateController(RequestContext requestContext, string controllerName)
        {
            var typeName = controllerName + "Controller";
            var definition = catalog.Parts.FirstOrDefault(p =>
                p.ExportDefinitions.Any(e => e.ContractName == Contract) &&
                ReflectionModelServices.GetPartType(p).Value.Name.Equals(typeName, StringComparison.OrdinalIgnoreCase));
            if (definition == null)
                throw new HttpException(404, "No controller " + typeName);

            var part = definition.CreatePart();   // a new instance each time, whatever the part's creation policy
            container.SatisfyImportsOnce(part);
            return (IController)part.GetExportedValue(definition.ExportDefinitions.First(e => e.ContractName == Contract));
        }

        public SessionStateBehavior GetControllerSessionBehavior(RequestContext requestContext, string controllerName) =>
            SessionStateBehavior.Default;

        public void ReleaseController(IController controller) => (controller as IDisposable)?.Dispose();
    }

    /// <summary>Serves the precompiled views: WebViewPage classes carrying [PageVirtualPath].</summary>
    public class PrecompiledViewEngine : IViewEngine
    {
        readonly Dictionary<string, Type> views = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);

        public PrecompiledViewEngine(IEnumerable<Assembly> assemblies)
        {
            foreach (var type in assemblies.SelectMany(Types).Where(t => t.IsDefined(typeof(PageVirtualPathAttribute), false)))
                if (typeof(WebViewPage).IsAssignableFrom(type) && !type.IsAbstract)
                    views[type.GetCustomAttribute<PageVirtualPathAttribute>().VirtualPath] = type;
        }

        static IEnumerable<Type> Types(Assembly assembly)
        {
            try { return assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        }

        public ViewEngineResult FindView(ControllerContext controllerContext, string viewName, string masterName, bool useCache) =>
            Find(controllerContext, viewName, false);

        public ViewEngineResult FindPartialView(ControllerContext controllerContext, string partialViewName, bool useCache) =>
            Find(controllerContext, partialViewName, true);

        ViewEngineResult Find(ControllerContext controllerContext, string name, bool partial)
        {
            var controller = controllerContext.RouteData.GetRequiredString("controller");
            var paths = name.StartsWith("~") ? new[] { name }
                : new[] { $"~/Views/{controller}/{name}.cshtml", $"~/Views/Shared/{name}.cshtml" };
            foreach (var path in paths)
                if (views.TryGetValue(path, out var type))
                    return new ViewEngineResult(new PrecompiledView(path, type, partial), this);
            return new ViewEngineResult(paths);
        }

        public void ReleaseView(ControllerContext controllerContext, IView view) { }
    }

    /// <summary>Renders one precompiled view the way MVC's RazorView renders a compiled .cshtml.</summary>
    public class PrecompiledView : IView
    {
        readonly string path;
        readonly Type type;
        readonly bool partial;

        public PrecompiledView(string path, Type type, bool partial)
        {
            this.path = path;
            this.type = type;
            this.partial = partial;
        }

        public void Render(ViewContext viewContext, TextWriter writer)
        {
            var page = (WebViewPage)Activator.CreateInstance(type);
            page.VirtualPath = path;
            page.ViewContext = viewContext;
            page.ViewData = viewContext.ViewData;
            page.InitHelpers();
            var startPage = partial ? null : StartPage.GetStartPage(page, "_ViewStart", new[] { "cshtml" });   // full views get _ViewStart
            page.ExecutePageHierarchy(new WebPageContext(viewContext.HttpContext, null, null), writer, startPage);
        }
    }
}
