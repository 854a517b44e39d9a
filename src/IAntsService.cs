/*
 * Shares the live ant list and the ant trail cells, keyed by grid position.
 */
using System.Collections.Generic;
using ComponentFramework.Core;
using SlimDX;

namespace Stimergy
{
    internal interface IAntsService : IService
    {
        List<Ant> AntActors { get; }
        Dictionary<Vector2, AntTrail> TrailCells { get; }
    }
}
