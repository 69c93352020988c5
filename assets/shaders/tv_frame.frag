uniform sampler2D tex;
uniform float curveValue;
uniform float bleedValue;
uniform float scanlinesValue;
uniform float colorGain;
uniform float grayscaleValue;
uniform float contrast;
uniform float brightness;

// the 354x200 game image shown as on a TV: curved glass, colour bleed, scanlines, colour, contrast and brightness
void main()
{
    vec2 uv = gl_TexCoord[0].st;
    vec2 centered = uv * 2.0 - 1.0;
    centered *= 1.0 + dot(centered, centered) * curveValue * 0.04;
    uv = centered * 0.5 + 0.5;
    if (uv.x < 0.0 || uv.x > 1.0 || uv.y < 0.0 || uv.y > 1.0)
    {
        gl_FragColor = vec4(0.0, 0.0, 0.0, 1.0);
        return;
    }
    vec2 texel = vec2(1.0 / 354.0, 0.0);
    vec3 c = texture2D(tex, uv).rgb;
    vec3 side = (texture2D(tex, uv - texel).rgb + texture2D(tex, uv + texel).rgb) * 0.5;
    c = mix(c, side, bleedValue * 0.5);
    float line = 0.5 + 0.5 * cos(uv.y * 200.0 * 6.2831853);
    c *= 1.0 - scanlinesValue * 0.5 * line;
    c *= 1.0 + colorGain * 0.5;
    float l = dot(c, vec3(0.299, 0.587, 0.114));
    c = mix(c, vec3(l), grayscaleValue);
    c = (c - 0.5) * contrast + 0.5 + brightness;
    gl_FragColor = vec4(clamp(c, 0.0, 1.0), 1.0) * gl_Color;
}
