/*
 * Declares light kinds. Point and DirectionalShadow are aliases with the same values as Light and
 * LightAndShadow, so each alias compares equal to its match.
 */
using Microsoft.Xna.Framework;
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.Helpers;
using FENRELIX.Code.Helpers.Serialization;
using Valvanix.DataDef;

namespace FENRELIX.Code.Things
{
    public enum LightType
    {
        None,
        Light,
        LightAndShadow,
        Point = Light,
        DirectionalShadow = LightAndShadow,
    }
}
