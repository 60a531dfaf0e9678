using System;
using System.Linq;
using FENRELIX;
using FENRELIX.Code.Combat;
using FENRELIX.Code.GUI;
using FENRELIX.Code.Players;
using FENRELIX.Code.Things;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;
using Assert = Xunit.Assert;
using CounterSet = FENRELIX.ProgressManager.CounterSet;
using FlagSet = FENRELIX.ProgressManager.FlagSet;

namespace Tests
{
	/// <summary>
	/// The player's planned turn (focus) on the Campaign map, played through the gameplay screen
	/// and its HUD with the mouse and keyboard, and the shrine's upgrades and limiters.
	/// </summary>
	[Collection("Engine statics")]
	public class FocusTests : IDisposable
	{
		private readonly ScreenManager _manager;

		public FocusTests()
		{
			Engine.Start();
			_manager = App.GetScreenManager();
		}

		public void Dispose()
		{
			Engine.Stop();
		}

		/// <summary>
		/// A frame with the left button down at a GUI point (native 1920x1080), then one released.
		/// </summary>
		private void Click(Vector2 gui)
		{
			Vector2 window = gui * Resolution.ScreenWidth / GUIConstants.SCREEN_WIDTH;
			Mouse.State = new MouseState((int)window.X, (int)window.Y, 0, false, false, false, false, false);
			_manager.Update(1 / 60f);
			Mouse.State = new MouseState((int)window.X, (int)window.Y, 0, true, false, false, false, false);
			_manager.Update(1 / 60f);
			Mouse.State = new MouseState((int)window.X, (int)window.Y, 0, false, false, false, false, false);
			_manager.Update(1 / 60f);
		}

		/// <summary>
		/// Campaign as a new game starts it (its scripts unlock Overclock and Short Supply), then
		/// the shrine opened from the hand (H, its hint closed, F).
		/// </summary>
		private EnemyUpgradeScreen OpenShrineOnCampaign()
		{
			ScriptManager.Load(ScriptManager.ScriptsFile("Campaign"));
			Engine.LoadMap("Campaign");
			World.BeginWorld();
			World.start();
			Engine.Run(0.5f);
			Engine.Press(Keys.H);
			Engine.Run(3f);
			Engine.Press(Keys.Enter);
			Engine.Press(Keys.F);
			var shrine = Assert.IsType<EnemyUpgradeScreen>(_manager.GetTopMenuScreen(false));
			Engine.Run(0.5f);
			return shrine;
		}

		private void ClickWorld(Vector2 world)
		{
			Click(Functions.worldToScreenLocation(world));
		}


		[Fact]
		public void PlannedMovesAndAttackPlayBackThenTheFocusReturnsToNone()
		{
			Engine.LoadMap("Campaign");
			World.start();
			World.BeginWorld();
			Engine.Run(0.5f);
			Player player = PlayerManager.getPlayer();
			PlayerUnit unit = player.getUnit();
			WeaponUI hud = InGameUI.m_weaponUI;

			Click(hud.PlanningButton.getLocation());
			Assert.Equal(Player.FocusPhase.PLANNING, player.FocusMode);
			// The plan starts where the unit stands.
			Vector2 start = Assert.Single(unit.Path.Locations);
			Assert.True(Vector2.Distance(start, unit.getLocation()) < 1, "plan starts at " + start);

			Vector2 first = start + new Vector2(0, 120), second = start + new Vector2(120, 120);
			ClickWorld(first);
			ClickWorld(second);
			ClickWorld(start + new Vector2(300, 0));
			Click(hud.UndoButton.getLocation());
			Keyboard.Keys.Add(Keys.J);
			Engine.Run(1 / 60f);
			Keyboard.Keys.Clear();
			Engine.Run(1 / 60f);
			Assert.True(Vector2.Distance(start, unit.getLocation()) < 1, "moved while planning to " + unit.getLocation());
			Assert.Equal(3, unit.Path.Locations.Count);
			Assert.True(Vector2.Distance(second, unit.Path.Locations[2]) < 1, "planned " + unit.Path.Locations[2]);
			RecordedPath.Attack attack = unit.Path.Attacks.Single();
			Assert.Equal("Sidearm", attack.WeaponName);
			Assert.Equal(2, attack.LocationIndex);

			int fired = unit.GetPrimaryWeapon().getLastFireFrame();
			Click(hud.ExecuteButton.getLocation());
			Assert.Equal(Player.FocusPhase.EXECUTING, player.FocusMode);
			Engine.Run(5, () => player.FocusMode == Player.FocusPhase.NONE);
			Assert.Equal(Player.FocusPhase.NONE, player.FocusMode);
			Assert.True(Vector2.Distance(unit.getLocation(), second) < 20, "stopped at " + unit.getLocation());
			Assert.NotEqual(fired, unit.GetPrimaryWeapon().getLastFireFrame());
			Assert.False(unit.Path.hasAnyPath());
		}

