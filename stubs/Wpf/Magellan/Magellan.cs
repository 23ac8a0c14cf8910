// Stand-in for the Magellan navigation framework, which no registry serves. Only the members that
// NetTerminal Plus uses, doing the plain work: a route catalog maps "name/{action}" to a controller
// from the factory, the navigator calls the action and shows the page that it names in the frame,
// and a zone placeholder is a content control.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Controls;
using System.Windows.Navigation;
using Magellan.Framework;

namespace Magellan.Controls
{
    /// <summary>A place in a view that navigation fills with content.</summary>
    public class ZonePlaceHolder : ContentControl
    {
    }
}

namespace Magellan.Framework
{
    public abstract class ActionResult
    {
        /// <summary>Shows the result through the navigator's frame.</summary>
        public abstract void Execute(Frame frame);
    }

    /// <summary>A page named by its type name, found among the loaded assemblies.</summary>
    public class PageResult : ActionResult
    {
        private bool clearHistory;

        public PageResult(string viewName)
        {
            ViewName = viewName;
        }

        public string ViewName { get; private set; }

        public PageResult ClearNavigationHistory()
        {
            clearHistory = true;
            return this;
        }

        public override void Execute(Frame frame)
        {
            Type type = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a => { try { return a.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
                .FirstOrDefault(t => t.Name == ViewName && typeof(Page).IsAssignableFrom(t));
            if (type == null) throw new InvalidOperationException("No page named " + ViewName);
            Page page = (Page)Activator.CreateInstance(type);
            if (clearHistory)
            {
                NavigatedEventHandler clear = null;
                clear = (sender, e) =>
                {
                    frame.Navigated -= clear;
                    while (frame.CanGoBack) frame.RemoveBackEntry();
                };
                frame.Navigated += clear;
            }
            frame.Navigate(page);
        }
    }

    public abstract class Controller
    {
        protected PageResult Page(string viewName)
        {
            return new PageResult(viewName);
        }
    }

    public class AsyncControllerFactory
    {
        private readonly Dictionary<string, Func<Controller>> controllers = new Dictionary<string, Func<Controller>>(StringComparer.OrdinalIgnoreCase);

        public void Register(string name, Func<Controller> create)
        {
            controllers[name] = create;
        }

        public Controller Create(string name)
        {
            Func<Controller> create;
            if (!controllers.TryGetValue(name, out create)) throw new InvalidOperationException("No controller named " + name);
            return create();
        }
    }

    public class ControllerRouteCatalog
    {
        private readonly List<Tuple<string, string>> routes = new List<Tuple<string, string>>();

        public ControllerRouteCatalog(AsyncControllerFactory factory)
        {
            Factory = factory;
        }

        public AsyncControllerFactory Factory { get; private set; }

        /// <summary>Maps a path such as "wizard/{action}" to the controller named in the defaults.</summary>
        public void MapRoute(string path, object defaults)
        {
            string controller = (string)defaults.GetType().GetProperty("controller").GetValue(defaults, null);
            routes.Add(Tuple.Create(path, controller));
        }

        /// <summary>The registered controller name that serves a controller type.</summary>
        public string ControllerName(Type controllerType)
        {
            string name = controllerType.Name.EndsWith("Controller") ? controllerType.Name.Substring(0, controllerType.Name.Length - "Controller".Length) : controllerType.Name;
            Tuple<string, string> route = routes.FirstOrDefault(r => string.Equals(r.Item2, name, StringComparison.OrdinalIgnoreCase));
            if (route == null) throw new InvalidOperationException("No route for controller " + name);
            return route.Item2;
        }
    }

    public class NavigatorFactory
    {
        private readonly ControllerRouteCatalog catalog;

        public NavigatorFactory(ControllerRouteCatalog catalog)
        {
            this.catalog = catalog;
        }

        public Magellan.INavigator CreateNavigator(Frame frame)
        {
            return new Navigator(catalog, frame);
        }
    }

    internal class Navigator : Magellan.INavigator
    {
        private readonly ControllerRouteCatalog catalog;
        private readonly Frame frame;

        public Navigator(ControllerRouteCatalog catalog, Frame frame)
        {
            this.catalog = catalog;
            this.frame = frame;
        }

        public void Navigate<TController>(Expression<Func<TController, ActionResult>> action) where TController : Controller
        {
            Controller controller = catalog.Factory.Create(catalog.ControllerName(typeof(TController)));
            ActionResult result = action.Compile()((TController)controller);
            result.Execute(frame);
        }
    }
}

namespace Magellan
{
    using Magellan.Framework;

    public interface INavigator
    {
        void Navigate<TController>(Expression<Func<TController, ActionResult>> action) where TController : Controller;
    }
}
