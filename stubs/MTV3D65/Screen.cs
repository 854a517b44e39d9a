// Stand-in for the TrueVision3D 6.5 camera, math library and 2D drawing (MTV3D65), with the
// members the game and its framework call. The camera looks along +Z with +Y up and a vertical
// field of view in degrees; projection and mouse picking are both computed from it and the
// window's client size, so they agree. Text is drawn in a system font; textures draw nothing.
using System;
using System.Drawing;

namespace MTV3D65
{
    public enum CONST_TV_TEXTUREFILTER { TV_FILTER_BILINEAR }

    public struct TV_2DVECTOR
    {
        public float x, y;
        public TV_2DVECTOR(float x, float y) { this.x = x; this.y = y; }
    }

    public struct TV_3DVECTOR
    {
        public float x, y, z;
        public TV_3DVECTOR(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    }

    public struct TV_4DVECTOR
    {
        public float x, y, z, w;
        public TV_4DVECTOR(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
    }

    /// <summary>
    /// The points p where Normal · p + Dist = 0.
    /// </summary>
    public struct TV_PLANE
    {
        public TV_3DVECTOR Normal;
        public float Dist;
        public TV_PLANE(TV_3DVECTOR normal, float dist) { Normal = normal; Dist = dist; }
    }

    public class TVCamera
    {
        TV_3DVECTOR position;
        float fieldOfView = 60, nearPlane = 1, farPlane = 1000;

        public void SetViewFrustum(float fieldOfViewDegrees, float farPlane, float nearPlane)
        {
            fieldOfView = fieldOfViewDegrees;
            this.farPlane = farPlane;
            this.nearPlane = nearPlane;
        }

        public void SetPosition(float x, float y, float z) { position = new TV_3DVECTOR(x, y, z); }

        /// <summary>
        /// Pixels per unit of depth: half the viewport's height over the tangent of half the field.
        /// </summary>
        float Focal(Size viewport)
        {
            return viewport.Height / 2f / (float)Math.Tan(fieldOfView * Math.PI / 360);
        }

        /// <summary>
        /// False for a point that is not in front of the near plane.
        /// </summary>
        internal bool Project(TV_3DVECTOR point, Size viewport, out PointF screen)
        {
            float depth = point.z - position.z, focal = Focal(viewport);
            screen = new PointF(viewport.Width / 2f + (point.x - position.x) * focal / depth,
                viewport.Height / 2f - (point.y - position.y) * focal / depth);
            return depth >= nearPlane;
        }

        internal void PickRay(float x, float y, Size viewport, out TV_3DVECTOR start, out TV_3DVECTOR end)
        {
            float focal = Focal(viewport);
            float dx = (x - viewport.Width / 2f) / focal, dy = (viewport.Height / 2f - y) / focal;
            start = new TV_3DVECTOR(position.x + dx * nearPlane, position.y + dy * nearPlane, position.z + nearPlane);
            end = new TV_3DVECTOR(position.x + dx * farPlane, position.y + dy * farPlane, position.z + farPlane);
        }
    }

    public class TVCameraFactory
    {
        readonly TVEngine engine = TVEngine.Current;

        /// <summary>
        /// The engine has the one camera it renders with.
        /// </summary>
        public TVCamera GetCamera(int index) { return engine.Camera; }
    }

    public class TVMathLibrary
    {
        readonly TVEngine engine = TVEngine.Current;

        public void GetMousePickVectors(float x, float y, ref TV_3DVECTOR start, ref TV_3DVECTOR end)
        {
            engine.Camera.PickRay(x, y, engine.Window.ClientSize, out start, out end);
        }

        /// <summary>
        /// False when the line runs parallel to the plane.
        /// </summary>
        public bool TVPlaneIntersectLine(ref TV_3DVECTOR result, TV_PLANE plane, TV_3DVECTOR lineStart, TV_3DVECTOR lineEnd)
        {
            var n = plane.Normal;
            float dx = lineEnd.x - lineStart.x, dy = lineEnd.y - lineStart.y, dz = lineEnd.z - lineStart.z;
            float along = n.x * dx + n.y * dy + n.z * dz;
            if (along == 0) return false;
            float t = -(n.x * lineStart.x + n.y * lineStart.y + n.z * lineStart.z + plane.Dist) / along;
            result = new TV_3DVECTOR(lineStart.x + dx * t, lineStart.y + dy * t, lineStart.z + dz * t);
            return true;
        }
    }

    public class TVScreen2DImmediate
    {
        readonly TVEngine engine = TVEngine.Current;

        public void Math_3DPointTo2D(TV_3DVECTOR point, ref float x, ref float y)
        {
            PointF screen;
            engine.Camera.Project(point, engine.Window.ClientSize, out screen);
            x = screen.X;
            y = screen.Y;
        }

        /// <summary>
        /// The stand-in fills the box with the mean of its four corner colours.
        /// </summary>
        public void Draw_FilledBox(float x1, float y1, float x2, float y2, int color1, int color2, int color3, int color4)
        {
            var corners = new[] { Color.FromArgb(color1), Color.FromArgb(color2), Color.FromArgb(color3), Color.FromArgb(color4) };
            var mean = Color.FromArgb((corners[0].A + corners[1].A + corners[2].A + corners[3].A) / 4,
                (corners[0].R + corners[1].R + corners[2].R + corners[3].R) / 4,
                (corners[0].G + corners[1].G + corners[2].G + corners[3].G) / 4,
                (corners[0].B + corners[1].B + corners[2].B + corners[3].B) / 4);
            using (var brush = new SolidBrush(mean))
                engine.Canvas.FillRectangle(brush, RectangleF.FromLTRB(Math.Min(x1, x2), Math.Min(y1, y2), Math.Max(x1, x2), Math.Max(y1, y2)));
        }

        public void Draw_Texture(int texture, float x1, float y1, float x2, float y2, int color = -1) { }

        public void Draw_FullscreenQuadWithShader(TVShader shader, float x1, float y1, float x2, float y2, int texture)
        {
            shader.Drawn();
        }

        public void Settings_SetAlphaBlending(bool enable, CONST_TV_BLENDINGMODE mode) { }
        public void Settings_SetTextureFilter(CONST_TV_TEXTUREFILTER filter) { }
    }

    /// <summary>
    /// Every texture font is drawn in the same system font, 16 pixels high at scale 1.
    /// </summary>
    public class TVScreen2DText
    {
        const float FontSize = 16;
        static readonly Graphics Measure = Graphics.FromImage(new Bitmap(1, 1));
        readonly TVEngine engine = TVEngine.Current;
        readonly Font font = new Font(FontFamily.GenericSansSerif, FontSize, GraphicsUnit.Pixel);

        public int TextureFont_Load(string file, bool hasAlpha)
        {
            engine.Find(file);
            return ++engine.FontCount;
        }

        public void TextureFont_GetTextSize(string text, int font, ref float width, ref float height)
        {
            var size = Measure.MeasureString(text, this.font);
            width = size.Width;
            height = size.Height;
        }

        public void TextureFont_DrawText(string text, float x, float y, int color, int font)
        {
            TextureFont_DrawTextScaled(text, x, y, color, 1, 1, font);
        }

        public void TextureFont_DrawTextScaled(string text, float x, float y, int color, float scaleX, float scaleY, int font)
        {
            using (var scaled = new Font(this.font.FontFamily, FontSize * scaleY, GraphicsUnit.Pixel))
            using (var brush = new SolidBrush(Color.FromArgb(color)))
                engine.Canvas.DrawString(text, scaled, brush, x, y);
        }
    }
}
