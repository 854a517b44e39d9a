/*
 * Drives a Game through whole levels by forcing win or loss conditions on the game state service
 * and stepping frames. It then checks what each level sets up: pit and ant counts, the Duration,
 * the no-picnic and spawning flags, the timer bar, and the restart that follows a loss. Other
 * tests place a pit among crowded pits, check that the camera frames the level corners (0,0) and
 * (96,50) at two window shapes, that cloth and pit materials pulse, and that the glow shader gets
 * the weights GaussianKernel builds.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using ComponentFramework.Tools;
using MTV3D65;
using SlimDX;
using Xunit;

namespace Stimergy.Tests
{
    public class LevelTests
    {
        /// <summary>
        /// Sets the win condition on the game state, then steps one frame with 1.1 as its step so
        /// the state can act on it before the assertions that follow look at the next level.
        /// </summary>
        static void Win(Game game, Action condition)
        {
            condition();
            game.Frames(1, 1.1);
        }

        [Fact]
        public void LevelsAreWonInOrderUpToTheEndScreenWithATimerBarOnTimedLevels()
        {
            using (var game = new Game())
            {
                var gameState = game.Find<IGameStateService>();
                var ants = game.Find<IAntsService>();
                var pits = game.Find<IAntLionsService>();
                game.StartLevel1();
                // Probe point for the timer bar, a quarter of the way across and 5 pixels above
                // the bottom edge; a 1024 by 576 window gives (256, 571).
                var bar = new Point(game.Window.ClientSize.Width / 4, game.Window.ClientSize.Height - 5);
                var background = Color.FromArgb(4, 10, 25);
                // Level 1 is untimed, so nothing is drawn over the probe point.
                Assert.Equal(background, game.Pixel(bar));

                Win(game, () => gameState.SavedAnts = 5);
                Assert.Equal(new[] { 1, 60 }, new[] { pits.AntLionActors.Count, (int)gameState.Flags.Duration });
                Assert.True(ants.AntActors.Count > 50);
                // After 30 of the 60, the bar still covers the quarter-width point but not the
                // point three times further across, at three quarters of the width.
                game.Frames(1, 30);
                Assert.NotEqual(background, game.Pixel(bar));
                Assert.Equal(background, game.Pixel(new Point(bar.X * 3, bar.Y)));

                // Saving 15 ants wins the second level; the third has no picnic, 5 pits, exactly
                // 50 ants and 45 as its Duration.
                Win(game, () => gameState.SavedAnts = 15);
                Assert.True(gameState.Flags.NoPicnic);
                Assert.Equal(new[] { 5, 50, 45 }, new[] { pits.AntLionActors.Count, ants.AntActors.Count, (int)gameState.Flags.Duration });

                // One step of 46 overruns the 45 of the no-picnic level, and the test expects the
                // next level, with a single pit and ants that keep spawning, rather than a
                // restart.
                game.Frames(1, 46);
                Assert.Equal(1, pits.AntLionActors.Count);
                Assert.True(gameState.Flags.AntsSpawn);

                // This level is won by killing 30 ants instead of saving them; the level it leads
                // to has no Duration (-1) and its level number reads 5.
                Win(game, () => gameState.KilledAnts = 30);
                Assert.Equal(-1, gameState.Flags.Duration);
                Assert.Equal(10, Game.Get<int>(gameState, "levelNumber") * 2);

                // Advancing from level 5 keeps the number at 5 and leaves no ants: the end screen.
                gameState.Advance();
                game.Frames(1);
                Assert.Equal(5, Game.Get<int>(gameState, "levelNumber"));
                Assert.Empty(ants.AntActors);
            }
        }

        [Fact]
        public void LostLevelsRestartWithNewClothPitsAndAntsAndNoTrails()
        {
            using (var game = new Game())
            {
                var gameState = game.Find<IGameStateService>();
                var ants = game.Find<IAntsService>();
                var pits = game.Find<IAntLionsService>();
                // One frame with the splash up, then two Advance calls reach the level whose
                // Duration is 60.
                game.Frames(1);
                gameState.Advance();
                gameState.Advance();

                // Letting 61 pass on a level of 60 loses it: Duration stays 60 and sinceChanged is
                // back to zero, so the same level was reloaded instead of moving on.
                game.Frames(1, 61);
                Assert.Equal(60, gameState.Flags.Duration);
                Assert.Equal(TimeSpan.Zero, Game.Get<TimeSpan>(gameState, "sinceChanged"));

                // On the no-picnic level a scent cell is added by hand to both the player trail
                // and the core, then a single killed ant loses the level.
                gameState.Advance();
                game.Frames(3, 0.26);
                // Copies taken before the loss, so the checks below can show every ant and pit was
                // replaced rather than reused.
                var oldAnts = ants.AntActors.ToList();
                var oldPits = pits.AntLionActors.ToList();
                var scent = new PlayerTrailCell(game.Core) { Emplacement = new SlimDX.Vector2(1, 1) };
                game.Find<PlayerTrail>().TrailCells.Add(scent.Emplacement, scent);
                game.Core.LoadComponent(scent);
                gameState.KilledAnts = 1;
                game.Frames(1, 0.05);
                game.Frames(1, 1);

                // After the restart the level keeps its 45, the kill count is cleared, 50 fresh
                // ants and new pits share nothing with the old lists, the hand-added scent is gone
                // from the trail and the components, and the AntTrail component count matches the
                // ants' trail cells.
                Assert.Equal(45, gameState.Flags.Duration);
                Assert.Equal(0, gameState.KilledAnts);
                Assert.Equal(50, ants.AntActors.Count);
                Assert.Empty(ants.AntActors.Intersect(oldAnts));
                Assert.Empty(pits.AntLionActors.Intersect(oldPits));
                Assert.Empty(game.Find<PlayerTrail>().TrailCells);
                Assert.DoesNotContain(scent, game.Components);
                Assert.Equal(ants.TrailCells.Count, game.Components.OfType<AntTrail>().Count());

                // On the next level a 46 step leaves one pit, and sinceChanged at zero shows the
                // level was reloaded during that step.
                gameState.Advance();
                game.Frames(1, 46);
                Assert.Equal(1, pits.AntLionActors.Count);
                Assert.Equal(TimeSpan.Zero, Game.Get<TimeSpan>(gameState, "sinceChanged"));
            }
        }

        [Fact]
        public void PitIsPlacedBesidePitsThatAreCloseOnOneAxisEach()
        {
            using (var game = new Game())
            {
                var pits = game.Find<AntLions>();
                // Every spot is within 8 cells of one of these pits on X and of another on Y, yet
                // most spots are far from each single pit.
                foreach (var at in new[] { new Vector2(12, 12), new Vector2(29, 29), new Vector2(46, 42), new Vector2(63, 12), new Vector2(80, 29), new Vector2(91, 42) })
                    pits.AntLionActors.Add(new AntLion(game.Core) { Emplacement = at });
                // Spawn is private, so it is found by reflection and run on a task; the 10-second
                // wait makes a placement search that never finishes fail the test instead of
                // hanging it.
                var spawn = Task.Run(() => typeof(AntLions).GetMethod("Spawn", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(pits, null));

                Assert.True(spawn.Wait(TimeSpan.FromSeconds(10)));
                // The new pit is last in the list; Take(6) checks only the six placed above, each
                // needing the larger of its X and Y gaps to exceed 8, so a pit at (12,12) and one
                // placed at (30,20) differ by 18 on X and pass.
                var placed = pits.AntLionActors.Last().Emplacement;
                Assert.All(pits.AntLionActors.Take(6), pit => Assert.True(Math.Max(Math.Abs(pit.Emplacement.X - placed.X), Math.Abs(pit.Emplacement.Y - placed.Y)) > 8));
            }
        }

        [Fact]
        public void CameraFramesTheWholeLevelAtEitherAspect()
        {
            using (var game = new Game())
            {
                // A 16:9 and a 4:3 client size, so the camera has to refit to each aspect.
                foreach (var size in new[] { new Size(1024, 576), new Size(640, 480) })
                {
                    game.Window.ClientSize = size;
                    game.Frames(1);
                    // The level corners must land within 3% of the left and right edges, at most
                    // 30.72 pixels in at 1024 wide; the far corner sits higher on screen because
                    // pixel Y grows downward.
                    Point low = game.PixelOf(0, 0), high = game.PixelOf(96, 50);
                    Assert.InRange(low.X, 0, size.Width * 0.03);
                    Assert.InRange(high.X, size.Width * 0.97, size.Width);
                    Assert.InRange(high.Y, 0, low.Y);
                    Assert.InRange(low.Y, 0, size.Height);
                }
            }
        }

        [Fact]
        public void ClothAndPitsPulse()
        {
            using (var game = new Game())
            {
                game.StartLevel1();
                game.Find<IGameStateService>().Advance();
                // The engine's private Materials table, keyed by material id; the cloth and the
                // first pit keep their ids in fields read here by name.
                var materials = Game.Get<IDictionary<int, Material>>(game.Core.Engine, "Materials");
                var cloth = materials[Game.Get<int>(game.Find<PicnicCloth>(), "redMat")];
                var pit = game.Find<IAntLionsService>().AntLionActors[0];
                // A function, so each call reads the four ring greens afresh; comparing two calls
                // 0.1 apart shows the rings changed colour.
                Func<float[]> rings = () => new[] { "frame1Mat", "frame2Mat", "frame3Mat", "frame4Mat" }
                    .Select(ring => materials[Game.Get<int>(pit, ring)].Green).ToArray();

                game.Frames(1, 0.1);
                float opacity = cloth.Opacity;
                var colours = rings();
                game.Frames(1, 0.1);

                Assert.NotEqual(opacity, cloth.Opacity);
                Assert.NotEqual(colours, rings());
            }
        }

        [Fact]
        public void GlowCompilesTheBlurWithTheKernelsWeightsAndRunsBothPassesEachFrame()
        {
            using (var game = new Game())
            {
                // Three frames, so each blur pass should have drawn three times by the last
                // assertion.
                game.Frames(3);

                var shader = Game.Get<TVShader>(game.Find<PostProcess>(), "blurShader");
                float[] weights, offsets;
                // The expected values come from the same kernel call: 17 taps give 5 weights, the
                // centre one and four paired ones that fill the two vectors.
                GaussianKernel.GetFastWeights(17, GaussianKernel.RecommendedStandardDeviation(17), out weights, out offsets);
                Assert.Equal("17", shader.Defines["TAPS"]);
                Assert.Equal(weights[0], shader.Parameters["centerTapWeight"]);
                Assert.Equal(new TV_4DVECTOR(weights[1], weights[2], weights[3], weights[4]), shader.Parameters["tapWeights"]);
                Assert.Equal(new TV_4DVECTOR(offsets[1], offsets[2], offsets[3], offsets[4]), shader.Parameters["tapOffsets"]);
                // One texel of the 1024 by 576 target.
                Assert.Equal(new TV_2DVECTOR(1 / 1024f, 1 / 576f), shader.Parameters["TexelSize"]);
                // Every parameter name and the TAPS define must appear in the shader source, so
                // none is set without being used there.
                foreach (var name in shader.Parameters.Keys.Concat(new[] { "TAPS" }))
                    Assert.Contains(name, shader.Source);
                Assert.Equal(new[] { 3, 3 }, shader.PassDraws);
            }
        }

        [Fact]
        public void GaussianKernelWeightsSumToOneWithOffsetsBetweenTheirTwoTaps()
        {
            foreach (var taps in new[] { 5, 9, 13, 17 })
            {
                float[] weights, offsets;
                GaussianKernel.GetFastWeights(taps, GaussianKernel.RecommendedStandardDeviation(taps), out weights, out offsets);

                // Each weight after the first stands for two taps, so 17 taps give (17 - 1) / 4 +
                // 1 = 5 weights and 5 taps give 2.
                Assert.Equal((taps - 1) / 4 + 1, weights.Length);
                Assert.Equal(0, offsets[0]);
                // The centre weight counts once and each other weight twice, once per side, and
                // together they must reach 1 to 5 decimals.
                Assert.Equal(1, weights[0] + 2 * weights.Skip(1).Sum(), 5);
                // Weight i merges the taps at distances 2i - 1 and 2i, so its offset lies between
                // them: for i = 2 it must fall in [3, 4].
                for (int i = 1; i < weights.Length; i++)
                    Assert.InRange(offsets[i], 2 * i - 1, 2 * i);
            }
        }
    }
}
