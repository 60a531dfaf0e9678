/*
 * Drives the on-screen weapon slot for the active player unit. Each Update shows the icon of that
 * unit's primary weapon, or its partner's when the unit has none, and puts the icon and highlight
 * animation into one of three states. A weapon that WeaponUI.canFire rejects is greyed with no
 * highlight. One that WeaponUI.shouldHightlight accepts is shown white with the highlight moved
 * onto it, and any other is white with no highlight. The scale helpers apply the same call to
 * every registered component, so all three images stay in step.
 */
using FENRELIX.Code.GUI;
using FENRELIX.Code.GUI.Input;
using FENRELIX.Code.Things;
using FENRELIX.Code.Players;
using Microsoft.Xna.Framework;
using FENRELIX.Code.Combat;

namespace FENRELIX.Code.GUI
{
    public class AltWeaponUI : UISystem
    {
        /// <summary>
        /// Shows off the current weapon in association with the AButton
        /// </summary>
        public GUIComponentImage AButtonWeaponImage { get; private set; }
        public GUIComponentImage AButtonSlot { get; private set; }
        public GUIComponentAnimation ActiveSlotHighlight { get; private set; }

        public AltWeaponUI()
        {
            AButtonWeaponImage = new GUIComponentImage(Vector2.Zero);
            addComponent(AButtonWeaponImage);
            
            AButtonSlot = new GUIComponentImage(Vector2.Zero);
            addComponent(AButtonSlot);

            ActiveSlotHighlight = new GUIComponentAnimation(Vector2.Zero);
            addComponent(ActiveSlotHighlight);
        }
        /// <summary>
        /// Restarts the highlight animation from its data's graphic, the same call Update makes
        /// when the highlight moves.
        /// </summary>
        public void onWorldReset()
        {
            ActiveSlotHighlight.setAnimation(ActiveSlotHighlight.Data.Graphic);
        }
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            Player player = PlayerManager.getPlayer();
            PlayerUnit pUnit = player.ActiveUnit;
            // With no active unit, or later no weapon or no icon, the method returns without
            // touching any component, so they keep last frame's state.
            if (pUnit == null)
                return;
            Weapon weapon = pUnit.getPrimaryWeapon();
            
            // unselected pUnits pass their primry weapon to their companions
            if (weapon == null)
                weapon = pUnit.Partner.getPrimaryWeapon();

            if (weapon == null)
                return;
            WeaponData data = weapon.getData();
            if (data.Icon != null)
            {
                AButtonWeaponImage.setTexture(weapon.getData().Icon);

                //Show if we can fire.
                if (!WeaponUI.canFire(player, weapon))
                {
                    // Half-intensity grey at full opacity marks a weapon that cannot fire.
                    Color col = new Color(.5f, .5f, .5f, 1f);
                    AButtonWeaponImage.setColor(col);
                    AButtonWeaponImage.ScaleTarget = 1f;
                    ActiveSlotHighlight.ScaleTarget = 0f;
                }
                //Hightlight
                else if (WeaponUI.shouldHightlight(weapon, pUnit))
                {
                    AButtonWeaponImage.setColor(Color.White);
                    AButtonWeaponImage.ScaleTarget = 1f;
                    
                    //If the highlight isn't where the component is curretly situated, then we need to set it to its animation
                    if (ActiveSlotHighlight.getLocation() != AButtonWeaponImage.getLocation()) 
                    {
                        ActiveSlotHighlight.setAnimation(ActiveSlotHighlight.Data.Graphic);
                    }
                    ActiveSlotHighlight.setLocation(AButtonWeaponImage.getLocation());
                    // While the world is not running, the highlight's scale target is left as it
                    // was, so it neither grows nor shrinks.
                    if (World.isRunning())
                    {
                        ActiveSlotHighlight.ScaleTarget = 1f;
                    }
                }
                //Normal.  
                else
                {
                    AButtonWeaponImage.setColor(Color.White);
                    AButtonWeaponImage.ScaleTarget = 1f;
                    ActiveSlotHighlight.ScaleTarget = 0f;
                }
                
            }
        }
        public void setScale(float scale)
        {
            foreach (var component in m_components)
            {
                component.setScale(scale);
            }
        }
        public void resetResolutionScale()
        {
            foreach (var component in m_components)
            {
                component.resetResolutionScale();
            }
        }
        public void modifyScale(float modifier)
        {
            foreach (var component in m_components)
            {
                component.modifyScale(modifier);
            }
        }
    }

}
