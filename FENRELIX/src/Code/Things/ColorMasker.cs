namespace FENRELIX.Code.Things
{
    /// <summary>
    /// Hue replacement for the masked parts of a sprite (e.g. a player's team colours), fed to the
    /// ColorMask shader: masked pixels take Hue (Hue2 for the second mask channel) and have the
    /// saturation and value additions applied; EmissiveLighting makes them glow regardless of
    /// light.
    /// </summary>
    public class ColorMasker
    {
        public float Hue;
        public float Hue2;
        public float SaturationAddition;
        public float SaturationAddition2;
        public float ValueAddition;
        public float ValueAddition2;
        public float EmissiveLighting;
    }
}
