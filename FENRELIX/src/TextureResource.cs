using FENRELIX.Code.Helpers;

namespace FENRELIX
{
    /// <summary>
    /// A texture named as a resource of a package.
    /// </summary>
    public class TextureResource : ResourceInfo
    {
        public TextureResource(string name) : base(name)
        {
        }

        public override ResourceInfo Copy(string name)
        {
            return new TextureResource(name);
        }
    }
}
