/*
 * Manages pooled text boxes and advances the text boxes attached to things each frame. A static
 * pool builds boxes with IsShell set to false; Create fetches one and resets it, and Dispose
 * returns one to the pool. As a ThingSystem, it selects things that own text boxes and updates
 * them with elapsed time adjusted for the world speed modifier.
 */
using FENRELIX.Code.GUI;
using FENRELIX.Code.Things;
using Microsoft.Xna.Framework;

namespace FENRELIX.Code.Systems
{
    public sealed class TextSystem : ThingSystem
    {
        private static Pool<GUIComponentTextBox> s_pool;

        public static void InitPool()
        {
            s_pool = new Pool<GUIComponentTextBox>((Pool<GUIComponentTextBox> p) => new GUIComponentTextBox {IsShell = false});
            PoolManager.Add(s_pool);
        }

        public static void Dispose(GUIComponentTextBox textBox)
        {
            s_pool.Release(textBox);
        }

        public static GUIComponentTextBox Create()
        {
            // Clearing the box and resetting its data gives callers the same starting state
            // whether the pool built the box new or handed back a released one.
            GUIComponentTextBox ret = s_pool.Fetch();
            ret.Clear();
            ret.Data.Defaults();
            return ret;
        }

        public TextSystem() : base(typeof(TextComponent))
        {
            InitPool();
        }

        protected override bool OfInterest(Thing thing)
        {
            return thing.Text.TextBoxes.Count > 0;
        }

        protected override bool UpdateThing(Thing thing, float elapsed)
        {
            // A thing whose text boxes are all gone reports false and is not updated.
            if (thing.Text.TextBoxes.Count <= 0)
            {
                return false;
            }

            // Don't let time modifiers affect text boxes.
            if (thing.TimeModifierFraction < 1.0f)
            {
                // Lerps from the world speed modifier at fraction 0 to 1 at fraction 1, then
                // divides elapsed by the result. For example, SpeedModifier 0.5 with fraction 0
                // gives speed 0.5, which turns 0.016 s into 0.032 s. A fraction of 1 or more skips
                // this step.
                float speed = MathHelper.Lerp(World.SpeedModifier, 1f, thing.TimeModifierFraction);
                elapsed /= speed;
            }

            foreach (GUIComponentTextBox textBox in thing.Text.TextBoxes)
            {
                textBox.Update(elapsed);
            }
            return true;
        }
    }
}
