/*
 * Draws one ant lion pit as a mesh of small square tiles around a fixed emplacement, and animates
 * it by recoloring four materials over a one-second pulse. Initialize builds the materials and
 * then the tiles: a center tile followed by four groups, each opened by a tile passed with
 * startGroup true, running from the outermost ring inward. SetMaterial slots 0 to 4 pair the
 * center and those groups with the center and frame materials in that order. Update moves the
 * pulse and rewrites the frame colors, Draw renders the mesh, and DisposeInternal releases the
 * mesh and all five materials.
 */
using System;
using ComponentFramework.Core;
using MTV3D65;
using SlimDX;
using Color = SlimDX.Color4;
using ComponentFramework.Tools;

namespace Stimergy {
    class AntLion : Component {
        public Vector2 Emplacement { get; set; }

        TVMesh mesh;
        int centerMat;
        int frame1Mat, frame2Mat, frame3Mat, frame4Mat;

        TimeSpan timeAcc;
        const float TwoPi = 6.2831855f;
        /// <summary>
        /// All three colors are scaled to two thirds brightness; DarkBrown stays fixed on the
        /// center, while the frames swing between Yellow and LightBrown.
        /// </summary>
        static readonly Color DarkBrown = new Color(64f / 255, 46f / 255, 0) * 0.666f;
        static readonly Color LightBrown = new Color(169f / 255, 127f / 255, 42f / 255) * 0.666f;
        static readonly Color Yellow = new Color(251f / 255, 209f / 255, 11f / 255) * 0.666f;
        static readonly TimeSpan PulseTime = TimeSpan.FromSeconds(1);

        public AntLion(ICore core) : base(core) {
            // Starts each pit at a random point in its pulse, between 0 and 1 second, so separate
            // pits do not pulse in step.
            this.timeAcc = TimeSpan.FromSeconds(RandomHelper.Between(0, 1));
        }

        public override void Initialize() {
            this.centerMat = this.MaterialFactory.CreateMaterial();
            this.MaterialFactory.SetEmissive(this.centerMat, DarkBrown.Red, DarkBrown.Green, DarkBrown.Blue, 1);
            this.MaterialFactory.SetAmbient(this.centerMat, 0, 0, 0, 1);
            this.MaterialFactory.SetDiffuse(this.centerMat, 0, 0, 0, 1);
            this.MaterialFactory.SetOpacity(this.centerMat, 1);

            // Frames copy the center's settings and only frame1 gets Yellow here, so frames 2 to 4
            // show dark brown until the first Update sets them.
            this.frame1Mat = this.MaterialFactory.Duplicate(this.centerMat);
            this.MaterialFactory.SetEmissive(this.frame1Mat, Yellow.Red, Yellow.Green, Yellow.Blue, 1);
            this.frame2Mat = this.MaterialFactory.Duplicate(this.centerMat);
            this.frame3Mat = this.MaterialFactory.Duplicate(this.centerMat);
            this.frame4Mat = this.MaterialFactory.Duplicate(this.centerMat);

            this.mesh = this.Scene.CreateMeshBuilder();
            this.AddTile(Vector2.Zero, false);

            // Group 1: the four axis tiles three cells out.
            this.AddTile(new Vector2(-3, 0), true);

            this.AddTile(new Vector2(0, -3), false);
            this.AddTile(new Vector2(3, 0), false);
            this.AddTile(new Vector2(0, 3), false);

            // Group 2: the eight tiles at (±2, ±1) and (±1, ±2).
            this.AddTile(new Vector2(-2, 1), true);
            this.AddTile(new Vector2(-2, -1), false);
            this.AddTile(new Vector2(2, 1), false);
            this.AddTile(new Vector2(2, -1), false);
            this.AddTile(new Vector2(1, 2), false);
            this.AddTile(new Vector2(1, -2), false);
            this.AddTile(new Vector2(-1, 2), false);
            this.AddTile(new Vector2(-1, -2), false);

            // Group 3: the axis tiles two out and the four diagonal neighbors.
            this.AddTile(new Vector2(-2, 0), true);

            this.AddTile(new Vector2(2, 0), false);
            this.AddTile(new Vector2(0, 2), false);
            this.AddTile(new Vector2(0, -2), false);
            this.AddTile(new Vector2(-1, -1), false);
            this.AddTile(new Vector2(-1, 1), false);
            this.AddTile(new Vector2(1, -1), false);
            this.AddTile(new Vector2(1, 1), false);

            // Group 4: the four tiles touching the center.
            this.AddTile(new Vector2(-1, 0), true);
            this.AddTile(new Vector2(0, -1), false);
            this.AddTile(new Vector2(1, 0), false);
            this.AddTile(new Vector2(0, 1), false);
            this.mesh.SetBlendingMode(CONST_TV_BLENDINGMODE.TV_BLEND_ALPHA);
            this.mesh.SetAlphaTest(false);
            this.mesh.SetMaterial(this.centerMat, 0);
            this.mesh.SetMaterial(this.frame1Mat, 1);
            this.mesh.SetMaterial(this.frame2Mat, 2);
            this.mesh.SetMaterial(this.frame3Mat, 3);
            this.mesh.SetMaterial(this.frame4Mat, 4);
            this.mesh.SetLightingMode(CONST_TV_LIGHTINGMODE.TV_LIGHTING_NORMAL);
            this.mesh.SetPosition(this.Emplacement.X, this.Emplacement.Y, 0);
        }

