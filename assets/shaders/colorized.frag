uniform sampler2D tex;

void main()
{
    vec4 t = texture2D(tex, gl_TexCoord[0].st);
    float l = dot(t.rgb, vec3(0.299, 0.587, 0.114));
    gl_FragColor = vec4(l * gl_Color.rgb, t.a * gl_Color.a);
}
