/*
 * Draws one fading pheromone tile laid by the player. It starts white and within a quarter second
 * shifts to orange for repulsion or green for attraction. It fades out over five seconds, then
 * removes itself from the player trail's cell map by its Emplacement and unloads.
 */
using System;
using System.Collections.Generic;
using ComponentFramework.Core;
using ComponentFramework.Structures;
using ComponentFramework.Tools;
using MTV3D65;
using SlimDX;

namespace Stimergy
{
    class PlayerTrailCell : Component
    {
        TVMesh mesh;
        int materialId;

        [ServiceDependency]
        IPlayerTrailService PlayerTrail { get; set; }
        static readonly Color4 SpawnColor = new Color4(1.0f, 1.0f, 1.0f);
        static readonly Color4 RepelColor = new Color4(232 / 255f, 106 / 255f, 5 / 255f);
        static readonly Color4 AttractColor = new Color4(75 / 255f, 247 / 255f, 30 / 255f);
        static readonly TimeSpan GlowTime = TimeSpan.FromSeconds(0.25);
        public static readonly TimeSpan LifeTime = TimeSpan.FromSeconds(5);

        public PlayerTrailCell(ICore core)
            : base(core)
        {
            Order = 2;
        }

        public Vector2 Emplacement { get; set; }
        public TimeSpan Age { get; set; }
        public bool Repels { get; set; }

        /// <summary>
        /// Emplacement must be set before loading, because the mesh is built at that position here
        /// and never moved.
        /// </summary>
        public override void Initialize()
        {
            materialId = MaterialFactory.CreateMaterial();
            MaterialFactory.SetEmissive(materialId, SpawnColor.Red, SpawnColor.Green, SpawnColor.Blue, 1);
            MaterialFactory.SetAmbient(materialId, 0, 0, 0, 1);
            MaterialFactory.SetDiffuse(materialId, 0, 0, 0, 1);
            MaterialFactory.SetOpacity(materialId, 1);
            mesh = Scene.CreateMeshBuilder();
            float size = RandomHelper.Between(0.85f, 0.95f);
            mesh.AddWall(-1, Emplacement.X, 0, Emplacement.X + size, 0, size, Emplacement.Y);
            mesh.SetBlendingMode(CONST_TV_BLENDINGMODE.TV_BLEND_ALPHA);
            mesh.SetAlphaTest(false);
            mesh.SetMaterial(materialId);
            mesh.SetLightingMode(CONST_TV_LIGHTINGMODE.TV_LIGHTING_NORMAL);
        }

        /// <summary>
        /// Releases the mesh and this cell's own material.
        /// </summary>
        protected override void DisposeInternal()
        {
            mesh.Destroy();
            MaterialFactory.DeleteMaterial(materialId);
        }

        public override void Update(TimeSpan elapsedTime)
        {
            Age += elapsedTime;

            // A quartic ease-in keeps the tile close to opaque for most of its life and drops it
            // steeply near the end.
            float opacity = 1 - Easing.EaseIn(Age.Ticks / (float)LifeTime.Ticks, EasingType.Quartic);
            MaterialFactory.SetOpacity(materialId, opacity);

            // The colour is only updated during the first 0.25 s; after that it stays at the final
            // repel or attract colour.
            if (Age < GlowTime)
            {
                var glowFactor = Easing.EaseOut(MathHelper.Saturate(Age.Ticks / (float)GlowTime.Ticks), EasingType.Quartic);
                var color = Color4.Lerp(SpawnColor, Repels ? RepelColor : AttractColor, glowFactor);
                MaterialFactory.SetEmissive(materialId, color.Red, color.Green, color.Blue, 1);
            }

            // The map entry is removed before unloading so that the map no longer points at this
            // cell.
            if (Age > LifeTime)
            {
                PlayerTrail.TrailCells.Remove(Emplacement);
                Core.UnloadComponent(this);
            }
        }

        public override void Draw()
        {
            mesh.Render();
        }
    }
}
