#if DEBUGMODE
using FENRELIX.Code.GUI.Input;
using FENRELIX.Code.Util;
using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace FENRELIX.Code.GUI
{   
	public class DebugKeyScreen : MenuScreen
	{
		private const int ButtonsPerColumn = 15;
        private const int Columns = 4;
        private const int ButtonsPerScreen = ButtonsPerColumn * Columns;
				public GUIComponentButton LeftArrow { get; set; }
				public GUIComponentButton RightArrow { get; set; }


		List<GUIComponent> DebugKeyButtons = new List<GUIComponent>();

		public DebugKeyScreen() : base()
		{
			BlockLowerInput = true;
		}

		public override void Init(ScreenManager screenManager, string styleXML = null)
		{
			base.Init(screenManager, styleXML);
			CreateSharedComponents();

			m_buttonArrangement = ButtonArrangement.GRID;
			World.stop();
			ConfigOptions.FastForward = false;

			m_currentRow = 0;
			m_currentColumn = 0;

			SetupDebugKeyButtons();
			if (DebugKeyButtons.Count > 0)
			{
				int selectedButton = this.calcComponentNum();
				selectComponent(DebugKeyButtons[selectedButton], null);
			}

			CancelButton = createCancelButton(this);
			CancelButton.OnActivated += ExitScreen;

			addComponent(LeftArrow = new GUIComponentButton());
			LeftArrow.OnActivated = PrevPage;
			LeftArrow.setHotkey(Microsoft.Xna.Framework.Input.Keys.Left);
			LeftArrow.setGamepadButton(Microsoft.Xna.Framework.Input.Buttons.DPadLeft);

			addComponent(RightArrow = new GUIComponentButton());
			RightArrow.OnActivated = NextPage;
			RightArrow.setHotkey(Microsoft.Xna.Framework.Input.Keys.Right);
			RightArrow.setGamepadButton(Microsoft.Xna.Framework.Input.Buttons.DPadRight);


			Load("Content\\Game\\GUI\\DebugKeyScreen.xml");
		}

		
		void SetupDebugKeyButtons()
		{
			Vector2 nextButtonLocation = m_location;
			nextButtonLocation.X = GUIConstants.NATIVE_TITLE_SAFE_AREA.Left + 80;
			nextButtonLocation.Y = GUIConstants.NATIVE_TITLE_SAFE_AREA.Top - 30;

			int buttonsCreated = 0;
			float topButton = nextButtonLocation.Y;
			int column = 0;
			m_columnLengths.Add(0);

			foreach (KeyValuePair<Debug.KeyModifier, Dictionary<Microsoft.Xna.Framework.Input.Keys, Debug.DebugAction>> group in Debug.s_debugKeys)
			{
				Debug.KeyModifier mod = group.Key;
				Dictionary<Microsoft.Xna.Framework.Input.Keys, Debug.DebugAction> debugKeys = group.Value;

				foreach (KeyValuePair<Microsoft.Xna.Framework.Input.Keys, Debug.DebugAction> debugKey in debugKeys)
				{
					Microsoft.Xna.Framework.Input.Keys key = debugKey.Key;
					Debug.DebugAction action = debugKey.Value;
					
					var button = new GUIComponentButton(nextButtonLocation);
					button.Name = "DebugKeyButton";
					button.setText(mod + " " + key);
					if(action.Name != null)
					{
						button.addText(" \\n ");
						button.addText(action.Name);
					}
					button.OnActivated = action.Callback;
					DebugKeyButtons.Add(button);
					addComponent(button);
					buttonsCreated++;
					m_columnLengths[column]++;
					if (buttonsCreated % ButtonsPerColumn == 0)
					{
						nextButtonLocation.X += 385;
						nextButtonLocation.Y = topButton;
						column++;
						m_columnLengths.Add(0);
					}
					else
					{
						nextButtonLocation.Y += 60.8f;

					}
				}
				
			} 
		}


				private int Page { get; set; }

				void NextPage()
				{
					int max_page = DebugKeyButtons.Count / ButtonsPerScreen;
					if (Page >= max_page)
					{
						return;
					}

					Page += 1;
					foreach (GUIComponentButton b in DebugKeyButtons)
					{
						b.shiftLocation(new Vector2(-GUIConstants.SCREEN_WIDTH, 0));
					}
				}

				void PrevPage()
				{
					if (Page <= 0)
					{
						return;
					}

					Page -= 1;
					foreach (GUIComponentButton b in DebugKeyButtons)
					{
						b.shiftLocation(new Vector2(GUIConstants.SCREEN_WIDTH, 0));
					}
				}

				public override void Update(float elapsedSeconds, bool otherScreenHasFocus, bool coveredByOtherScreen)
				{
					base.Update(elapsedSeconds, otherScreenHasFocus, coveredByOtherScreen);

					if (Page <= 0)
					{
						LeftArrow.FadeOut();
					}
					else
					{
						LeftArrow.FadeIn();
					}

					int max_page = DebugKeyButtons.Count / ButtonsPerScreen;
					if (Page >= max_page)
					{
						RightArrow.FadeOut();
					}
					else
					{
						RightArrow.FadeIn();
					}
				}
		

		public override void HandleInput(InputHandler input)
		{
			base.HandleInput(input);
		}
		
		
		protected override void onExit()
		{
			World.resume();
			base.onExit();
		}
	}
}
#endif
