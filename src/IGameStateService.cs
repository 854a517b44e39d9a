/*
 * Shares level size, per-level flags and counts of saved and killed ants, which Ant updates when
 * an ant ends.
 */
using System;
using ComponentFramework.Core;
using SlimDX;

namespace Stimergy
{
    internal interface IGameStateService : IService
    {
        event Action Restarted;

        Vector2 LevelSize { get; set; }

        LevelFlags Flags { get; set; }

        int SavedAnts { get; set; }

        int KilledAnts { get; set; }

        void Advance();
    }

    struct LevelFlags
    {
        public bool Splash;

        public bool AntsSpawn;
        /// <summary>
        /// When true, Ant.Move skips the picnic win check.
        /// </summary>
        public bool NoPicnic;

        public int AntLionCount;
        public int AntCount;

        public float Duration;

        public bool SpawnNearPicnic;

        public Func<bool> WinCondition;
        public Func<bool> FailCondition;
    }
}
