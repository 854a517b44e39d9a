/*
 * Holds the grid position of the picnic cloth, where ants are saved.
 */
using ComponentFramework.Core;
using SlimDX;

namespace Stimergy
{
    interface IPicnicClothService : IService
    {
        Vector2 Emplacement { get; set; }
    }
}
