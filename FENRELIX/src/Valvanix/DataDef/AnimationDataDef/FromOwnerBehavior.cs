/*
 * Three options chosen by AnimationDataDef fields such as LocationFromOwner and ScaleFromOwner.
 */
namespace Valvanix.DataDef.AnimationDataDef
{
    public enum FromOwnerBehavior
    {
        Maintain,
        Take,
        Ignore
    }
}
