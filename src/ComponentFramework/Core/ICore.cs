using System;
using System.Windows.Forms;
using MTV3D65;

namespace ComponentFramework.Core
{
    /// <summary>
    /// Marks a service interface: the component that implements an interface deriving from this
    /// one is injected wherever a [ServiceDependency] property of that type asks for it.
    /// </summary>
    public interface IService
    {
    }

    /// <summary>
    /// The core creates and initializes every component class marked with this at start.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class AutoLoadAttribute : Attribute
    {
    }

    /// <summary>
    /// The core sets this property, public or private, to the service of its type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ServiceDependencyAttribute : Attribute
    {
    }

    public class EngineSettings
    {
        public bool Fullscreen { get; set; }
        public TV_MODEFORMAT FullscreenMode { get; set; }
        public Form WindowedForm { get; set; }
    }

    public interface ICore
    {
        TVEngine Engine { get; }
        TVScene Scene { get; }
        TVMaterialFactory MaterialFactory { get; }
        TVTextureFactory TextureFactory { get; }
        TVScreen2DImmediate Screen2DImmediate { get; }
        TVScreen2DText Screen2DText { get; }
        TVCameraFactory CameraFactory { get; }
        TVMathLibrary MathLibrary { get; }

        /// <summary>
        /// The folder, beside the executable, that content files are read from.
        /// </summary>
        string ContentRoot { get; }

        /// <summary>
        /// Injects the component's services and initializes it at once.
        /// </summary>
        void LoadComponent<T>(T component) where T : Component;

        /// <summary>
        /// Takes the component out at once, even during a pass, and disposes it.
        /// </summary>
        void UnloadComponent(Component component);

        /// <summary>
        /// Moves the component to its place for its new Order.
        /// </summary>
        void ReorderComponent(Component component);
    }
}
