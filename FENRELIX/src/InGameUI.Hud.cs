using System.Collections.Generic;
using FENRELIX.Code.GUI;
using FENRELIX.Code.GUI.Input;
using FENRELIX.Code.Players;
using Microsoft.Xna.Framework;

namespace FENRELIX
{
    /// <summary>
    /// The HUD displays of InGameUI: health, weapons, the alternate weapon, one PlayerUI per
    /// player and the unit portraits (DataValueInt holds the id of the unit a portrait shows; the
    /// layout names them Portrait0 to Portrait5, three per player).
    /// </summary>
    public partial class InGameUI
    {
        private const int PortraitsPerPlayer = 3;

        public static HealthUI m_healthUI;
        public static WeaponUI m_weaponUI;
        private static readonly PlayerUI[] s_playerUIs = new PlayerUI[PlayerManager.MaxPlayers];

        public List<GUIComponentImage> Portraits { get; private set; }

        private void CreateHud()
        {
            AddUISystem(m_healthUI = new HealthUI(Vector2.Zero));
            AddUISystem(m_weaponUI = new WeaponUI(Vector2.Zero));
            AddUISystem(new AltWeaponUI());
            for (int i = 0; i < s_playerUIs.Length; i++)
            {
                var playerUI = new PlayerUI(Vector2.Zero);
                Player player = PlayerManager.GetPlayer(i);
                if (player != null) playerUI.setPlayer(player);
                s_playerUIs[i] = playerUI;
                AddUISystem(playerUI);
            }
            Portraits = new List<GUIComponentImage>();
            for (int i = 0; i < PortraitsPerPlayer * PlayerManager.MaxPlayers; i++)
            {
                var portrait = new GUIComponentImage(Vector2.Zero) { Name = "Portrait" + i };
                Portraits.Add(portrait);
                addComponent(portrait);
            }
        }

        private void OnHudControlSchemeChanged()
        {
            m_weaponUI.onControlSchemeChanged();
        }

        /// <summary>
        /// The display of the player on that controller, or null.
        /// </summary>
        public PlayerUI GetPlayerUI(ControllerIndex controllerIndex)
        {
            foreach (PlayerUI playerUI in s_playerUIs)
            {
                if (playerUI != null && playerUI.m_player != null && playerUI.m_player.ControllerIndex == controllerIndex) return playerUI;
            }
            return null;
        }

        public static PlayerUI getPlayerUI(int playerIndex)
        {
            return playerIndex >= 0 && playerIndex < s_playerUIs.Length ? s_playerUIs[playerIndex] : null;
        }

        /// <summary>
        /// The weapon slot under the cursor (see WeaponUI.checkSlotSelection).
        /// </summary>
        public static int checkSlotSelection(InputHandler input, out GUIComponent slotImage, bool requireClick = true, int ignoreSlot = -1)
        {
            return m_weaponUI.checkSlotSelection(input, out slotImage, requireClick, ignoreSlot);
        }

        /// <summary>
        /// The tooltip id of the weapon display's hovered slot.
        /// </summary>
        public static string getTooltipId()
        {
            return m_weaponUI != null ? m_weaponUI.getTooltipId() : null;
        }

        public void OnActiveUnitChanged(Player player)
        {
            PlayerUI playerUI = GetPlayerUI(player.ControllerIndex);
            if (playerUI != null) playerUI.OnActiveUnitChanged();
        }
    }
}
