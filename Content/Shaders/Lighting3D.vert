// Sprite vertex shader that also passes the world position (render world Y is doubled, see
// SpriteBatchBase.CalcPositionInRenderWorldSpace) for the lights.
uniform mat4 u_modelView;

attribute vec4 a_position;
attribute vec2 a_texCoord;
attribute vec4 a_color;

varying vec2 v_texCoord;
varying vec4 v_color;
varying vec2 v_worldPos;

void main()
{
    gl_Position = u_modelView * a_position;
    v_texCoord = a_texCoord;
    v_color = a_color;
    v_worldPos = vec2(a_position.x, a_position.y * 0.5);
}
