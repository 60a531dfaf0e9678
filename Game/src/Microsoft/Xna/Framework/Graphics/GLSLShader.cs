namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// Text put in front of every GLSL shader source before it is compiled, such as the editor's
    /// "#define PREMUL\n" (premultiplied alpha); empty unless a host sets it.
    /// </summary>
    public static class GLSLShader
    {
        public static string PREAMBLE = "";
    }
}
