// Blur along the line to the screen centre: sampleDist is the reach of the taps, sampleStrength
// how fast the blur takes over away from the centre.
uniform sampler2D u_texture;
uniform float sampleDist;
uniform float sampleStrength;

varying vec2 v_texCoord;
varying vec4 v_color;

void main()
{
    vec2 dir = vec2(0.5) - v_texCoord;
    vec4 color = texture2D(u_texture, v_texCoord);
    vec4 sum = vec4(0.0);
    for (int i = -5; i <= 5; i++)
        sum += texture2D(u_texture, v_texCoord + dir * (float(i) * 0.02 * sampleDist));
    sum /= 11.0;
    float t = clamp(length(dir) * sampleStrength, 0.0, 1.0);
    gl_FragColor = mix(color, sum, t) * v_color;
}
