/*
 * Shows the death screen's two continue buttons. The constructor asks the Lua script for the
 * current XP bonus multiplier and hides the option to continue with limiters when the multiplier
 * is 1.0 or less. CustomDraw fades the screen's texture in with its transition.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FENRELIX.Code.GUI.Input;

namespace FENRELIX.Code.GUI
{
    class DeathScreen : MenuScreen
    {
        public GUIComponentButton ContinueWithoutLimiters { get; set; }
        public GUIComponentButton ContinueWithLimiters { get; set; }

        public DeathScreen(ScreenManager screenManager) : base(screenManager)
        {
            CreateBack(1);
            CreateBackground();

            addComponent(ContinueWithoutLimiters = new GUIComponentButton(Vector2.Zero));
            addComponent(ContinueWithLimiters = new GUIComponentButton(Vector2.Zero));

            Load("Content\\Game\\GUI\\DeathScreen.xml");

            // The Lua chunk stores the result in the global TEMP_XP_BONUS, which is read back
            // straight away. A multiplier of 1.0 means no bonus, so only continuing without
            // limiters is offered.
            ScriptManager.LuaInterface.DoString("TEMP_XP_BONUS = CalcXpBonusMultiplier()", "chunk");
            double xpMultiplier = ScriptManager.LuaInterface.GetNumber("TEMP_XP_BONUS");
            if (xpMultiplier <= 1.0)
            {
                ContinueWithLimiters.HideAndDisable();
            }
        }

        /// <summary>
        /// Same fullscreen quad drawing as the store screen, with opacity 1 - TransitionPosition.
        /// </summary>
        public override void CustomDraw(SpriteBatch spriteBatch, Viewport viewport, TextureHandle texture)
        {
            float scale = GUIConstants.SCALED_TO_NATIVE_RATIO.X;
            Vector2 origin = Vector2.Zero;
            float rotation = 0;
            Vector2 drawLocation = getDrawLocation();

            Drawable drawable;
            DrawManager.getDrawable(out drawable);

            drawable.Texture = texture;
            drawable.Location = drawLocation;
            drawable.Rotation = rotation;
            drawable.Origin = origin;
            drawable.ScaleVector = new Vector2(scale);
            drawable.SpriteEffect = FullscreenSpriteEffect;
            drawable.MeshType = RenderMeshType.SimpleQuad;
            drawable.Color = Functions.setOpacity(Color.White, 1 - TransitionPosition);
            drawable.ScreenSpace = true;
            DrawManager.Begin(spriteBatch, BlendState.AlphaBlend);
            DrawManager.Draw(spriteBatch, ref drawable);
            DrawManager.End();
        }
    }
}
