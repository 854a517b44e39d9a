/*
 * Each test builds a board by hand, putting ants, player scents and blocking trails straight into
 * the services' collections as well as loading them, then runs one frame and checks where the ant
 * ended up and which counters and sounds changed. The board wraps at 96 by 50 cells, as the wrap
 * and clamp tests show.
 */
using System.Linq;
using ComponentFramework.Components;
using SlimDX;
using Xunit;

namespace Stimergy.Tests
{
    /// <summary>
    /// Insects placed as Ants.Spawn places them, on the splash screen's empty board unless a level
    /// is named, and moved one step by a frame of 0.3 s.
    /// </summary>
    public class InsectTests
    {
        /// <summary>
        /// The ant is put in AntActors as well as loaded; the cloth test later expects it to leave
        /// both on its own.
        /// </summary>
        static Ant PlaceAnt(Game game, Vector2 at)
        {
            var ant = new Ant(game.Core) { Emplacement = at, MovingTime = 100, StopTime = 0 };
            game.Core.LoadComponent(ant);
            game.Find<IAntsService>().AntActors.Add(ant);
            return ant;
        }

        /// <summary>
        /// The scent is registered in PlayerTrail.TrailCells under its cell before it is loaded;
        /// age is in seconds, so a higher value is an older scent.
        /// </summary>
        static void Scent(Game game, Vector2 at, bool repels, double age = 0)
        {
            var cell = new PlayerTrailCell(game.Core) { Emplacement = at, Repels = repels, Age = System.TimeSpan.FromSeconds(age) };
            game.Find<IPlayerTrailService>().TrailCells.Add(at, cell);
            game.Core.LoadComponent(cell);
        }

        /// <summary>
        /// Blocks the eight neighbours of at with ant trails, leaving free open; passing at as free
        /// blocks all eight. The centre is skipped because the ant's Initialize already put a trail
        /// on its spawn cell.
        /// </summary>
        static void BlockAround(Game game, Vector2 at, Vector2 free)
        {
            var trails = game.Find<IAntsService>().TrailCells;
            for (int x = -1; x <= 1; x++)
                for (int y = -1; y <= 1; y++)
                {
                    var cell = at + new Vector2(x, y);
                    if (cell == at || cell == free) continue;
                    var trail = new AntTrail(game.Core) { Emplacement = cell };
                    trails.Add(cell, trail);
                    game.Core.LoadComponent(trail);
                }
        }

        /// <summary>
        /// Tests read this before and after a frame and check the difference, so plays from earlier
        /// steps do not matter.
        /// </summary>
        static int Plays(Game game, string sound)
        {
            return Game.Get<int>(game.Find<ISoundPlayerService>().Load(sound), "Plays");
        }

        [Fact]
        public void WanderingAntStepsOneCellOffFreshTrailsAndWrapsAroundTheEdge()
        {
            using (var game = new Game())
            {
                game.Frames(1);
                var ant = PlaceAnt(game, new Vector2(95, 49));
                // Only (96, 50), one cell past both the right and the bottom edge, is open.
                BlockAround(game, ant.Emplacement, new Vector2(96, 50));

                game.Frames(1, 0.3);

                // (96, 50) wraps to (0, 0): 96 − 96 in x and 50 − 50 in y; the cell left behind
                // keeps a trail.
                Assert.Equal(new Vector2(0, 0), ant.Emplacement);
                Assert.True(game.Find<IAntsService>().TrailCells.ContainsKey(new Vector2(95, 49)));
                Assert.NotNull(Ant.ActiveWalkSound);
                Assert.InRange(Ant.ActiveWalkSound.PlaybackSpeed, 0.9f, 1.1f);
            }
        }

        [Fact]
        public void AntBlockedOnEverySideStaysPut()
        {
            using (var game = new Game())
            {
                game.Frames(1);
                var ant = PlaceAnt(game, new Vector2(40, 20));
                BlockAround(game, ant.Emplacement, ant.Emplacement);

                game.Frames(1, 0.3);

                Assert.Equal(new Vector2(40, 20), ant.Emplacement);
            }
        }

