/*
 * Draws the picnic cloth as a 5 by 5 checkered mesh at a random spot on the level and exposes that
 * spot to other components. Initialize builds three emissive materials and the tiles in three
 * groups. Update pulses each material's opacity out of step with the others. Each game restart
 * moves the cloth to a new random place, and the cloth is hidden on levels whose NoPicnic flag is
 * set.
 */
using System;
using ComponentFramework.Core;
using ComponentFramework.Structures;
using MTV3D65;
using SlimDX;
using ComponentFramework.Tools;
using System.Windows.Forms;


namespace Stimergy
{
    [AutoLoad]
    class PicnicCloth : Component, IPicnicClothService
    {
        TVMesh mesh;
        int whiteMat, redMat, ditherMat;
        static readonly Color4 White = new Color4(0xE3 / 255f, 0xE3 / 255f, 0xE3 / 255f);
        static readonly Color4 Red = new Color4(0xCD / 255f, 0x73 / 255f, 0x72 / 255f);
        static readonly Color4 Dither = new Color4(0xCD / 255f, 0x0D / 255f, 0x0D / 255f);
        static readonly TimeSpan PulseTime = TimeSpan.FromSeconds(1);

        [ServiceDependency]
        IGameStateService GameState { get; set; }
        public Vector2 Emplacement { get; set; }

        public PicnicCloth(ICore core)
            : base(core)
        {
            Order = -10;
        }

        public override void Initialize()
        {
            // Random.Next excludes its upper bound, so on the 96 by 50 level X is 7 to 88 and Y is
            // 7 to 42, which keeps the cloth clear of the edges.
            Emplacement = new Vector2(RandomHelper.Random.Next(7, (int)GameState.LevelSize.X - 7),
                RandomHelper.Random.Next(7, (int)GameState.LevelSize.Y - 7));

            whiteMat = MaterialFactory.CreateMaterial();
            MaterialFactory.SetEmissive(whiteMat, White.Red, White.Green, White.Blue, 1);
            MaterialFactory.SetAmbient(whiteMat, 0, 0, 0, 1);
            MaterialFactory.SetDiffuse(whiteMat, 0, 0, 0, 1);
            MaterialFactory.SetOpacity(whiteMat, 1);

            // The copies keep the black ambient and diffuse and change only the emissive colour.
            redMat = MaterialFactory.Duplicate(whiteMat);
            MaterialFactory.SetEmissive(redMat, Red.Red, Red.Green, Red.Blue, 1);

            ditherMat = MaterialFactory.Duplicate(whiteMat);
            MaterialFactory.SetEmissive(ditherMat, Dither.Red, Dither.Green, Dither.Blue, 1);

            mesh = Scene.CreateMeshBuilder();

            // The tiles at even-even offsets form the first group, and each true flag opens the
            // next group. The second group holds the twelve tiles with one odd offset, and the
            // third holds the four odd-odd tiles. This gives the checker pattern that SetMaterial
            // indices 0, 1 and 2 colour red, dither and white.
            AddTile(new Vector2(-2, -2), false);
            AddTile(new Vector2(0, -2), false);
            AddTile(new Vector2(2, -2), false);
            AddTile(new Vector2(-2, 0), false);
            AddTile(new Vector2(0, 0), false);
            AddTile(new Vector2(2, 0), false);
            AddTile(new Vector2(-2, 2), false);
            AddTile(new Vector2(0, 2), false);
            AddTile(new Vector2(2, 2), false);

            AddTile(new Vector2(-1, -2), true);
            AddTile(new Vector2(1, -2), false);
            AddTile(new Vector2(-2, -1), false);
            AddTile(new Vector2(0, -1), false);
            AddTile(new Vector2(2, -1), false);
            AddTile(new Vector2(-1, 0), false);
            AddTile(new Vector2(1, 0), false);
            AddTile(new Vector2(-2, 1), false);
            AddTile(new Vector2(0, 1), false);
            AddTile(new Vector2(2, 1), false);
            AddTile(new Vector2(-1, 2), false);
            AddTile(new Vector2(1, 2), false);

            AddTile(new Vector2(-1, -1), true);
            AddTile(new Vector2(1, -1), false);
            AddTile(new Vector2(-1, 1), false);
            AddTile(new Vector2(1, 1), false);
            
            mesh.SetBlendingMode(CONST_TV_BLENDINGMODE.TV_BLEND_ALPHA);
            mesh.SetAlphaTest(false);
            mesh.SetMaterial(redMat, 0);
            mesh.SetMaterial(ditherMat, 1);
            mesh.SetMaterial(whiteMat, 2);
            mesh.SetLightingMode(CONST_TV_LIGHTINGMODE.TV_LIGHTING_NORMAL);
            mesh.SetPosition(Emplacement.X, Emplacement.Y, 0);

            GameState.Restarted += Restart;
        }

        private void AddTile(Vector2 position, bool startGroup)
        {
            // Each tile gets a slightly random size below one cell, which leaves thin, uneven gaps
            // between tiles.
            float size = RandomHelper.Between(0.85f, 0.95f);
            mesh.AddWall(-1, position.X, 0, position.X + size, 0, size, position.Y, 1, 1, startGroup);
        }

        TimeSpan timeAcc = TimeSpan.Zero;
        public override void Update(TimeSpan elapsedTime)
        {
            timeAcc += elapsedTime;
            // Subtracting instead of resetting keeps the leftover time, so the one-second cycle
            // does not drift.
            if (timeAcc > PulseTime)
                timeAcc -= PulseTime;

            float timeFactor = (float)timeAcc.Ticks / PulseTime.Ticks;
            // sin(...)/3 + 0.8 swings between about 0.47 and 1.13. The phase offsets of 0.2, 0.1
            // and 0 make the three colours peak at different moments.
            MaterialFactory.SetOpacity(redMat, (float)Math.Sin((timeFactor + 0.2) * (float)(Math.PI * 2)) / 3 + 0.8f);
            MaterialFactory.SetOpacity(whiteMat, (float)Math.Sin((timeFactor + 0.1) * (float)(Math.PI * 2)) / 3 + 0.8f);
            MaterialFactory.SetOpacity(ditherMat, (float)Math.Sin(timeFactor * (float)(Math.PI * 2)) / 3 + 0.8f);
        }

        public override void Draw()
        {
            if (!GameState.Flags.NoPicnic)
                mesh.Render();
        }

        private void Restart()
        {
            // Runs on every Restarted event, so the cloth also moves when the same level is
            // retried after a loss.
            Emplacement = new Vector2(RandomHelper.Random.Next(7, (int)GameState.LevelSize.X - 7),
                RandomHelper.Random.Next(7, (int)GameState.LevelSize.Y - 7));
            mesh.SetPosition(Emplacement.X, Emplacement.Y, 0);
        }
    }
}
