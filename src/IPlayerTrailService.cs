/*
 * Exposes player trail cells by grid position; ants scan them to follow or flee.
 */
using System.Collections.Generic;
using ComponentFramework.Core;
using SlimDX;

namespace Stimergy
{
    internal interface IPlayerTrailService : IService
    {
        Dictionary<Vector2, PlayerTrailCell> TrailCells { get; set; }
    }
}
