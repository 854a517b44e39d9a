using System;
using System.Windows.Forms;
using ComponentFramework.Core;

namespace Stimergy
{
    class MyCore : Core
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Run enters the core's game loop and returns when the window closes.
            new MyCore().Run();
        }

        protected override void Initialize()
        {
            ContentRoot = "Content";
            // Escape restarts from the splash screen, as handled in GameState.
            Settings.WindowedForm.Text = "Stimergy (escape to restart | échap. pour recommencer)";
            Settings.WindowedForm.Cursor = Cursors.Cross;
            // The FPS counter would otherwise show over the glow overlay.
            Engine.DisplayFPS(false);
            base.Initialize();
        }
    }
}
