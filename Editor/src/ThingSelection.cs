/*
 * Declares the editor's ThingSelection class, which has no members.
 */
using FENRELIX.Code.Things;

namespace Editor
{
    public class ThingSelection
    {
    }
}
