/*
 * The program entry point shows a settings dialog and, if it is accepted, configures the window
 * and runs the game core with the chosen settings.
 */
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
            // The settings dialog comes first: Exit ends the program, Start runs the game.
            using (var chooser = new SettingsChooser())
            {
                if (chooser.ShowDialog() != DialogResult.OK) return;
                new MyCore().Run(chooser.ChosenSettings);
            }
        }

        /// <summary>
        /// Asset paths resolve under the Content folder. The window gets a crosshair cursor, and
        /// the frame counter is hidden.
        /// </summary>
        protected override void Initialize()
        {
            ContentRoot = "Content";
            Settings.WindowedForm.Text = "Stimergy (escape to restart | échap. pour recommencer)";
            Settings.WindowedForm.Cursor = Cursors.Cross;
            Engine.DisplayFPS(false);
            base.Initialize();
        }
    }
}
