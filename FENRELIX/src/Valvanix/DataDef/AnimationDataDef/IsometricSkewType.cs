/*
 * Byte-backed choice of X, Y or None for AnimationDataDef's IsometricSkew field.
 */
namespace Valvanix.DataDef.AnimationDataDef
{
    public enum IsometricSkewType : byte
    {
        None,
        X,
        Y
    }
}
