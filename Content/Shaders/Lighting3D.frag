// Texture times vertex colour, lit by the ambient light plus up to 4 point lights. Each light is
// 9 vec4: (x, y, height, radius), (r, g, b, intensity), then data this shader does not read.
#define LIGHT_COUNT 4
#define LIGHT_VEC4S 9

uniform sampler2D u_texture;
uniform vec3 u_ambientLight;
uniform vec4 u_LightData[LIGHT_COUNT * LIGHT_VEC4S];

varying vec2 v_texCoord;
varying vec4 v_color;
varying vec2 v_worldPos;

void main()
{
    vec3 light = u_ambientLight;
    for (int i = 0; i < LIGHT_COUNT; i++)
    {
        // The batcher uploads all 36 vec4 and the engine sizes the uniform by its active length
        // (GL trims unread trailing elements), so every vec4 of a slot is read: a slot that is
        // all zero (blankLight) is empty.
        float slot = 0.0;
        for (int j = 0; j < LIGHT_VEC4S; j++)
            slot += dot(abs(u_LightData[i * LIGHT_VEC4S + j]), vec4(1.0));
        vec4 posRadius = u_LightData[i * LIGHT_VEC4S];
        vec4 colorIntensity = u_LightData[i * LIGHT_VEC4S + 1];
        if (slot > 0.0 && posRadius.w > 0.0)
        {
            float falloff = clamp(1.0 - distance(v_worldPos, posRadius.xy) / posRadius.w, 0.0, 1.0);
            light += colorIntensity.rgb * colorIntensity.a * falloff;
        }
    }
    vec4 c = texture2D(u_texture, v_texCoord) * v_color;
    gl_FragColor = vec4(c.rgb * light, c.a);
}
