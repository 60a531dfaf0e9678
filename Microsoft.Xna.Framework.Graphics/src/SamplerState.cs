/*
 * Carries a texture filter plus U and V address modes as plain settable properties; LinearClamp is
 * one shared mutable instance, so setting its properties changes it for every user.
 */
namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// Filter and address modes for sampling a texture.
    /// </summary>
    public class SamplerState
    {
        public static readonly SamplerState LinearClamp = new SamplerState
        {
            Filter = TextureFilter.Linear,
            AddressU = TextureAddressMode.Clamp,
            AddressV = TextureAddressMode.Clamp,
        };

        public TextureFilter Filter { get; set; }
        public TextureAddressMode AddressU { get; set; }
        public TextureAddressMode AddressV { get; set; }
    }
}
