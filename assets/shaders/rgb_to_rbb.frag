uniform sampler2D tex;

void main()
{
    vec4 t = texture2D(tex, gl_TexCoord[0].st);
    gl_FragColor = vec4(t.rbb, t.a) * gl_Color;
}
