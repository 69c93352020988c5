uniform sampler2D tex;
uniform float pixelSize;

void main()
{
    vec2 uv = gl_TexCoord[0].st;
    if (pixelSize > 0.0)
    {
        uv = (floor(uv / pixelSize) + 0.5) * pixelSize;
    }
    gl_FragColor = texture2D(tex, uv) * gl_Color;
}
