/*
 * Manages one player's cards as they move between zones: the Library draw pile, the Hand, per-slot
 * Active stacks, fixed Passive slots, the Collection and the Store. Cards move from Library to
 * Hand through the draw methods, from Hand into a slot through playCard, which runs doCardEffects
 * to equip weapons or apply upgrades, and back out through discard, which undoes those effects.
 * Slot numbers are shared: 0 to Active.Length-1 address active stacks, and higher numbers address
 * Passive[slot - Active.Length]. Slot sizes and hand size come from ProgressManager counters, so
 * update must run each frame to rebuild the passive slots after a counter change. Save and Load
 * write and read the same fields in the same fixed order.
 */
using System.Collections.Generic;
using System.Linq;
using FENRELIX.Code.Combat;
using FENRELIX.Code.Things;
using Microsoft.Xna.Framework;

namespace FENRELIX.Code.Players
{
    public class Deck
    {
        // Constants
        public static readonly string[] DAMAGING_ACTIVES = {"Slam", "Snipe", "ClusterbombGP", "Sidearm", "Orb", "Uppercut", "Jumper", "Tracker", "Hook", "Heal",
                                                           "RoyceSlam", "RoyceSnipe", "RoyceClusterbombGP", "RoyceSidearm", "RoyceOrb", "RoyceUppercut", "RoyceJumper", "RoyceTracker", "RoyceHook", "RoyceHeal"};
        /// <summary>
        /// Empty, so the passive loop in CalcNumDamaging never adds to the count.
        /// </summary>
        public static readonly string[] DAMAGING_PASSIVES = {};

        /// <summary>
        /// Result of GetSlotType: ACTIVE for the base card of a stack, UPGRADE for any later card
        /// in a stack, PASSIVE for a passive slot, and NONE for null or a card not in play.
        /// </summary>
        public enum SlotType
        {
            NONE,
            ACTIVE,
            UPGRADE,
            PASSIVE,
        }

        // Private data
        private const int VERSION = 1;

        /// <summary>
        /// Scratch buffer for discardFirstUsedSlot, which can't remove cards from a stack while
        /// enumerating it; it is cleared after each slot.
        /// </summary>
        private List<Card> _toRemove = new List<Card>();
        /// <summary>
        /// Reused by CalcNumUniqueCards to gather distinct names; it is cleared at the start of
        /// each call.
        /// </summary>
        private List<string> cardTypes = new List<string>();

        // Deck Properties
        public Player Owner { get; private set; }
        public List<Card> Library { get; private set; }
        public List<Card> Hand { get; private set; }
        /// <summary>
        /// One stack per active slot: element 0 is the base card, usually a weapon, and later
        /// elements are upgrades applied to it. An empty list means an empty slot, never null after
        /// SetupActiveSlots.
        /// </summary>
        public List<Card>[] Active { get; set; }
        /// <summary>
        /// Fixed-length array where null marks an empty slot; index i is addressed elsewhere as
        /// slot Active.Length + i.
        /// </summary>
        public Card[] Passive { get; set; }
        public List<Card> Collection { get; private set; }
        public List<Card> Store { get; private set; }

        private List<Card> TempHolder { get; set; }
        /// <summary>
        /// Card names that discard refuses unless ignoreImmunity is true; duplicates may be added,
        /// and Contains matches any of them.
        /// </summary>
        private List<string> ImmuneToDiscard { get; set; }
        /// <summary>
        /// Names queued by ForceNextDraw; the DrawCard overloads dequeue one name per call and take
        /// the first Library card with that name in place of the normal choice.
        /// </summary>
        private Queue<string> ForceDrawQueue { get; set; }
        /// <summary>
        /// Active slot that discardRandomUsedSlot blows out next; -1 means none, and
        /// DiscardActiveSlot returns at once for it.
        /// </summary>
        public int NextDiscardSlot { get; set; }
        public float NextDrawTime { get; private set; }
        /// <summary>
        /// Cleared by the bulk discard methods for the length of their loop, so discard skips its
        /// per-card World.getFrame call.
        /// </summary>
        private bool PlayDiscardSound { get; set; }
        /// <summary>
        /// Monotonic id handed to each new Card by createCard; it is never reset, so ids stay
        /// unique within this deck.
        /// </summary>
        private int NextCardIndex { get; set; }
        
        
        /// <summary>
        /// The order here matters: SetupActiveSlots must run before SetupPassiveSlots, because
        /// passive discards use Active.Length. Counters are seeded only when zero, so existing
        /// progress keeps its stored sizes (4 active slots and hand size 999 are the first-run
        /// defaults).
        /// </summary>
        public Deck(Player owner)
        {
            Owner = owner;
            NextDrawTime = Owner.Data.DrawCooldown;
            Library = new List<Card>();
            Hand = new List<Card>();
            
            ProgressHelper.setCounterIfZero(ProgressManager.CounterSet.GENERAL, ProgressManager.MAX_ACTIVE_SIZE, 4);
            ProgressHelper.setCounterIfZero(ProgressManager.CounterSet.GENERAL, ProgressManager.MAX_PASSIVE_SIZE, 0);
            ProgressHelper.setCounterIfZero(ProgressManager.CounterSet.GENERAL, ProgressManager.MAX_HAND_SIZE, 999);
            
            SetupActiveSlots();
            SetupPassiveSlots();
            
            TempHolder = new List<Card>();
            ImmuneToDiscard = new List<string>();
            ForceDrawQueue = new Queue<string>();
            Collection = new List<Card>();
            Store = new List<Card>();
            NextDiscardSlot = -1;
            PlayDiscardSound = true;
            NextCardIndex = 0;
        }

        /// <summary>
        /// Recomputes the blow-out target from whatever stacks survived the reset.
        /// </summary>
        public void onWorldReset()
        {
            NextDiscardSlot = SelectNextDiscardSlot();
        }
        
        /// <summary>
        /// Builds a new array sized from the MAX_ACTIVE_SIZE counter and keeps the existing stacks
        /// at their indexes. The copy loop assumes the new size is at least the old one, so the
        /// counter must not shrink below the current Active.Length.
        /// </summary>
        private void SetupActiveSlots()
        {
            var newActive = new List<Card>[ProgressManager.getCounterValue(ProgressManager.CounterSet.GENERAL, ProgressManager.MAX_ACTIVE_SIZE)];
            
            for (int i = 0; i < newActive.Length; i++)
            {
                newActive[i] = new List<Card>();
            }

            // Null only on the first call from the constructor; later calls carry each old stack
            // into the same slot.
            if (Active != null)
            {
                for (int i = 0; i < Active.Length; i++)
                {
                    newActive[i] = Active[i];
                }
            }

            Active = newActive;
        }
        
        /// <summary>
        /// Resizes Passive to the MAX_PASSIVE_SIZE counter. Example: going from 3 slots to 1 keeps
        /// Passive[0], then sends Passive[1] and Passive[2] to the Library as slots Active.Length+1
        /// and Active.Length+2, bypassing discard immunity.
        /// </summary>
        private void SetupPassiveSlots()
        {
            var newPassive = new Card[ProgressManager.getCounterValue(ProgressManager.CounterSet.GENERAL, ProgressManager.MAX_PASSIVE_SIZE)];
            
            for (int i = 0; i < newPassive.Length; i++)
            {
                newPassive[i] = null;
            }

            if (Passive != null)
            {
                // Shrinking keeps only the leading passives; cards past the new length are
                // discarded.
                int oldSize = System.Math.Min(newPassive.Length, Passive.Length);
                
                for (int i = 0; i < oldSize; i++)
                {
                    newPassive[i] = Passive[i];
                }

                for (int i = oldSize; i < Passive.Length; i++)
                {
                    // Null entries are fine here because discard returns false for a null card.
                    discard(Passive[i], null, Active.Length + i, false, true);
                }
            }

            Passive = newPassive;
        }

