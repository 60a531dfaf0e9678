// Blurred bloom (u_texture) over the original scene (BaseSampler), each with its own
// saturation and intensity; the scene is darkened where the bloom is bright.
uniform sampler2D u_texture;
uniform sampler2D BaseSampler;
uniform float BloomIntensity;
uniform float BaseIntensity;
uniform float BloomSaturation;
uniform float BaseSaturation;

varying vec2 v_texCoord;

vec4 AdjustSaturation(vec4 color, float saturation)
{
    float grey = dot(color.rgb, vec3(0.3, 0.59, 0.11));
    return mix(vec4(grey), color, saturation);
}

void main()
{
    vec4 bloom = AdjustSaturation(texture2D(u_texture, v_texCoord), BloomSaturation) * BloomIntensity;
    vec4 base = AdjustSaturation(texture2D(BaseSampler, v_texCoord), BaseSaturation) * BaseIntensity;
    base *= 1.0 - clamp(bloom, 0.0, 1.0);
    gl_FragColor = base + bloom;
}
