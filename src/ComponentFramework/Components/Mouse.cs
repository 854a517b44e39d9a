/*
 * Offers the mouse as a service of a position and two button states. Initialize opens a mouse-only
 * input engine. Each Update fetches the position and both buttons in one call and steps each
 * InputButton, so a button reads Pressed only in the first frame it is down, then Down, then Up
 * once released. Initialize must run before the first Update.
 */
using System;
using System.Drawing;
using ComponentFramework.Core;
using ComponentFramework.Structures;
using MTV3D65;

namespace ComponentFramework.Components
{
    public interface IMouseService : IService
    {
        InputButton LeftButton { get; }
        InputButton RightButton { get; }

        /// <summary>
        /// In the window's client pixels.
        /// </summary>
        Point Position { get; }
    }

    /// <summary>
    /// Reads the mouse once per frame, before the game's components update.
    /// </summary>
    [AutoLoad]
    class Mouse : Component, IMouseService
    {
        TVInputEngine input;

        public Mouse(ICore core) : base(core)
        {
            // Order -100 runs this Update before components left at the default Order 0.
            Order = -100;
            LeftButton = new InputButton();
            RightButton = new InputButton();
        }

        public InputButton LeftButton { get; private set; }
        public InputButton RightButton { get; private set; }
        public Point Position { get; private set; }

        public override void Initialize()
        {
            input = new TVInputEngine();
            input.Initialize(false, true);
        }

        public override void Update(TimeSpan elapsedTime)
        {
            int x = 0, y = 0;
            bool left = false, right = false;
            input.GetAbsMouseState(ref x, ref y, ref left, ref right);
            Position = new Point(x, y);
            LeftButton.Update(left);
            RightButton.Update(right);
        }
    }
}