        /// <summary>
        /// Maps the count of active enemy upgrades to a passive-slot count: 0–2 gives 1, 3–6 gives
        /// 2, 7–9 gives 3, and 10 or more gives 4. Example: 8 upgrades fails the &gt;= 10 check,
        /// passes &gt;= 7, and sets 3. Only the counter changes here; the Passive array is resized
        /// on the next update.
        /// </summary>
        public void SetupBonusPassiveSlots()
        {
            int numUpgrades = ProgressHelper.getNumEnemyUpgradesActive();

            if (numUpgrades >= 10)
            {
                ProgressManager.setCounter(ProgressManager.CounterSet.GENERAL, ProgressManager.MAX_PASSIVE_SIZE, 4);
            }
            else if (numUpgrades >= 7)
            {
                ProgressManager.setCounter(ProgressManager.CounterSet.GENERAL, ProgressManager.MAX_PASSIVE_SIZE, 3);
            }
            else if (numUpgrades >= 3)
            {
                ProgressManager.setCounter(ProgressManager.CounterSet.GENERAL, ProgressManager.MAX_PASSIVE_SIZE, 2);
            }
            else
            {
                ProgressManager.setCounter(ProgressManager.CounterSet.GENERAL, ProgressManager.MAX_PASSIVE_SIZE, 1);
            }
        }
        
        public void update(float elapsedSeconds)
        {
            // Compares the live array length with the counter each frame, so any code that changes
            // MAX_PASSIVE_SIZE takes effect here without calling SetupPassiveSlots itself.
            if (Passive.Length != ProgressManager.getCounterValue(ProgressManager.CounterSet.GENERAL, ProgressManager.MAX_PASSIVE_SIZE))
            {
                // Passive size was updated by an enemy upgrade
                this.SetupPassiveSlots();
            }
        }

        /// <summary>
        /// Returns the card that defines a slot: the passive card for slots at or past
        /// Active.Length, otherwise stack[0]. It returns null for an empty slot. The slot must be
        /// below Active.Length + Passive.Length.
        /// </summary>
        public Card GetBaseCard(int slot)
        {
            Card baseCard = null;
            if (slot >= this.Active.Length)
            {
                int passiveIndex = slot - this.Active.Length;
                baseCard = this.Passive[passiveIndex];
            }
            else
            {
                var cardStack = this.Active[slot];
                if (cardStack.Count > 0)
                {
                    baseCard = cardStack[0];
                }
            }
            return baseCard;
        }

