/*
 * Exposes the ant lions that Ant.Move checks when deciding kills.
 */
using System.Collections.Generic;
using ComponentFramework.Core;

namespace Stimergy
{
    interface IAntLionsService : IService
    {
        List<AntLion> AntLionActors { get; }
    }
}
