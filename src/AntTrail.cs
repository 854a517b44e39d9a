/*
 * Shows one cell an ant has walked on and ages it over time. Update adds the elapsed time to Age
 * and fades opacity linearly to zero over two seconds. During the first 0.125 s it also shifts the
 * colour from white to the trail colour. Once Age passes two seconds the cell removes its entry
 * from the shared trail table and unloads itself, though Ant.MarkTrail may replace it sooner. Ants
 * doing a random walk treat any cell in that table as taken.
 */
using System;
using ComponentFramework.Core;
using ComponentFramework.Tools;
using MTV3D65;
using SlimDX;

namespace Stimergy
{
    internal class AntTrail : Component
    {
        private static readonly Color4 SpawnColor = new Color4(1, 1, 1);
        private static readonly Color4 Color = new Color4(234f/255, 83f/255, 153f/255);

        private static readonly TimeSpan GlowTime = TimeSpan.FromSeconds(0.125);
        private static readonly TimeSpan LifeTime = TimeSpan.FromSeconds(2);

        private TVMesh mesh;
        private int materialId;

        public Vector2 Emplacement { get; set; }

        public TimeSpan Age { get; set; }

        public AntTrail(ICore core) : base(core) {}

        #region Boilerplate code

        [ServiceDependency]
        private IAntsService Ants { get; set; }

        #endregion
        
        #region Public members

        public override void Initialize()
        {
            materialId = MaterialFactory.CreateMaterial();
            MaterialFactory.SetEmissive(materialId, SpawnColor.Red, SpawnColor.Green, SpawnColor.Blue, 1);
            MaterialFactory.SetAmbient(materialId, 0f, 0f, 0f, 1f);
            MaterialFactory.SetDiffuse(materialId, 0f, 0f, 0f, 1f);
            MaterialFactory.SetOpacity(materialId, 1);

            mesh = Scene.CreateMeshBuilder();

            var sz = RandomHelper.Between(0.85f, 0.95f);
            // The quad is built at the cell's world position, so Emplacement must be set before
            // Initialize and has no effect after it.
            mesh.AddWall(-1, Emplacement.X, 0, Emplacement.X + sz, 0, sz, Emplacement.Y);

            mesh.SetBlendingMode(CONST_TV_BLENDINGMODE.TV_BLEND_ALPHA);

            mesh.SetAlphaTest(false);

            mesh.SetMaterial(materialId);
            mesh.SetLightingMode(CONST_TV_LIGHTINGMODE.TV_LIGHTING_NORMAL);
        }

        public override void Update(TimeSpan elapsedTime)
        {
            Age += elapsedTime;

            // With this linear fade, one second of Age gives an opacity of 0.5.
            MaterialFactory.SetOpacity(materialId, 1 - (float) Age.Ticks/LifeTime.Ticks);

            if (Age < GlowTime)
            {
                // t runs from 0 to 1 over GlowTime, moving the colour from spawn white to the
                // trail colour.
                var t = MathHelper.Saturate((float) Age.Ticks/GlowTime.Ticks);
                var c = Color4.Lerp(SpawnColor, Color, t);

                MaterialFactory.SetEmissive(materialId, c.Red, c.Green, c.Blue, 1);
            }

            if (Age > LifeTime)
            {
                // Frees the cell so ants can wander onto it again.
                Ants.TrailCells.Remove(Emplacement);
                Core.UnloadComponent(this);
            }
        }

        #endregion

        protected override void DisposeInternal()
        {
            mesh.Destroy();
            MaterialFactory.DeleteMaterial(materialId);
        }

        public override void Draw()
        {
            mesh.Render();
        }
    }
}
