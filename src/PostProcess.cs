/*
 * Adds a glow over the finished frame on each PostDraw. The frame is copied to a surface and
 * blurred horizontally onto the back buffer, and that result is copied to a second surface. The
 * unblurred frame is then drawn back, and the copy is blurred vertically and added on top, giving
 * a separable Gaussian glow. Blur weights are computed once at start, and the texel size is sent
 * to the shader whenever the viewport size changes.
 */
using System;
using ComponentFramework.Core;
using ComponentFramework.Structures;
using MTV3D65;
using ComponentFramework.Tools;

namespace Stimergy
{
    [AutoLoad]
    class PostProcess : Component
    {
        TVShader blurShader;
        TVRenderSurface mainBufferSurface;
        TVRenderSurface tempSurface;
        TVViewport viewport;
        int viewportWidth, viewportHeight;

        private enum ConvolutionPass
        {
            Horizontal = 0,
            Vertical = 1
        }

        const int Taps = 17;
        /// <summary>
        /// Taps / 4 is integer division, so with 17 taps this gives 4 * 4 + 1 = 17. The count is
        /// passed to the shader as TAPS and also selects the branch in CalculateWeights.
        /// </summary>
        static readonly int SampledTaps = (int)Math.Ceiling((double)(Taps / 4)) * 4 + 1;

        public PostProcess(ICore core)
            : base(core)
        {
            Order = 10;
        }

        public override void Initialize()
        {
            viewport = Core.Engine.GetViewport();
            mainBufferSurface = Scene.CreateRenderSurfaceEx(-1, -1,
                CONST_TV_RENDERSURFACEFORMAT.TV_TEXTUREFORMAT_X8R8G8B8, false, true, 1.0f);
            tempSurface = Scene.CreateRenderSurfaceEx(-1, -1,
                CONST_TV_RENDERSURFACEFORMAT.TV_TEXTUREFORMAT_X8R8G8B8, false, true, 1.0f);

            blurShader = Scene.CreateShader();
            blurShader.AddDefine("TAPS", Convert.ToString(SampledTaps));
            blurShader.CreateFromEffectFile("GaussianBlur.fx");
            CalculateWeights();
        }

        private void CalculateWeights()
        {
            float[] weights, offsets;
            GaussianKernel.GetFastWeights(SampledTaps,
                GaussianKernel.RecommendedStandardDeviation(SampledTaps),
                out weights, out offsets);

            // The 5-tap layout packs the centre weight into the middle of tapWeights, so only the
            // other layouts set it separately.
            if (SampledTaps != 5)
                blurShader.SetEffectParamFloat("centerTapWeight", weights[0]);

            switch (SampledTaps)
            {
                case 5:
                    blurShader.SetEffectParamVector3("tapWeights", new TV_3DVECTOR
                    (weights[1], weights[0], weights[1]));
                    blurShader.SetEffectParamVector3("tapOffsets", new TV_3DVECTOR
                    (-offsets[1], offsets[0], offsets[1]));
                    break;
                case 9:
                    blurShader.SetEffectParamVector4("tapWeights", new TV_4DVECTOR
                    (weights[2], weights[1], weights[1], weights[2]));
                    blurShader.SetEffectParamVector4("tapOffsets", new TV_4DVECTOR
                    (-offsets[2], -offsets[1], offsets[1], offsets[2]));
                    break;
                case 13:
                    blurShader.SetEffectParamVector3("tapWeights", new TV_3DVECTOR
                    (weights[1], weights[2], weights[3]));
                    blurShader.SetEffectParamVector3("tapOffsets", new TV_3DVECTOR
                    (offsets[1], offsets[2], offsets[3]));
                    break;
                // Only the positive-side weights and offsets 1 to 4 are passed here, with the
                // centre weight set above.
                case 17:
                    blurShader.SetEffectParamVector4("tapWeights", new TV_4DVECTOR
                    (weights[1], weights[2], weights[3], weights[4]));
                    blurShader.SetEffectParamVector4("tapOffsets", new TV_4DVECTOR
                    (offsets[1], offsets[2], offsets[3], offsets[4]));
                    break;
            }
        }

        public override void Update(TimeSpan elapsedTime)
        {
            // The fields start at zero, so the first Update always sends TexelSize. After that it
            // is resent only when the size changes.
            int viewportWidth = viewport.GetWidth();
            int viewportHeight = viewport.GetHeight();
            if (viewportWidth != this.viewportWidth || viewportHeight != this.viewportHeight)
            {
                this.viewportWidth = viewportWidth;
                this.viewportHeight = viewportHeight;

                TV_2DVECTOR texelSize = new TV_2DVECTOR
                    (1.0f / viewportWidth, 1.0f / viewportHeight);
                blurShader.SetEffectParamVector2("TexelSize", texelSize);
            }
        }

        public override void PostDraw()
        {
            Screen2DImmediate.Settings_SetTextureFilter(CONST_TV_TEXTUREFILTER.TV_FILTER_BILINEAR);
            Screen2DImmediate.Settings_SetAlphaBlending(false, CONST_TV_BLENDINGMODE.TV_BLEND_NO);

            // Must be copied before the first draw below overwrites the back buffer.
            mainBufferSurface.BltFromMainBuffer();

            SetPass(ConvolutionPass.Horizontal);
            Screen2DImmediate.Draw_FullscreenQuadWithShader(blurShader, 0, 0, 1, 1,
                mainBufferSurface.GetTexture());

            // Captures the horizontally blurred image that the vertical pass reads.
            tempSurface.BltFromMainBuffer();

            // Draws the sharp frame back underneath, with blending still off so that it replaces
            // the blurred image.
            Screen2DImmediate.Draw_Texture(mainBufferSurface.GetTexture(), 0, 0,
                viewportWidth - 1, viewportHeight - 1);

            // Additive blending makes the vertical pass brighten the sharp frame instead of
            // replacing it.
            Screen2DImmediate.Settings_SetAlphaBlending(true, CONST_TV_BLENDINGMODE.TV_BLEND_ADD);

            SetPass(ConvolutionPass.Vertical);
            Screen2DImmediate.Draw_FullscreenQuadWithShader(blurShader, 0, 0, 1, 1,
                tempSurface.GetTexture());
        }

        private void SetPass(ConvolutionPass pass)
        {
            // 1 - pass gives the other pass index, so exactly one of the shader's two passes runs.
            blurShader.SetPassEnable((int)pass, true);
            blurShader.SetPassEnable(1 - (int)pass, false);
        }
    }
}
