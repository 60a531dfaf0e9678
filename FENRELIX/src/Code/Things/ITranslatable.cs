using Microsoft.Xna.Framework;

namespace FENRELIX.Code.Things
{
    /// <summary>
    /// Something a TranslateTransform can move.
    /// </summary>
    public interface ITranslatable
    {
        Vector2 Location { get; set; }
    }
}