        void AddTile(Vector2 position, bool startGroup) {
            // One random width is used for both sides, so each tile is a square on the z = 0 plane
            // starting at position and stopping short of the next cell, leaving a gap of 0.05 to
            // 0.15 that differs from tile to tile.
            var width = RandomHelper.Between(0.85, 0.95);
            mesh.AddWall(-1, position.X, 0, position.X + width, 0, width, position.Y, 1, 1, startGroup);
        }

        public override void Update(TimeSpan elapsedTime) {
            this.timeAcc += elapsedTime;

            // Wraps by at most one pulse per update, so the phase stays within 0 to 1 unless a
            // single step is longer than a second.
            if (this.timeAcc > PulseTime) {
                this.timeAcc -= PulseTime;
            }

            var phase = (float)this.timeAcc.Ticks / PulseTime.Ticks;

            // Each frame is lit for half the pulse, the four windows offset by a quarter; outside
            // its window a weight is 0. Inside, sin(...)/2 + 1 runs from 0.5 to 1.5: frame1 at
            // phase 0.125 gives sin(π/2)/2 + 1 = 1.5.
            var cof1 = phase < 0.5f ? Math.Sin(phase * 2 * TwoPi) / 2 + 1 : 0;
            var cof2 = phase > 0.25f && phase < 0.75f ? Math.Sin((phase * 2 + 0.25) * TwoPi) / 2 + 1 : 0;
            var cof3 = phase > 0.5f ? Math.Sin((phase * 2 + 0.5) * TwoPi) / 2 + 1 : 0;
            var cof4 = phase < 0.25f || phase > 0.75f ? Math.Sin((phase * 2 + 0.75) * TwoPi) / 2 + 1 : 0;

            // A weight of 0 gives plain Yellow, 1 gives LightBrown, and weights above 1 push past
            // LightBrown along the same line.
            Color color1 = Color.Lerp(Yellow, LightBrown, (float)cof1);
            Color color2 = Color.Lerp(Yellow, LightBrown, (float)cof2);
            Color color3 = Color.Lerp(Yellow, LightBrown, (float)cof3);
            Color color4 = Color.Lerp(Yellow, LightBrown, (float)cof4);

            this.MaterialFactory.SetEmissive(this.frame1Mat, color1.Red, color1.Green, color1.Blue, 1);
            this.MaterialFactory.SetEmissive(this.frame2Mat, color2.Red, color2.Green, color2.Blue, 1);
            this.MaterialFactory.SetEmissive(this.frame3Mat, color3.Red, color3.Green, color3.Blue, 1);
            this.MaterialFactory.SetEmissive(this.frame4Mat, color4.Red, color4.Green, color4.Blue, 1);
        }

        public override void Draw() {
            this.mesh.Render();
        }

        protected override void DisposeInternal() {
            this.mesh.Destroy();
            this.MaterialFactory.DeleteMaterial(this.centerMat);
            this.MaterialFactory.DeleteMaterial(this.frame1Mat);
            this.MaterialFactory.DeleteMaterial(this.frame2Mat);
            this.MaterialFactory.DeleteMaterial(this.frame3Mat);
            this.MaterialFactory.DeleteMaterial(this.frame4Mat);
        }
    }
}
