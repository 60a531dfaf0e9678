namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// How RenderMesh lays a quad into the tilted render world: Flat lies on the ground plane,
    /// Billboard stands upright on its anchor, and every other type faces the camera at the depth
    /// of its anchor. All of them cover the same pixels on screen; they differ in depth and
    /// normal, which the lit shaders use.
    /// </summary>
    public enum RenderMeshType
    {
        SpriteQuad,
        SimpleQuad,
        Billboard,
        Flat,
        PerspectiveQuad,
        MESH_QUAD,
        ROUNDRECT,
        Handle,
        SpriteDrawable,
    }
}
