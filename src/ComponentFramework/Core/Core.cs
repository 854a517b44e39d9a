using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using MTV3D65;

namespace ComponentFramework.Core
{
    /// <summary>
    /// Starts the engine on the game's window, creates the components and runs them frame by frame.
    /// </summary>
    public class Core : ICore
    {
        /// <summary>
        /// The loaded components in ascending Order; equal orders keep their loading order.
        /// </summary>
        readonly List<Component> components = new List<Component>();
        readonly Dictionary<Type, Component> services = new Dictionary<Type, Component>();
        bool closed;

        public Core()
        {
            ContentRoot = "Content";
        }

        public EngineSettings Settings { get; private set; }
        public string ContentRoot { get; protected set; }
        public TVEngine Engine { get; private set; }
        public TVScene Scene { get; private set; }
        public TVMaterialFactory MaterialFactory { get; private set; }
        public TVTextureFactory TextureFactory { get; private set; }
        public TVScreen2DImmediate Screen2DImmediate { get; private set; }
        public TVScreen2DText Screen2DText { get; private set; }
        public TVCameraFactory CameraFactory { get; private set; }
        public TVMathLibrary MathLibrary { get; private set; }

        /// <summary>
        /// Opens the window and runs frames until it is closed.
        /// </summary>
        public void Run(EngineSettings settings)
        {
            Start(settings);
            var clock = Stopwatch.StartNew();
            while (true)
            {
                Application.DoEvents();
                if (closed) return;
                var elapsedTime = clock.Elapsed;
                clock.Restart();
                Frame(elapsedTime);
            }
        }

        /// <summary>
        /// Creates the window when the settings hold none, starts the engine on it, initializes
        /// the components and shows the window.
        /// </summary>
        internal void Start(EngineSettings settings)
        {
            Settings = settings;
            if (Settings.WindowedForm == null)
                Settings.WindowedForm = new Form { ClientSize = new Size(1024, 576), StartPosition = FormStartPosition.CenterScreen };
            var window = Settings.WindowedForm;
            window.FormClosed += delegate { closed = true; };

            Engine = new TVEngine();
            if (Settings.Fullscreen)
                Engine.Init3DFullscreen(Settings.FullscreenMode.Width, Settings.FullscreenMode.Height, Settings.FullscreenMode.Format, window.Handle);
            else
                Engine.Init3DWindowed(window.Handle);
            Scene = new TVScene();
            MaterialFactory = new TVMaterialFactory();
            TextureFactory = new TVTextureFactory();
            Screen2DImmediate = new TVScreen2DImmediate();
            Screen2DText = new TVScreen2DText();
            CameraFactory = new TVCameraFactory();
            MathLibrary = new TVMathLibrary();

            Initialize();
            window.Show();
        }

        /// <summary>
        /// Creates every [AutoLoad] component of the program, registers the services they
        /// implement, injects their dependencies and initializes them in ascending Order.
        /// </summary>
        protected virtual void Initialize()
        {
            ContentRoot = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ContentRoot);
            Engine.SetSearchDirectory(ContentRoot);
            var created = GetType().Assembly.GetTypes()
                .Where(type => type.IsSubclassOf(typeof(Component)) && !type.IsAbstract && type.IsDefined(typeof(AutoLoadAttribute), false))
                .Select(type => (Component)Activator.CreateInstance(type, this))
                .OrderBy(component => component.Order)
                .ToList();
            foreach (var component in created)
                foreach (var service in component.GetType().GetInterfaces())
                    if (service != typeof(IService) && typeof(IService).IsAssignableFrom(service))
                        services[service] = component;
            foreach (var component in created)
            {
                Inject(component);
                Add(component);
            }
            foreach (var component in created)
                component.Initialize();
        }

        /// <summary>
        /// One frame: every loaded component updates, then draws, then post-draws, and the frame
        /// is shown. A component unloaded during a pass gets no further call in it.
        /// </summary>
        internal void Frame(TimeSpan elapsedTime)
        {
            Pass(component => component.Update(elapsedTime));
            Engine.Clear();
            Pass(component => component.Draw());
            Pass(component => component.PostDraw());
            Engine.RenderToScreen();
        }

        void Pass(Action<Component> call)
        {
            foreach (var component in components.ToArray())
                if (component.Loaded)
                    call(component);
        }

        public void LoadComponent<T>(T component) where T : Component
        {
            Inject(component);
            Add(component);
            component.Initialize();
        }

        public void UnloadComponent(Component component)
        {
            if (!component.Loaded) return;
            component.Loaded = false;
            components.Remove(component);
            component.Dispose();
        }

        public void ReorderComponent(Component component)
        {
            if (!component.Loaded) return;
            components.Remove(component);
            Add(component);
        }

        void Add(Component component)
        {
            component.Loaded = true;
            components.Insert(components.FindLastIndex(loaded => loaded.Order <= component.Order) + 1, component);
        }

        /// <summary>
        /// Sets every [ServiceDependency] property, private ones of base classes included.
        /// </summary>
        void Inject(Component component)
        {
            for (var type = component.GetType(); type != typeof(Component); type = type.BaseType)
                foreach (var property in type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!property.IsDefined(typeof(ServiceDependencyAttribute), false)) continue;
                    Component service;
                    if (!services.TryGetValue(property.PropertyType, out service))
                        throw new InvalidOperationException("No component provides " + property.PropertyType.Name + " for " + type.Name + ".");
                    property.SetValue(component, service, null);
                }
        }
    }
}
