// The glow of GlowEffect.cs: the input's alpha, shaped by AspectXPower, in GlowColor.
// GlowEffect.ps is this shader as ps_2_0 bytecode, written by make_glow_shader.py beside it.
sampler2D Input : register(s0);
float4 GlowColor : register(c0);
float AspectXPower : register(c1);

float4 main(float2 uv : TEXCOORD) : COLOR
{
    float alpha = tex2D(Input, uv).a;
    return GlowColor * pow(alpha, AspectXPower);
}