        // Returns true if current cards contain a card of the right type; doesn't check for non-playable states like recharging
        private bool hasCard(Card.CardType type)
        {
            foreach (var card in Hand) {
                if (card.Type == type)
                {
                    return true;
                }
            }

            for (int i = 0; i < this.Active.Length; i++)
            {
                var cardStack = this.Active[i];
                if (cardStack.Count > 0)
                {
                    Card baseCard = cardStack[0];
                    if (baseCard.Type == type)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// For each active stack whose base card is a weapon, finds the equipped weapon in that
        /// slot on the unit, or else on the partner. When that weapon reports no ammo, every card
        /// in the stack goes to the Library and the stack is emptied.
        /// </summary>
        private void removeDeadCards()
        {
            for (int slot = 0; slot < this.Active.Length; slot++)
            {
                var cardStack = this.Active[slot];
                if (cardStack.Count > 0)
                {
                    Card baseCard = cardStack[0];
                    if (baseCard.Type == Card.CardType.WEAPON)
                    {
                        Weapon weapon = Owner.getUnit().getEquippedWeapon(slot);
                        if (weapon == null)
                        {
                            weapon = Owner.getPartner().getEquippedWeapon(slot);
                        }
                        if (weapon != null && !weapon.hasAmmo())
                        {
                            // discard only moves the card into the Library and undoes effects; the
                            // Clear after the loop is what empties the slot, and removing inside
                            // this foreach would break the enumeration.
                            foreach (var card in cardStack)
                            {
                                discard(card, baseCard, slot);
                            }
                            cardStack.Clear();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gives the new card the next index and places it in the Library. With cards in hand it is
        /// slipped in at a random position so the existing order stays intact; with an empty hand
        /// it is appended and the whole Library is reshuffled. Load relies on this, then pulls the
        /// card back out of the Library when it belongs elsewhere.
        /// </summary>
        public Card createCard(string name, Card.CardType type)
        {
            var newCard = new Card(name, type, NextCardIndex);
            NextCardIndex += 1;
            
            if (Hand.Count > 0)
            {
                InsertCardInLibrary(newCard);
            }
            else
            {
                Library.Add(newCard);
                ShuffleLibrary();
            }

            return newCard;
        }

        /// <summary>
        /// Same placement rules as the two-argument overload, but builds the card with an explicit
        /// cost, effect value and total earned cost, and returns nothing.
        /// </summary>
        public void createCard(string name, Card.CardType type, int cost, int effectValue, int totalEarnedCost)
        {
            var newCard = new Card(name, type, cost, effectValue, totalEarnedCost, NextCardIndex);
            NextCardIndex += 1;

            if (Hand.Count > 0)
            {
                InsertCardInLibrary(newCard);
            }
            else
            {
                Library.Add(newCard);
                ShuffleLibrary();
            }
        }
        
        /// <summary>
        /// Uses Deterministic.RandomInt for the position, so the random placement goes through that
        /// helper and not through Functions.Shuffle.
        /// </summary>
        private void InsertCardInLibrary(Card newCard)
        {
            int insertIndex = Deterministic.RandomInt(0, Library.Count, 253);
            
            Library.Insert(insertIndex, newCard);
        }

        // Returns true if current cards contain the card name and type; doesn't check for non-playable states like recharging
        public bool hasCard(string name, Card.CardType type)
        {
            foreach (var card in Library)
            {
                if (card.Name == name && card.Type == type)
                {
                    return true;
                }
            }
            foreach (var card in Hand)
            {
                if (card.Name == name && card.Type == type)
                {
                    return true;
                }
            }
            
            foreach (var slot in Active)
            {
                foreach (var card in slot)
                {
                    if (card != null && card.Name == name && card.Type == type)
                    {
                        return true;
                    }
                }
            }

            foreach (var card in Passive)
            {
                if (card != null && card.Name == name && card.Type == type)
                {
                    return true;
                }
            }

            return false;
        }
        
        /// <summary>
        /// Counts cards with this name in Library, Hand, every active stack card and the passives,
        /// regardless of type. Collection and Store are excluded.
        /// </summary>
        public int CalcNumCards(string name)
        {
            int num = 0;
            
            foreach (var card in Library)
            {
                if (card.Name == name)
                {
                    num++;
                }
            }
            
            foreach (var card in Hand)
            {
                if (card.Name == name)
                {
                    num++;
                }
            }
            
            foreach (var slot in Active)
            {
                foreach (var card in slot)
                {
                    if (card != null && card.Name == name)
                    {
                        num++;
                    }
                }
            }

            foreach (var card in Passive)
            {
                if (card != null && card.Name == name)
                {
                    num++;
                }
            }

            return num;
        }

        /// <summary>
        /// Returns the first name-and-type match in the search order Library, Hand, active stacks,
        /// passives, or null. When copies exist, the Library copy wins over one in play.
        /// </summary>
        public Card GetCard(string name, Card.CardType type)
        {
            foreach (var card in Library)
            {
                if (card.Name == name && card.Type == type)
                {
                    return card;
                }
            }
            foreach (var card in Hand)
            {
                if (card.Name == name && card.Type == type)
                {
                    return card;
                }
            }
            
            foreach (var slot in Active)
            {
                foreach (var card in slot)
                {
                    if (card != null && card.Name == name && card.Type == type)
                    {
                        return card;
                    }
                }
            }

            foreach (var card in Passive)
            {
                if (card != null && card.Name == name && card.Type == type)
                {
                    return card;
                }
            }
            
            return null;
        }
        
        // Returns true if this card is in an active or passive slot; doesn't check for non-playable states like recharging
        public bool IsCardInPlay(Card testCard)
        {
            foreach (var slot in Active)
            {
                foreach (var card in slot)
                {
                    if (card == testCard)
                    {
                        return true;
                    }
                }
            }

            foreach (var card in Passive)
            {
                if (card == testCard)
                {
                    return true;
                }
            }
            
            return false;
        }

        public SlotType GetSlotType(Card testCard)
        {
            if (testCard == null)
            {
                return SlotType.NONE;
            }

            foreach (var slot in Active)
            {
                foreach (var card in slot)
                {
                    if (card == testCard)
                    {
                        // A card found at stack index 0 is the base of the slot; a match at any
                        // later index is an upgrade stacked on it.
                        if (testCard == slot[0])
                        {
                            return SlotType.ACTIVE;
                        }
                        return SlotType.UPGRADE;
                    }
                }
            }

            foreach (var card in Passive)
            {
                if (card == testCard)
                {
                    return SlotType.PASSIVE;
                }
            }
            
            return SlotType.NONE;
        }

        /// <summary>
        /// Compares against the MAX_HAND_SIZE counter, which MAX_HAND_SIZE cards raise through
        /// doCardEffects.
        /// </summary>
        public bool isHandFull()
        {
            if (Hand.Count >= ProgressManager.getCounterValue(ProgressManager.CounterSet.GENERAL, ProgressManager.MAX_HAND_SIZE))
            {
                return true;
            }
            return false;
        }

        public Card DrawCardIfRoom()
        {
            if (isHandFull())
            {
                return null;
            }
            
            return DrawCard();
        }
        
        public Card DrawCardIfRoom(Card card)
        {
            if (isHandFull())
            {
                return null;
            }
            
            return DrawCard(card);
        }

        /// <summary>
        /// Takes the first Library card with this name, ignoring the forced-draw queue. The return
        /// right after Remove ends the foreach, so the enumeration never continues over the changed
        /// list.
        /// </summary>
        public Card drawCard(string name)
        {
            foreach (var card in Library)
            {
                if (card.Name == name) {
                    Library.Remove(card);
                    Hand.Add(card);
                    ScriptManager.onCardDrawn(card.Name);
                    return card;
                }
            }
            return null;
        }

        /// <summary>
        /// Same as the name overload, but picks the first Library card of the given type.
        /// </summary>
        public Card drawCard(Card.CardType type)
        {
            foreach (var card in Library)
            {
                if (card.Type == type) {
                    Library.Remove(card);
                    Hand.Add(card);
                    ScriptManager.onCardDrawn(card.Name);
                    return card;
                }
            }
            return null;
        }

        /// <summary>
        /// Draws a specific card, but a queued forced name takes priority: if a Library card has
        /// that name, it replaces the requested one. The queued name is consumed even when no card
        /// matches. Returns null when the final choice is not in the Library.
        /// </summary>
        public Card DrawCard(Card card)
        {
            if (ForceDrawQueue.Count > 0)
            {
                string drawName = ForceDrawQueue.Dequeue();
                
                foreach (Card c in Library)
                {
                    if (c.Name == drawName)
                    {
                        card = c;
                        break;
                    }
                }
            }
            
            foreach (var c in Library)
            {
                if (c == card)
                {
                    Library.Remove(card);
                    Hand.Add(card);
                    ScriptManager.onCardDrawn(card.Name);
                    return card;
                }
            }
            return null;
        }

        /// <summary>
        /// Draws from the front of the Library. Example: with "Orb" queued and the Library [Slam,
        /// Orb], the queue is dequeued, Orb is drawn, and Slam stays on top. If the queued name
        /// isn't in the Library, the name is still used up and Slam is drawn.
        /// </summary>
        public Card DrawCard()
        {
            if (Library.Count > 0)
            {
                if (ForceDrawQueue.Count > 0)
                {
                    string drawName = ForceDrawQueue.Dequeue();
                    
                    foreach (var card in Library)
                    {
                        if (card.Name == drawName)
                        {
                            Library.Remove(card);
                            Hand.Add(card);
                            ScriptManager.onCardDrawn(card.Name);
                            return card;
                        }
                    }
                }
                
                var existingCard = Library[0];
                Library.RemoveAt(0);
                Hand.Add(existingCard);
                ScriptManager.onCardDrawn(existingCard.Name);
                return existingCard;
            }
            return null;
        }

        /// <summary>
        /// Negative slots mean "first empty active slot"; when every slot is full this falls back
        /// to slot 0, where the card either stacks on the base or replaces the stack. Only the
        /// first Hand card with this name is played.
        /// </summary>
        public Card playCard(string cardName, int slot)
        {
            if (slot < 0) {
                slot = this.getFirstEmptySlot();
            }
            if (slot < 0) {
                slot = 0;
            }
            foreach (var card in Hand)
            {
                if (card.Name == cardName) {
                    return this.playCard(card, slot);
                }
            }
            return null;
        }

        /// <summary>
        /// Moves a Hand card into a slot. An active stack that can't accept it is emptied back to
        /// Hand first, and an occupied passive slot is returned to Hand. The card stays in the slot
        /// only if doCardEffects returns true; otherwise it is discarded to the Library as a
        /// one-shot. The slot must be 0 or more, because a negative slot leaves no stack and
        /// indexes Passive below zero.
        /// </summary>
        public Card playCard(Card card, int slot, bool notifyUI=true)
        {
            // Returns null, with no effects, when the Hand is empty, even if the given card came
            // from somewhere else.
            if (Hand.Count <= 0)
            {
                return null;
            }
            
            Hand.Remove(card);
            List<Card> cardStack = null;
            if (slot >= 0 && slot < this.Active.Length)
            {
                cardStack = this.Active[slot];
                if (!shouldStack(cardStack, card))
                {
                    foreach (var existing in cardStack)
                    {
                        // Replaced cards go back to the Hand, not the Library, and ignore discard
                        // immunity so the slot is always cleared.
                        discard(existing, cardStack[0], slot, true, true);
                    }
                    cardStack.Clear();
                }
            }
            int jointIndex = slot - this.Active.Length;
            // Slots at or past Active.Length are passive. Example: with 4 active slots, slot 5
            // gives jointIndex 1, and that passive is returned to Hand before the new card takes
            // its place.
            if (jointIndex >= 0) { // Passives
                discard(Passive[jointIndex], null, slot, true, true);
                Passive[jointIndex] = null;
            }
                
            // Read after any clearing above, so a card that didn't stack sees a null base and is
            // equipped as the new base card.
            var baseCard = cardStack == null || cardStack.Count <= 0 ? null : cardStack[0];
            if (doCardEffects(card, slot, baseCard, notifyUI))
            {
                if (cardStack != null) {
                    cardStack.Add(card);
                }
                else {
                    Passive[jointIndex] = card;
                }
            }
            else
            {
                discard(card, baseCard, slot);
            }

            string baseCardName = null;
            if (baseCard != null) {
                baseCardName = baseCard.Name;
            }
            
            // Recomputed after every play, because the costs and base names that
            // SelectNextDiscardSlot weighs have just changed.
            NextDiscardSlot = SelectNextDiscardSlot();
            ScriptManager.onCardPlayed(card.Name, baseCardName);

            if (Owner.Index == (int)PlayerIndex.One)
            {
                // Player one earns these achievements when the slot's summed card cost reaches 12,
                // or when a card is stacked on a base card with the same name.
                if (this.CalcSupplyUsed(slot) >= 12)
                {
                    ProgressHelper.UnlockAchievement("AchMaxFunctionSlot");
                }

                if (card.Name == baseCardName)
                {
                    ProgressHelper.UnlockAchievement("AchSelfCombo");
                }
            }
            
            return card;
        }

        /// <summary>
        /// Decides whether a card joins an existing stack. An empty stack always accepts and the
        /// card becomes the base, and UPGRADE_CAPACITY cards always stack. Any other card stacks
        /// only when the base card's weapon has upgrade data under the card's name. The base name
        /// must resolve through Owner.getWeapon to a non-null weapon.
        /// </summary>
        private bool shouldStack(List<Card> cardStack, Card card)
        {
            if (cardStack.Count <= 0)
            {
                return true;
            }

            if (card.Type == Card.CardType.UPGRADE_CAPACITY)
            {
                return true;
            }

            Card baseCard = cardStack[0];
            var weapon = Owner.getWeapon(baseCard.Name);
            if (weapon.getUpgradeData(card.Name) == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Applies a card's effect and returns whether the card stays in its slot: true for
        /// weapons, enemy upgrades, weapon upgrades and a capacity card with a base, and false for
        /// one-shot types and unknown types. With no player unit, it returns true without applying
        /// anything, so the card is simply placed.
        /// </summary>
        private bool doCardEffects(Card card, int slot, Card baseCard, bool notifyUI=true)
        {
            var playerUnit = Owner.getUnit();
            if (playerUnit == null) {
                return true;
            }
            var partner = Owner.getPartner();

            if (card.Type == Card.CardType.WEAPON)
            {
                // A weapon card in a slot above 3 is treated as a passive: it is applied as a
                // rank-1 upgrade to the unit and to its partner.
                if (slot > 3)
                {
                    playerUnit.applyUpgrade(card.Name, 1);
                    playerUnit.Partner.applyUpgrade(card.Name, 1);
                }
                else
                {
                    // A weapon with no base in the slot, or replayed as its own base, is equipped:
                    // its asset package starts loading, the weapon is picked up into the matching
                    // Weapon.SlotType, and the weapon UI is updated for player one when notifyUI
                    // is set.
                    if (baseCard == null || card == baseCard)
                    {
                        AssetManager.Instance.LoadPackageAsync(card.Name, PackageGroup.Weapons);
                        if (playerUnit.getData().PlayerUnitData.Partner != null)
                        {
                            playerUnit.pickupWeapon(card.Name, (Weapon.SlotType)slot);
                        }
                        else
                        {
                            partner.pickupWeapon(card.Name, (Weapon.SlotType)slot);
                        }

                        if (notifyUI && Owner.Index == (int)PlayerIndex.One)
                        {
                            InGameUI.m_weaponUI.InsertInSlot(slot);
                        }
                    }
                    else
                    {
                        // A weapon card stacked on another base acts as an upgrade to the weapon
                        // equipped in that slot, which is looked up on the unit first and then on
                        // the partner.
                        Weapon weapon = playerUnit.getEquippedWeapon(slot);
                        if (weapon == null)
                        {
                            weapon = partner.getEquippedWeapon(slot);
                        }
                        if (weapon != null)
                        {
                            weapon.applyUpgrade(card.Name);
                        }
                        return true;
                    }
                }
                return true;
            }
            
            if (card.Type == Card.CardType.ENEMY_UPGRADE)
            {
                // Raises the UPGRADE_RANKS counter named by the card; discard lowers it by 1
                // again.
                ProgressManager.changeCounter(ProgressManager.CounterSet.UPGRADE_RANKS, card.Name, 1);
                return true;
            }
            
            if (card.Type == Card.CardType.WEAPON_UPGRADE)
            {
                Weapon weapon = playerUnit.getEquippedWeapon(slot);
                if (weapon == null)
                {
                    weapon = partner.getEquippedWeapon(slot);
                }
                if (weapon != null)
                {
                    weapon.applyUpgrade(card.Name);
                }
                return true;
            }

            // Draws EffectValue cards from the Library without the hand-size check, then returns
            // false so the played card goes back to the Library.
            if (card.Type == Card.CardType.DRAW)
            {
                for (int i = 0; i < card.EffectValue; i++)
                {
                    DrawCard();
                }
                return false;
            }

            if (card.Type == Card.CardType.REFILL_AMMO)
            {
                playerUnit.refillAllWeaponAmmo();
                partner.refillAllWeaponAmmo();
                return false;
            }
            
            if (card.Type == Card.CardType.MAX_HAND_SIZE)
            {
                // Permanently raises the hand-size counter by EffectValue; the card itself is not
                // kept in play.
                ProgressManager.changeCounter(ProgressManager.CounterSet.GENERAL, ProgressManager.MAX_HAND_SIZE, card.EffectValue);
                return false;
            }

            // Adds EffectValue to the base card's MaxUpgrades, and discard subtracts the same
            // amount. With no base card, the card is rejected and playCard discards it.
            if (card.Type == Card.CardType.UPGRADE_CAPACITY)
            {
                if (baseCard == null)
                {
                    return false;
                }
                baseCard.MaxUpgrades += card.EffectValue;
                return true;
            }
            
            return false;
        }

        public bool HasActiveCard()
        {
            foreach (var active in Active)
            {
                if (active.Count > 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Appends the whole Hand to the end of the Library with no discard effects or script
        /// notifications.
        /// </summary>
        public void DiscardHand()
        {
            Library.AddRange(Hand);
            Hand.Clear();
        }

        /// <summary>
        /// Moves one card from Hand to the end of the Library, also without calling discard.
        /// </summary>
        public void discardFromHand(Card card)
        {
            Hand.Remove(card);
            Library.Add(card);
        }

        /// <summary>
        /// Sends a card to the Hand or the Library and undoes its play effects, but doesn't remove
        /// it from its slot; every caller clears the stack or passive entry itself. Returns false
        /// only for a null card or a name on the immunity list when ignoreImmunity is false, and in
        /// that case nothing moves. A non-negative unplayableTurns overwrites the card's value.
        /// </summary>
        public bool discard(Card card, Card baseCard, int slot, bool returnToHand=false, bool ignoreImmunity=false, int unplayableTurns=-1)
        {
            if (card == null)
            {
                return false;
            }
            if (!ignoreImmunity && ImmuneToDiscard.Contains(card.Name)) {
                return false;
            }
            if (unplayableTurns >= 0) {
                card.UnplayableTurns = unplayableTurns;
            }
            if (returnToHand) {
                Hand.Add(card);
            }
            else {
                Library.Add(card);
            }

            if (PlayDiscardSound) {
                World.getFrame();
            }

            string baseCardName = null;
            if (baseCard != null) {
                baseCardName = baseCard.Name;
            }
            ScriptManager.OnCardDiscarded(card.Name, baseCardName);
            
            PlayerUnit unit = Owner.getUnit();
            // Weapon effects are undone only when a unit exists; the card has already moved zones
            // and the script has already been notified either way.
            if (card.Type == Card.CardType.WEAPON)
            {
                if (unit == null)
                {
                    return true;
                }
                // A passive weapon removes its upgrade from both units, rebuilds their upgrades,
                // and then reapplies the weapon upgrades from the active stacks, since the rebuild
                // clears them too.
                if (slot > 3)
                {
                    ProgressManager.changeCounter(ProgressManager.CounterSet.UPGRADE_RANKS, card.Name, -1);
                    unit.RemoveUpgradeName(card.Name);
                    unit.Partner.RemoveUpgradeName(card.Name);
                    unit.RebuildUpgrades();
                    unit.Partner.RebuildUpgrades();
                    ReapplyWeaponUpgrades();
                }
                else
                {
                    // Only the base card unequips the weapon. A weapon stacked as an upgrade
                    // changes no equipment here.
                    if (card == baseCard)
                    {
                        // The asset package is unloaded only when no other active slot has a base
                        // card with the same name, so a weapon equipped twice keeps its assets.
                        if (ConfigOptions.AllowDeckUnloads)
                        {
                            bool isDuplicate = false;
                            for (int i = 0; i < Active.Length; i++)
                            {
                                if (i != slot)
                                {
                                    List<Card> curSlot = Active[i];
                                    if (curSlot.Count > 0 && card.Name == curSlot[0].Name)
                                    {
                                        isDuplicate = true;
                                        break;
                                    }
                                }
                            }
                            if (!isDuplicate)
                            {
                                AssetManager.UnloadPackage(card.Name);
                            }
                        }
                        unit.dropWeapon(card.Name, slot);
                    }
                }
                return true;
            }
            
            if (card.Type == Card.CardType.ENEMY_UPGRADE)
            {
                ProgressManager.changeCounter(ProgressManager.CounterSet.UPGRADE_RANKS, card.Name, -1);
                return true;
            }

            if (card.Type == Card.CardType.UPGRADE_CAPACITY) {
                if (baseCard != null)
                {
                    baseCard.MaxUpgrades -= card.EffectValue;
                }
                return true;
            }
            
            return true;
        }

        /// <summary>
        /// Repeatedly empties the cheapest occupied slot until available supply is no longer
        /// negative. Example: supply -3 with slot costs [6, 2, 0, 4] discards slot 1 (cost 2); if
        /// supply is still negative, slot 3 (cost 4) goes next. It stops when no slot has any cost
        /// left.
        /// </summary>
        public void DiscardUntilSupplyValid(bool returnToHand=false)
        {
            PlayDiscardSound = false;
            
            while (ProgressHelper.CalcAvailableSupply() < 0)
            {
                int lowestSupplySlot = GetLowestSupplySlot();
                if (lowestSupplySlot < 0)
                {
                    break;
                }
                
                DiscardSlot(lowestSupplySlot, returnToHand);
            }

            PlayDiscardSound = true;
        }

        /// <summary>
        /// Returns the first slot, active or passive, with the smallest positive cost. Zero-cost
        /// slots are never chosen, and -1 means every slot costs 0. The strict &lt; keeps the
        /// earlier slot on a tie.
        /// </summary>
        private int GetLowestSupplySlot()
        {
            int bestSlot = -1;
            int lowestCost = int.MaxValue;

            for (int i = 0; i < Active.Length + Passive.Length; i++)
            {
                int supplyUsed = CalcSupplyUsed(i);
                if (supplyUsed > 0 && supplyUsed < lowestCost)
                {
                    lowestCost = supplyUsed;
                    bestSlot = i;
                }
            }

            return bestSlot;
        }

        /// <summary>
        /// Empties every active stack without the per-card sound, leaving passives untouched;
        /// immunity is ignored by DiscardActiveSlot's default.
        /// </summary>
        public void DiscardAllActive(bool returnToHand=false)
        {
            PlayDiscardSound = false;
            
            for (int i = 0; i < this.Active.Length; i++)
            {
                DiscardActiveSlot(i, returnToHand);
            }

            PlayDiscardSound = true;
        }

        /// <summary>
        /// Discards a whole active stack, base first, then clears it. A negative slot is ignored.
        /// When cards are made unplayable for player one during a running world, the weapon UI
        /// shows the slot blowing out.
        /// </summary>
        public void DiscardActiveSlot(int slot, bool returnToHand=false, bool ignoreImmunity=true, int unplayableTurns=-1)
        {
            if (slot < 0) return;

            List<Card> cardStack = this.Active[slot];
            if (cardStack.Count > 0 && unplayableTurns > 0 && Owner.Index == (int)PlayerIndex.One && World.isRunning())
            {
                InGameUI.m_weaponUI.BlowOutSlot(slot);
            }
            
            foreach (var card in cardStack)
            {
                // Upgrades escape the unplayable penalty unless the Limiter_DeathPenalty rank is
                // above 0. Since the base card comes first, once the value is reset to -1 it stays
                // -1 for the rest of the stack.
                if (card != cardStack[0] && ProgressManager.getCounterValue(ProgressManager.CounterSet.UPGRADE_RANKS, "Limiter_DeathPenalty") <= 0)
                {
                    unplayableTurns = -1; // Upgrades only discard; doesn't blow out
                }
                discard(card, cardStack[0], slot, returnToHand, ignoreImmunity, unplayableTurns);
            }
            cardStack.Clear();
        }

        /// <summary>
        /// Returns every passive to the Library, or to the Hand, and nulls the slots. Unlike the
        /// other bulk discards, immunity is honored, yet the slot is nulled even when discard
        /// refuses the card.
        /// </summary>
        public void DiscardPassives(bool returnToHand=false)
        {
            PlayDiscardSound = false;
            
            for (int i = 0; i < this.Passive.Length; i++) {
                discard(this.Passive[i], null, this.Active.Length + i, returnToHand);
                this.Passive[i] = null;
            }

            PlayDiscardSound = true;
        }

        /// <summary>
        /// Converts a shared slot number to a passive index. Example: slot 5 with 4 active slots
        /// gives index 1. Indexes past the end are ignored, but the slot must not be below
        /// Active.Length.
        /// </summary>
        public void DiscardPassiveSlot(int slot, bool returnToHand=false, bool ignoreImmunity=true, int unplayableTurns=-1)
        {
            var passiveIndex = slot - Active.Length;
            if (passiveIndex >= Passive.Length)
            {
                return;
            }

            discard(Passive[passiveIndex], null, slot, returnToHand, ignoreImmunity, unplayableTurns);
            Passive[passiveIndex] = null;
        }

        /// <summary>
        /// Routes slots 0–3 to the active path and higher slots to the passive path, then
        /// recomputes the blow-out target.
        /// </summary>
        public void DiscardSlot(int slot, bool returnToHand=false, bool ignoreImmunity=true, int unplayableTurns=-1)
        {
            if (slot <= 3)
            {
                DiscardActiveSlot(slot, returnToHand, ignoreImmunity, unplayableTurns);
            }
            else
            {
                DiscardPassiveSlot(slot, returnToHand, ignoreImmunity, unplayableTurns);
            }

            UpdateNextDiscardSlot();
        }
        
        /// <summary>
        /// Removes one card from play by reference. Because a stack can only be discarded whole,
        /// removing an upgrade discards the slot and replays the remaining cards in order, so the
        /// base is equipped again and the other upgrades reapply. Passive matches go through
        /// DiscardPassiveSlot, which receives no unplayableTurns.
        /// </summary>
        public void DiscardCard(Card cardToDiscard, bool returnToHand=false, bool ignoreImmunity=true, int unplayableTurns=-1)
        {
            for (int i = 0; i < Active.Length; i++)
            {
                var foundCard = false;
                var cardStack = Active[i];
                var nonDiscardStack = new List<Card>();
                foreach (var card in cardStack)
                {
                    if (card == cardToDiscard)
                    {
                        foundCard = true;
                    }
                    else
                    {
                        nonDiscardStack.Add(card);
                    }
                }

                if (foundCard)
                {
                    if (cardToDiscard == cardStack[0])
                    {
                        DiscardActiveSlot(i, returnToHand, ignoreImmunity, unplayableTurns);
                    }
                    else
                    {
                        DiscardActiveSlot(i, returnToHand, ignoreImmunity, unplayableTurns);

                        foreach (var card in nonDiscardStack)
                        {
                            // Each survivor is pulled out of whichever zone discard sent it to and
                            // placed in the Hand, because playCard removes from Hand and refuses
                            // to run when the Hand is empty.
                            Library.Remove(card);
                            Hand.Remove(card);
                            Hand.Add(card);
                            playCard(card, i, false);
                        }
                    }

                    return;
                }
            }

            for (int i = 0; i < Passive.Length; i++)
            {
                if (Passive[i] == cardToDiscard)
                {
                    DiscardPassiveSlot(Active.Length + i, returnToHand, ignoreImmunity);
                }
            }
        }
        
        /// <summary>
        /// Sums CalcSupplyUsed over the active stacks plus the cost of each non-null passive.
        /// </summary>
        public int CalcTotalSupplyUsed()
        {
            int total = 0;
            for (int i = 0; i < this.Active.Length; i++)
            {
                total += this.CalcSupplyUsed(i);
            }
            for (int i = 0; i < this.Passive.Length; i++)
            {
                var card = this.Passive[i];
                if (card != null) {
                    total += card.GetCost();
                }
            }
            return total;
        }

        /// <summary>
        /// Sum of GetCost over every card in an active stack, or the single passive's cost; 0 for a
        /// negative or empty slot. Example: a base costing 3 with two upgrades costing 2 each gives
        /// 7. The slot must be below Active.Length + Passive.Length.
        /// </summary>
        public int CalcSupplyUsed(int slot)
        {
            if (slot < 0)
            {
                return 0;
            }
            
            int total = 0;
            if (slot < this.Active.Length) {
                List<Card> cardStack = this.Active[slot];
                foreach (var card in cardStack) {
                    total += card.GetCost();
                }
            }
            else {
                var passiveIndex = slot - this.Active.Length;
                var passiveCard = Passive[passiveIndex];
                if (passiveCard != null) {
                    total += passiveCard.GetCost();
                }
            }
            return total;
        }

        /// <summary>
        /// Walks the active slots in order and stops after the first slot where any card was
        /// actually discarded. Immune cards stay in the stack, while successfully discarded ones
        /// are removed afterward through the _toRemove buffer. The refundFraction argument is not
        /// read.
        /// </summary>
        public void discardFirstUsedSlot(float refundFraction)
        {
            for (int i = 0; i < this.Active.Length; i++) {
                bool actuallyDiscarded = false;
                List<Card> cardStack = this.Active[i];
                foreach (var card in cardStack) {
                    if (discard(card, cardStack[0], i))
                    {
                        _toRemove.Add(card);
                        actuallyDiscarded = true;
                    }
                }

                foreach (var card in _toRemove)
                {
                    cardStack.Remove(card);
                }
                _toRemove.Clear();

                if (actuallyDiscarded) {
                    return;
                }
            }
        }

        /// <summary>
        /// Blows out the slot chosen beforehand in NextDiscardSlot, making its cards unplayable for
        /// 2 turns, or setting no penalty in sandbox maps. Immunity is ignored, and the next target
        /// is chosen afterward.
        /// </summary>
        public void discardRandomUsedSlot()
        {
            int unplayableTurns = 2;
            if (Map.InSandbox())
            {
                unplayableTurns = -1;
            }
            DiscardActiveSlot(NextDiscardSlot, false, true, unplayableTurns);
            
            UpdateNextDiscardSlot();
        }

        public void UpdateNextDiscardSlot()
        {
            NextDiscardSlot = SelectNextDiscardSlot();
        }

        // We select a front slot to blow out in various priorities depending on available slots
        public int SelectNextDiscardSlot()
        {
            int numDamaging = CalcNumDamaging();
            int numActive = CalcNumActive();

            int bestOverall = -1;
            int highestCost = -1;
            
            int highestNonDamagingCost = -1;
            int bestNonDamagingMove = -1;

            for (int i = 0; i < Active.Length; i++)
            {
                int cost = CalcSupplyUsed(i);
                // Empty slots still compete at cost 0, so with every slot empty bestOverall
                // becomes slot 0.
                if (cost > highestCost)
                {
                    bestOverall = i;
                    highestCost = cost;
                }

                List<Card> cardStack = Active[i];
                if (cardStack.Count > 0)
                {
                    Card baseCard = cardStack[0];
                    if (!DAMAGING_ACTIVES.Contains(baseCard.Name) && cost > highestNonDamagingCost)
                    {
                        bestNonDamagingMove = i;
                        highestNonDamagingCost = cost;
                    }
                }
            }
            
            //Two lowest damagers are enough to take a victory off the table, so we always prioritize our high-cost options then
            if (numActive == 1 || numDamaging >= 2)
            {
                return bestOverall;
            }

            return bestNonDamagingMove;
        }

        /// <summary>
        /// Counts active stacks whose base card name is in DAMAGING_ACTIVES, plus passives listed
        /// in DAMAGING_PASSIVES.
        /// </summary>
        private int CalcNumDamaging()
        {
            int numDamaging = 0;
            for (int i = 0; i < Active.Length; i++)
            {
                List<Card> cardStack = Active[i];
                if (cardStack.Count > 0)
                {
                    Card baseCard = cardStack[0];
                    if (DAMAGING_ACTIVES.Contains(baseCard.Name))
                    {
                        numDamaging += 1;
                    }
                }
            }

            for (int i = 0; i < Passive.Length; i++)
            {
                Card passiveCard = Passive[i];
                if (passiveCard != null && DAMAGING_PASSIVES.Contains(passiveCard.Name))
                {
                    numDamaging += 1;
                }
            }

            return numDamaging;
        }

        private int CalcNumActive()
        {
            int numActive = 0;
            for (int i = 0; i < Active.Length; i++)
            {
                List<Card> cardStack = Active[i];
                if (cardStack.Count > 0)
                {
                    numActive += 1;
                }
            }

            return numActive;
        }

        /// <summary>
        /// Draws until the Hand reaches MAX_HAND_SIZE or the Library runs out; DrawCardIfRoom
        /// returns null in either case, which ends the loop.
        /// </summary>
        public void drawFullHand()
        {
            while (DrawCardIfRoom() != null) {
                if (Library.Count <= 0) {
                    return;
                }
            }
        }

        public void ShuffleLibrary()
        {
            Functions.Shuffle(Library);
        }

        /// <summary>
        /// Builds a new flat list in zone order: Library, Hand, active stacks, non-null passives.
        /// Collection and Store are left out.
        /// </summary>
        public List<Card> GetAllCards()
        {
            var all = new List<Card>();
            
            all.AddRange(Library);
            all.AddRange(Hand);
            
            for (int i = 0; i < Active.Length; i++)
            {
                all.AddRange(Active[i]);
            }

            for (int i = 0; i < Passive.Length; i++)
            {
                if (Passive[i] != null)
                {
                    all.Add(Passive[i]);
                }
            }
            
            return all;
        }
        
        public List<Card> GetCardsInPlay()
        {
            var cards = new List<Card>();
            
            for (int i = 0; i < Active.Length; i++)
            {
                cards.AddRange(Active[i]);
            }

            for (int i = 0; i < Passive.Length; i++)
            {
                if (Passive[i] != null)
                {
                    cards.Add(Passive[i]);
                }
            }
            
            return cards;
        }
        
        /// <summary>
        /// Counts distinct names across GetAllCards; copies of one name count once.
        /// </summary>
        public int CalcNumUniqueCards()
        {
            cardTypes.Clear();
            
            var all = GetAllCards();
            foreach (var a in all)
            {
                if (!cardTypes.Contains(a.Name))
                {
                    cardTypes.Add(a.Name);
                }
            }

            return cardTypes.Count;
        }
        
        /// <summary>
        /// Counts the Library, Hand and active stack cards; passives are not included.
        /// </summary>
        private int CalcCardCount()
        {
            int total = this.Library.Count;
            total += this.Hand.Count;
            
            for (int i = 0; i < this.Active.Length; i++) {
                List<Card> cardStack = this.Active[i];
                foreach (var card in cardStack) {
                    total++;
                }
            }
            
            return total;
        }

        /// <summary>
        /// Counts only Library and Hand cards whose IsPlayable check passes. In-play cards are
        /// added separately by CalcNumAvailableCards.
        /// </summary>
        public int CalcNumPlayableCards()
        {
            int totalCards = 0;
            
            foreach (var card in Library)
            {
                if (card.IsPlayable())
                {
                    totalCards++;
                }
            }
            
            foreach (var card in Hand)
            {
                if (card.IsPlayable())
                {
                    totalCards++;
                }
            }

            return totalCards;
        }

        /// <summary>
        /// Adds every card in play, base and upgrades, plus filled passives, to the playable count,
        /// without checking whether those cards are playable.
        /// </summary>
        public int CalcNumAvailableCards()
        {
            int totalCards = CalcNumPlayableCards();
            
            for (int i = 0; i < Active.Length; i++)
            {
                totalCards += Active[i].Count;
            }
            
            for (int i = 0; i < Passive.Length; i++)
            {
                if (Passive[i] != null)
                {
                    totalCards++;
                }
            }

            return totalCards;
        }
        
        /// <summary>
        /// Clears immunity first so that the discard calls below, which honor immunity, move every
        /// active card. Hand cards are appended directly, while active stacks go through discard to
        /// unequip weapons. Passives stay in place.
        /// </summary>
        public void ReturnAllToLibrary()
        {
            ImmuneToDiscard.Clear();

            Library.AddRange(Hand);
            Hand.Clear();

            for (int i = 0; i < this.Active.Length; i++) {
                List<Card> cardStack = this.Active[i];
                foreach (var card in cardStack) {
                    discard(card, cardStack[0], i);
                }

                cardStack.Clear();
            }
        }

        /// <summary>
        /// Replays doCardEffects for every card in play, for example to rebuild unit state. After
        /// the first loop, slot equals Active.Length, so passive i is replayed as slot
        /// Active.Length + i with no base card.
        /// </summary>
        public void RedoCardEffects()
        {
            int slot;
            for (slot = 0; slot < this.Active.Length; slot++) {
                var cardStack = this.Active[slot];
                foreach (var card in cardStack) {
                    doCardEffects(card, slot, cardStack[0]);
                }
            }

            for (int i = 0; i < this.Passive.Length; i++) {
                Card card = this.Passive[i];
                if (card != null) {
                    doCardEffects(card, i + slot, null);
                }
            }
        }

        /// <summary>
        /// Replays only the stacked weapon and weapon-upgrade cards, so base weapons are not picked
        /// up again; discard calls this after a unit rebuild.
        /// </summary>
        public void ReapplyWeaponUpgrades()
        {
            for (int i = 0; i < this.Active.Length; i++) {
                var cardStack = this.Active[i];
                foreach (var card in cardStack) {
                    var baseCard = cardStack[0];
                    // Base cards are skipped so weapons are not picked up again; only weapon
                    // upgrade effects are reapplied.
                    if (card != baseCard && (card.Type == Card.CardType.WEAPON || card.Type == Card.CardType.WEAPON_UPGRADE)) {
                        doCardEffects(card, i, cardStack[0]);
                    }
                }
            }
        }

        public int getLibrarySize()
        {
            return Library.Count;
        }

        /// <summary>
        /// Returns the lowest active slot with an empty stack, or -1 when all are filled.
        /// </summary>
        public int getFirstEmptySlot()
        {
            for (int i = 0; i < this.Active.Length; i++)
            {
                if (this.Active[i].Count == 0)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Swaps the two stacks and the matching slots on both the unit and the partner, so the
        /// card and equipment positions stay aligned. Both units must exist.
        /// </summary>
        public void swapSlots(int slotA, int slotB)
        {
            List<Card> slotContents = this.Active[slotA];
            this.Active[slotA] = this.Active[slotB];
            this.Active[slotB] = slotContents;

            Owner.getUnit().swapSlots(slotA, slotB);
            Owner.getPartner().swapSlots(slotA, slotB);
            
            UpdateNextDiscardSlot();
        }

        /// <summary>
        /// Adds only the name; the type argument is ignored, so every card sharing the name becomes
        /// immune.
        /// </summary>
        public void MakeImmuneToDiscard(string name, Card.CardType type)
        {
            ImmuneToDiscard.Add(name);
        }

        public void ClearDiscardImmunity()
        {
            ImmuneToDiscard.Clear();
        }

        /// <summary>
        /// Queues only the name. The next DrawCard call takes the first Library card with that
        /// name, if one exists.
        /// </summary>
        public void ForceNextDraw(string name, Card.CardType type)
        {
            ForceDrawQueue.Enqueue(name);
        }

        /// <summary>
        /// Discards the first card with this name, searching the active stacks in order and then
        /// the passives, ignoring immunity. It removes just that card. If the card was a base, the
        /// next upgrade becomes stack[0]. The return after Remove stops the enumeration at once.
        /// </summary>
        public void DiscardCard(string name)
        {
            int slot = 0;
            foreach (var cardStack in Active)
            {
                foreach (var card in cardStack)
                {
                    if (name == card.Name)
                    {
                        discard(card, cardStack[0], slot, false, true);
                        cardStack.Remove(card);
                        return;
                    }
                }
                slot++;
            }

            for (int i = 0; i < Passive.Length; i++)
            {
                if (Passive[i] != null && Passive[i].Name == name)
                {
                    discard(Passive[i], null, Active.Length + i, false, true);
                    Passive[i] = null;
                    return;
                }
            }
        }

        /// <summary>
        /// Finds the first card with this name across all zones, takes a same-named card out of
        /// play, and then removes the found card from every list. A card that was only in play is
        /// left in the Library by DiscardCard's discard call, and the Library removal then takes it
        /// out.
        /// </summary>
        public void DestroyCard(string name)
        {
            var all = GetAllCards();
            
            foreach (var card in all)
            {
                if (name == card.Name)
                {
                    DiscardCard(name);
                    Library.Remove(card);
                    Hand.Remove(card);
                    Collection.Remove(card);
                    Store.Remove(card);
                    TempHolder.Remove(card);
                    return;
                }
            }
        }
        
        /// <summary>
        /// Levels up only the first match in GetAllCards order, so a Library copy is chosen before
        /// one in play.
        /// </summary>
        public void LevelUpCard(string name)
        {
            var all = GetAllCards();
            foreach (var card in all)
            {
                if (name == card.Name)
                {
                    card.LevelUp();
                    return;
                }
            }
        }

        /// <summary>
        /// Strict &lt; keeps the earliest card on a tie; null for an empty Hand.
        /// </summary>
        public Card getCheapestCardInHand()
        {
            Card bestCard = null;
            foreach (var card in Hand)
            {
                if (bestCard == null || card.GetCost() < bestCard.GetCost())
                {
                    bestCard = card;
                }
            }

            return bestCard;
        }
        
        /// <summary>
        /// Strict &gt; keeps the earliest card on a tie; null for an empty Hand.
        /// </summary>
        public Card getMostExpensiveCardInHand()
        {
            Card bestCard = null;
            foreach (var card in Hand)
            {
                if (bestCard == null || (card.GetCost() > bestCard.GetCost()))
                {
                    bestCard = card;
                }
            }

            return bestCard;
        }

        /// <summary>
        /// Conditional("DEBUG") removes every call to this method from builds without the DEBUG
        /// symbol.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        public void validateStatus()
        {
            var allCards = new List<Card>();
            foreach (var card in Library) {
                allCards.Add(card);
            }
            foreach (var card in Hand) {
                allCards.Add(card);
            }
            foreach (var cardStack in Active) {
                foreach (var card in cardStack) {
                    allCards.Add(card);
                }
            }
        }

        public void AdjustMaxActiveSize(int amount)
        {
            SetupActiveSlots();
        }

        /// <summary>
        /// Moves a card from the Collection to the end of the Library; the card is added even if
        /// the Collection didn't contain it.
        /// </summary>
        public void PutInDeck(Card card)
        {
            Collection.Remove(card);
            Library.Add(card);
        }

        /// <summary>
        /// Among the same-named cards in all zones, sends the one with the largest CreationTime.
        /// The strict &gt; keeps the first one found on a tie.
        /// </summary>
        public void SendToStore(string name)
        {
            Card recentCard = null;
            long recentTime = 0;
            
            var allCards = GetAllCards();
            foreach (var card in allCards)
            {
                if (name == card.Name)
                {
                    if (recentCard == null || card.CreationTime > recentTime)
                    {
                        recentCard = card;
                        recentTime = card.CreationTime;
                    }
                }
            }

            if (recentCard != null)
            {
                SendToStore(recentCard);
                return;
            }
        }

        /// <summary>
        /// Takes the card out of play if it is there, removes it from the Library and Hand, and
        /// puts it at the front of the Store.
        /// </summary>
        public void SendToStore(Card card)
        {
            DiscardCard(card);
            Library.Remove(card);
            Hand.Remove(card);
            
            Store.Insert(0, card);
        }

        /// <summary>
        /// Moves the first matching Store card to the back. The break is required because the list
        /// has just been changed.
        /// </summary>
        public void SendToBackOfStore(string cardName)
        {
            foreach (var card in Store)
            {
                if (card.Name == cardName)
                {
                    Store.Remove(card);
                    Store.Add(card);
                    break;
                }
            }
        }
        
        /// <summary>
        /// Buys the first Store card with this name; the return stops the enumeration after Store
        /// changes.
        /// </summary>
        public void Buy(string name)
        {
            foreach (var card in Store)
            {
                if (card.Name == name)
                {
                    Buy(card);
                    return;
                }
            }
        }

        /// <summary>
        /// Moves the card from the Store to the end of the Library and then runs its OnBought hook.
        /// </summary>
        public void Buy(Card card)
        {
            Store.Remove(card);
            Library.Add(card);
            card.OnBought();
        }

        public int CalcNumActivePowers()
        {
            int numPowers = 0;
            foreach (var slot in Active)
            {
                if (slot.Count > 0)
                {
                    numPowers++;
                }
            }

            return numPowers;
        }
        
        /// <summary>
        /// Clears the unplayable penalty on Library and Hand cards only; cards in play keep their
        /// values.
        /// </summary>
        public void HealAllCards()
        {
            foreach (var card in Library) {
                card.UnplayableTurns = 0;
            }
            
            foreach (var card in Hand) {
                card.UnplayableTurns = 0;
            }
        }

        /// <summary>
        /// Records one finished encounter: progress counters and flags for each base, upgrade,
        /// "UpgradeOnBase" combo and passive, plus per-card stats. Every card name in play must
        /// parse case-insensitively as an IStatsManager.Weapon member, because System.Enum.Parse
        /// throws otherwise. The stats are pushed at the end.
        /// </summary>
        public void RecordCardUsage()
        {
            ProgressManager.IncrementCounter(ProgressManager.CounterSet.GENERAL, ProgressManager.ENCOUNTERS_COMPLETED);
            App.Stats.IncrementStat(1, IStatsManager.StatType.Global, 0, 0, 0);

            for (int i = 0; i < Active.Length; i++)
            {
                List<Card> cardStack = Active[i];
                foreach (var card in cardStack)
                {
                    if (card == cardStack[0])
                    {
                        ProgressManager.IncrementCounter(ProgressManager.CounterSet.ACTIVES_USED, card.Name);
                        ProgressManager.setFlag(ProgressManager.FlagSet.ACTIVES_USED, card.Name, true);

                        IStatsManager.Weapon primaryWeapon = (IStatsManager.Weapon)System.Enum.Parse(typeof(IStatsManager.Weapon), card.Name, true);
                        App.Stats.IncrementStat(1, IStatsManager.StatType.Weapon, 1, (int)primaryWeapon, 0);
                    }
                    else
                    {
                        ProgressManager.IncrementCounter(ProgressManager.CounterSet.UPGRADES_USED, card.Name);
                        ProgressManager.setFlag(ProgressManager.FlagSet.UPGRADES_USED, card.Name, true);

                        IStatsManager.Weapon upgradeWeapon = (IStatsManager.Weapon)System.Enum.Parse(typeof(IStatsManager.Weapon), card.Name, true);
                        App.Stats.IncrementStat(1, IStatsManager.StatType.Weapon, 2, (int)upgradeWeapon, 0);

                        string combo = card.Name + "On" + cardStack[0].Name;
                        ProgressManager.IncrementCounter(ProgressManager.CounterSet.COMBOS_USED, combo);
                        ProgressManager.setFlag(ProgressManager.FlagSet.COMBOS_USED, combo, true);

                        IStatsManager.Weapon upgradeToStat = (IStatsManager.Weapon)System.Enum.Parse(typeof(IStatsManager.Weapon), card.Name, true);
                        IStatsManager.Weapon primaryStat = (IStatsManager.Weapon)System.Enum.Parse(typeof(IStatsManager.Weapon), cardStack[0].Name, true);
                        App.Stats.IncrementStat(1, IStatsManager.StatType.WeaponPair, 0, (int)upgradeToStat, 0);
                    }
                }
            }

            for (int i = 0; i < Passive.Length; i++)
            {
                Card card = Passive[i];
                if (card != null) {
                    ProgressManager.IncrementCounter(ProgressManager.CounterSet.PASSIVES_USED, card.Name);
                    ProgressManager.setFlag(ProgressManager.FlagSet.PASSIVES_USED, card.Name, true);

                    IStatsManager.Weapon passiveStat = (IStatsManager.Weapon)System.Enum.Parse(typeof(IStatsManager.Weapon), card.Name, true);
                    App.Stats.IncrementStat(1, IStatsManager.StatType.Weapon, 3, (int)passiveStat, 0);
                }
            }

            // Counts the upgrades of the 1_BaseAttacker unit data with a rank above 0. Each
            // threshold of 1, 5 and 10 bumps its own completion counter and unlocks its
            // achievement once that counter reaches 5. Example: 6 limiters bump the one-limiter
            // and five-limiter counters but not the ten-limiter counter.
            int numLimitersUsed = 0;
            UnitData visitorData = GameDataManager.getUnitData("1_BaseAttacker");
            foreach (UpgradeData upgradeData in visitorData.Upgrades)
            {
                if (ProgressManager.getCounterValue(ProgressManager.CounterSet.UPGRADE_RANKS, upgradeData.m_name) > 0)
                {
                    ProgressManager.setFlag(ProgressManager.FlagSet.LIMITERS_USED, upgradeData.m_name, true);
                    numLimitersUsed++;
                }
            }
            if (numLimitersUsed >= 1)
            {
                int counter = ProgressManager.IncrementCounter(ProgressManager.CounterSet.GENERAL, ProgressManager.ONE_LIMITER_COMPLETIONS);
                if (counter >= 5)
                {
                    ProgressHelper.UnlockAchievement("AchFightLimitersA");
                }
            }
            if (numLimitersUsed >= 5)
            {
                int counter = ProgressManager.IncrementCounter(ProgressManager.CounterSet.GENERAL, ProgressManager.FIVE_LIMITER_COMPLETIONS);
                if (counter >= 5)
                {
                    ProgressHelper.UnlockAchievement("AchFightLimitersB");
                }
            }
            if (numLimitersUsed >= 10)
            {
                int counter = ProgressManager.IncrementCounter(ProgressManager.CounterSet.GENERAL, ProgressManager.TEN_LIMITER_COMPLETIONS);
                if (counter >= 5)
                {
                    ProgressHelper.UnlockAchievement("AchFightLimitersC");
                }
            }

            // Encounters
            string encounterString = World.getMap().getName() + "_" + ScriptManager.LuaInterface["recentlyKilledGroup"];
            // An encounter name with no enum member makes Enum.Parse throw; the error is logged,
            // and PushData still runs.
            try
            {
                IStatsManager.Encounter encounterType = (IStatsManager.Encounter)System.Enum.Parse(typeof(IStatsManager.Encounter), encounterString, true);
                App.Stats.IncrementStat(1, IStatsManager.StatType.Encounter, 0, (int)encounterType, 0);
            }
            catch (System.Exception)
            {
                Debug.logError("No encounter entry for: " + encounterString);
            }

            App.Stats.PushData();
        }
        
        /// <summary>
        /// Writes a fixed sequence that Load reads back in the same order. Library and Hand entries
        /// carry name, unplayable turns and creation time. Active and passive entries carry name,
        /// slot and creation time. Store entries carry only the name. The passive index is saved
        /// relative to the Passive array, not as a shared slot number.
        /// </summary>
        public void Save(ISaveData saveData)
        {
            saveData.saveInt("VERSION", VERSION);
            
            saveData.saveInt("LibraryCount", Library.Count);
            foreach (var item in Library)
            {
                saveData.saveString(item.Name, item.Name);
                saveData.saveInt("UnplayableTurns", item.UnplayableTurns);
                saveData.saveLong("CreationTime", item.CreationTime);
            }

            saveData.saveInt("HandCount", Hand.Count);
            foreach (var item in Hand)
            {
                saveData.saveString(item.Name, item.Name);
                saveData.saveInt("UnplayableTurns", item.UnplayableTurns);
                saveData.saveLong("CreationTime", item.CreationTime);
            }

            // Counts cards across all stacks, because Load reads one flat list and places each
            // card by its saved slot.
            int activeCount = 0;
            for (int i = 0; i < Active.Length; i++)
            {
                List<Card> slot = Active[i];
                if (slot != null)
                {
                    activeCount += slot.Count;
                }
            }
            
            saveData.saveInt("ActiveCount", activeCount);
            for (int i = 0; i < Active.Length; i++)
            {
                List<Card> slot = Active[i];
                foreach (var card in slot)
                {
                    saveData.saveString(card.Name, card.Name);
                    saveData.saveInt("Slot", i);
                    saveData.saveLong("CreationTime", card.CreationTime);
                }
            }

            int passiveCount = 0;
            for (int i = 0; i < Passive.Length; i++)
            {
                Card card = Passive[i];
                if (card != null) {
                    passiveCount++;
                }
            }
            
            saveData.saveInt("Passive", passiveCount);
            for (int i = 0; i < Passive.Length; i++) {
                Card card = Passive[i];
                if (card != null) {
                    saveData.saveString(card.Name, card.Name);
                    saveData.saveInt("Slot", i);
                    saveData.saveLong("CreationTime", card.CreationTime);
                }
            }

            saveData.saveInt("StoreCount", Store.Count);
            foreach (var card in Store)
            {
                saveData.saveString(card.Name, card.Name);
            }
        }

        /// <summary>
        /// Rebuilds cards by name in the order Save wrote them. Every card is created as a WEAPON
        /// through createCard, which first puts it in the Library, and each section then moves it
        /// to its zone. Creation time is restored for every card; unplayable turns only for Library
        /// and Hand cards. No effects are run, so unit equipment is not restored here.
        /// </summary>
        public void Load(ILoadData loadData)
        {
            // Read to keep the stream position; the value is not checked in this method.
            int version = loadData.loadInt();
            
            int count = loadData.loadInt();
            for (int i = 0; i < count; i++)
            {
                string name = loadData.loadString();
                int unplayableTurns = loadData.loadInt();
                long creationTime = loadData.loadLong();
                // While the Hand is still empty, createCard appends and reshuffles, so the saved
                // Library order is not reproduced.
                var card = createCard(name, Card.CardType.WEAPON);
                card.UnplayableTurns = unplayableTurns;
                card.CreationTime = creationTime;
            }

            count = loadData.loadInt();
            for (int i = 0; i < count; i++)
            {
                string name = loadData.loadString();
                int unplayableTurns = loadData.loadInt();
                long creationTime = loadData.loadLong();
                var card = createCard(name, Card.CardType.WEAPON);
                card.UnplayableTurns = unplayableTurns;
                card.CreationTime = creationTime;
                Library.Remove(card);
                Hand.Add(card);
            }

            count = loadData.loadInt();
            for (int i = 0; i < count; i++)
            {
                string name = loadData.loadString();
                int slot = loadData.loadInt();
                long creationTime = loadData.loadLong();
                var card = createCard(name, Card.CardType.WEAPON);
                card.CreationTime = creationTime;
                // The saved slot must be below the current Active.Length; the null check only
                // covers a missing list, not a missing index.
                if (Active[slot] == null)
                {
                    Active[slot] = new List<Card>();
                }
                Active[slot].Add(card);
                Library.Remove(card);
                Hand.Remove(card);
            }

            count = loadData.loadInt();
            for (int i = 0; i < count; i++)
            {
                string name = loadData.loadString();
                int slot = loadData.loadInt();
                long creationTime = loadData.loadLong();
                var card = createCard(name, Card.CardType.WEAPON);
                card.CreationTime = creationTime;
                // The saved index must fit the current Passive array, whose length comes from the
                // MAX_PASSIVE_SIZE counter at this point.
                Passive[slot] = card;
                Library.Remove(card);
                Hand.Remove(card);
            }
            
            count = loadData.loadInt();
            for (int i = 0; i < count; i++)
            {
                string name = loadData.loadString();
                var card = createCard(name, Card.CardType.WEAPON);
                // SendToStore puts each card at the front of the Store after removing it from the
                // Library.
                SendToStore(card);
            }
        }
    }
}
