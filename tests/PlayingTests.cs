/*
 * Feeds mouse and keyboard events to a Game, steps frames and checks how the player's scent trail
 * responds: which cells get sprayed and of which kind, how the attract and repel reserves drain
 * and refill, how the spray and deplete sounds play, and how laid cells fade. Other tests check
 * that escape returns to the splash, that button states go from Pressed to Down to Up without
 * losing a quick click, and that a clicked pixel maps to the cell drawn there. Most checks read
 * the trail through the Cells helper.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ComponentFramework.Components;
using ButtonState = ComponentFramework.Structures.ButtonState;
using IrrKlang;
using SlimDX;
using Xunit;

namespace Stimergy.Tests
{
    public class PlayingTests
    {
        /// <summary>
        /// Cell positions of the player's trail, taken from the keys of its TrailCells.
        /// </summary>
        static Vector2[] Cells(Game game)
        {
            return game.Find<PlayerTrail>().TrailCells.Keys.ToArray();
        }

        [Fact]
        public void QuickClickOnTheSplashStartsLevel1()
        {
            using (var game = new Game())
            {
                game.StartLevel1();

                var gameState = game.Find<IGameStateService>();
                Assert.False(gameState.Flags.Splash);
                // Level 1 starts with five ants, and all five exist by the time StartLevel1
                // returns.
                Assert.Equal(5, gameState.Flags.AntCount);
                Assert.Equal(5, game.Find<IAntsService>().AntActors.Count);
            }
        }

        [Fact]
        public void HoldingTheLeftButtonSpraysAttractingScentOnTheCellUnderThePointer()
        {
            using (var game = new Game())
            {
                game.StartLevel1();
                // Half-cell offsets aim at the centre of cell (40, 20), away from its edges.
                var at = game.PixelOf(40.5f, 20.5f);
                game.Mouse("Down", MouseButtons.Left, at);
                // After the first frame no cell is laid yet; the three frames after lay one cell
                // and spend one of the reserve's 30, leaving 29.
                game.Frames(1);
                Assert.Empty(Cells(game));

                game.Frames(3);
                Assert.Equal(new[] { new Vector2(40, 20) }, Cells(game));
                Assert.False(game.Find<PlayerTrail>().TrailCells[new Vector2(40, 20)].Repels);
                Assert.Equal(29, game.Find<PlayerTrail>().AttractJuiceLeft);

                // Held on one cell, the cell is laid anew each frame; once left, it turns green.
                game.Mouse("Up", MouseButtons.Left, at);
                game.Frames(20);
                var drawn = game.Pixel(at);
                // Strong green with low red and blue marks an attracting cell; the colour string
                // is the failure message.
                Assert.True(drawn.G > 150 && drawn.R < 120 && drawn.B < 120, drawn.ToString());
            }
        }

        [Fact]
        public void RightButtonSpraysRepellingScentAndWinsOverTheLeft()
        {
            using (var game = new Game())
            {
                game.StartLevel1();
                var trail = game.Find<PlayerTrail>();
                var first = game.PixelOf(30.5f, 10.5f);
                var second = game.PixelOf(31.5f, 10.5f);
                var third = game.PixelOf(32.5f, 10.5f);
                const MouseButtons both = MouseButtons.Left | MouseButtons.Right;
                // As Mono raises them: each event names every button down, the released one
                // included on MouseUp, and a move follows each release.
                game.Mouse("Down", MouseButtons.Left, first);
                game.Mouse("Down", both, first);
                game.Frames(2);
                game.Mouse("Move", both, second);
                game.Frames(1);

                // Both cells repel even though the left went down first, and only the repel
                // reserve pays: 2 cells leave 28 while attract stays at 30.
                Assert.True(trail.TrailCells[new Vector2(30, 10)].Repels);
                Assert.True(trail.TrailCells[new Vector2(31, 10)].Repels);
                Assert.Equal(28, trail.RepelJuiceLeft);
                Assert.Equal(30, trail.AttractJuiceLeft);

                // Releasing the left leaves the right held, so the move onto the third cell keeps
                // laying repelling scent.
                game.Mouse("Up", both, second);
                game.Mouse("Move", MouseButtons.Right, second);
                game.Mouse("Move", MouseButtons.Right, third);
                game.Frames(1);
                Assert.True(trail.TrailCells[new Vector2(32, 10)].Repels);
                game.Mouse("Up", MouseButtons.Right, third);
                game.Mouse("Move", MouseButtons.None, third);
                game.Frames(1);
                // The pointer is moved onto a cell outside the trail before the 20 frames, then
                // the first cell is sampled for the red of a repelling cell.
                game.Mouse("Move", MouseButtons.None, game.PixelOf(40.5f, 20.5f));
                game.Frames(20);
                // Only the three dragged cells exist, and no attract juice was ever spent.
                Assert.Equal(new[] { new Vector2(30, 10), new Vector2(31, 10), new Vector2(32, 10) }, Cells(game).OrderBy(cell => cell.X));
                Assert.Equal(30, trail.AttractJuiceLeft);
                var drawn = game.Pixel(first);
                Assert.True(drawn.R > 150 && drawn.G < 150 && drawn.B < 60, drawn.ToString());
            }
        }

        [Fact]
        public void ReserveRunDryPlaysTheDepleteSoundOnceRefillsAndCellsFadeOut()
        {
            using (var game = new Game())
            {
                game.StartLevel1();
                var trail = game.Find<PlayerTrail>();
                game.Mouse("Down", MouseButtons.Left, game.PixelOf(10.5f, 5.5f));
                game.Frames(2);
                game.Mouse("Move", MouseButtons.Left, game.PixelOf(50.5f, 5.5f));
                game.Frames(1);
                // The move from X 10 to X 50 lays the whole 41-cell line at once, more than the 30
                // the reserve holds, leaving it at zero or below.
                Assert.Equal(41, Cells(game).Length);
                Assert.True(trail.AttractJuiceLeft <= 0);
                var materials = Game.Get<IDictionary<int, MTV3D65.Material>>(game.Core.Engine, "Materials");
                // Material ids of the laid cells, kept to check at the end that fading the cells
                // also dropped their materials from the engine.
                var cellMaterials = trail.TrailCells.Values.Select(cell => Game.Get<int>(cell, "materialId")).ToArray();

                // Moving on while dry lays nothing and starts the deplete sound; three more frames
                // keep the same sound object, so it is not restarted each frame, and the count
                // stays at 41.
                game.Mouse("Move", MouseButtons.Left, game.PixelOf(50.5f, 25.5f));
                game.Frames(1);
                var deplete = Game.Get<ISound>(trail, "activeDepleteSound");
                Assert.False(deplete.Paused || deplete.Finished);
                game.Frames(3);
                Assert.Same(deplete, Game.Get<ISound>(trail, "activeDepleteSound"));
                Assert.Equal(41, Cells(game).Length);

                // The sound lasts a quarter of a second; the reserve refills one a quarter second.
                Thread.Sleep(300);
                while (trail.AttractJuiceLeft <= 0) game.Frames(1, 0.26);
                game.Frames(1);
                Assert.Null(Game.Get<ISound>(trail, "activeDepleteSound"));
                Assert.Contains(new Vector2(50, 25), Cells(game));

                game.Mouse("Up", MouseButtons.Left, game.PixelOf(50.5f, 25.5f));
                // 40 steps of 0.26, about 10.4 in all, refill both reserves to 30 and fade every
                // cell, removing its component and its material.
                game.Frames(40, 0.26);
                Assert.Equal(30, trail.AttractJuiceLeft);
                Assert.Equal(30, trail.RepelJuiceLeft);
                Assert.Empty(Cells(game));
                Assert.Empty(game.Components.OfType<PlayerTrailCell>());
                // None of the recorded material ids may still be a key of the engine table.
                Assert.DoesNotContain(cellMaterials, materials.ContainsKey);
            }
        }

        [Fact]
        public void SprayLoopFollowsTheKindInPitchAndTheCursorInPanAndStopsOnRelease()
        {
            using (var game = new Game())
            {
                game.StartLevel1();
                var trail = game.Find<PlayerTrail>();
                game.Mouse("Down", MouseButtons.Right, game.PixelOf(24.5f, 10.5f));
                game.Frames(2);

                var spray = Game.Get<ISound>(trail, "activeSpraySound");
                Assert.False(spray.Paused);
                // A repelling spray plays at a speed between 0.875 and 0.925.
                Assert.InRange(spray.PlaybackSpeed, 0.875f, 0.925f);
                // Pan follows the cell's X over 96: 24 / 96 = 0.25, times 0.5 is 0.125, minus 0.25
                // is -0.125, and negated gives 0.125.
                Assert.Equal(-(24 / 96f * 0.5f - 0.25f), spray.Pan, 5);

                game.Mouse("Up", MouseButtons.Right, game.PixelOf(24.5f, 10.5f));
                // One frame after release the loop has finished and the trail no longer holds it.
                game.Frames(1);
                Assert.True(spray.Finished);
                Assert.Null(Game.Get<ISound>(trail, "activeSpraySound"));
            }
        }

        [Fact]
        public void EscapeGoesBackToTheSplash()
        {
            using (var game = new Game())
            {
                game.StartLevel1();
                game.Frames(5);

                // Escape, pressed and released, returns to the splash and clears all ants within
                // one frame.
                game.Key("Down", Keys.Escape);
                game.Key("Up", Keys.Escape);
                game.Frames(1);

                Assert.True(game.Find<IGameStateService>().Flags.Splash);
                Assert.Empty(game.Find<IAntsService>().AntActors);
            }
        }

        [Fact]
        public void ButtonReadsPressedOnItsFirstFrameDownAfterAndAQuickClickIsNotLost()
        {
            using (var game = new Game())
            {
                var mouse = game.Find<IMouseService>();
                game.Mouse("Down", MouseButtons.Right, new Point(5, 6));
                // The first frame with the button down reads Pressed and picks up the pointer
                // position; the next frame reads Down.
                game.Frames(1);
                Assert.Equal(ButtonState.Pressed, mouse.RightButton.State);
                Assert.Equal(new Point(5, 6), mouse.Position);
                game.Frames(1);
                Assert.Equal(ButtonState.Down, mouse.RightButton.State);
                game.Mouse("Up", MouseButtons.Right, new Point(5, 6));
                game.Frames(1);
                Assert.Equal(ButtonState.Up, mouse.RightButton.State);

                // Down and up between two frames: that frame still reads Pressed so the click
                // counts, and the one after reads Up.
                game.Mouse("Down", MouseButtons.Right, new Point(5, 6));
                game.Mouse("Up", MouseButtons.Right, new Point(5, 6));
                game.Frames(1);
                Assert.Equal(ButtonState.Pressed, mouse.RightButton.State);
                game.Frames(1);
                Assert.Equal(ButtonState.Up, mouse.RightButton.State);
            }
        }

        [Fact]
        public void PickOfAPixelHitsTheCellTheCameraDrawsThereAtAnotherWindowSize()
        {
            using (var game = new Game())
            {
                // At 640 by 480 the pick has to follow the camera's fit for this size.
                game.Window.ClientSize = new Size(640, 480);
                game.StartLevel1();
                var at = new Point(217, 301);
                game.Mouse("Down", MouseButtons.Left, at);
                game.Frames(2);

                var cell = Cells(game).Single();
                // Screen corners of the picked cell; the click must lie between them, with the Y
                // bounds swapped because the far corner is drawn higher.
                Point low = game.PixelOf(cell.X, cell.Y), high = game.PixelOf(cell.X + 1, cell.Y + 1);
                Assert.InRange(at.X, low.X, high.X);
                Assert.InRange(at.Y, high.Y, low.Y);
            }
        }

        [Fact]
        public void DragAcrossSeveralCellsMarksTheLineBetweenThem()
        {
            using (var game = new Game())
            {
                game.StartLevel1();
                game.Mouse("Down", MouseButtons.Left, game.PixelOf(20.5f, 20.5f));
                game.Frames(2);
                game.Mouse("Move", MouseButtons.Left, game.PixelOf(18.5f, 14.5f));
                game.Frames(1);

                // From (20, 20) to (18, 14) the line steps once per row over 6 rows while X shifts
                // by 2, so it covers 7 cells, one per Y, and costs 7 of the 30.
                var expected = new[] { new Vector2(18, 14), new Vector2(18, 15), new Vector2(19, 16), new Vector2(19, 17),
                    new Vector2(19, 18), new Vector2(20, 19), new Vector2(20, 20) };
                // Sorting both by Y gives a fixed order, since each row holds one cell.
                Assert.Equal(expected.OrderBy(v => v.Y), Cells(game).OrderBy(v => v.Y));
                Assert.Equal(30 - 7, game.Find<PlayerTrail>().AttractJuiceLeft);
            }
        }

        [Fact]
        public void ReplacedCellCostsNoJuiceAndTakesTheNewKind()
        {
            using (var game = new Game())
            {
                game.StartLevel1();
                var trail = game.Find<PlayerTrail>();
                var at = game.PixelOf(60.5f, 30.5f);
                game.Mouse("Down", MouseButtons.Left, at);
                // Five frames held on one cell cost only 1.
                game.Frames(5);
                Assert.Equal(29, trail.AttractJuiceLeft);

                // Right down on the same cell turns it repelling without charging either reserve,
                // and leaves one cell component, not two.
                game.Mouse("Down", MouseButtons.Right, at);
                game.Frames(2);

                Assert.True(trail.TrailCells[new Vector2(60, 30)].Repels);
                Assert.Equal(new[] { 29, 30 }, new[] { trail.AttractJuiceLeft, trail.RepelJuiceLeft });
                Assert.Single(game.Components.OfType<PlayerTrailCell>());
            }
        }
    }
}
