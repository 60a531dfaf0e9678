/*
 * Each test starts the engine and opens one screen on the App's ScreenManager by its type name, as
 * its callers do. It then advances frames with Engine.Run and Engine.Press, checks texts from the
 * shipped Content and checks that Escape, Enter or a button closes the screen. Controls that the
 * returned type does not expose are read by reflection. The Between-map tests load that map with
 * its scripts, open the hand with H, and point at cards through a simulated mouse. Dispose stops
 * the engine.
 */
using System;
using System.Linq;
using FENRELIX;
using FENRELIX.Code.GUI;
using FENRELIX.Code.GUI.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;
using Assert = Xunit.Assert;

namespace Tests
{
	/// <summary>
	/// The screens between matches, opened as their callers open them on the App's screen manager
	/// and run a frame at a time.
	/// </summary>
	[Collection("Engine statics")]
	public class ScreenTests : IDisposable
	{
		/// <summary>
		/// The App's single manager. Every screen here opens on it, and HasNonGameplayScreen checks
		/// it.
		/// </summary>
		private readonly ScreenManager _manager;

		public ScreenTests()
		{
			Engine.Start();
			_manager = App.GetScreenManager();
		}

		public void Dispose()
		{
			Engine.Stop();
		}

		[Fact]
		public void CalendarShowsTheSelectedDaysDescription()
		{
			// AddScreen with a type name and null arguments returns the new screen, so IsType also
			// checks that the name maps to CalendarScreen.
			var calendar = Assert.IsType<CalendarScreen>(_manager.AddScreen("CalendarScreen", null, null));
			// Half a second lets the screen's opening finish before visibility is checked.
			Engine.Run(0.5f);
			Assert.Equal("Arrival at the proving grounds.", calendar.ActiveItemDescription.RawText);
			Assert.True(calendar.ActiveItemDescription.IsPhysicallyVisible());
			Engine.Press(Keys.Escape);
			Engine.Run(0.5f);
			// False means every non-gameplay screen, this one included, has closed.
			Assert.False(_manager.HasNonGameplayScreen());
		}

		[Fact]
		public void GuideBooksSimpleViewListsTheChaptersEntriesAndGoesBack()
		{
			var book = Assert.IsType<GuideBookScreen>(_manager.AddScreen("GuideBookScreen", null, null));
			Engine.Run(0.5f);
			// Activating the button pushes the simple view on top, and Escape later pops back to
			// the same book instance.
			book.SimpleView.activate();
			var simple = Assert.IsType<GuideBookSimpleScreen>(_manager.GetTopMenuScreen(false));
			Assert.Equal("Chapter", simple.TitleText.RawText);
			Assert.StartsWith("1. The Guide: Notes on the fights to come.", simple.EntryList.RawText);
			Engine.Run(0.5f);
			// One Draw call runs the view's drawing with its loaded layout.
			_manager.Draw(1 / 60f);
			Engine.Press(Keys.Escape);
			Engine.Run(0.5f);
			Assert.Same(book, _manager.GetTopMenuScreen(false));
		}

		[Fact]
		public void GuideBookWithoutAFirstChapterOpensOnTheNextChapter()
		{
			// Removing chapter 1 from the Lua GuideBook table makes the book open on chapter index
			// 1. The finally block resets the chapter and entry indices that the book keeps in
			// ConfigOptions.
			ScriptManager.LuaInterface.DoString("GuideBook[1] = nil");
			try
			{
				var book = Assert.IsType<GuideBookScreen>(_manager.AddScreen("GuideBookScreen", null, null));
				Assert.Same(book, _manager.GetTopMenuScreen(false));
				Assert.Equal(1, ConfigOptions.SelectedChapterIndex);
			}
			finally
			{
				ConfigOptions.SelectedChapterIndex = 0;
				ConfigOptions.SelectedEntryIndex = 1;
			}
		}

		[Fact]
		public void CharacterBioShowsTheFirstCharacterAndClosesWithItsBackButton()
		{
			var bio = Assert.IsType<CharacterBioScreen>(_manager.AddScreen("CharacterBioScreen", null, null));
			Engine.Run(0.5f);
			Assert.Equal("Vanguard", bio.TitleText.RawText);
			Assert.Equal("Service record", bio.BioHeader.RawText);
			Assert.Equal("First into every fight.", bio.ActiveDescription.RawText);
			Assert.Equal("Sent ahead to hold the line.", bio.Backstory.RawText);
			Assert.True(bio.CancelButton.isUseable());
			_manager.Draw(1 / 60f);
			Engine.Press(Keys.Escape);
			Engine.Run(0.5f);
			Assert.False(_manager.HasNonGameplayScreen());
		}

