// Textured, vertex-coloured sprite: positions are in render world space, u_modelView takes
// them to clip space. No #version line: the engine puts its #define lines first (GLSL 1.10).
uniform mat4 u_modelView;

attribute vec4 a_position;
attribute vec2 a_texCoord;
attribute vec4 a_color;

varying vec2 v_texCoord;
varying vec4 v_color;

void main()
{
    gl_Position = u_modelView * a_position;
    v_texCoord = a_texCoord;
    v_color = a_color;
}
