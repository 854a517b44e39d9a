using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ComponentFramework.Core;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Stimergy.Tests
{
    /// <summary>
    /// The real MyCore, started as Main starts it, on a window under Xvfb; frames run on demand
    /// and input reaches the window as its own events.
    /// </summary>
    sealed class Game : IDisposable
    {
        public readonly MyCore Core = new MyCore();

        public Game(EngineSettings settings = null)
        {
            Core.Start(settings ?? new EngineSettings());
        }

        public Form Window { get { return Core.Settings.WindowedForm; } }

        public List<Component> Components { get { return Get<List<Component>>(Core, "components"); } }

        public T Find<T>() { return Components.OfType<T>().First(); }

        public void Frames(int count, double seconds = 1 / 60.0)
        {
            for (int i = 0; i < count; i++) Core.Frame(TimeSpan.FromSeconds(seconds));
        }

        public void Mouse(string what, MouseButtons button, Point at)
        {
            Raise("OnMouse" + what, new MouseEventArgs(button, 1, at.X, at.Y, 0));
        }

        public void Key(string what, Keys key)
        {
            Raise("OnKey" + what, new KeyEventArgs(key));
        }

        public void Click(Point at)
        {
            Mouse("Down", MouseButtons.Left, at);
            Mouse("Up", MouseButtons.Left, at);
            Frames(1);
        }

        /// <summary>
        /// A click on the splash screen starts level 1.
        /// </summary>
        public void StartLevel1()
        {
            Frames(1);
            Click(new Point(10, 10));
            Frames(1);
        }

        /// <summary>
        /// The window pixel where the camera shows the point of the ground.
        /// </summary>
        public Point PixelOf(float x, float y)
        {
            float screenX = 0, screenY = 0;
            Core.Screen2DImmediate.Math_3DPointTo2D(new MTV3D65.TV_3DVECTOR(x, y, 0), ref screenX, ref screenY);
            return new Point((int)Math.Round(screenX), (int)Math.Round(screenY));
        }

        /// <summary>
        /// The last frame drawn, at a window pixel.
        /// </summary>
        public Color Pixel(Point at)
        {
            return Get<Bitmap>(Core.Engine, "backBuffer").GetPixel(at.X, at.Y);
        }

        void Raise(string method, EventArgs args)
        {
            typeof(Control).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Window, new object[] { args });
        }

        public void Dispose()
        {
            Window.Close();
            Window.Dispose();
        }

        /// <summary>
        /// Reads a field or property, private ones of base classes included.
        /// </summary>
        public static T Get<T>(object target, string name)
        {
            const BindingFlags all = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(name, all);
                if (field != null) return (T)field.GetValue(target);
                var property = type.GetProperty(name, all);
                if (property != null) return (T)property.GetValue(target, null);
            }
            throw new MissingMemberException(target.GetType().Name, name);
        }
    }
}
