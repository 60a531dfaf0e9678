// Shows depth as grey where the sprite covers.
uniform sampler2D u_texture;

varying vec2 v_texCoord;
varying vec4 v_color;

void main()
{
    float a = texture2D(u_texture, v_texCoord).a * v_color.a;
    gl_FragColor = vec4(vec3(gl_FragCoord.z), 1.0) * a;
}
