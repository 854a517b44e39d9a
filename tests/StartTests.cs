/*
 * Checks start-up: the settings dialog offers the primary screen's resolution and switches between
 * windowed and fullscreen, a fullscreen start sizes the window and viewport to the chosen mode,
 * and the core loads each AutoLoad component once with its service dependencies set, subscribes
 * restart listeners in order and shows the splash in a titled window with a cross cursor.
 */
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ComponentFramework.Core;
using Xunit;

namespace Stimergy.Tests
{
    public class StartTests
    {
        [Fact]
        public void SettingsChooserListsTheScreenWindowedByDefaultAndFullscreenOnChoice()
        {
            using (var chooser = new SettingsChooser())
            {
                var screen = Screen.PrimaryScreen.Bounds;
                var resolutions = Game.Get<ComboBox>(chooser, "ResolutionChoice");
                // The list starts on the primary screen's size in "W x H" form and stays disabled
                // while windowed is chosen.
                Assert.Equal(screen.Width + " x " + screen.Height, resolutions.SelectedItem);
                Assert.True(Game.Get<RadioButton>(chooser, "WindowedChoice").Checked);
                Assert.False(resolutions.Enabled);
                Assert.False(chooser.ChosenSettings.Fullscreen);

                // Checking fullscreen enables the list, and ChosenSettings, read again, reflects
                // it with the screen size at a format of 32.
                Game.Get<RadioButton>(chooser, "FullscreenChoice").Checked = true;

                Assert.True(resolutions.Enabled);
                var chosen = chooser.ChosenSettings;
                Assert.True(chosen.Fullscreen);
                Assert.Equal(new[] { screen.Width, screen.Height, 32 },
                    new[] { chosen.FullscreenMode.Width, chosen.FullscreenMode.Height, chosen.FullscreenMode.Format });
            }
        }

        [Fact]
        public void FullscreenStartSizesTheWindowToTheChosenMode()
        {
            var mode = new MTV3D65.TV_MODEFORMAT { Width = 800, Height = 600, Format = 32 };
            using (var game = new Game(new EngineSettings { Fullscreen = true, FullscreenMode = mode }))
            {
                game.Frames(1);
                // After one frame the client area and the engine's viewport both match the 800 by
                // 600 mode.
                Assert.Equal(new System.Drawing.Size(800, 600), game.Window.ClientSize);
                Assert.Equal(800, game.Core.Engine.GetViewport().GetWidth());
            }
        }

        [Fact]
        public void MyCoreStartsEveryAutoLoadedComponentWithItsServicesOnTheSplash()
        {
            using (var game = new Game())
            {
                game.Frames(2);

                // Each type marked AutoLoad directly must have exactly one instance among the
                // components, since Single fails on none or many, and every ServiceDependency
                // property on it, public or not, must hold a value.
                foreach (var type in typeof(MyCore).Assembly.GetTypes().Where(t => t.IsDefined(typeof(AutoLoadAttribute), false)))
                {
                    var component = game.Components.Single(c => c.GetType() == type);
                    foreach (var property in type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                        .Where(p => p.IsDefined(typeof(ServiceDependencyAttribute), false)))
                        Assert.NotNull(property.GetValue(component, null));
                }
                // Each listener subscribes in its Initialize, in ascending Order: the cloth moves
                // before the pits and the ants are placed around it.
                var gameState = game.Find<GameState>();
                // The first subscriber of Restarted is skipped; the rest must be the four
                // listeners in this order.
                var restarted = Game.Get<System.Action>(gameState, "Restarted").GetInvocationList().Skip(1);
                Assert.Equal(new[] { "PicnicCloth", "AntLions", "Ants", "PlayerTrail" }, restarted.Select(d => d.Target.GetType().Name));
                Assert.NotNull(Game.Get<object>(game.Find<Camera>(), "camera"));
                Assert.NotNull(Game.Get<object>(game.Find<PostProcess>(), "blurShader"));

                Assert.Equal("Stimergy (escape to restart | échap. pour recommencer)", game.Window.Text);
                Assert.Equal(Cursors.Cross, game.Window.Cursor);
                Assert.True(game.Window.Visible);
                Assert.True(gameState.Flags.Splash);
            }
        }
    }
}
