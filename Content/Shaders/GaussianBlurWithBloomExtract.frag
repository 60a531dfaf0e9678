// BloomExtract applied to every tap of a GaussianBlur pass; arrays as long as GaussianBlur's.
#define SAMPLE_COUNT 15

uniform sampler2D u_texture;
uniform float SampleWeights[SAMPLE_COUNT];
uniform vec2 SampleOffsets[SAMPLE_COUNT];
uniform float BloomThreshold;

varying vec2 v_texCoord;

void main()
{
    vec4 c = vec4(0.0);
    for (int i = 0; i < SAMPLE_COUNT; i++)
    {
        vec4 s = texture2D(u_texture, v_texCoord + SampleOffsets[i]);
        c += clamp((s - BloomThreshold) / (1.0 - BloomThreshold), 0.0, 1.0) * SampleWeights[i];
    }
    gl_FragColor = c;
}
