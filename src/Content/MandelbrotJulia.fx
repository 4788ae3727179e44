// The fractal backdrop. Intro draws a full-screen quad with SpriteBatch and sets these parameters
// every frame; the first technique draws the Mandelbrot set, the second the Julia set for
// JuliaSeed.
float4x4 MatrixTransform;
float2 Pan;
float Zoom;
float Aspect;
int Iterations;
float2 JuliaSeed;

void SpriteVertexShader(float4 position : POSITION0, float4 color : COLOR0, float2 texCoord : TEXCOORD0,
    out float4 Position : SV_Position, out float4 Color : COLOR0, out float2 TexCoord : TEXCOORD0)
{
    Position = mul(position, MatrixTransform);
    Color = color;
    TexCoord = texCoord;
}

// The point of the complex plane under a pixel: centred, Zoom units wide, squeezed by Aspect in y.
float2 PlanePoint(float2 texCoord)
{
    return (texCoord - 0.5) * Zoom * float2(1, Aspect) + Pan;
}

// Iterates z = z^2 + c and colours by how many steps it takes to leave the radius-2 circle.
float4 Escape(float2 z, float2 c)
{
    float steps = 0;
    [loop] for (int i = 0; i < Iterations; i++)
    {
        if (dot(z, z) > 4)
            break;
        z = float2(z.x * z.x - z.y * z.y, 2 * z.x * z.y) + c;
        steps++;
    }
    if (steps >= Iterations)
        return float4(0, 0, 0, 1);
    float t = sqrt(steps / Iterations);
    return float4(t, t * t, 1 - t, 1);
}

float4 MandelbrotPixelShader(float4 Color : COLOR0, float2 TexCoord : TEXCOORD0) : COLOR0
{
    return Escape(float2(0, 0), PlanePoint(TexCoord));
}

float4 JuliaPixelShader(float4 Color : COLOR0, float2 TexCoord : TEXCOORD0) : COLOR0
{
    return Escape(PlanePoint(TexCoord), JuliaSeed);
}

technique Mandelbrot
{
    pass Pass0
    {
        VertexShader = compile vs_3_0 SpriteVertexShader();
        PixelShader = compile ps_3_0 MandelbrotPixelShader();
    }
}

technique Julia
{
    pass Pass0
    {
        VertexShader = compile vs_3_0 SpriteVertexShader();
        PixelShader = compile ps_3_0 JuliaPixelShader();
    }
}
