uniform sampler2D tex;

void main()
{
    vec4 t = texture2D(tex, gl_TexCoord[0].st);
    gl_FragColor = vec4(gl_Color.rgb, t.a * gl_Color.a);
}
