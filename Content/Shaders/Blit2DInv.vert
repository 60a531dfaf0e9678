// Blit2D with the texture turned upside down (V runs the other way).
uniform mat4 u_modelView;

attribute vec4 a_position;
attribute vec2 a_texCoord;
attribute vec4 a_color;

varying vec2 v_texCoord;
varying vec4 v_color;

void main()
{
    gl_Position = u_modelView * a_position;
    v_texCoord = vec2(a_texCoord.x, 1.0 - a_texCoord.y);
    v_color = a_color;
}
