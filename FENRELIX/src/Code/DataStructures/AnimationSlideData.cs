/*
 * Declares an empty class with no fields, properties or methods.
 */
using Microsoft.Xna.Framework;
using Newtonsoft.Json;
using FENRELIX.Code.Helpers;

namespace FENRELIX.Code.DataStructures
{
    class AnimationSlideData
    {
    }
}