		/// <summary>
		/// A planned attack fires along the angle it was planned with, not along the walk to the
		/// next place nor the unit's facing.
		/// </summary>
		[Fact]
		public void PlannedAttackFiresWhereItWasAimed()
		{
			Engine.LoadMap("Campaign");
			World.start();
			World.BeginWorld();
			Engine.Run(0.5f);
			PlayerUnit unit = PlayerManager.getPlayer().getUnit();
			WeaponUI hud = InGameUI.m_weaponUI;
			Click(hud.PlanningButton.getLocation());
			Vector2 start = unit.getLocation();
			// A shot at the start aimed where Undo left the cursor (down and right), then a walk left.
			ClickWorld(start + new Vector2(-300, 0));
			Click(hud.UndoButton.getLocation());
			Engine.Press(Keys.J);
			ClickWorld(start + new Vector2(-300, 0));
			float planned = unit.Path.Attacks.Single().Angle;

			Click(hud.ExecuteButton.getLocation());
			Weapon sidearm = unit.GetPrimaryWeapon();
			Engine.Run(2, () => ProjectileManager.GetProjectileFromWeapon(sidearm) != null);
			Assert.Equal(planned, ProjectileManager.GetProjectileFromWeapon(sidearm).getAngle(), 2);
		}

		/// <summary>
		/// While planning, a click on a HUD button that is shown but disabled (Execute on an
		/// empty plan) plans no move.
		/// </summary>
		[Fact]
		public void ClickOnADisabledHudButtonPlansNoMove()
		{
			Engine.LoadMap("Campaign");
			World.start();
			World.BeginWorld();
			Engine.Run(0.5f);
			Player player = PlayerManager.getPlayer();
			WeaponUI hud = InGameUI.m_weaponUI;
			Click(hud.PlanningButton.getLocation());
			Click(hud.ExecuteButton.getLocation());
			Assert.Single(player.getUnit().Path.Locations);
			Assert.Equal(Player.FocusPhase.PLANNING, player.FocusMode);
		}
	
		/// <summary>
		/// Leaving the shrine applies each limiter that is on once and takes off one that was
		/// switched off, leaving the player's card upgrades.
		/// </summary>
		[Fact]
		public void LeavingTheShrineAppliesALimiterOnceAndRemovesOnlyIt()
		{
			Engine.LoadMap("Campaign");
			Weapon sidearm = PlayerManager.getPlayer().getUnit().getEquippedWeapon(0);
			sidearm.applyUpgrade("Might");
			Weapon claw = UnitManager.GetAll().First(u => u.GetName() == "1_BaseAttacker").GetPrimaryWeapon();
			ProgressManager.setCounter(CounterSet.UPGRADE_RANKS, "Limiter_Overclock", 1);
			new EnemyUpgradeScreen(_manager, null).exit();
			new EnemyUpgradeScreen(_manager, null).exit();
			Assert.Equal(1.2f * 0.7f, claw.Data.Cooldown, 4);

			ProgressManager.setCounter(CounterSet.UPGRADE_RANKS, "Limiter_Overclock", 0);
			new EnemyUpgradeScreen(_manager, null).exit();
			Assert.Equal(1.2f, claw.Data.Cooldown, 4);
			Assert.Equal(15f, sidearm.ProjectileData.Damage);
		}

		/// <summary>
		/// A click on an unlocked limiter in the shrine switches it on.
		/// </summary>
		[Fact]
		public void ClickedLimiterSwitchesOn()
		{
			Engine.LoadMap("Campaign");
			ProgressManager.setFlag(FlagSet.LIMITERS_UNLOCKED, "Limiter_Overclock", false);
			_manager.AddScreen(new EnemyUpgradeScreen(_manager, null));
			Engine.Run(0.5f);
			// The first click closes the shrine's opening info panel.
			Click(new Vector2(320, 286));
			Click(new Vector2(320, 286));
			Assert.Equal(1, ProgressManager.getCounterValue(CounterSet.UPGRADE_RANKS, "Limiter_Overclock"));
		}

		/// <summary>
		/// The shrine's Inspect key opens the selected limiter's inspect screen, with the bio,
		/// picture and kill count label that the shipped data and layout give it.
		/// </summary>
		[Fact]
		public void InspectedLimiterShowsItsBioPictureAndLabelledKills()
		{
			OpenShrineOnCampaign();
			Engine.Press(Keys.Enter);
			Engine.Press(Keys.I);
			var inspect = Assert.IsType<InspectScreen>(_manager.GetTopMenuScreen(false));
			Engine.Run(1f);
			Assert.Equal("Limiter_Overclock", inspect.ItemName);
			Assert.Equal("Speeders set the pace of the proving grounds.", inspect.BioSummary.RawText);
			Assert.Equal("Under Overclock every enemy strikes as quickly as a Speeder.", inspect.BioDetails.RawText);
			Assert.Equal(96, inspect.BioImage.getTexture().Width);
			Assert.Equal("Defeated: 0", inspect.BioKills.RawText);
		}

		/// <summary>
		/// A click on the shrine's Inspect button inspects the limiter the mouse selected before
		/// it, as the I key does.
		/// </summary>
		[Fact]
		public void ClickOnInspectInspectsTheLimiterSelectedBefore()
		{
			EnemyUpgradeScreen shrine = OpenShrineOnCampaign();
			// The first click closes the opening info panel; the mouse then rests on Short Supply.
			Click(new Vector2(320, 286));
			Vector2 limiter = new Vector2(818, 286) * Resolution.ScreenWidth / GUIConstants.SCREEN_WIDTH;
			Mouse.State = new MouseState((int)limiter.X, (int)limiter.Y, 0, false, false, false, false, false);
			_manager.Update(1 / 60f);
			Click(shrine.YButton.getLocation());
			var inspect = Assert.IsType<InspectScreen>(_manager.GetTopMenuScreen(false));
			Assert.Equal("Limiter_SupplyPenalty", inspect.ItemName);
		}
	}
}