		[Fact]
		public void DialoguePlaysAConversationThroughAndCloses()
		{
			var dialogue = _manager.AddScreen("DialogueScreen", null, null);
			Assert.Equal("DialogueScreen", dialogue.GetType().Name);
			// AddScreen's return type does not expose DialogueBox, so the property is read by name
			// through reflection.
			var box = (GUIComponentTextBox)dialogue.GetType().GetProperty("DialogueBox").GetValue(dialogue);
			Assert.Equal(new Vector2(300, 780), box.getLocation());
			Assert.Equal("We made it to the proving grounds.", box.RawText);
			Engine.Run(0.5f);
			_manager.Draw(1 / 60f);
			// Each Enter advances one line. After the last line, the second Enter starts the
			// screen's exit.
			Engine.Press(Keys.Enter);
			Assert.Equal("Then let the fights begin.", box.RawText);
			Engine.Press(Keys.Enter);
			Assert.True(dialogue.IsExiting);
			Engine.Run(0.5f);
			Assert.False(_manager.HasNonGameplayScreen());
		}

		[Fact]
		public void PostMatchShowsItsLayoutAndCloses()
		{
			var results = _manager.AddScreen("PostMatchScreen", null, null);
			Assert.Equal("Match Over", results.TitleText.RawText);
			var player = (GUIComponentAnimation)results.GetType().GetProperty("Character1").GetValue(results);
			Assert.Equal("PlayerUnit", player.Data.Graphic);
			Engine.Run(0.5f);
			_manager.Draw(1 / 60f);
			Engine.Press(Keys.Escape);
			Engine.Run(0.5f);
			Assert.False(_manager.HasNonGameplayScreen());
		}

		[Fact]
		public void TerminalOffersTheScriptsChoicesAndKeepsTheOneMade()
		{
			var terminal = _manager.AddScreen("TerminalScreen", null, null);
			Func<string, GUIComponent> part = name => (GUIComponent)terminal.GetType().GetProperty(name).GetValue(terminal);
			var north = (GUIComponentButton)part("TextChoiceA");
			Assert.Equal("The north road", north.TextBox.RawText);
			Assert.True(north.IsVisible);
			Engine.Run(0.5f);
			_manager.Draw(1 / 60f);
			// Enter takes the first choice. The script stores 1 in the Lua global TerminalChoice
			// and shows the matching result text.
			Engine.Press(Keys.Enter);
			Assert.Equal(1L, Convert.ToInt64(ScriptManager.LuaInterface["TerminalChoice"]));
			Assert.Equal("North it is.", ((GUIComponentText)part("TextChoiceResult")).RawText);
			Engine.Press(Keys.Escape);
			Engine.Run(0.5f);
			Assert.False(_manager.HasNonGameplayScreen());
		}

