/*
 * Tests deck rules, card upgrades and the store, the Jumper weapon, Lua map scripts and their
 * error reports, and saving and loading progress, all on the shipped Content. The constructor
 * gives each test a freshly started engine and reset scripts. Dispose stops script updates,
 * detaches the save device, reinitializes profiles, deletes the temp saves folder and stops the
 * engine. StartMap reproduces the launch screen's order: progress pre-load, the map's scripts, the
 * map, then BeginWorld and start.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using FENRELIX;
using FENRELIX.Code.Combat;
using FENRELIX.Code.GUI;
using FENRELIX.Code.Platform;
using FENRELIX.Code.Players;
using Microsoft.Xna.Framework;
using Xunit;
using Assert = Xunit.Assert;
using CounterSet = FENRELIX.ProgressManager.CounterSet;
using FlagSet = FENRELIX.ProgressManager.FlagSet;

namespace Tests
{
	/// <summary>
	/// Players' decks and cards, Lua scripts and saved progress, on the shipped Content.
	/// </summary>
	[Collection("Engine statics")]
	public class PlayTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so each test gets its own save folder.
		/// Dispose deletes the folder only if a test created it.
		/// </summary>
		readonly string _saves = Path.Combine(Path.GetTempPath(), "PlayTests" + Guid.NewGuid().ToString("N"));

		public PlayTests()
		{
			Engine.Start();
			// These are reset so that a test which changed script loading or removed scripts
			// cannot affect the next one.
			ProgressManager.SuppressLoadScripts = false;
			ScriptManager.RemovedScripts.Clear();
			ScriptManager.Reset();
		}

		public void Dispose()
		{
			ScriptManager.StopUpdates();
			// The save device is cleared and profiles are reinitialized, so nothing still points
			// into the folder deleted next.
			PlatformService.LocalSaveDevice = null;
			ProfileManager.Initialize();
			if (Directory.Exists(_saves)) Directory.Delete(_saves, true);
			Engine.Stop();
		}

		/// <summary>
		/// The deck is read from the player each time it is used, because tests replace it with a
		/// new Deck.
		/// </summary>
		static Deck Deck => PlayerManager.getPlayer().Deck;

		static string[] Names(IEnumerable<Card> cards) => cards.Select(c => c.Name).ToArray();

		/// <summary>
		/// Before a match (no unit yet) cards only move between the piles and slots.
		/// </summary>
		[Fact]
		public void DeckDrawsPlaysAndDiscardsByItsRulesAndShufflesBySeed()
		{
			string[] created = { "Snipe", "Orb", "Tracker", "Heal", "Summon" };
			// Reseeds Deterministic, gives the player a new Deck, creates the five weapons and
			// returns the library order. The checks below show that the order is a permutation
			// different from the creation order, that seed 7 repeats it, and that seed 1000 gives
			// another order.
			Func<int, string[]> library = seed =>
			{
				Deterministic.RandomSeed(seed);
				PlayerManager.getPlayer().Deck = new Deck(PlayerManager.getPlayer());
				foreach (string name in created) Deck.createCard(name, Card.CardType.WEAPON, 2, 0, 0);
				return Names(Deck.Library);
			};
			string[] shuffled = library(7);
			Assert.Equal(created.OrderBy(n => n), shuffled.OrderBy(n => n));
			Assert.NotEqual(created, shuffled);
			Assert.NotEqual(shuffled, library(1000));
			Assert.Equal(shuffled, library(7));

			// The forced Heal is drawn first, and the next draw is the first library card other
			// than Heal. Forcing moved Heal out of the library rather than copying it.
			Deck.ForceNextDraw("Heal", Card.CardType.WEAPON);
			Assert.Equal("Heal", Deck.DrawCard().Name);
			Assert.Equal(shuffled.First(n => n != "Heal"), Deck.DrawCard().Name);
			// With cards in hand a new card goes somewhere in the library; the rest keep their order.
			string[] before = Names(Deck.Library);
			Deck.createCard("Might", Card.CardType.WEAPON_UPGRADE, 1, 0, 0);
			Assert.Equal(before, Names(Deck.Library).Where(n => n != "Might"));
			// Six cards exist (five weapons plus Might) and two are already in hand, so
			// drawFullHand takes the other four and leaves the library empty.
			Deck.drawFullHand();
			Assert.Empty(Deck.Library);
			Assert.Equal(6, Deck.Hand.Count);

			Card snipe = Deck.Hand.First(c => c.Name == "Snipe");
			// Slot -1 lets playCard choose the slot, and Snipe lands in Active[0]. Two weapons
			// created at 2 each bring supply used to 2 + 2 = 4.
			Assert.Same(snipe, Deck.playCard("Snipe", -1));
			Assert.Same(snipe, Deck.Active[0].Single());
			Assert.Same(Deck.Hand.First(c => c.Name == "Orb"), Deck.playCard("Orb", -1));
			Assert.Equal(4, ProgressHelper.CalcSupplyUsed());
			Assert.Equal(4, ProgressHelper.CalcAvailableSupply());
			Assert.Equal(Deck.SlotType.ACTIVE, Deck.GetSlotType(snipe));
			// Discarding slot 0 sends Snipe back to the library and frees its 2 supply, so 4 - 2 =
			// 2.
			Deck.DiscardSlot(0);
			Assert.Empty(Deck.Active[0]);
			Assert.Same(snipe, Deck.Library.Single());
			Assert.Equal(2, ProgressHelper.CalcSupplyUsed());
			// The four cards left in hand (six minus the two played) return to the library, which
			// already held Snipe: 1 + 4 = 5.
			Deck.DiscardHand();
			Assert.Empty(Deck.Hand);
			Assert.Equal(5, Deck.Library.Count);
		}

		[Fact]
		public void CardSentToTheStoreByNameLeavesItsSlot()
		{
			Deck.createCard("Snipe", Card.CardType.WEAPON, 2, 0, 0);
			Deck.drawFullHand();
			Card snipe = Deck.playCard("Snipe", -1);
			Assert.Same(snipe, Deck.Active[0].Single());
			// The store takes the card out of its active slot, and the card is in neither the
			// library nor the hand.
			Deck.SendToStore("Snipe");
			Assert.Same(snipe, Deck.Store.Single());
			Assert.Empty(Deck.Active[0]);
			Assert.DoesNotContain(snipe, Deck.Library.Concat(Deck.Hand));
		}

		/// <summary>
		/// The hand and store screens' rules: Card.canUseSlot, then supply, then Deck.playCard; the
		/// store's Deck.Buy.
		/// </summary>
		[Fact]
		public void BoughtUpgradeSlotsOntoItsWeaponWithinTheLimits()
		{
			Deck.createCard("Sidearm", Card.CardType.WEAPON, 2, 0, 0);
			foreach (string name in new[] { "Might", "Snipe" }) Deck.createCard(name, Card.CardType.WEAPON_UPGRADE, 1, 0, 0);
			Deck.createCard("Tracker", Card.CardType.WEAPON, 7, 0, 0);
			// The upgrade goes to the store and Buy takes it back out, so the drawFullHand below
			// includes Might.
			Deck.SendToStore("Might");
			Assert.Equal("Might", Deck.Store.Single().Name);
			Deck.Buy("Might");
			Assert.Empty(Deck.Store);
			Deck.drawFullHand();
			Func<string, Card> hand = name => Deck.Hand.First(c => c.Name == name);
			// With slot 0 still empty, the upgrade reports NO_CARD. Once Sidearm is played and the
			// loaded map gives the player a unit, the same check succeeds.
			Assert.Equal(Card.SlotResult.NO_CARD, hand("Might").canUseSlot(Deck.Active[0], 0, PlayerManager.getPlayer()));
			Deck.playCard(hand("Sidearm"), 0, false);

			Engine.LoadMap("Campaign");
			Weapon sidearm = PlayerManager.getPlayer().getUnit().getEquippedWeapon(0);
			Assert.Equal(Card.SlotResult.SUCCESS, hand("Might").canUseSlot(Deck.Active[0], 0, PlayerManager.getPlayer()));
			Assert.True(ProgressHelper.HasEnoughSupply(1, 0));
			Deck.playCard(hand("Might"), 0, false);
			Assert.Equal(new[] { "Sidearm", "Might" }, Names(Deck.Active[0]));
			Assert.Equal(15f, sidearm.ProjectileData.Damage);
			// One upgrade fits per weapon until the BONUS_UPGRADE_SLOT_A meta flag is set, which
			// allows Snipe as a second. A weapon cannot go into an occupied slot, and Tracker's
			// cost of 7 is more than the supply left.
			Assert.Equal(Card.SlotResult.HIT_UPGRADE_LIMIT, hand("Snipe").canUseSlot(Deck.Active[0], 0, PlayerManager.getPlayer()));
			ProgressManager.setFlag(FlagSet.META_UPGRADES_UNLOCKED, "BONUS_UPGRADE_SLOT_A", false);
			Assert.Equal(Card.SlotResult.SUCCESS, hand("Snipe").canUseSlot(Deck.Active[0], 0, PlayerManager.getPlayer()));
			Assert.Equal(Card.SlotResult.SLOT_OCCUPIED, hand("Tracker").canUseSlot(Deck.Active[0], 0, PlayerManager.getPlayer()));
			Assert.False(ProgressHelper.HasEnoughSupply(hand("Tracker").GetCost(), 0));
		}

		/// <summary>
		/// A map's start as the launch screen runs it: the load, then on its exit World.BeginWorld
		/// and World.start.
		/// </summary>
		static void StartMap(string map)
		{
			ProgressManager.PreScriptLoad();
			// The map's script file is loaded before the map itself.
			ScriptManager.Load(ScriptManager.ScriptsFile(map));
			Engine.LoadMap(map);
			World.BeginWorld();
			World.start();
		}

		[Fact]
		public void StoreSignOpensTheStoreWhereTheChosenCardIsBought()
		{
			StartMap("Campaign");
			ScreenManager screens = App.GetScreenManager();
			// Standing the unit at (1024, 1200) in Campaign opens the store. It offers the deck's
			// two store cards plus the upgrade that Campaign's scripts mark as purchasable.
			PlayerManager.GetFirstPlayerUnit().SetLocation(new Vector2(1024, 1200));
			Engine.Run(2, () => screens.HasScreen(typeof(CardBuyScreen)));
			var store = Assert.IsType<CardBuyScreen>(screens.GetTopMenuScreen(false));
			Assert.Equal(new[] { "Tracker", "Orb", "Limiter_Keepaway" }, store.CardPane.getItems().Cast<InventoryComponent>().Select(i => i.ItemName));
			// One more second lets the pane settle a selection. Confirming then moves the selected
			// card from the store into the library.
			Engine.Run(1);
			string chosen = ((InventoryComponent)store.CardPane.getSelected()).ItemName;
			store.ConfirmButton.activate();
			Assert.DoesNotContain(chosen, Names(Deck.Store));
			Assert.Contains(chosen, Names(Deck.Library));
		}

		[Fact]
		public void JumpCarriesTheUnitAheadAndStopsWhenTheCooldownEnds()
		{
			StartMap("Campaign");
			var unit = PlayerManager.GetFirstPlayerUnit();
			Weapon jumper = unit.Arsenal.getEquippedWeapon(Weapon.SlotType.THIRD);
			Assert.Equal("Jumper", jumper.getName());
			Vector2 start = unit.getLocation();
			jumper.pullTrigger();
			Engine.Run(0.5f);
			Vector2 leapt = unit.getLocation();
			// Projecting the displacement onto the facing direction measures forward travel only,
			// so more than 100 units in half a second means the unit leapt ahead.
			Assert.True(Vector2.Dot(leapt - start, unit.Direction) > 100, "moved " + (leapt - start));
			Engine.Run(1);
			// By now the cooldown has ended, and over a further half second the unit moves less
			// than 1 unit.
			Vector2 landed = unit.getLocation();
			Engine.Run(0.5f);
			Assert.True(Vector2.Distance(landed, unit.getLocation()) < 1, "still moving from " + landed + " to " + unit.getLocation());
		}

		/// <summary>
		/// Collects everything written to Trace while the action runs, which is where script errors
		/// are reported. The listener is removed in finally, so an action that throws does not
		/// leave it attached.
		/// </summary>
		static string Logged(Action action)
		{
			var log = new StringWriter();
			var listener = new TextWriterTraceListener(log);
			Trace.Listeners.Add(listener);
			try { action(); }
			finally { Trace.Listeners.Remove(listener); }
			return log.ToString();
		}

		[Fact]
		public void MapScriptsCallTheRegisteredActionsAndScriptErrorsAreReported()
		{
			StartMap("Campaign");
			// Campaign's scripts give the starter deck, which puts two cards in the store and six
			// in the library, and set the Limiter_Keepaway purchase counter to 1.
			Assert.True(ProgressManager.hasFlag(FlagSet.FLAGS, "CampaignStarterDeck"));
			Assert.Equal(new[] { "Tracker", "Orb" }, Names(Deck.Store));
			Assert.Equal(new[] { "Bomb", "ClusterbombGP", "Heal", "Hook", "Might", "Snipe" }, Names(Deck.Library).OrderBy(n => n));
			Assert.Equal(1, ProgressManager.getCounterValue(CounterSet.UPGRADES_PURCHASABLE, "Limiter_Keepaway"));

			// Main.lua's function, calling back the registered GetCounter.
			Func<double> bonus = () => Convert.ToDouble(ScriptManager.LuaInterface.GetFunction("CalcXpBonusMultiplier").Call()[0]);
			Assert.Equal(1.0, bonus());
			ScriptManager.LuaInterface.DoString("XP_BONUS_FACTORS.Limiter_Overclock = 0.5");
			ProgressManager.setCounter(CounterSet.UPGRADE_RANKS, "Limiter_Overclock", 1);
			Assert.Equal(1.5, bonus());

			Directory.CreateDirectory(_saves);
			string scripts = Path.Combine(_saves, "Broken.scripts");
			File.WriteAllLines(scripts, new[] {
				"OnMapLoad", "{", "\tSetFlag{ Name = \"Before\" }", "\twait(1)", "\tNoSuchAction{ Name = \"x\" }", "\tSetFlag{ Name = \"After\" }", "}",
				"OnMapLoad", "{", "\tif then", "}",
			});
			string loaded = Logged(() => ScriptManager.Load(scripts));
			Assert.Contains("Broken.scripts\"]:10:", loaded);
			ScriptManager.StartUpdates();
			// OnLoad starts the handlers. After 0.5 s the first handler is still waiting, so
			// nothing is logged and only Before is set.
			Assert.Equal("", Logged(() => { ScriptManager.OnLoad(); ScriptManager.Update(0.5f); }));
			Assert.True(ProgressManager.hasFlag(FlagSet.FLAGS, "Before"));
			string failed = Logged(() => ScriptManager.Update(0.6f));
			Assert.Contains("Broken.scripts\"]:5:", failed);
			Assert.Contains("NoSuchAction", failed);
			Assert.False(ProgressManager.hasFlag(FlagSet.FLAGS, "After"));
			Assert.False(ScriptManager.HasCrashed);
		}

		[Fact]
		public void SavedProgressLoadsBackAtTheNextStartAndACorruptSaveIsReported()
		{
			// The save device is rooted in this test's temp folder and keeps backups, which the
			// corrupt-save steps below rely on.
			PlatformService.LocalSaveDevice = new PCSaveDevice("Pyre") { RootDirectory = _saves, KeepBackUps = true };
			ProfileManager.Initialize();
			// On the empty folder the first LoadDefault reports NotFound, and the second reports
			// Loaded.
			Assert.Equal(LoadResult.NotFound, ProfileManager.LoadDefault());
			Assert.Equal(LoadResult.Loaded, ProfileManager.LoadDefault());
			StartMap("Campaign");
			// The state is spread over a Lua global, a counter, the unit's position and the world
			// clock, so the round trip covers each of them.
			ScriptManager.LuaInterface["currentXp"] = 42;
			ProgressManager.setCounter(CounterSet.GENERAL, ProgressManager.SUPPLY_BONUS, 3);
			PlayerManager.GetFirstPlayerUnit().SetLocation(new Vector2(900, 1100));
			World.LoadClocks(12.5f);
			TimeSpan minTime = ProgressManager.MinTimeBetweenSaves;
			// A zero minimum lets the back-to-back saves below go through. The old value is
			// restored in finally.
			ProgressManager.MinTimeBetweenSaves = TimeSpan.Zero;
			try
			{
				// Without Steam there is no cloud device: the local file alone is written, and the save succeeds.
				Assert.Equal(FENRELIX.SaveResult.SUCCESS, ProgressManager.save(ProfileManager.ActiveProfile));
				string file = Path.ChangeExtension(ProfileManager.ActiveProfile, ProgressManager.SaveExtension);
				Assert.Equal(Path.Combine(_saves, file), ProfileManager.ActiveSaveFilePath);
				// Renders every flag set and counter set, sorted, with each counter's value and
				// LastTimeChanged, into one string. A null set prints empty, so comparing two
				// strings compares all progress.
				Func<string> progress = () => string.Join(" ", Enum.GetValues(typeof(FlagSet)).Cast<FlagSet>()
					.Select(f => f + ":" + string.Join(",", (ProgressManager.getFlagSet(f) ?? new HashSet<string>()).OrderBy(n => n)))
					.Concat(Enum.GetValues(typeof(CounterSet)).Cast<CounterSet>().Select(c => c + ":" + string.Join(",",
						(ProgressManager.getCounterSet(c) ?? new Dictionary<string, ProgressManager.Counter>()).OrderBy(n => n.Key).Select(n => n.Key + "=" + n.Value.Value + "@" + n.Value.LastTimeChanged)))));
				string saved = progress();
				Func<string> deck = () => string.Join(" ", new[] { Deck.Library, Deck.Hand, Deck.Store }.Select(pile => string.Join(",", Names(pile).OrderBy(n => n))));
				string savedDeck = deck();
				// Three empty piles would join to two spaces, so this shows the deck held cards.
				Assert.NotEqual("  ", savedDeck);

				// The next start: a new game's state, then the launch screen's load.
				ProgressManager.Reset();
				ScriptManager.Reset();
				PlayerManager.init();
				World.Reset();
				// Restore brings the deck back at once and queues Campaign in World. Progress, the
				// Lua value, the unit's position and the clock match only after StartMap runs the
				// map.
				Assert.Equal(LoadResult.Loaded, ProgressManager.Load(ProfileManager.ActiveProfile, file, out ILoadData data, out IPlatformSaveDevice device));
				ProgressManager.Restore(data);
				Assert.Equal(savedDeck, deck());
				Assert.Equal("Campaign", Path.GetFileNameWithoutExtension(World.StealBeginRequest()));
				StartMap("Campaign");
				Assert.Equal(saved, progress());
				Assert.Equal(42, ScriptManager.GetIntegerValue("currentXp"));
				Assert.Equal(new Vector2(900, 1100), PlayerManager.GetFirstPlayerUnit().getLocation());
				Assert.Equal(12.5f, World.ElapsedTime);

				// A second save keeps the first as its backup; a damaged save is Corrupt until the
				// backup is put back.
				ProgressManager.save(ProfileManager.ActiveProfile);
				string path = ProfileManager.ActiveSaveFilePath;
				Assert.True(device.HasBackup(ProfileManager.ActiveProfile, null, file));
				byte[] bytes = File.ReadAllBytes(path);
				// Flipping one byte in the middle of the file makes Load report Corrupt, and an
				// empty file is Corrupt too. RestoreBackupAsync, given the device from the last
				// successful Load, puts the backup back so the file loads again.
				bytes[bytes.Length / 2] ^= 0xFF;
				File.WriteAllBytes(path, bytes);
				Assert.Equal(LoadResult.Corrupt, ProgressManager.Load(ProfileManager.ActiveProfile, file, out data, out device));
				File.WriteAllText(path, "");
				Assert.Equal(LoadResult.Corrupt, ProgressManager.Load(ProfileManager.ActiveProfile, file, out data, out device));
				Assert.Equal(RestoreResult.Restored, ProgressManager.RestoreBackupAsync(ProfileManager.ActiveProfile, null, file, device));
				Assert.Equal(LoadResult.Loaded, ProgressManager.Load(ProfileManager.ActiveProfile, file, out data, out device));
			}
			finally
			{
				ProgressManager.MinTimeBetweenSaves = minTime;
			}
		}

		[Fact]
		public void SavedCameraClampAndRailLoadBackWhenNoPlayerUnitExists()
		{
			// This device keeps no backups.
			PlatformService.LocalSaveDevice = new PCSaveDevice("Pyre") { RootDirectory = _saves };
			ProfileManager.Initialize();
			ProfileManager.LoadDefault();
			StartMap("Campaign");
			// The arguments are ordered as minimum x, maximum x, minimum y and maximum y, so the
			// clamp becomes upper-left (100, 200) and lower-right (3000, 2500).
			Camera.setClamp(100, 3000, 200, 2500);
			Camera.setRail(new Vector2(500, 700), new Vector2(2500, 700));
			TimeSpan minTime = ProgressManager.MinTimeBetweenSaves;
			ProgressManager.MinTimeBetweenSaves = TimeSpan.Zero;
			try { Assert.Equal(FENRELIX.SaveResult.SUCCESS, ProgressManager.save(ProfileManager.ActiveProfile)); }
			finally { ProgressManager.MinTimeBetweenSaves = minTime; }

			// A full save loaded back before any player unit exists.
			ProgressManager.Reset();
			ScriptManager.Reset();
			PlayerManager.init();
			World.Reset();
			string file = ProfileManager.ActiveProfile + ProgressManager.SaveExtension;
			Assert.Equal(LoadResult.Loaded, ProgressManager.Load(ProfileManager.ActiveProfile, file, out ILoadData data, out IPlatformSaveDevice device));
			ProgressManager.Restore(data);
			Assert.Equal("Campaign", Path.GetFileNameWithoutExtension(World.StealBeginRequest()));
			// No unit exists between the two calls, yet PostScriptLoad still restores the saved
			// clamp and the rail's end.
			ProgressManager.PreScriptLoad();
			Assert.Null(PlayerManager.GetFirstPlayerUnit());
			ProgressManager.PostScriptLoad();
			Assert.Equal(new Vector2(100, 200), Camera.UpperLeftClamp);
			Assert.Equal(new Vector2(3000, 2500), Camera.LowerRightClamp);
			Assert.Equal(new Vector2(2500, 700), Camera.RailEnd);
		}
	}
}
