// Depth pre-pass: covered pixels write depth; the colour written is zero (no change under
// premultiplied alpha blending). Nearly transparent texels write nothing.
uniform sampler2D u_texture;

varying vec2 v_texCoord;
varying vec4 v_color;

void main()
{
    if (texture2D(u_texture, v_texCoord).a * v_color.a < 0.5)
        discard;
    gl_FragColor = vec4(0.0);
}
