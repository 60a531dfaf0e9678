// One pass of a separable gaussian blur. The engine sizes its weight arrays from SampleWeights'
// length, which must be odd: the centre tap plus mirrored pairs.
#define SAMPLE_COUNT 15

uniform sampler2D u_texture;
uniform float SampleWeights[SAMPLE_COUNT];
uniform vec2 SampleOffsets[SAMPLE_COUNT];

varying vec2 v_texCoord;

void main()
{
    vec4 c = vec4(0.0);
    for (int i = 0; i < SAMPLE_COUNT; i++)
        c += texture2D(u_texture, v_texCoord + SampleOffsets[i]) * SampleWeights[i];
    gl_FragColor = c;
}
