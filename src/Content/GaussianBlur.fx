// The glow's separable Gaussian blur over the quad's texture. The game defines TAPS (17) before
// compiling and sets the centre weight and, for one side, the weights and offsets of the
// (TAPS - 1) / 4 bilinear samples, each of which reads two taps. Pass 0 blurs horizontally,
// pass 1 vertically.
float2 TexelSize;
float centerTapWeight;
float4 tapWeights;
float4 tapOffsets;

sampler2D QuadTexture : register(s0);

float4 Blur(float2 uv, float2 direction)
{
    float4 color = tex2D(QuadTexture, uv) * centerTapWeight;
    for (int i = 0; i < (TAPS - 1) / 4; i++)
    {
        float2 offset = direction * TexelSize * tapOffsets[i];
        color += (tex2D(QuadTexture, uv + offset) + tex2D(QuadTexture, uv - offset)) * tapWeights[i];
    }
    return color;
}

float4 Horizontal(float2 uv : TEXCOORD0) : COLOR0 { return Blur(uv, float2(1, 0)); }
float4 Vertical(float2 uv : TEXCOORD0) : COLOR0 { return Blur(uv, float2(0, 1)); }

technique GaussianBlur
{
    pass P0 { PixelShader = compile ps_2_0 Horizontal(); }
    pass P1 { PixelShader = compile ps_2_0 Vertical(); }
}
