using System;
using MTV3D65;

namespace ComponentFramework.Core
{
    /// <summary>
    /// A part of the game that the core updates and draws each frame in ascending Order.
    /// </summary>
    public class Component
    {
        internal bool Loaded;

        public Component(ICore core)
        {
            Core = core;
        }

        public ICore Core { get; private set; }

        public int Order { get; set; }

        protected TVScene Scene { get { return Core.Scene; } }
        protected TVMaterialFactory MaterialFactory { get { return Core.MaterialFactory; } }
        protected TVTextureFactory TextureFactory { get { return Core.TextureFactory; } }
        protected TVScreen2DImmediate Screen2DImmediate { get { return Core.Screen2DImmediate; } }
        protected TVScreen2DText Screen2DText { get { return Core.Screen2DText; } }
        protected TVCameraFactory CameraFactory { get { return Core.CameraFactory; } }
        protected TVMathLibrary MathLibrary { get { return Core.MathLibrary; } }

        /// <summary>
        /// Called after Order is changed, so the core runs this component in its new place.
        /// </summary>
        protected void OnOrderChanged()
        {
            Core.ReorderComponent(this);
        }

        public virtual void Initialize() { }
        public virtual void Update(TimeSpan elapsedTime) { }
        public virtual void Draw() { }
        public virtual void PostDraw() { }

        /// <summary>
        /// Called once, when the component is unloaded.
        /// </summary>
        protected virtual void DisposeInternal() { }

        internal void Dispose()
        {
            DisposeInternal();
        }
    }
}
