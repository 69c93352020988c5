uniform sampler2D tex;
uniform float desaturate_level;
uniform float r_level;
uniform float g_level;
uniform float b_level;

void main()
{
    vec4 t = texture2D(tex, gl_TexCoord[0].st) * gl_Color;
    float l = dot(t.rgb, vec3(0.299, 0.587, 0.114));
    vec3 c = mix(t.rgb, vec3(l), desaturate_level * (1.0 - l * 0.5));
    gl_FragColor = vec4(c * vec3(r_level, g_level, b_level), t.a);
}
