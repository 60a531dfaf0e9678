/*
 * Runs the title screen that waits for the player to start. Three stacked images rise from
 * START_LOCATION on staggered arcs and settle near the top, a full-screen box fades away, dust
 * bursts fire as each image lands, and after three seconds a Press START prompt fades in. While
 * the screen is open and not exiting, Update stops any running world and remembers that it did.
 * pressStart resumes that world only if this screen stopped it, then pushes a GameStartScreen and
 * exits.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using FENRELIX.Code.Helpers;
using FENRELIX.Code.GUI;
using FENRELIX.Code.GUI.Input;

namespace FENRELIX.Code.GUI
{

	public sealed class ControllerStartScreen : MainMenuScreen
	{
		//Variable declarations
		private GUIComponentImage m_startPanel;
		/// <summary>
		/// Wired to pressStart and selected at creation; Start and Enter trigger it, as does the
		/// catch-all input test in HandleInput.
		/// </summary>
		private GUIComponentButton m_startButton;
		private GUIComponentBox m_box;
		private GUIComponentImage m_woodPanel;
		private GUIComponentImage m_brickPanel;
		private GUIComponentImage m_textPanel;

		/// <summary>
		/// Step of the timed effect sequence in Update: 0 while waiting, 1 once armed after 0.25 s,
		/// then 2 to 4 after each of the three dust bursts; it never passes 4, so each burst fires
		/// once.
		/// </summary>
		private int m_eventCount;
		/// <summary>
		/// Set only when this screen stopped a running world, so pressStart resumes only a world it
		/// paused itself.
		/// </summary>
		private bool m_stoppedWorld;

		/// <summary>
		/// Shared start point of the three images and the base from which updateLocation measures
		/// their rise; X 960 is the middle of the 1920-wide area the box covers.
		/// </summary>
		private Vector2 START_LOCATION = new Vector2(960, 1480);


		public ControllerStartScreen(ScreenManager screenManager) : base(screenManager, true)
		{
			// Create background
			CreateBackground();

			// Create components
			createComponents();
		}


		public override void LoadContent()
		{
			AudioManager.Reset();
			AudioManager.fadeIn(.5f);
			AudioManager.playMusic(AudioCues.Data.MUSIC_TOWN_ROUGH);
		}






		protected override void createComponents()
		{
			// Panel Elements
			m_woodPanel = new GUIComponentImage( START_LOCATION );
			m_woodPanel.setJustification( Justification.CENTER );
			makePulse(m_woodPanel);
			addComponent(m_woodPanel);

			m_brickPanel = new GUIComponentImage( START_LOCATION );
			m_brickPanel.setJustification( Justification.CENTER );

			makePulse(m_brickPanel);
			addComponent(m_brickPanel);

			m_textPanel = new GUIComponentImage( START_LOCATION);
			m_textPanel.setJustification(Justification.CENTER);
			makePulse(m_textPanel);
			addComponent(m_textPanel);


			// Background
			m_box = new GUIComponentBox( Vector2.Zero );
			m_box.setColors( Color.TransparentWhite , new Color(221, 237, 192) );
			m_box.setSize( 1920, 1080 );
			addComponent( m_box );


			// Continue Button
			Vector2 location = m_location + new Vector2(0, 200);
			m_startPanel = new GUIComponentImage( location );
			m_startPanel.setJustification(Justification.CENTER);
			// Hidden at once with a zero duration, so Update can fade the prompt and its panel in
			// after three seconds.
			m_startPanel.fadeOutOverDuration(0);
			addComponent( m_startPanel );

		
			m_startButton = createOptionButton(GameDataManager.getDisplayName("Press START"),
															location, 
															pressStart);
			m_startButton.setSelectedTexture(null);
			m_startButton.setGamepadButton(Buttons.Start);
			m_startButton.setHotkey(Keys.Enter);
			m_startButton.setTextColor(Color.Black);
			m_startButton.setTextScale(1.2f);
			m_startButton.fadeOutOverDuration(0);

			selectComponent( m_startButton );
		}




		private void makePulse(GUIComponent component)
		{
			component.WobbleDistance = 6f;
			component.WobbleSpeed = 0.014f;
		}




		public override void HandleInput(InputHandler input)
		{
			// A configured direct load starts the game on the first input pass, before even the
			// transition check; the IsExiting guard in pressStart keeps later frames from adding
			// more screens.
			if (!string.IsNullOrEmpty(ConfigOptions.DirectLoad))
			{
				pressStart();
				return;
			}


			if (ScreenState == ScreenState.TRANSITION_ON)
			{
				return;
			}

			// Every branch calls pressStart, so any mouse click, pad button or key starts the
			// game; the order only decides which test runs first.
			if (input.wasMouseButtonPressed(Controls.MouseButtons.Left) || input.wasMouseButtonPressed(Controls.MouseButtons.Right))
			{
				pressStart();
			}
			else if (input.wasButtonPressed(Buttons.Start))
			{
				pressStart();
			}
			else if (input.wasAnyButtonPressed())
			{
				pressStart();
			}
			else if (input.wasAnyKeyPressed())
			{
				pressStart();
			}
		}



		public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
		{
			base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen); 
			// The world begun behind this screen waits for start, as it does behind the pause screen.
			if (!IsExiting && World.isRunning())
			{
				World.stop();
				m_stoppedWorld = true;
			}



			updateLocation( m_woodPanel, 0, 3f);
			updateLocation( m_brickPanel, .5f, 3f);
			updateLocation( m_textPanel, 1, 3f);


			// Seconds since the screen opened; the fades and effect steps below key off it, in
			// step with the 3 s end time passed to updateLocation.
			float elapsedTime = ScreenManager.getElapsedTime() - OpenTime;

			// Fade in components when popups almost halfway there
			if( elapsedTime > 0 )
			    m_box.fadeOutOverDuration(4);

			if( elapsedTime > 3 )
			{
				m_startButton.fadeInOverDuration(4);
				m_startPanel.fadeInOverDuration(4);
			}

			//Do the effects
			if( m_eventCount == 0 && elapsedTime > .25f ) //small delay because this screen starts as a load while the previous becomes inactive
				m_eventCount++;
			else if( m_eventCount == 1 && elapsedTime > 3 )
			{
				// The else-if chain advances at most one step per frame. Bursts at 3, 3.5 and 4 s
				// follow the 0, 0.5 and 1 s launch offsets, one for each image as it nears its
				// resting place.
				createDustFx( m_woodPanel.getLocation(), 10 );
				m_eventCount++;
			}
			else if( m_eventCount == 2 && elapsedTime > 3.5f )
			{
				createDustFx( m_brickPanel.getLocation(), 10 );
				m_eventCount++;
			}
			else if( m_eventCount == 3 && elapsedTime > 4)
			{
				createDustFx( m_textPanel.getLocation(), 10 );
				m_eventCount++;
			}

		}



		private void createDustFx(Vector2 location, int count)
		{
			for( int i = 0; i < count; i++ )
			{
				GUIComponentAnimation anim = new GUIComponentAnimation( location );
				anim.setAnimation( "StartScreenDust" );

				// Each dust animation goes just before the wood panel in the component list, ahead
				// of all three images.
				insertComponentBefore( anim, m_woodPanel );
			}
		}



		/// <summary>
		/// Places a component on a fixed arc, Y = START_LOCATION.Y - (1000t - (14.3t)^2), where t
		/// is the time since the component's own start. At t = 0 it sits at 1480. It peaks near Y
		/// 257 at t ≈ 2.45 and is at about 320 when t = 3. Past endTime, Y is held at no more than
		/// 350, so from about t = 3.12 it rests at 350. A negative t puts it below the start.
		/// </summary>
		private void updateLocation( GUIComponent component, float startTime, float endTime )
		{
			// Finalized values... but may want to adjust the X/Y velocities

			Vector2 END_LOC = new Vector2(960, 350);

			// Get the time since starting the update
			float time = ScreenManager.getElapsedTime() - OpenTime;

			// Get the time since starting this particular component
			float componentTime = time - startTime;

			component.resetResolutionScale();


			// Create a "heaviness" effect by manipulating y equation
			float yVelocity = 1000 * componentTime - Functions.sqr(componentTime * 14.3f);


			// Update the Y
			Vector2 updateVector = component.getLocation();

			// X is pinned to 960 every frame, so only Y follows the arc.
			updateVector.X = 960;
			updateVector.Y = START_LOCATION.Y - yVelocity;

			// Account for bounceback
			if( componentTime > endTime )
				updateVector.Y = MathHelper.Min( updateVector.Y, END_LOC.Y );

			// Update the location
			component.setScaledLocation(updateVector);
		}


		private void pressStart()
		{
			// Any later input after the first start is ignored here, so only one GameStartScreen
			// is ever added.
			if (IsExiting)
			{
				return;
			}

			ScreenManager.CheckSignOut = true;
			if (m_stoppedWorld) World.resume();
			
			GameStartScreen gameStart = new GameStartScreen(this.ScreenManager);
			ScreenManager.AddScreen(gameStart);

			ExitScreen();
		}
	



		public override void Draw(GameTime gameTime)
		{
			// Draw
			base.Draw(gameTime);
		}
	}
}
