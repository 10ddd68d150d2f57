// The glow of GlowEffect.cs: the input drawn unchanged over a GlowColor glow that fills the padding
// GlowSize adds around it, fading out with distance from the element. x and y run from -1 to 1
// over the padded area; the glow is 1 - (|x|^AspectXPower + |y|^AspectXPower), so a power of 2
// gives an oval and higher powers a rounded rectangle.
// GlowEffect.ps is this shader as ps_2_0 bytecode, written by make_glow_shader.py beside it.
sampler2D Input : register(s0);
float4 GlowColor : register(c0);
float AspectXPower : register(c1);

float4 main(float2 uv : TEXCOORD) : COLOR
{
    float4 color = tex2D(Input, uv);
    float2 xy = abs(uv * 2 - 1);
    float glow = saturate(1 - (pow(xy.x, AspectXPower) + pow(xy.y, AspectXPower)));
    return color + GlowColor * glow * (1 - color.a);
}
