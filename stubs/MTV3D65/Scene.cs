// Stand-in for the TrueVision3D 6.5 scene objects (MTV3D65): meshes, materials, textures,
// shaders and render surfaces, with the members the game and its framework call. A mesh draws
// each of its walls as a flat quad in its material's emissive colour and opacity; textures,
// shaders and render surfaces are loaded and kept but draw nothing.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace MTV3D65
{
    public enum CONST_TV_BLENDINGMODE { TV_BLEND_NO, TV_BLEND_ALPHA, TV_BLEND_ADD, TV_BLEND_ADDALPHA }
    public enum CONST_TV_LIGHTINGMODE { TV_LIGHTING_NORMAL }
    public enum CONST_TV_RENDERSURFACEFORMAT { TV_TEXTUREFORMAT_X8R8G8B8 }

    internal class Material
    {
        public float Red = 1, Green = 1, Blue = 1, Opacity = 1;

        public Color ToColor()
        {
            return Color.FromArgb(Globals.ToByte(Opacity), Globals.ToByte(Red), Globals.ToByte(Green), Globals.ToByte(Blue));
        }
    }

    public class TVScene
    {
        readonly TVEngine engine = TVEngine.Current;

        public TVMesh CreateMeshBuilder() { return new TVMesh(engine); }

        public void SetBackgroundColor(float r, float g, float b)
        {
            engine.Background = Color.FromArgb(Globals.ToByte(r), Globals.ToByte(g), Globals.ToByte(b));
        }

        public TVRenderSurface CreateRenderSurfaceEx(int width, int height, CONST_TV_RENDERSURFACEFORMAT format, bool useDepthBuffer, bool useMainBufferSize, float scale)
        {
            return new TVRenderSurface(++engine.TextureCount);
        }

        public TVShader CreateShader() { return new TVShader(engine); }
    }

    public class TVMesh
    {
        class Wall
        {
            public TV_3DVECTOR[] Corners;
            public int Group;
        }

        readonly TVEngine engine;
        readonly List<Wall> walls = new List<Wall>();
        readonly Dictionary<int, int> groupMaterials = new Dictionary<int, int>();
        int group, material;
        TV_3DVECTOR position, scale = new TV_3DVECTOR(1, 1, 1);
        bool destroyed;

        internal TVMesh(TVEngine engine) { this.engine = engine; }

        /// <summary>
        /// A wall stands from (x1, altitude, z1) to (x2, altitude + height, z2). A wall that
        /// starts a new group opens the next group index.
        /// </summary>
        public void AddWall(int texture, float x1, float z1, float x2, float z2, float height, float altitude,
            float tileU = 1, float tileV = 1, bool startNewGroup = false)
        {
            if (startNewGroup) group++;
            walls.Add(new Wall
            {
                Group = group,
                Corners = new[]
                {
                    new TV_3DVECTOR(x1, altitude, z1), new TV_3DVECTOR(x2, altitude, z2),
                    new TV_3DVECTOR(x2, altitude + height, z2), new TV_3DVECTOR(x1, altitude + height, z1)
                }
            });
        }

        /// <summary>
        /// Without a group, the material is set for every group.
        /// </summary>
        public void SetMaterial(int material, int group = -1)
        {
            if (group == -1)
            {
                this.material = material;
                groupMaterials.Clear();
            }
            else
            {
                groupMaterials[group] = material;
            }
        }

        public void SetPosition(float x, float y, float z) { position = new TV_3DVECTOR(x, y, z); }
        public void SetScale(float x, float y, float z) { scale = new TV_3DVECTOR(x, y, z); }
        /// <summary>
        /// These four setters do nothing in this stub, unlike TrueVision3D, where they change how
        /// the mesh is blended, alpha-tested, lit and textured.
        /// </summary>
        public void SetBlendingMode(CONST_TV_BLENDINGMODE mode) { }
        public void SetAlphaTest(bool enable) { }
        public void SetLightingMode(CONST_TV_LIGHTINGMODE mode) { }
        public void SetTextureClamping(bool clamp) { }
        public void Destroy() { destroyed = true; }

        /// <summary>
        /// Draws each wall as a flat, untextured, unlit quad with no depth sorting, unlike
        /// TrueVision3D, which renders the mesh in 3D. A wall with any corner the camera cannot
        /// project is skipped.
        /// </summary>
        public void Render()
        {
            if (destroyed) return;
            foreach (var wall in walls)
            {
                var points = new PointF[4];
                bool visible = true;
                for (int i = 0; i < 4; i++)
                {
                    var corner = wall.Corners[i];
                    var world = new TV_3DVECTOR(corner.x * scale.x + position.x, corner.y * scale.y + position.y, corner.z * scale.z + position.z);
                    visible &= engine.Camera.Project(world, engine.Window.ClientSize, out points[i]);
                }
                if (!visible) continue;
                int id;
                if (!groupMaterials.TryGetValue(wall.Group, out id)) id = material;
                Material found;
                var color = engine.Materials.TryGetValue(id, out found) ? found.ToColor() : Color.White;
                using (var brush = new SolidBrush(color))
                    engine.Canvas.FillPolygon(brush, points);
            }
        }
    }

    public class TVMaterialFactory
    {
        readonly TVEngine engine = TVEngine.Current;

        public int CreateMaterial()
        {
            int id = ++engine.MaterialCount;
            engine.Materials.Add(id, new Material());
            return id;
        }

        public void DeleteMaterial(int material) { engine.Materials.Remove(material); }

        public int Duplicate(int material)
        {
            int id = CreateMaterial();
            var source = engine.Materials[material];
            engine.Materials[id] = new Material { Red = source.Red, Green = source.Green, Blue = source.Blue, Opacity = source.Opacity };
            return id;
        }

        public void SetEmissive(int material, float r, float g, float b, float a)
        {
            var found = engine.Materials[material];
            found.Red = r;
            found.Green = g;
            found.Blue = b;
        }

        public void SetOpacity(int material, float opacity) { engine.Materials[material].Opacity = opacity; }
        /// <summary>
        /// Ambient and diffuse colours are dropped in this stub, unlike TrueVision3D, which stores
        /// them in the material. Only the emissive colour and the opacity reach the drawn colour.
        /// </summary>
        public void SetAmbient(int material, float r, float g, float b, float a) { }
        public void SetDiffuse(int material, float r, float g, float b, float a) { }
    }

    public class TVTextureFactory
    {
        readonly TVEngine engine = TVEngine.Current;

        /// <summary>
        /// Only checks that the file exists and returns the next number, without reading the image,
        /// unlike TrueVision3D, which loads it as a texture.
        /// </summary>
        public int LoadTexture(string file)
        {
            engine.Find(file);
            return ++engine.TextureCount;
        }
    }

    public class TVRenderSurface
    {
        readonly int texture;

        internal TVRenderSurface(int texture) { this.texture = texture; }

        /// <summary>
        /// Copies nothing in this stub, unlike TrueVision3D, which copies the main buffer into the
        /// surface.
        /// </summary>
        public void BltFromMainBuffer() { }
        public int GetTexture() { return texture; }
    }

    /// <summary>
    /// Keeps the effect's source, its defines, the parameters set and the passes drawn.
    /// </summary>
    public class TVShader
    {
        readonly TVEngine engine;
        internal readonly Dictionary<string, string> Defines = new Dictionary<string, string>();
        internal readonly Dictionary<string, object> Parameters = new Dictionary<string, object>();
        internal readonly bool[] PassEnabled = new bool[2];
        internal readonly int[] PassDraws = new int[2];
        internal string Source;

        internal TVShader(TVEngine engine) { this.engine = engine; }

        public void AddDefine(string name, string value) { Defines[name] = value; }

        public bool CreateFromEffectFile(string file)
        {
            Source = File.ReadAllText(engine.Find(file));
            return true;
        }

        public void SetEffectParamFloat(string name, float value) { Parameters[name] = value; }
        public void SetEffectParamVector2(string name, TV_2DVECTOR value) { Parameters[name] = value; }
        public void SetEffectParamVector3(string name, TV_3DVECTOR value) { Parameters[name] = value; }
        public void SetEffectParamVector4(string name, TV_4DVECTOR value) { Parameters[name] = value; }
        public void SetPassEnable(int pass, bool enable) { PassEnabled[pass] = enable; }

        internal void Drawn()
        {
            for (int pass = 0; pass < PassEnabled.Length; pass++)
                if (PassEnabled[pass]) PassDraws[pass]++;
        }
    }
}
