/*
 * Keeps the ant population for each level. On every game restart it unloads all ants and trail
 * cells, then spawns the level's starting count. While the level's AntsSpawn flag is set, it adds
 * one more ant every 5 to 10 seconds. Each spawn position comes either from a ring around the
 * picnic cloth or from a random cell kept away from the ant lions, and both are read from other
 * services.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ComponentFramework.Core;
using SlimDX;
using ComponentFramework.Tools;

namespace Stimergy
{
    [AutoLoad]
    class Ants : Component, IAntsService
    {
        public List<Ant> AntActors { get; private set; }
        public Dictionary<Vector2, AntTrail> TrailCells { get; private set; }

        static readonly TimeSpan MinSpawnDelay = TimeSpan.FromSeconds(5.0);
        static readonly TimeSpan SpawnDelayVariation = TimeSpan.FromSeconds(5.0);

        [ServiceDependency]
        IGameStateService GameState { get; set; }
        [ServiceDependency]
        IPicnicClothService PicnicCloth { get; set; }
        [ServiceDependency]
        IAntLionsService AntLions { get; set; }
        /// <summary>
        /// Counts down to the next timed spawn. It starts at zero, so the first Update with
        /// spawning enabled adds an ant at once.
        /// </summary>
        TimeSpan nextSpawn;

        public Ants(ICore core)
            : base(core)
        {
            AntActors = new List<Ant>();
            TrailCells = new Dictionary<Vector2, AntTrail>();
            Order = -1;
        }

        public override void Initialize()
        {
            GameState.Restarted += Restart;
        }

        private void Spawn()
        {
            Vector2 emplacement;
            if (GameState.Flags.SpawnNearPicnic)
            {
                // Picks a point on a circle of radius 10 around the cloth, rounded to a whole
                // cell.
                float angle = RandomHelper.Between(0, (float)(Math.PI * 2));
                emplacement = MathHelper.Round(PicnicCloth.Emplacement +
                    new Vector2((float)Math.Sin(angle), (float)Math.Cos(angle)) * 10);
            }
            else
            {
                do
                {
                    emplacement = new Vector2(RandomHelper.Random.Next(0, (int)GameState.LevelSize.X),
                        RandomHelper.Random.Next(0, (int)GameState.LevelSize.Y));

                    // Holds, for each axis, the smallest offset to any ant lion. With no lions it
                    // stays at MaxValue, so the first draw is kept. A cell is accepted when, on at
                    // least one axis, it is more than 4 cells from every lion.
                    Vector2 closest = new Vector2(float.MaxValue);
                    foreach (var antLion in AntLions.AntLionActors)
                    {
                        closest = Vector2.Minimize(MathHelper.Abs(emplacement - antLion.Emplacement), closest);
                    }

                    if (Math.Max(closest.X, closest.Y) > 4) break;
                }
                while (true);
            }

            // Random.Next excludes its upper bound, so MovingTime is 1 to 3 and StopTime is 0 to
            // 7.
            Ant ant = new Ant(Core)
            {
                Emplacement = emplacement,
                MovingTime = RandomHelper.Random.Next(1, 4),
                StopTime = RandomHelper.Random.Next(0, 8)
            };
            Core.LoadComponent(ant);
            AntActors.Add(ant);
            ant.ClampEmplacement();
        }

        public override void Update(TimeSpan elapsedTime)
        {
            if (GameState.Flags.AntsSpawn)
            {
                nextSpawn -= elapsedTime;
                if (nextSpawn.Ticks <= 0)
                {
                    Spawn();
                    // The next delay is 5 seconds plus a random 0 to 5 seconds, so spawns come
                    // every 5 to 10 seconds.
                    nextSpawn = TimeSpan.FromTicks(MinSpawnDelay.Ticks +
                        (long)RandomHelper.Between(0, SpawnDelayVariation.Ticks));
                }
            }

            Ant.ActiveWalkSound = null;
        }

        private void Restart()
        {
            foreach (Ant ant in AntActors) Core.UnloadComponent(ant);
            AntActors.Clear();
            foreach (AntTrail trail in TrailCells.Values) Core.UnloadComponent(trail);
            TrailCells.Clear();
            for (int i = 0; i < GameState.Flags.AntCount; i++) Spawn();
        }
    }
}
