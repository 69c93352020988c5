uniform sampler2D tex;
uniform vec2 wave_mag;
uniform float wave_frequency;
uniform float time;

// wave_mag in pixels of the 354x200 background surface; time scrolls the waves in texture units
void main()
{
    vec2 uv = gl_TexCoord[0].st;
    float phase = (uv.y + time) * wave_frequency;
    uv += vec2(sin(phase) * wave_mag.x / 354.0, cos(phase) * wave_mag.y / 200.0);
    gl_FragColor = texture2D(tex, uv) * gl_Color;
}
