/*
 * Checks the component framework on a live core with a Recorder component that appends one line
 * per call it receives to a shared list, plus Update and Draw callbacks through which a test loads
 * or unloads components mid-frame. Each test loads its recorders, clears the log to drop the
 * Initialize lines, runs frames and compares the log with the exact call order it expects.
 */
using System;
using System.Collections.Generic;
using ComponentFramework.Core;
using SlimDX;
using Xunit;

namespace Stimergy.Tests
{
    public class FrameworkTests
    {
        class Recorder : Component
        {
            readonly string name;
            readonly List<string> log;
            /// <summary>
            /// Empty delegates let Update and Draw call these without a null check until a test
            /// swaps in an action.
            /// </summary>
            public Action OnUpdate = delegate { };
            public Action OnDraw = delegate { };

            public Recorder(ICore core, string name, int order, List<string> log) : base(core)
            {
                this.name = name;
                this.log = log;
                Order = order;
            }

            /// <summary>
            /// Pairs the new Order with OnOrderChanged; the ordering test expects the very next
            /// frame to follow the new value.
            /// </summary>
            public void MoveTo(int order)
            {
                Order = order;
                OnOrderChanged();
            }

            public override void Initialize() { log.Add(name + ".Initialize"); }
            public override void Update(TimeSpan elapsedTime) { log.Add(name + ".Update"); OnUpdate(); }
            public override void Draw() { log.Add(name + ".Draw"); OnDraw(); }
            public override void PostDraw() { log.Add(name + ".PostDraw"); }
            protected override void DisposeInternal() { log.Add(name + ".Dispose"); }
        }

        [Fact]
        public void LoadedComponentGetsItsPrivateServicesAndIsInitializedAtOnce()
        {
            // The ant gets the game's own Ants and PlayerTrail instances, and LoadComponent has
            // already run its Initialize: the spawn cell (3, 4) has a trail, loaded with its mesh
            // set.
            using (var game = new Game())
            {
                var ant = new Ant(game.Core) { Emplacement = new Vector2(3, 4) };
                game.Core.LoadComponent(ant);

                Assert.Same(game.Find<Ants>(), Game.Get<IAntsService>(ant, "Ants"));
                Assert.Same(game.Find<PlayerTrail>(), Game.Get<IPlayerTrailService>(ant, "PlayerTrail"));
                // Initialize has marked the spawn cell with a trail, itself loaded at once.
                var trail = game.Find<Ants>().TrailCells[new Vector2(3, 4)];
                Assert.Contains(trail, game.Components);
                Assert.NotNull(Game.Get<object>(trail, "mesh"));
            }
        }

        [Fact]
        public void PassesRunInAscendingOrderAndFollowAChangedOrder()
        {
            using (var game = new Game())
            {
                var log = new List<string>();
                var late = new Recorder(game.Core, "late", 20, log);
                var early = new Recorder(game.Core, "early", 15, log);
                game.Core.LoadComponent(late);
                game.Core.LoadComponent(early);
                log.Clear();

                game.Frames(1);
                // late was loaded first, yet early (15) precedes late (20); each pass ends for
                // every component before the next pass starts.
                Assert.Equal(new[] { "early.Update", "late.Update", "early.Draw", "late.Draw", "early.PostDraw", "late.PostDraw" }, log);

                early.MoveTo(25);
                log.Clear();
                game.Frames(1);
                // After the move, late (20) comes before early (25).
                Assert.Equal(new[] { "late.Update", "early.Update" }, log.GetRange(0, 2));
            }
        }

        [Fact]
        public void ComponentUnloadedDuringAPassGetsNoFurtherCallAndIsDisposed()
        {
            using (var game = new Game())
            {
                var log = new List<string>();
                var first = new Recorder(game.Core, "first", 15, log);
                var second = new Recorder(game.Core, "second", 16, log);
                game.Core.LoadComponent(first);
                game.Core.LoadComponent(second);
                first.OnUpdate = () => game.Core.UnloadComponent(second);
                first.OnDraw = () => game.Core.UnloadComponent(first);
                log.Clear();

                game.Frames(2);

                // second is disposed before it is updated, first is disposed straight after its
                // Draw with no PostDraw, and the second frame adds nothing.
                Assert.Equal(new[] { "first.Update", "second.Dispose", "first.Draw", "first.Dispose" }, log);
                Assert.DoesNotContain(first, game.Components);
            }
        }

        [Fact]
        public void ComponentLoadedDuringAFrameIsInitializedAtOnceAndDrawnInIt()
        {
            using (var game = new Game())
            {
                var log = new List<string>();
                var loader = new Recorder(game.Core, "loader", 15, log);
                var loaded = new Recorder(game.Core, "loaded", 16, log);
                game.Core.LoadComponent(loader);
                // The callback clears itself so loaded is loaded once; the marker shows Initialize
                // finished before LoadComponent returned.
                loader.OnUpdate = () => { game.Core.LoadComponent(loaded); log.Add("loader.Loaded"); loader.OnUpdate = delegate { }; };
                log.Clear();

                game.Frames(1);

                // loaded gets no Update in the frame it joined but is drawn in that frame, after
                // loader.
                Assert.Equal(new[] { "loader.Update", "loaded.Initialize", "loader.Loaded", "loader.Draw", "loaded.Draw" }, log.GetRange(0, 5));
            }
        }
    }
}
