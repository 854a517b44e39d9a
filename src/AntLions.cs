using System;
using System.Collections.Generic;
using System.Linq;
using ComponentFramework.Core;
using SlimDX;
using MTV3D65;

using ComponentFramework.Tools;

namespace Stimergy {
    /// <summary>
    /// Order -2 lets this component load and update ahead of components with a higher order.
    /// </summary>
    [AutoLoad]
    class AntLions : Component, IAntLionsService {
        [ServiceDependency]
        IGameStateService GameState { get; set; }

        [ServiceDependency]
        IPicnicClothService PicnicCloth { get; set; }

        public List<AntLion> AntLionActors { get; private set; }

        public AntLions(ICore core)
            : base(core) {
            this.AntLionActors = new List<AntLion>();
            this.Order = -2;
        }

        public override void Initialize() {
            this.GameState.Restarted += Restart;
        }

        /// <summary>
        /// Places one pit at random, 4 or more cells inside each edge, and retries until it is
        /// clear of the other pits and the cloth.
        /// </summary>
        void Spawn() {
            float minimum;
            Vector2 position;
            do {
                position = new Vector2(RandomHelper.Random.Next(4, (int)this.GameState.LevelSize.X - 4),
                    RandomHelper.Random.Next(4, (int)this.GameState.LevelSize.Y - 4));
                // The smallest gap to any pit so far, each gap being the larger of its X and Y
                // distances. It starts at MaxValue so that the first pit always passes the check
                // against the others.
                minimum = float.MaxValue;
                foreach (var actor in this.AntLionActors) {
                    var gap = MathHelper.Abs(position - actor.Emplacement);
                    minimum = Math.Min(Math.Max(gap.X, gap.Y), minimum);
                }
                // A spot is rejected only when it is within 8 cells on both X and Y of one pit or
                // of the cloth. If the level has no free spot, this loop never ends.
                var clothGap = MathHelper.Abs(position - this.PicnicCloth.Emplacement);
                minimum = Math.Min(Math.Max(clothGap.X, clothGap.Y), minimum);
            } while (minimum <= 8);

            var antLion = new AntLion(this.Core) { Emplacement = position };
            this.Core.LoadComponent(antLion);
            this.AntLionActors.Add(antLion);
        }

        /// <summary>
        /// Unloads the old pits before clearing the list, so none stays loaded after losing its
        /// reference.
        /// </summary>
        void Restart() {
            foreach (var antLion in this.AntLionActors) {
                this.Core.UnloadComponent(antLion);
            }
            this.AntLionActors.Clear();
            for (int i = 0; i < GameState.Flags.AntLionCount; ++i) {
                this.Spawn();
            }
        }
    }
}
