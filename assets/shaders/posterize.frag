uniform sampler2D tex;

void main()
{
    vec4 t = texture2D(tex, gl_TexCoord[0].st) * gl_Color;
    gl_FragColor = vec4(floor(t.rgb * 4.0 + 0.5) / 4.0, t.a);
}
