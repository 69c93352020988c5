uniform sampler2D tex;
uniform sampler2D mask;

// overlay blend of what is drawn over the background surface (mask) under it
void main()
{
    vec4 t = texture2D(tex, gl_TexCoord[0].st) * gl_Color;
    vec3 b = texture2D(mask, gl_FragCoord.xy / vec2(354.0, 200.0)).rgb;
    vec3 low = 2.0 * b * t.rgb;
    vec3 high = 1.0 - 2.0 * (1.0 - b) * (1.0 - t.rgb);
    gl_FragColor = vec4(mix(low, high, step(0.5, b)), t.a);
}
