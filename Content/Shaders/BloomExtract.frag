// Keeps only the part of each colour brighter than BloomThreshold.
uniform sampler2D u_texture;
uniform float BloomThreshold;

varying vec2 v_texCoord;

void main()
{
    vec4 c = texture2D(u_texture, v_texCoord);
    gl_FragColor = clamp((c - BloomThreshold) / (1.0 - BloomThreshold), 0.0, 1.0);
}
