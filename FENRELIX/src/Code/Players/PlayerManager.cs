using FENRELIX.Code.GUI;
using FENRELIX.Code.GUI.Input;
using FENRELIX.Code.Things;
using Microsoft.Xna.Framework;

namespace FENRELIX.Code.Players
{
    /// <summary>
    /// Holds the players, each with a fresh deck, and the input handler of each controller.
    /// Player 1 is Players[0].
    /// </summary>
    public static class PlayerManager
    {
        public const int MaxPlayers = 2;

        public static Player[] Players { get; private set; } = new Player[0];

        /// <summary>
        /// Input handlers indexed by controller (ControllerIndex.One is 0).
        /// </summary>
        public static InputHandler[] Inputs { get; private set; } = new InputHandler[(int)ControllerIndex.None];

        /// <summary>
        /// Creates the players and their decks. Called once at start and for a new game.
        /// </summary>
        public static void init()
        {
            Players = new Player[MaxPlayers];
            for (int i = 0; i < MaxPlayers; i++)
            {
                Player player = new Player(i, (ControllerIndex)i);
                player.Deck = new Deck(player);
                Players[i] = player;
            }
        }

        public static Player GetPlayer(int index)
        {
            return index >= 0 && index < Players.Length ? Players[index] : null;
        }

        public static Player GetPlayer()
        {
            return GetPlayer(0);
        }

        public static Player getPlayer()
        {
            return GetPlayer(0);
        }

        public static PlayerUnit GetFirstPlayerUnit()
        {
            Player player = GetPlayer(0);
            return player != null ? player.ActiveUnit : null;
        }

        public static PlayerUnit getFirstPlayerUnit()
        {
            return GetFirstPlayerUnit();
        }

        public static bool IsAnyonePlanning()
        {
            return getPlanningPlayerUnit() != null;
        }

        /// <summary>
        /// The unit of the first player that is planning, or null.
        /// </summary>
        public static PlayerUnit getPlanningPlayerUnit()
        {
            foreach (Player player in Players)
            {
                if (player != null && player.FocusMode == Player.FocusPhase.PLANNING && player.ActiveUnit != null)
                    return player.ActiveUnit;
            }
            return null;
        }
    }
}
