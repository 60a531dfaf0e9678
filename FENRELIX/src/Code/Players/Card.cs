using System.Collections.Generic;
using FENRELIX.Code.Combat;

namespace FENRELIX.Code.Players
{
    /// <summary>
    /// One card of a player's deck. Active slots 0 to 3 hold a base card with upgrade cards
    /// stacked on it; higher slot numbers are passive slots holding one card each. A card costs
    /// supply while in play, and after being blown out it stays unplayable for UnplayableTurns
    /// hands.
    /// </summary>
    public class Card : System.IComparable<Card>
    {
        public enum CardType
        {
            WEAPON,
            WEAPON_UPGRADE,
            ENEMY_UPGRADE,
            PLAYER_UPGRADE,
            POWER,
            DRAW,
            REFILL_AMMO,
            MAX_HAND_SIZE,
            UPGRADE_CAPACITY,
        }

        public enum SlotResult
        {
            SUCCESS,
            NO_CARD,
            NOT_ENOUGH_SUPPLY,
            SLOT_OCCUPIED,
            DUPLICATE_PASSIVE,
            DUPLICATE_UPGRADE,
            HIT_UPGRADE_LIMIT,
        }

        /// <summary>
        /// Upgrades a base card takes before bonuses.
        /// </summary>
        public const int BASE_UPGRADE_LIMIT = 1;

        private static readonly string[] BonusSlotFlags = { "BONUS_UPGRADE_SLOT_A", "BONUS_UPGRADE_SLOT_B", "BONUS_UPGRADE_SLOT_X", "BONUS_UPGRADE_SLOT_Y" };

        /// <summary>
        /// Cost and effect value last given for each card name, so a card recreated by name (a
        /// load, for instance) keeps them.
        /// </summary>
        private static readonly Dictionary<string, int[]> s_definitions = new Dictionary<string, int[]>();

        public string Name { get; private set; }
        public CardType Type { get; private set; }
        public int Index { get; private set; }
        public long CreationTime { get; set; }
        public int UnplayableTurns { get; set; }
        public int MaxUpgrades { get; set; }
        public int EffectValue { get; private set; }
        public int Level { get; private set; }
        public int TotalEarnedCost { get; private set; }
        private int _cost;

        /// <summary>
        /// A card of a known name; cost and effect come from its last definition (cost 1 if none).
        /// </summary>
        public Card(string name, CardType type, int index)
        {
            int[] definition;
            lock (s_definitions)
                s_definitions.TryGetValue(name, out definition);
            Init(name, type, definition != null ? definition[0] : 1, definition != null ? definition[1] : 0, 0, index);
        }

        public Card(string name, CardType type, int cost, int effectValue, int totalEarnedCost, int index)
        {
            lock (s_definitions)
                s_definitions[name] = new[] { cost, effectValue };
            Init(name, type, cost, effectValue, totalEarnedCost, index);
        }

        private void Init(string name, CardType type, int cost, int effectValue, int totalEarnedCost, int index)
        {
            Name = name;
            Type = type;
            _cost = cost;
            EffectValue = effectValue;
            TotalEarnedCost = totalEarnedCost;
            Index = index;
            Level = 1;
            CreationTime = App.getTime();
        }

        public int GetCost()
        {
            return _cost;
        }

        public bool IsPlayable()
        {
            return UnplayableTurns <= 0;
        }

        /// <summary>
        /// Each level adds one to the card's effect value.
        /// </summary>
        public void LevelUp()
        {
            Level++;
            EffectValue++;
        }

        /// <summary>
        /// A bought card counts as the newest and is playable at once.
        /// </summary>
        public void OnBought()
        {
            CreationTime = App.getTime();
            UnplayableTurns = 0;
        }

        /// <summary>
        /// Cards sort (in the hand screen) in the order they joined the deck.
        /// </summary>
        public int CompareTo(Card other)
        {
            return other == null ? 1 : Index.CompareTo(other.Index);
        }

        /// <summary>
        /// The weapon's icon for weapon cards, otherwise the card icon named after the card.
        /// </summary>
        public string GetIconName()
        {
            WeaponData weaponData = GameDataManager.getWeaponData(Name);
            if (weaponData != null && !string.IsNullOrEmpty(weaponData.Icon))
                return weaponData.Icon;
            return "GUI\\Icons\\Cards\\" + Name;
        }

        /// <summary>
        /// Draw, refill and hand-size cards take effect at once and are never installed in a slot.
        /// </summary>
        public bool needsSlot()
        {
            return Type != CardType.DRAW && Type != CardType.REFILL_AMMO && Type != CardType.MAX_HAND_SIZE;
        }

        /// <summary>
        /// Whether this card may go into an active slot holding cardStack: an upgrade needs a base
        /// card that takes it, not already stacked there, and a free upgrade place; any other card
        /// needs the slot empty.
        /// </summary>
        public SlotResult canUseSlot(List<Card> cardStack, int slot, Player player)
        {
            bool isUpgrade = Type == CardType.WEAPON_UPGRADE || Type == CardType.UPGRADE_CAPACITY;
            if (cardStack.Count == 0)
                return isUpgrade ? SlotResult.NO_CARD : SlotResult.SUCCESS;

            Card baseCard = cardStack[0];
            if (!Stacks(baseCard, player))
                return SlotResult.SLOT_OCCUPIED;

            for (int i = 1; i < cardStack.Count; i++)
            {
                if (cardStack[i].Name == Name)
                    return SlotResult.DUPLICATE_UPGRADE;
            }

            if (Type != CardType.UPGRADE_CAPACITY && cardStack.Count - 1 >= CalcUpgardeLimit(baseCard, slot))
                return SlotResult.HIT_UPGRADE_LIMIT;

            return SlotResult.SUCCESS;
        }

        /// <summary>
        /// Capacity cards stack on any base; other cards only where the base weapon has upgrade
        /// data under this card's name (the same rule Deck uses when playing).
        /// </summary>
        private bool Stacks(Card baseCard, Player player)
        {
            if (Type == CardType.UPGRADE_CAPACITY)
                return true;
            Weapon weapon = player != null ? player.getWeapon(baseCard.Name) : null;
            return weapon != null && weapon.getUpgradeData(Name) != null;
        }

        /// <summary>
        /// Upgrades the base card in an active slot may carry: the base limit, one more when the
        /// slot's bonus is unlocked, plus capacity added to the base card.
        /// </summary>
        public static int CalcUpgardeLimit(Card baseCard, int slot)
        {
            int limit = BASE_UPGRADE_LIMIT;
            if (HasUpgradeLimitBonus(slot))
                limit++;
            if (baseCard != null)
                limit += baseCard.MaxUpgrades;
            return limit;
        }

        public static bool HasUpgradeLimitBonus(int slot)
        {
            if (slot < 0 || slot >= BonusSlotFlags.Length)
                return false;
            return ProgressManager.hasFlag(ProgressManager.FlagSet.META_UPGRADES_UNLOCKED, BonusSlotFlags[slot]);
        }

        /// <summary>
        /// How many active slots have their upgrade bonus unlocked.
        /// </summary>
        public static int NumUpgradeSlots()
        {
            int count = 0;
            for (int slot = 0; slot < BonusSlotFlags.Length; slot++)
            {
                if (HasUpgradeLimitBonus(slot))
                    count++;
            }
            return count;
        }

        public override string ToString()
        {
            return Name + " (" + Type + ")";
        }
    }
}