		[Fact]
		public void TheHandOnBetweenHoldsThePlayersCardsAndInspectOpensTheInspectScreen()
		{
			// The map's scripts are loaded before the map, as StartMap does, and they give the
			// player six cards.
			ScriptManager.Load(ScriptManager.ScriptsFile("Between"));
			Engine.LoadMap("Between");
			World.BeginWorld();
			World.start();
			var deck = FENRELIX.Code.Players.PlayerManager.getPlayer().Deck;
			Assert.Equal(6, deck.GetAllCards().Count);

			Engine.Run(0.5f);
			Engine.Press(Keys.H);
			var hand = Assert.IsType<HandScreen>(_manager.GetTopMenuScreen(false));
			// Three seconds let the hand's opening run. A usable YButton marks its end.
			Engine.Run(3f);
			Assert.True(hand.YButton.isUseable());
			// With no further input the opening ends, the six cards are laid out under the hand's info
			// panel; Enter closes it, the mouse over a card selects it and I (the Inspect button's
			// key) inspects it.
			Assert.Equal("Put cards from your hand into the slots to arm your unit.", hand.InfoText.RawText);
			// m_components is private to MenuScreen, so it is read by reflection to find the
			// visible CardSlots that hold cards.
			var cards = ((System.Collections.Generic.List<GUIComponent>)typeof(MenuScreen).GetField("m_components", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(hand))
				.OfType<HandScreen.CardSlot>().Where(c => c.Card != null && c.IsVisible).ToList();
			Assert.Equal(6, cards.Count);
			Engine.Press(Keys.Enter);
			Engine.Run(0.5f);
			var card = cards[0];
			// Card locations are in GUI units across GUIConstants.SCREEN_WIDTH. Scaling by
			// Resolution.ScreenWidth gives the pixel position the mouse uses, and one manager
			// update moves the hover selection there.
			Vector2 at = card.getLocation() * Resolution.ScreenWidth / GUIConstants.SCREEN_WIDTH;
			Mouse.State = new MouseState((int)at.X, (int)at.Y, 0, false, false, false, false, false);
			_manager.Update(1 / 60f);
			// The inspect screen opens for the hovered card, and Escape returns to the same hand.
			Engine.Press(Keys.I);
			var inspect = Assert.IsType<InspectScreen>(_manager.GetTopMenuScreen(false));
			Assert.Equal(card.Card.Name, inspect.ItemName);
			Engine.Run(0.5f);
			Engine.Press(Keys.Escape);
			Engine.Run(0.5f);
			Assert.Same(hand, _manager.GetTopMenuScreen(false));
		}

		[Fact]
		public void StoreWithNothingOfferedIgnoresConfirmAndStaysOpen()
		{
			Engine.LoadMap("Campaign");
			// Constructed directly after a bare map load, the store offers no cards, so confirming
			// does nothing and the screen stays on top.
			var store = new CardBuyScreen(_manager);
			_manager.AddScreen(store);
			Assert.Empty(store.CardPane.getItems());
			Engine.Run(1);
			store.ConfirmButton.activate();
			Engine.Run(1);
			Assert.Same(store, _manager.GetTopMenuScreen(false));
			Assert.False(store.IsExiting);
		}

		[Fact]
		public void EnterOnAHandCardPlaysItIntoItsSlot()
		{
			ScriptManager.Load(ScriptManager.ScriptsFile("Between"));
			Engine.LoadMap("Between");
			World.BeginWorld();
			World.start();
			var deck = FENRELIX.Code.Players.PlayerManager.getPlayer().Deck;
			Engine.Run(0.5f);
			Engine.Press(Keys.H);
			var hand = Assert.IsType<HandScreen>(_manager.GetTopMenuScreen(false));
			Engine.Run(3f);
			Engine.Press(Keys.Enter);
			Engine.Run(0.5f);
			var card = ((System.Collections.Generic.List<GUIComponent>)typeof(MenuScreen).GetField("m_components", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(hand))
				.OfType<HandScreen.CardSlot>().First(c => c.Card != null && c.IsVisible && c.Card.Name == "Snipe");
			var snipe = card.Card;
			Vector2 at = card.getLocation() * Resolution.ScreenWidth / GUIConstants.SCREEN_WIDTH;
			Mouse.State = new MouseState((int)at.X, (int)at.Y, 0, false, false, false, false, false);
			_manager.Update(1 / 60f);
			// One Enter on the card under the mouse opens the slot dialog; after its hint, a click on
			// its Place button puts the card in the first slot.
			Engine.Press(Keys.Enter);
			var dialog = Assert.IsType<HandScreenSlotDialog>(_manager.GetTopMenuScreen(false));
			Engine.Run(1f);
			Engine.Press(Keys.Enter);
			Engine.Run(0.5f);
			// Hovering, then pressing, then releasing over the Place button across three updates
			// makes one complete click.
			at = dialog.ConfirmButton.getLocation() * Resolution.ScreenWidth / GUIConstants.SCREEN_WIDTH;
			Mouse.State = new MouseState((int)at.X, (int)at.Y, 0, false, false, false, false, false);
			_manager.Update(1 / 60f);
			Mouse.State = new MouseState((int)at.X, (int)at.Y, 0, true, false, false, false, false);
			_manager.Update(1 / 60f);
			Mouse.State = new MouseState((int)at.X, (int)at.Y, 0, false, false, false, false, false);
			Engine.Run(0.5f);
			// Snipe is the only card in slot 0.
			Assert.Equal(new[] { snipe }, deck.Active[0]);
		}
	}
}
