uniform sampler2D tex;

void main()
{
    vec4 t = texture2D(tex, gl_TexCoord[0].st) * gl_Color;
    float l = max(t.r, max(t.g, t.b));
    gl_FragColor = vec4(t.rgb, t.a * l);
}
