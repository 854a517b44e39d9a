// Stand-in for the TrueVision3D 6.5 engine (MTV3D65): the engine, its viewport, the display
// modes and the input. It is a plain stand-in with the members the game and its framework call:
// it draws into a bitmap the size of the window's client area and shows it in the window, and it
// reads input from the window's own key and mouse events. There is no Direct3D here.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace MTV3D65
{
    public enum CONST_TV_ANGLE { TV_ANGLE_DEGREE }
    public enum CONST_TV_KEY { TV_KEY_ESCAPE = 1 }

    public struct TV_MODEFORMAT
    {
        public int Width;
        public int Height;
        public int Format;
    }

    public static class Globals
    {
        /// <summary>
        /// Packs the colour as the 32-bit ARGB value the 2D drawing calls take.
        /// </summary>
        public static int RGBA(float r, float g, float b, float a)
        {
            return Color.FromArgb(ToByte(a), ToByte(r), ToByte(g), ToByte(b)).ToArgb();
        }

        internal static int ToByte(float value)
        {
            return (int)Math.Round(Math.Max(0, Math.Min(1, value)) * 255);
        }
    }

    public class TVEngine
    {
        /// <summary>
        /// The engine the factories and libraries created after it work with.
        /// </summary>
        internal static TVEngine Current;

        internal Control Window;
        internal Graphics Canvas;
        internal Color Background = Color.Black;
        internal readonly TVCamera Camera = new TVCamera();
        internal readonly Dictionary<int, Material> Materials = new Dictionary<int, Material>();
        internal int TextureCount, FontCount, MaterialCount;
        Bitmap backBuffer;
        string searchDirectory = "";
        readonly TVViewport viewport;

        public TVEngine()
        {
            Current = this;
            viewport = new TVViewport(this);
        }

        public bool Init3DWindowed(IntPtr windowHandle)
        {
            Window = Control.FromHandle(windowHandle);
            return true;
        }

        /// <summary>
        /// Takes the whole screen by turning the window into a borderless one of the mode's size.
        /// </summary>
        public bool Init3DFullscreen(int width, int height, int bitsPerPixel, IntPtr windowHandle)
        {
            var form = (Form)Control.FromHandle(windowHandle);
            form.FormBorderStyle = FormBorderStyle.None;
            form.StartPosition = FormStartPosition.Manual;
            form.Location = Point.Empty;
            form.ClientSize = new Size(width, height);
            Window = form;
            return true;
        }

        public void SetSearchDirectory(string path) { searchDirectory = path; }
        public void SetAngleSystem(CONST_TV_ANGLE angleSystem) { }
        public void DisplayFPS(bool display) { }
        public TVViewport GetViewport() { return viewport; }

        /// <summary>
        /// Starts a frame: the back buffer follows the window's size and is filled with the
        /// background colour.
        /// </summary>
        public void Clear()
        {
            var size = new Size(Math.Max(1, Window.ClientSize.Width), Math.Max(1, Window.ClientSize.Height));
            if (backBuffer == null || backBuffer.Size != size)
            {
                if (backBuffer != null) { Canvas.Dispose(); backBuffer.Dispose(); }
                backBuffer = new Bitmap(size.Width, size.Height);
                Canvas = Graphics.FromImage(backBuffer);
            }
            Canvas.Clear(Background);
        }

        public void RenderToScreen()
        {
            using (var graphics = Window.CreateGraphics())
                graphics.DrawImageUnscaled(backBuffer, 0, 0);
        }

        internal string Find(string file)
        {
            var path = Path.Combine(searchDirectory, file);
            if (!File.Exists(path)) throw new FileNotFoundException("Missing content file.", path);
            return path;
        }
    }

    public class TVViewport
    {
        readonly TVEngine engine;

        internal TVViewport(TVEngine engine) { this.engine = engine; }

        public int GetWidth() { return engine.Window.ClientSize.Width; }
        public int GetHeight() { return engine.Window.ClientSize.Height; }
    }

    /// <summary>
    /// Lists each screen of the machine as one 32-bit display mode.
    /// </summary>
    public class TVDeviceInfo
    {
        public int GetDisplayModeCount() { return Screen.AllScreens.Length; }

        public TV_MODEFORMAT GetDisplayMode(int index)
        {
            var bounds = Screen.AllScreens[index].Bounds;
            return new TV_MODEFORMAT { Width = bounds.Width, Height = bounds.Height, Format = 32 };
        }
    }

    /// <summary>
    /// A key or button that went down since the last poll reads as down in that poll, so a quick
    /// press is not lost.
    /// </summary>
    public class TVInputEngine
    {
        static readonly Dictionary<CONST_TV_KEY, Keys> KeyCodes = new Dictionary<CONST_TV_KEY, Keys>
        {
            { CONST_TV_KEY.TV_KEY_ESCAPE, Keys.Escape }
        };

        readonly HashSet<Keys> held = new HashSet<Keys>(), wentDown = new HashSet<Keys>();
        MouseButtons buttonsHeld, buttonsWentDown;
        Point position;

        public bool Initialize(bool keyboard, bool mouse)
        {
            var window = TVEngine.Current.Window;
            if (keyboard)
            {
                window.KeyDown += (sender, e) => { held.Add(e.KeyCode); wentDown.Add(e.KeyCode); };
                window.KeyUp += (sender, e) => held.Remove(e.KeyCode);
            }
            if (mouse)
            {
                // Under Mono an event's Button holds every button down, the released one included
                // on MouseUp; the MouseMove that follows tells which stay held.
                window.MouseDown += (sender, e) => { position = e.Location; buttonsHeld |= e.Button; buttonsWentDown |= e.Button; };
                window.MouseUp += (sender, e) => { position = e.Location; buttonsHeld &= ~e.Button; };
                window.MouseMove += (sender, e) => { position = e.Location; buttonsHeld = e.Button; };
            }
            return true;
        }

        public bool IsKeyPressed(CONST_TV_KEY key)
        {
            return Poll(held, wentDown, KeyCodes[key]);
        }

        /// <summary>
        /// The position is in the window's client pixels.
        /// </summary>
        public void GetAbsMouseState(ref int x, ref int y, ref bool button1, ref bool button2)
        {
            x = position.X;
            y = position.Y;
            button1 = ((buttonsHeld | buttonsWentDown) & MouseButtons.Left) != 0;
            button2 = ((buttonsHeld | buttonsWentDown) & MouseButtons.Right) != 0;
            buttonsWentDown = MouseButtons.None;
        }

        static bool Poll<T>(HashSet<T> held, HashSet<T> wentDown, T item)
        {
            return wentDown.Remove(item) | held.Contains(item);
        }
    }
}
