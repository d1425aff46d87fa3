// Stand-in for the WPF platform part of Caliburn.Micro 4.x (Caliburn.Micro.Platform), which is not
// served here. This file: the bootstrapper that starts the framework and joins it to the Application.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace Caliburn.Micro
{
    /// <summary>Assemblies searched for views and view models.</summary>
    public static class AssemblySource
    {
        public static readonly IObservableCollection<Assembly> Instance = new BindableCollection<Assembly>();

        /// <summary>Finds a type by full name in the registered assemblies, then in the given extra ones.</summary>
        public static Type FindTypeByName(string fullName, IEnumerable<Assembly> extra = null)
        {
            foreach (var assembly in Instance.Concat(extra ?? Enumerable.Empty<Assembly>()).Distinct())
            {
                var type = assembly.GetType(fullName, false);
                if (type != null)
                    return type;
            }
            return null;
        }
    }

    /// <summary>Starts Caliburn.Micro: sets the platform provider, the assemblies and IoC, and wires the Application's events.</summary>
    public abstract class BootstrapperBase
    {
        private readonly bool _useApplication;
        private bool _isInitialized;

        protected BootstrapperBase(bool useApplication = true)
        {
            _useApplication = useApplication;
        }

        /// <summary>The application the bootstrapper is tied to.</summary>
        protected Application Application { get; set; }

        public void Initialize()
        {
            if (_isInitialized)
                return;
            _isInitialized = true;
            PlatformProvider.Current = new XamlPlatformProvider();
            StartRuntime();
        }

        protected virtual void StartRuntime()
        {
            AssemblySource.Instance.Clear();
            AssemblySource.Instance.AddRange(SelectAssemblies());
            if (_useApplication)
            {
                Application = Application.Current;
                PrepareApplication();
            }
            Configure();
            IoC.GetInstance = GetInstance;
            IoC.GetAllInstances = GetAllInstances;
            IoC.BuildUp = BuildUp;
        }

        /// <summary>Hooks the Application's startup, exit and unhandled-exception events to the overrides.</summary>
        protected virtual void PrepareApplication()
        {
            if (Application == null)
                return;
            Application.Startup += OnStartup;
            Application.DispatcherUnhandledException += OnUnhandledException;
            Application.Exit += OnExit;
        }

        protected virtual void Configure() { }

        protected virtual IEnumerable<Assembly> SelectAssemblies()
        {
            var assemblies = new List<Assembly>();
            var entry = Assembly.GetEntryAssembly();
            if (entry != null)
                assemblies.Add(entry);
            if (!assemblies.Contains(GetType().Assembly))
                assemblies.Add(GetType().Assembly);
            return assemblies;
        }

        protected virtual object GetInstance(Type service, string key)
        {
            return service == null ? null : Activator.CreateInstance(service);
        }

        protected virtual IEnumerable<object> GetAllInstances(Type service) => new[] { Activator.CreateInstance(service) };

        protected virtual void BuildUp(object instance) { }

        protected virtual void OnStartup(object sender, StartupEventArgs e) { }

        protected virtual void OnExit(object sender, EventArgs e) { }

        protected virtual void OnUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e) { }
    }
}