        [Fact]
        public void AntStepsTowardTheFreshestAttractingScentAndIsSurprised()
        {
            using (var game = new Game())
            {
                game.Frames(1);
                var ant = PlaceAnt(game, new Vector2(50, 25));
                Scent(game, new Vector2(46, 25), false, 1);
                // (46, 25) is four cells away and a second old; (53, 27) is fresh.
                Scent(game, new Vector2(53, 27), false);
                int surprised = Plays(game, "AntSurprise.wav");

                game.Frames(1, 0.3);

                // One cell along each axis toward (53, 27): from (50, 25) the ant lands on (51,
                // 26).
                Assert.Equal(new Vector2(51, 26), ant.Emplacement);
                Assert.Equal(surprised + 1, Plays(game, "AntSurprise.wav"));
            }
        }

        [Fact]
        public void AntStepsAwayFromRepellingScentAndIsDisappointed()
        {
            using (var game = new Game())
            {
                game.Frames(1);
                var ant = PlaceAnt(game, new Vector2(50, 25));
                Scent(game, new Vector2(52, 25), true);
                int disappointed = Plays(game, "AntDisappointed.wav");

                game.Frames(1, 0.3);

                // The scent lies two cells east, so the step is one cell west, to (49, 25).
                Assert.Equal(new Vector2(49, 25), ant.Emplacement);
                Assert.Equal(disappointed + 1, Plays(game, "AntDisappointed.wav"));
            }
        }

        [Fact]
        public void AntReachingTheClothIsSavedCountedAndUnloadedAfterItsEffect()
        {
            using (var game = new Game())
            {
                game.StartLevel1();
                var cloth = game.Find<IPicnicClothService>().Emplacement;
                var ant = PlaceAnt(game, cloth + new Vector2(3, 0));
                Scent(game, cloth, false);
                int wins = Plays(game, "AntOnBlanket_sine.wav");

                game.Frames(1, 0.3);

                // After one frame the ant stands on the cloth, three cells from its start, and its
                // Order has become 5.
                Assert.Equal(cloth, ant.Emplacement);
                Assert.Equal(1, game.Find<IGameStateService>().SavedAnts);
                Assert.Equal(wins + 1, Plays(game, "AntOnBlanket_sine.wav"));
                Assert.Equal(5, ant.Order);
                // Eleven frames of 0.1 s, 1.1 s in all, are enough for the ant to leave AntActors
                // and the component list.
                game.Frames(11, 0.1);
                Assert.DoesNotContain(ant, game.Find<IAntsService>().AntActors);
                Assert.DoesNotContain(ant, game.Components);
            }
        }

        [Fact]
        public void AntNearAPitIsEatenAndCounted()
        {
            using (var game = new Game())
            {
                game.Frames(1);
                var gameState = game.Find<IGameStateService>();
                // Two Advance calls reach a state with exactly one ant lion; Single throws if
                // there are none or several.
                gameState.Advance();
                gameState.Advance();
                var pit = game.Find<IAntLionsService>().AntLionActors.Single().Emplacement;
                var ant = PlaceAnt(game, pit + new Vector2(3, 0));
                Scent(game, pit, false);
                int deaths = Plays(game, "Death.wav");

                game.Frames(1, 0.3);

                // As at the cloth, the ant ends on the pit itself and its Order becomes 5.
                Assert.Equal(pit, ant.Emplacement);
                Assert.Equal(1, gameState.KilledAnts);
                Assert.Equal(deaths + 1, Plays(game, "Death.wav"));
                Assert.Equal(5, ant.Order);
            }
        }

        [Fact]
        public void ClampEmplacementWrapsUpToTwiceTheLevelSizeOutside()
        {
            using (var game = new Game())
            {
                var ant = PlaceAnt(game, new Vector2(-1, 50));
                ant.ClampEmplacement();
                // x −1 becomes −1 + 96 = 95 and y 50 becomes 50 − 50 = 0.
                Assert.Equal(new Vector2(95, 0), ant.Emplacement);

                ant.Emplacement = new Vector2(-150, 120);
                ant.ClampEmplacement();
                // Twice the size: −150 + 2 · 96 = 42 and 120 − 2 · 50 = 20.
                Assert.Equal(new Vector2(42, 20), ant.Emplacement);
            }
        }
    }
}
