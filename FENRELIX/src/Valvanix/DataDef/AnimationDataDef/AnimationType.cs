/*
 * Names the kinds of animation that AnimationDataDef's Type field selects.
 */
namespace Valvanix.DataDef.AnimationDataDef
{
    public enum AnimationType
    {
        Book,
        Slide,
        Constant,
        ConstantNoUpdate,
        Dataless,
        Random,
        Graft,
        Text
    }
}
