/*
 * Runs the pause-time hand menu. The player draws cards from the deck into a scrollable grid eight
 * cards wide, then installs them into the active or passive slots of the weapon HUD, swaps
 * installed slots, or uninstalls and discards them. The constructor builds every component, stops
 * the world, heals cards in time-out and works out how many draws are allowed. Update waits for
 * the intro sword animation, lays out the hand whenever the _nextHandSetup countdown expires,
 * auto-draws on a timer and refreshes the description panel, while HandleInput routes mouse drags
 * and confirm presses into attemptPurchase, the slot dialog or a discard. Static fields such as
 * s_isDragging, DragPreview, CurrentTopRow and FadeLock are shared with the nested CardSlot, which
 * reads them to scale, hide and fade its layers, and exit clears the drag statics and resumes the
 * world.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FENRELIX;
using FENRELIX.Code.GUI;
using FENRELIX.Code.GUI.Input;
using FENRELIX.Code.Players;
using FENRELIX.Code.Things;
using NLua;

namespace FENRELIX.Code.GUI {
	public class HandScreen : MenuScreen	{
		/// <summary>
		/// One cell of the card grid. It stacks IconBack, Icon, IconFront and a cost image at one
		/// location, fades them in when the card is face up and out when it is face down or empty,
		/// swaps the back and front textures to show unplayable, in-play or just-healed states, and
		/// grows them while the cell is hovered or selected.
		/// </summary>
		public class CardSlot :GUIComponent {
			/// <summary>
			/// Set by onSelected and not cleared anywhere in this class, so once a slot has been
			/// selected, Draw cancels its CardFx animation on every frame in which it is not
			/// selected.
			/// </summary>
			bool _wasSelected;

			public enum State {FACE_DOWN, FACE_UP, EMPTY};
			public Card Card {get; private set;}
			public int Row {get; set;}
			public int Column {get; set;}
			/// <summary>
			/// Set by MarkJustHealed; Update then runs the fade-out and fade-in sequence and clears
			/// it once the back image is fully opaque again with its normal graphic.
			/// </summary>
			public bool JustHealed {get; private set;}
			public int Count {get; private set;}
			public string TypeId {get; set;}
			public string SubTypeId {get; set;}
			public string TextId {get; set;}
			/// <summary>
			/// Upgrade data whose name matches the card, filled by the outer InsertCard for player
			/// and enemy upgrade cards; it stays null when no upgrade in the searched list matches.
			/// </summary>
			public UpgradeData StatSource {get; set;}

			public GUIComponentImage NewMarker {get; set;}
			public GUIComponentImage SelectionHighlight {get; set;}
			public GUIComponentImage UnplayableMarker {get; set;}

			public GUIComponentImage IconBack {get; set;}
			public GUIComponentImage Icon {get; set;}
			public GUIComponentImage IconFront {get; set;}
			public GUIComponentImage CostImage {get; set;}
			public bool ColorCost {get; set;}
			public GUIComponentAnimation CardFx {get; set;}
			public bool Selected {get; set;}
			public bool MouseOver {get; set;}
			public bool Dim {get; set;}
			/// <summary>
			/// Set by markViewed; Update hides NewMarker once the slot is both viewed and no longer
			/// selected.
			/// </summary>
			bool Viewed {get; set;}
			public bool InDeck {get; set;}
			/// <summary>
			/// Raised whenever FlipCardUp or FlipCardDown actually changes CardState; an unchanged
			/// state leaves it as it was.
			/// </summary>
			public bool FlipStart {get; private set;}

			/// <summary>
			/// While true, Update skips the whole face-up block that drives colour, scale, drag
			/// hiding and move-speed reset.
			/// </summary>
			public bool BeingSlotted {get; set;}

			public State CardState {get; private set;}

			/// <summary>
			/// Raised by UpdateFlipping the first time a card name is shown face up, and cleared
			/// once the grow-in has finished and the alternate effect animation has been started.
			/// </summary>
			public bool FirstViewing {get; set;}

		    /// <summary>
		    /// Every layer starts at the same location and is moved together later by setLocation;
		    /// the slot begins EMPTY, so isSelectable rejects it until a card is inserted.
		    /// </summary>
		    public CardSlot(Vector2 location) : base(location) {
		    	CardState = State.EMPTY;
              
		    	IconBack = new GUIComponentImage(location);
		    	Icon = new GUIComponentImage(location);
		    	IconFront = new GUIComponentImage(location);
            // The NEW marker sits 80 pixels above the card, multiplied by the resolution scale, so
            // the gap keeps its proportion at other resolutions.
            NewMarker = new GUIComponentImage(new Vector2(location.X, location.Y - (80 * GUIConstants.getResolutionScale())));
            MenuScreen.setupNewMarker(NewMarker);
            CostImage = new GUIComponentImage(location);
            // The cost image starts fully transparent and fades at speed 4, so it appears only
            // after UpdateFlipping raises its fade target for a face-up card.
            CostImage.FadeOpacity = 0f;
            CostImage.FadeSpeed = 4f;
        	SelectionHighlight = new GUIComponentImage(location);
        	CardFx = new GUIComponentAnimation(location);
		    }

		    /// <summary>
		    /// A null card returns at once and leaves the slot untouched. The icon and cost
		    /// textures are set before any state change, and the cost texture name is built from
		    /// the cost, for example cost 3 gives icon_mem_3.
		    /// </summary>
		    public void InsertCard(Card card, CardSlot.State cardState, string icon) {
		    	if (card == null) {
		    		return ;
		    	}

		    	Card = card;
		    	TextId = card.Name;
              
		    	Icon.setTexture(icon);
            int cost = card.GetCost();
            CostImage.setTexture("GUI\\Icons\\Iconographic\\icon_mem_" + cost);

            bool newCard = false;
            if (CardState != cardState || TextId != card.Name) {
            	newCard = true;
            }
	        	
		    	// On a state change, UpdateFlipping(0) first applies the fade targets of the old
		    	// state. When the slot was face down or empty those targets are zero, and
		    	// CompleteTransitions snaps every layer to them, so the flip that follows fades in
		    	// from nothing rather than from a half-faded picture.
		    	if (newCard) {
		    		UpdateFlipping(0f);

		    		if (CardState == State.FACE_DOWN || CardState == State.EMPTY) {
    			    		IconBack.CompleteTransitions();
		    			Icon.CompleteTransitions();
		    			IconFront.CompleteTransitions();
		    			CostImage.CompleteTransitions();
		    		}
		    	}

            // The back tint goes back to white on every insert; setupHand then sets each layer's
            // colour by row visibility, just after this call.
            IconBack.setColor(Color.White);
		    	// Only FACE_UP and FACE_DOWN change the state; passing EMPTY leaves CardState as
		    	// it was.
		    	if (cardState == State.FACE_UP) {
		    		FlipCardUp();
		    		return ;
		    	} else if (cardState == State.FACE_DOWN) {
		    		FlipCardDown();
		    		return ;
		    	}
		    }

		    /// <summary>
		    /// Switches the back and front to their alternate graphic and sends them toward zero
		    /// opacity at speed 1; the JustHealed branch of Update swaps back to the normal graphic
		    /// once they reach zero and fades them in again. Card must be set, because its name is
		    /// passed to the script manager.
		    /// </summary>
		    public void MarkJustHealed() {
		    	JustHealed = true;
		    	IconBack.setTexture(IconBack.Data.AlternateGraphic);
		    	IconBack.FadeTarget = 0;
		    	IconBack.FadeSpeed = 1;

		    	IconFront.setTexture(IconFront.Data.AlternateGraphic);
		    	IconFront.FadeTarget = 0;
		    	IconFront.FadeSpeed = 1;

		    	ScriptManager.OnCardHealed(Card.Name);
		    }

		    /// <summary>
		    /// True when the player's deck reports this slot's card as in play; updateSelected,
		    /// checkAffordable and HandleInput all use it to tell equipped cards from cards in
		    /// hand.
		    /// </summary>
		    public bool IsEquipped() {
		    	if (PlayerManager.getPlayer().Deck.IsCardInPlay(Card)) {
		    		return true;
		    	}
		    	return false;
		    }

		    /// <summary>
		    /// Affordability is refreshed even when the card is already face up, so a repeated call
		    /// still updates the cost texture before the early return.
		    /// </summary>
		    public void FlipCardUp() {
		    	checkAffordable();
		    	if (CardState == State.FACE_UP) {
		    		return ;
		    	}
		    	CardState = State.FACE_UP;
		    	FlipStart = true;
		    }

		    public void FlipCardDown() {
		    	if (CardState == State.FACE_DOWN) {
		    		return ;
		    	}
	    		CardState = State.FACE_DOWN;
	    		FlipStart = true;
		    }

		    /// <summary>
		    /// Only the icon texture is cleared; the back and front keep theirs, but Draw returns
		    /// early because Card is null, and isSelectable rejects the slot because its state is
		    /// EMPTY.
		    /// </summary>
		    public void RemoveCard() {
		    	Card = null;
		    	TextId = null;
	    		Icon.clear();
	    		CardState = State.EMPTY;
		    }

		    /// <summary>
		    /// Per frame, this sets colour and scale targets for a face-up card, picks back and
		    /// front textures from playability and in-play state, runs the just-healed fade,
		    /// updates each layer, and finally applies the flip fade targets through
		    /// UpdateFlipping.
		    /// </summary>
		    public override void Update(float elapsedSeconds) {
		    	base.Update(elapsedSeconds);
		    	CostImage.Update(elapsedSeconds);

		    	// The face-up colour and scale targets apply only when the card is not in the
		    	// middle of being slotted.
		    	if (CardState == State.FACE_UP && !BeingSlotted) {
		    		IconBack.ColorTarget = Color.White;
			    	Icon.ColorTarget = Color.White;
			    	IconFront.ColorTarget = Color.White;
					CostImage.ColorTarget = Color.White;
		    		CardFx.ColorTarget = Color.White;

		    		// Rows outside the two visible ones fade to transparent at speed 8, so
		    		// scrolling clears them quickly; this overrides the white targets set just
		    		// above.
		    		if (!InVisibleRow()) {
			    		IconBack.ColorTarget = Color.TransparentWhite;
			    		Icon.ColorTarget = Color.TransparentWhite;
			    		IconFront.ColorTarget = Color.TransparentWhite;
						CostImage.ColorTarget = Color.TransparentWhite;
		    			CardFx.ColorTarget = Color.TransparentWhite;
			    		
			    		IconBack.FadeSpeed = 8;
			    		Icon.FadeSpeed = 8;
			    		IconFront.FadeSpeed = 8;
			    		CostImage.FadeSpeed = 8;
						CardFx.FadeSpeed = 8;
			    	}
			    	else if (MouseOver || (!ConfigOptions.UseMouse || ConfigOptions.KeyboardMenuControl) && Selected) {
			    		IconBack.ScaleTarget = IconBack.Data.SelectedScale;
			    		Icon.ScaleTarget = Icon.Data.SelectedScale;
			    		IconFront.ScaleTarget = IconFront.Data.SelectedScale;
						CostImage.ScaleTarget = CostImage.Data.SelectedScale;
						// The cost image is placed from its data offset times the current scale
						// modifier, so its offset grows and shrinks with the card.
						CostImage.setLocation(m_location + (CostImage.Data.GetOffset() * CostImage.ScaleModifier));
			    	} else {
			    		IconBack.ScaleTarget = 1f;
			    		Icon.ScaleTarget = 1f;
			    		IconFront.ScaleTarget = 1f;
						CostImage.ScaleTarget = 1f;
						CostImage.setLocation(m_location + (CostImage.Data.GetOffset() * CostImage.ScaleModifier));
			    	}

			    	// While a selected card hovers a HUD slot, the icon scales to the preview's
			    	// scale over its own base scale (preview 0.5 and icon 1.0 give a target of
			    	// 0.5), and the frame and cost are hidden so only the icon shows.
			    	if (DragPreview != null && Selected) {
			    		Icon.ScaleTarget = DragPreview.Data.Scale / Icon.Data.Scale;
						CostImage.setLocation(m_location + (CostImage.Data.GetOffset() * CostImage.ScaleModifier));

						IconBack.hide();
			    		IconFront.hide();
						CostImage.hide();
			    	} else {
						IconBack.show();
						IconFront.show();
						CostImage.show();
					}

					// HandleCardDragging sets MoveSpeed to 3000 on release so the card snaps back;
					// once it reaches its target, the speed from data is restored.
					if (IsAtDestination()) {
						MoveSpeed = Data.MoveSpeed;
					}
		    	}


		    	// Texture choice: an unplayable card uses the alternate graphic, a card in play
		    	// uses the tertiary one, and any other card uses the normal graphic.
		    	if (Card != null && !Card.IsPlayable()) {
		    		IconBack.setTexture(IconBack.Data.AlternateGraphic);
		    		IconFront.setTexture(IconFront.Data.AlternateGraphic);
		    	} else {
		    		if (PlayerManager.getPlayer().Deck.IsCardInPlay(Card)) {
		    			IconBack.setTexture(IconBack.Data.TertiaryGraphic);
		    			IconFront.setTexture(IconFront.Data.TertiaryGraphic);
		    		} else {
		    			IconBack.setTexture(IconBack.Data.Graphic);
		    			IconFront.setTexture(IconFront.Data.Graphic);
		    		}

		    		// The static FadeLock lets one healed slot at a time run its fade. While the
		    		// slot is still moving toward a non-zero target, the fade speed is held at
		    		// zero; once it has arrived and the lock is free, it takes the lock, gets its
		    		// data fade speed back and plays the action sound.
		    		if (JustHealed) {
		    			// A MoveTarget of Vector2.Zero counts as no target, so a slot that has
		    			// none is treated as arrived.
		    			if (m_location != MoveTarget && MoveTarget != Vector2.Zero) {
		    				IconBack.FadeSpeed = 0f;
		    				IconFront.FadeSpeed = 0f;
		    			} else if (!HandScreen.FadeLock) {
		    				IconBack.FadeSpeed = IconBack.Data.FadeSpeed;
		    				IconFront.FadeSpeed = IconFront.Data.FadeSpeed;
		    				HandScreen.FadeLock = true;
		    				AudioManager.PlayCue(IconBack.Data.ActionSound);
		    			}

			    		// A layer that has faded fully out switches to its normal graphic and
			    		// fades back toward 1.
			    		if (IconBack.FadeOpacity == 0) {
			    			IconBack.setTexture(IconBack.Data.Graphic);
			    			IconBack.FadeTarget = 1f;
			    		}
			    		if (IconFront.FadeOpacity == 0) {
			    			IconFront.setTexture(IconFront.Data.Graphic);
			    			IconFront.FadeTarget = 1f;
			    		}

			    		// When the back is fully visible again with its normal graphic, the lock
			    		// is released for the next healed slot and the sequence ends.
			    		if (IconBack.FadeOpacity == 1f && IconBack.TextureName == IconBack.Data.Graphic) {
			    			HandScreen.FadeLock = false;
			    			JustHealed = false;
			    		}
			    	}
		    	}

		    	IconBack.Update(elapsedSeconds);
		    	Icon.Update(elapsedSeconds);
		    	IconFront.Update(elapsedSeconds);

		    	// The NEW marker stays while the card is selected and hides once the player moves
		    	// the selection off a viewed card.
		    	if (Viewed && !Selected) {
		    		NewMarker.hide();
		    	}
		    	CardFx.Update(elapsedSeconds);

		    	UpdateFlipping(elapsedSeconds);
		    }

		    /// <summary>
		    /// Sets fade targets from CardState: 0 for face down or empty, 1 for face up. For face
		    /// up, Card must be non-null, because its name is checked against the viewed flags.
		    /// </summary>
		    public void UpdateFlipping(float elapsedSeconds) {
		    	if (CardState == State.FACE_DOWN || CardState == State.EMPTY) {
		    		Icon.FadeTarget = 0f;
					CostImage.FadeTarget = 0f;
			    	IconBack.FadeTarget = 0f;
			    	Icon.FadeTarget = 0f;
			    	IconFront.FadeTarget = 0f;
		    	} else if (CardState == State.FACE_UP) {
			    	Icon.FadeTarget = 1f;
					CostImage.FadeTarget = 1f;
			    	IconBack.FadeTarget = 1f;
			    	Icon.FadeTarget = 1f;
			    	IconFront.FadeTarget = 1f;

		    		// The first time a card name is shown face up, the three layers restart at
		    		// zero opacity and 0.66 scale and grow to 1 at speed 2, a sound plays, and the
		    		// name is recorded in CARDS_VIEWED, so this happens once per name in the saved
		    		// progress.
		    		if (!ProgressManager.hasFlag(ProgressManager.FlagSet.CARDS_VIEWED, Card.Name)) {
		    			IconBack.FadeOpacity = 0f;
		    			IconBack.ScaleModifier = 0.66f;
		    			IconBack.ScaleSpeed = 2f;
		    			IconBack.ScaleTarget = 1f;

		    			Icon.FadeOpacity = 0f;
		    			Icon.ScaleModifier = 0.66f;
		    			Icon.ScaleSpeed = 2f;
		    			Icon.ScaleTarget = 1f;

		    			IconFront.FadeOpacity = 0f;
		    			IconFront.ScaleModifier = 0.66f;
		    			IconFront.ScaleSpeed = 2f;
		    			IconFront.ScaleTarget = 1f;

		    			AudioManager.PlayCue(Icon.Data.ActionSound);
		    			ProgressManager.setFlag(ProgressManager.FlagSet.CARDS_VIEWED, Card.Name, true);
		    			FirstViewing = true;
		    		}

		    		// When the icon's scale reaches its target, scale speeds return to the data
		    		// value and the alternate effect plays once.
		    		if (FirstViewing && Icon.ScaleModifier == Icon.ScaleTarget) {
		    			IconBack.ScaleSpeed = Icon.Data.ScaleSpeed;
		    			Icon.ScaleSpeed = Icon.Data.ScaleSpeed;
		    			IconFront.ScaleSpeed = Icon.Data.ScaleSpeed;
		    			CardFx.PlayAlternateAnimation();
		    			FirstViewing = false;
		    		}
		    	}

		    	// While dragging, a scale speed of 6 lets the selected card follow the preview's
		    	// size quickly.
		    	if (HandScreen.s_isDragging && Selected) {
		    		IconBack.ScaleSpeed = 6f;
		    		Icon.ScaleSpeed = 6f;
		    		IconFront.ScaleSpeed = 6f;
		    	}
		    }

		    public void markNew() {
		    	NewMarker.show();
		    }
		    public void markViewed() {
		    	Viewed = true;
		    }

		    public void markChosen() {
		    }

		    public void unmarkChosen() {
		    }

		    public void select() {
		    }

		    public void deselect() {
		    }

		    /// <summary>
		    /// Layers are drawn back to front: frame back, icon, frame front, cost, highlight and
		    /// effect. The icon and cost are skipped while the icon has no horizontal stretch, and
		    /// the cost is also skipped for unplayable cards.
		    /// </summary>
		    override
		    public void Draw(SpriteBatch spriteBatch) {

		    	if (!m_isVisible) {
		    		return ;
		    	}

		    	if (Card == null) {
		    		return;
		    	}

		    	// The unplayable textures are also forced here, so they show even on a frame where
		    	// Update chose a different texture.
		    	if (!Card.IsPlayable()) {
		    		IconBack.setTexture(IconBack.Data.AlternateGraphic);
		    		IconFront.setTexture(IconFront.Data.AlternateGraphic);
		    	}

		    	IconBack.Draw(spriteBatch);
		    	if (Icon.StretchX > 0) {
		    		Icon.Draw(spriteBatch);
		    	}
		    	IconFront.Draw(spriteBatch);
				if (Icon.StretchX > 0 && Card.IsPlayable() && CostImage != null) {
					CostImage.Draw(spriteBatch);
				}

		    	// The highlight shows only for the selected slot, and not while it is being
		    	// dragged away from its original location.
		    	if (ShouldShowHighlight()) {
		    		SelectionHighlight.Draw(spriteBatch);
		    	}

		    	if (_wasSelected && !Selected) {
		    		CardFx.cancelAnimation();
		    	}
		    	CardFx.Draw(spriteBatch);

		    	base.Draw(spriteBatch);
		    }

		    bool ShouldShowHighlight() {
		    	if (!Selected) {
		    		return false;
		    	}
		    	if (HandScreen.s_isDragging && !IsAtOriginalLocation()) {
		    		return false;
		    	}
		    	return true;
		    }

 		    /// <summary>
 		    /// The shift is computed before base.setLocation changes m_location, and every child
 		    /// layer moves by the same delta, keeping its own offset; moving from (100,50) to
 		    /// (130,50) shifts each child by (30,0).
 		    /// </summary>
 		    override
		    public void setLocation(Vector2 location) {
		    	Vector2 shift = location - m_location;
 		    	base.setLocation(location);

	    		NewMarker.shiftLocation(shift);
	    	SelectionHighlight.shiftLocation(shift);
                  
		    	IconBack.shiftLocation(shift);
		    	Icon.shiftLocation(shift);
		    	IconFront.shiftLocation(shift);

		    	if (CostImage != null) {
			    	CostImage.shiftLocation(shift);
			    }

		    	CardFx.shiftLocation(shift);
		    }

		    /// <summary>
		    /// The hit area is the back image's rectangle grown by 4 pixels on every side, so a
		    /// 100x140 back gives a 108x148 area.
		    /// </summary>
		    override
		    public Rectangle getArea() {
		    	Rectangle re = IconBack.getArea();
		    	re.Inflate(4, 4);
		    	return re;
	    	}

			/// <summary>
			/// Picks the cost texture suffix. An equipped card shows _highlight when selected and
			/// _equipped otherwise; a card the supply cannot cover shows _full; any other card
			/// shows _highlight when selected and the plain texture otherwise. For example, cost 2
			/// equipped and unselected gives icon_mem_2_equipped.
			/// </summary>
			public void checkAffordable() {
				if (Card == null) {
					return ;
				}
				int cost = Card.GetCost();

				// On rows outside the visible two, the cost is made transparent at once and no
				// texture is chosen.
				if (!InVisibleRow()) {
					CostImage.setColor(Color.TransparentWhite);
					return;
				}

				if (IsEquipped()) {
					if (Selected) {
						CostImage.setTexture("GUI\\Icons\\Iconographic\\icon_mem_" + cost + "_highlight");
					} else {
						CostImage.setTexture("GUI\\Icons\\Iconographic\\icon_mem_" + cost + "_equipped");
					}
					
				} else if (!ProgressHelper.HasEnoughSupply(cost, 0)) {
					if (Selected) {
						CostImage.setTexture("GUI\\Icons\\Iconographic\\icon_mem_" + cost + "_full");
					} else {
						CostImage.setTexture("GUI\\Icons\\Iconographic\\icon_mem_" + cost + "_full");
					}
				} else {
					if (Selected) {
						CostImage.setTexture("GUI\\Icons\\Iconographic\\icon_mem_" + cost + "_highlight");
					} else {
						CostImage.setTexture("GUI\\Icons\\Iconographic\\icon_mem_" + cost);
					}
				}
			}

			/// <summary>
			/// Two rows are visible, starting at the static CurrentTopRow; with a top row of 1,
			/// rows 1 and 2 pass and rows 0 and 3 do not.
			/// </summary>
			public bool InVisibleRow() {
				if (Row == CurrentTopRow || Row == CurrentTopRow + 1) {
					return true;
				}
				return false;
			}

			/// <summary>
			/// _wasSelected is raised here so that Draw can later cancel the effect animation once
			/// the selection leaves.
			/// </summary>
			public override void onSelected(GUIComponent prevSelection) {
				Selected = true;
				_wasSelected = true;
				base.onSelected(prevSelection);
			}

			public override void onUnselected() {
				Selected = false;
				base.onUnselected();
			}

			public override void OnMouseOver() {
				MouseOver = true;
				base.OnMouseOver();
			}

			public override void OnMouseOff() {
				MouseOver = false;
				base.OnMouseOff();
			}

			/// <summary>
			/// A slot whose icon has a colour target other than NO_COLOR with zero alpha, as on
			/// hidden rows, cannot be selected; neither can an empty slot.
			/// </summary>
			public override bool isSelectable() {
				if (Icon.ColorTarget != NO_COLOR) {
					if (Icon.ColorTarget.A <= 0) {
						return false;
					}
				}
				if (CardState == State.EMPTY) {
					return false;
				}
				return true;
			}
		}
		
		/// <summary>
		/// True while a mouse button holds a hand card for dragging; CardSlot reads it to hide the
		/// highlight and speed up scaling, and SetupSlotLocations reads it to let the card follow
		/// the cursor or preview.
		/// </summary>
		public static bool s_isDragging = false;
 		/// <summary>
 		/// Raised the first time the dragged card or HUD slot leaves its original location, so the
 		/// drag-start sound plays once per drag.
 		/// </summary>
 		public static bool s_dragMoveStarted = false;
		/// <summary>
		/// Index of the HUD slot being dragged, or -1 when none; 0 to 3 are the active slots and
		/// the higher indices are passive slots.
		/// </summary>
		public static int s_slotDragging = -1;
		/// <summary>
		/// Offset from the cursor to the grabbed item, taken on press, so the item keeps its
		/// position relative to the cursor instead of jumping onto it.
		/// </summary>
		public static Vector2 s_dragOffset = Vector2.Zero;

		/// <summary>
		/// Lets only one just-healed slot run its fade-in at a time; CardSlot.Update takes it and
		/// releases it.
		/// </summary>
		public static bool FadeLock = false;

		/// <summary>
		/// HealMinimumCards heals until this many cards are available, and DiscardCard applies the
		/// no-recycle time-out only while more than this many are available.
		/// </summary>
		public const int MIN_CARDS_AVAILABLE = 4;

		/// <summary>
		/// Grid width: a card at position 10 sits in row 1, column 2.
		/// </summary>
		private const int CARDS_PER_ROW = 8;
		private const float AUTO_DRAW_INTERVAL = 1.5f;
		/// <summary>
		/// One slot is pre-built for each possible card index, and setupHand picks the slot by
		/// card.Index, so every card's Index must be in 0 to 199.
		/// </summary>
		private CardSlot[] _deck = new CardSlot[200];
		/// <summary>
		/// The slots currently shown, in sorted card order; layout, grid movement, auto-selection
		/// and SelectCard all walk this list.
		/// </summary>
		private List<CardSlot> _hand = new List<CardSlot>();
		public Deck Deck {private set; get;}
		/// <summary>
		/// Draws left during this opening; DrawCard decrements it and stops at zero, and CanExit
		/// blocks leaving while draws remain and the hand has room.
		/// </summary>
		public int NumDraws {private set; get;}
		public GUIComponentAnimation BackgroundSword {get; set;}
		public GUIComponentImage BackgroundSwordProjection {get; set;}

		public GUIComponentImage CardListTitleIcon {get; set;}
		public GUIComponentImage CardListTitleLine {get; set;}
		public GUIComponentText CardListTitleText {get; set;}

		public GUIComponentImage SupplyTitleIcon {get; set;}
		public GUIComponentImage SupplyTitleLine {get; set;}
		public GUIComponentText SupplyTitleText {get; set;}

		public GUIComponentTextBox TextTitleA {get; set;}
		public GUIComponentTextBox TextTitleB {get; set;}
    	public GUIComponentTextBox TextSubtitleA {get; set;}
		public GUIComponentTextBox TextSubtitleB {get; set;}
    	public GUIComponentTextBox TextBodyA {get; set;}
		public GUIComponentTextBox TextBodyB {get; set;}
    	public GUIComponentTextBox TextCommentA {get; set;}
		public GUIComponentTextBox TextCommentB {get; set;}
    	public GUIComponentTextBox TextStat {get; set;}

    	/// <summary>
    	/// The next-install image of the HUD slot under a dragged card, or null when the card is
    	/// over no slot; CardSlot and updateSelected read it to scale the card and flash the
    	/// matching description.
    	/// </summary>
    	public static GUIComponentImage DragPreview {get; set;}

        public GUIComponentImage SupplyBottom {get; set;}
        public GUIComponentImageStack SupplyPips {get; set;}
        public GUIComponentImageStack SupplyPipsFill {get; set;}
        public GUIComponentImageStack SupplyPipsIncrease {get; set;}
        public GUIComponentImage SupplyTop {get; set;}

		public GUIComponentText SupplyUsedText {get; set;}
		public GUIComponentImage SupplyUsedImage {get; set;}
		public GUIComponentText SupplyIncrementText {get; set;}

		public GUIComponentImage DescriptionTitleIcon {get; set;}
		public GUIComponentImage DescriptionTitleLine {get; set;}
		public GUIComponentText DescriptionTitleText {get; set;}

		public GUIComponentImage DescriptionPanel {get; set;}
		public GUIComponentText SelectionName {get; set;}
		public GUIComponentText SelectionType {get; set;}
		public GUIComponentImage SelectionImage {get; set;}
		public GUIComponentText SelectionDescriptionTitle {get; set;}
		public GUIComponentTextBox SelectionDescription {get; set;}

		public GUIComponentText ActiveDescriptionTitle {get; set;}
		public GUIComponentTextBox ActiveDescription {get; set;}
		public GUIComponentImage ActiveIcon {get; set;}

		public GUIComponentText UpgradeDescriptionTitle {get; set;}
		public GUIComponentTextBox UpgradeDescription {get; set;}
		public GUIComponentImage UpgradeIcon {get; set;}

		public GUIComponentText PassiveDescriptionTitle {get; set;}
		public GUIComponentTextBox PassiveDescription {get; set;}
		public GUIComponentImage PassiveIcon {get; set;}

		public GUIComponentImage ElbowLineEnd {get; set;}
		public GUIComponentImage ElbowLineVertical {get; set;}
		public GUIComponentImage ElbowLineHorizontal {get; set;}
		public GUIComponentImage ElbowLineStart {get; set;}

		public GUIComponentButton ShrineButton {get; set;}

		public GUIComponentAnimation ShrineButtonIndicator {get; set;}
		public GUIComponentAnimation YButtonIndicator {get; set;}

		public GUIComponentAnimation UpArrow {get; set;}
		public GUIComponentAnimation DownArrow {get; set;}

		/// <summary>
		/// The supply value the bar displays. It is reset to the real supply in the constructor,
		/// then eased toward the real value by UpdateSupplyBar at 3 units per second.
		/// </summary>
		private static float BankedSupply {get; set;}
		/// <summary>
		/// Elapsed time of the last OnConfirmed; a select press within 0.5 seconds after it may buy
		/// the confirmed card directly.
		/// </summary>
		private float m_affordableSelectionTime = -1f;

		public static bool CanRecycle() {
			return true;
		}

		/// <summary>
		/// First of the two visible rows. It is static so CardSlot.InVisibleRow can read it, and it
		/// is reset to 0 at the end of the constructor.
		/// </summary>
		public static int CurrentTopRow {get; set;}
		/// <summary>
		/// Set by setupHand to the row index of the last card, not to a count, so 9 cards give 1;
		/// the scroll clamp keeps CurrentTopRow between 0 and NumRows - 1.
		/// </summary>
		private int NumRows {get; set;}

		/// <summary>
		/// Set in the constructor from the Limiter_NoRecycles rank; while true,
		/// WillOverLoadOnUninstall reports true and DiscardCard applies its time-out rule.
		/// </summary>
		public static bool NoRecycleLock {get; set;}
		/// <summary>
		/// Reset to false on opening (except under NO_DRAWS) and set to true by DiscardCard.
		/// </summary>
		public static bool HasRecycled {get; set;}

	    /// <summary>
	    /// Slots are created before the supply bar and description parts and added to the component
	    /// list in that order. The world is then paused, cards are healed, the draw allowance is
	    /// set and all allowed cards are drawn; layout waits for Update after the intro.
	    /// </summary>
	    public HandScreen(ScreenManager screenManager, Deck deck) : base(screenManager)	{
	    	Deck = deck;
        	m_buttonArrangement = ButtonArrangement.GRID;
					
	    	CreateBack(1);
	    	CreateBackground();
            addComponent(TextTitleA = new GUIComponentTextBox());
			addComponent(TextTitleB = new GUIComponentTextBox());
        	addComponent(TextSubtitleA = new GUIComponentTextBox());
			addComponent(TextSubtitleB = new GUIComponentTextBox());
        	addComponent(TextBodyA = new GUIComponentTextBox());
			addComponent(TextBodyB = new GUIComponentTextBox());
        	addComponent(TextCommentA = new GUIComponentTextBox());
			addComponent(TextCommentB = new GUIComponentTextBox());
        	addComponent(TextStat = new GUIComponentTextBox());
        	
        	addComponent(BackgroundSword = new GUIComponentAnimation(Vector2.Zero));
        	addComponent(BackgroundSwordProjection = new GUIComponentImage(Vector2.Zero));

        	addComponent(CardListTitleIcon = new GUIComponentImage());
        	addComponent(CardListTitleLine = new GUIComponentImage());
        	addComponent(CardListTitleText = new GUIComponentText());

        	addComponent(SupplyTitleIcon = new GUIComponentImage());
        	addComponent(SupplyTitleLine = new GUIComponentImage());
        	addComponent(SupplyTitleText = new GUIComponentText());
			addComponent(DescriptionPanel = new GUIComponentImage(Vector2.Zero));

			TitleText = createTitleText(this);

        	// Slots are created for every index up front and reused for whichever cards are in
        	// hand. Activation needs a double click and calls OnConfirmed.
        	for (int ii = 0; ii < _deck.Length; ++ii) {
				CardSlot cs;

        		cs = new CardSlot(Vector2.Zero);
        		cs.OnActivated = OnConfirmed;
        		cs.RequireDoubleClick = true;
        		cs.ColorCost = true;
        		cs.Name = "CardSlot";
				_deck[ii] = cs;
				addComponent(cs);
        	}
			// Everything else must be drawn above the cards.
			//
			SupplyBottom = new GUIComponentImage(Vector2.Zero);
			addComponent(SupplyBottom);

			SupplyTop = new GUIComponentImage(Vector2.Zero);
			addComponent(SupplyTop);

			SupplyPips = new GUIComponentImageStack(Vector2.Zero);
			SupplyPips.StackDirection = GUIComponentImageStack.Direction.Vertical;
			addComponent(SupplyPips);

			SupplyPipsFill = new GUIComponentImageStack(Vector2.Zero);
			SupplyPipsFill.StackDirection = GUIComponentImageStack.Direction.Vertical;
			addComponent(SupplyPipsFill);

	        SupplyPipsIncrease = new GUIComponentImageStack(Vector2.Zero);
	        SupplyPipsIncrease.StackDirection = GUIComponentImageStack.Direction.Vertical;
	        addComponent(SupplyPipsIncrease);

	        SupplyUsedImage = new GUIComponentImage(Vector2.Zero);
			addComponent(SupplyUsedImage);

	        SupplyUsedText = new GUIComponentText(Vector2.Zero);
			addComponent(SupplyUsedText);

	        SupplyIncrementText = new GUIComponentText(Vector2.Zero);
			addComponent(SupplyIncrementText);
			
			// Starting the bar at the real supply avoids animating from whatever value an earlier
			// opening left in this static.
			BankedSupply = ProgressHelper.CalcSupply();
        addComponent(DescriptionTitleIcon = new GUIComponentImage(Vector2.Zero));
		addComponent(DescriptionTitleLine = new GUIComponentImage(Vector2.Zero));
		addComponent(DescriptionTitleText = new GUIComponentText(Vector2.Zero));

		addComponent(DescriptionPanel = new GUIComponentImage(Vector2.Zero));
		addComponent(SelectionName = new GUIComponentText(Vector2.Zero));
		addComponent(SelectionType = new GUIComponentText(Vector2.Zero));
		addComponent(SelectionImage = new GUIComponentImage(Vector2.Zero));
		addComponent(SelectionDescriptionTitle = new GUIComponentText(Vector2.Zero));
		addComponent(SelectionDescription = new GUIComponentTextBox(Vector2.Zero));

		addComponent(ActiveDescriptionTitle = new GUIComponentText(Vector2.Zero));
		addComponent(ActiveDescription = new GUIComponentTextBox(Vector2.Zero));
		addComponent(ActiveIcon = new GUIComponentImage(Vector2.Zero));

		addComponent(UpgradeDescriptionTitle = new GUIComponentText(Vector2.Zero));
		addComponent(UpgradeDescription = new GUIComponentTextBox(Vector2.Zero));
		addComponent(UpgradeIcon = new GUIComponentImage(Vector2.Zero));

		addComponent(PassiveDescriptionTitle = new GUIComponentText(Vector2.Zero));
		addComponent(PassiveDescription = new GUIComponentTextBox(Vector2.Zero));
		addComponent(PassiveIcon = new GUIComponentImage(Vector2.Zero));

		addComponent(ElbowLineEnd = new GUIComponentImage(Vector2.Zero));
		addComponent(ElbowLineVertical = new GUIComponentImage(Vector2.Zero));
		addComponent(ElbowLineHorizontal = new GUIComponentImage(Vector2.Zero));
		addComponent(ElbowLineStart = new GUIComponentImage(Vector2.Zero));

		ConfirmButton = createConfirmButton(this);
		ConfirmButton.OnActivated = OnConfirmed;
		ConfirmButton.UnuseableTextColor = new Microsoft.Xna.Framework.Color( 0.24f, 0.46f, 0.45f );

		CancelButton = createCancelButton(this);
		CancelButton.OnActivated = attemptExit;

		XButton.OnActivated = DiscardCard;
		XButton.setHotkey(Keys.R);
		XButton.UnuseableTextColor = new Microsoft.Xna.Framework.Color( 0.24f, 0.46f, 0.45f );

		YButton.OnActivated = OpenInspectScreen;
		YButton.setHotkey(Keys.I);

		ShrineButton = createButtonY(this);
		ShrineButton.ClearGamepadButton();
		ShrineButton.OnActivated = OpenShrine;
		
		addComponent(YButtonIndicator = new GUIComponentAnimation());
		addComponent(ShrineButtonIndicator = new GUIComponentAnimation());
		
		addComponent(UpArrow = new GUIComponentAnimation());
		UpArrow.OnActivated = ScrollUp;
		
		addComponent(DownArrow = new GUIComponentAnimation());
		DownArrow.OnActivated = ScrollDown;

		setupInfoPanel();

        Load(@"Content\Game\GUI\HandScreen.xml");

		InGameUI.InfoPanel.fadeOutOverDuration(0.25f);
		InGameUI.InfoText.fadeOutOverDuration(0.15f);
		// Pausing the world and audio effects, healing the HUD slots and stopping the player unit
		// keep the game frozen while the screen is open; exit reverses the world, audio and
		// draw-over settings.
		World.stop();

		AudioManager.SetPauseEffects(true);
		InGameUI.DrawOverScreens = true;
		InGameUI.m_weaponUI.HealSlots();
		PlayerUnit player = PlayerManager.getFirstPlayerUnit();
		player.cancelWeaponActivity();
		player.stop();
		// The first visit to this screen plays the full default sword animation; later visits play
		// the tertiary one. The visit is recorded under the screen's data name.
		if (!ProgressManager.hasFlag(ProgressManager.FlagSet.SCREENS_VIEWED, Data.Name)) {
			BackgroundSword.PlayDefaultAnimation();
		} else {
			BackgroundSword.PlayTertiaryAnimation();
		}
	  	ProgressManager.setFlag( ProgressManager.FlagSet.SCREENS_VIEWED, Data.Name, true );

		// Timers.
		//
     	_finishIntroAnim = true;
         _nextHandSetup = float.MaxValue;

         _nextAutoDraw = float.MaxValue; 
          // On the intro map outside New Game Plus, discard appears only after the slot dialog
          // tutorial has been seen, and inspect stays hidden.
          if (World.getMap().isIntro() && !ProgressHelper.InNewGamePlus()) {
          	if (ProgressManager.hasFlag(ProgressManager.FlagSet.SCREENS_VIEWED, "HandScreenSlotDialog")) {
          		XButton.ShowAndEnable();
          	} else {
          		XButton.HideAndDisable();
          	}
          	YButton.HideAndDisable();
          } else {
          	XButton.ShowAndEnable();
          	YButton.ShowAndEnable();
          }  

        // The shrine button follows IsShrineEnabled, which depends on the map, sandbox state and
        // the unlock flag.
        if (IsShrineEnabled()) {
          	ShrineButton.ShowAndEnable();
        } else {
          	ShrineButton.HideAndDisable();
        }

        UpArrow.FadeTarget = 0f;
        DownArrow.FadeTarget = 0f;
		UpArrow.DefaultFlash();
		DownArrow.DefaultFlash();

        // Healing runs before draws are counted; healed cards wait in _cardsHealed until setupHand
        // marks their slots.
        HealCards();

        // In the endless sandbox, the draw count comes from the script's wave value: wave 0 or
        // below draws up to 3 cards in hand (2 already held gives 1 draw), waves 1 to 5 draw 1,
        // and later waves draw 2.
        if (World.getMap().getName() == "SandboxEndless02") {
			int wave = System.Convert.ToInt32(ScriptManager.LuaInterface["wave"], System.Globalization.CultureInfo.InvariantCulture);
        	if (wave <= 0) {
        		NumDraws = 3 - Deck.Hand.Count;
				displayInfoPanel(GameDataManager.getDisplayName("SandboxEndless02_HandScreenIntro"), true, Deck.GetAllCards().Count);
    		} else {
    			if (wave == 1) {
					displayInfoPanel(GameDataManager.getDisplayName("SandboxEndless02_HandScreenIntro2"), true, Deck.GetAllCards().Count);
    			}

    			if (wave <= 5) {
    				NumDraws = 1;
    			} else {
    				NumDraws = 2;
    			}
    		}
        } else if (ProgressManager.hasFlag(ProgressManager.FlagSet.FLAGS, ProgressManager.UNLIMITED_DRAWS)) {
        	NumDraws = int.MaxValue;
        } else if (ProgressManager.hasFlag(ProgressManager.FlagSet.FLAGS, ProgressManager.NO_DRAWS)) {
        	NumDraws = ProgressManager.getCounterValue(ProgressManager.CounterSet.GENERAL, ProgressManager.MAX_HAND_SIZE) - Deck.Hand.Count;
        	NumDraws = (int) MathHelper.Min(NumDraws, Deck.Library.Count);
        } else {
			// Draws fill the hand up to the max hand size, capped by the library: max 5, hand 2
			// and library 1 give min(3, 1) = 1. A hand above the maximum gives a negative count,
			// which DrawCard treats as none left.
			NumDraws = ProgressManager.getCounterValue(ProgressManager.CounterSet.GENERAL, ProgressManager.MAX_HAND_SIZE) - Deck.Hand.Count;
        	NumDraws = (int) MathHelper.Min(NumDraws, Deck.Library.Count);
        }

        // All allowed cards are drawn at once; the loop stops at the first failure, whether no
        // draws are left or the deck has no room or no card.
        while (DrawCard()) {}

        // Recycle state is reset for this opening unless NO_DRAWS is set; any rank of
        // Limiter_NoRecycles locks recycling.
        if (!ProgressManager.hasFlag(ProgressManager.FlagSet.FLAGS, ProgressManager.NO_DRAWS)) {
        	HasRecycled = false;
        	if (ProgressManager.getCounterValue(ProgressManager.CounterSet.UPGRADE_RANKS, "Limiter_NoRecycles") >= 1) {
        		NoRecycleLock = true;
        	} else {
        		NoRecycleLock = false;
        	}
        }

        CurrentTopRow = 0;
	  }

	/// <summary>
	/// Scratch list rebuilt by HealRandomCard and HealMinimumCards, and cleared after layout.
	/// </summary>
	private List<Card> _cardsEligibleToHeal = new List<Card>();
	/// <summary>
	/// Cards whose time-out reached zero during this opening; setupHand marks their slots as just
	/// healed and then clears the list.
	/// </summary>
	private List<Card> _cardsHealed = new List<Card>();
	/// <summary>
	/// The constructor replaces this with float.MaxValue, and Update sets it to zero when the intro
	/// ends.
	/// </summary>
	private float _nextAutoDraw = 0.8f;
	/// <summary>
	/// Unlimited draws skip healing. Under NO_DRAWS only the minimum guarantee runs. Without the
	/// death-penalty limiter, every card in the library and hand loses one time-out turn (2 goes to
	/// 1, 1 goes to 0 and the card is healed); with it, only one random card heals a turn. The
	/// minimum guarantee then runs.
	/// </summary>
	private void HealCards() {
		if (ProgressManager.hasFlag(ProgressManager.FlagSet.FLAGS, ProgressManager.UNLIMITED_DRAWS)) {
			return ;
		} else if (ProgressManager.hasFlag(ProgressManager.FlagSet.FLAGS, ProgressManager.NO_DRAWS)) {
			HealMinimumCards();
			return ;
		} else if (ProgressManager.getCounterValue(ProgressManager.CounterSet.UPGRADE_RANKS, "Limiter_DeathPenalty") <= 0) {
			foreach (Card card in Deck.Library) {
				if (card.UnplayableTurns > 0) {
					card.UnplayableTurns--;
					if (card.UnplayableTurns == 0) {
						_cardsHealed.Add(card);
					}
				}
			}

			foreach (Card card in Deck.Hand) {
				if (card.UnplayableTurns > 0) {
					card.UnplayableTurns--;
					if (card.UnplayableTurns == 0) {
						_cardsHealed.Add(card);
					}
				}
			}
		} else {
			HealRandomCard();
		}

		HealMinimumCards();
	}

	/// <summary>
	/// Cards at 2 turns drop to 1 but are not eligible this time, so a card freshly timed out by
	/// DiscardCard waits a round. Of the rest in time-out, one picked by Deterministic.RandomInt
	/// loses a turn; with cards at 2, 1 and 1, the first becomes 1 and one of the others reaches 0
	/// and is healed.
	/// </summary>
	private void HealRandomCard() {
		_cardsEligibleToHeal.Clear();
		foreach (Card card in Deck.Library) {
			if (card.UnplayableTurns == 2) {
				card.UnplayableTurns--;
			} else if (card.UnplayableTurns > 0) {
				_cardsEligibleToHeal.Add(card);
			}
		}

		foreach (Card card in Deck.Hand) {
			if (card.UnplayableTurns == 2) {
				card.UnplayableTurns--;
			} else if (card.UnplayableTurns > 0) {
				_cardsEligibleToHeal.Add(card);
			}
		}

		int index;
		if (_cardsEligibleToHeal.Count > 0) {
			index = Deterministic.RandomInt(_cardsEligibleToHeal.Count, 252);
			_cardsEligibleToHeal[index].UnplayableTurns--;
			if (_cardsEligibleToHeal[index].UnplayableTurns == 0) {
				_cardsHealed.Add(_cardsEligibleToHeal[index]);
			}
		}
	}

	/// <summary>
	/// When fewer than MIN_CARDS_AVAILABLE cards are available, random cards in time-out are healed
	/// fully until the minimum is met or none remain. With 2 available and 5 in time-out, 2 are
	/// healed; each pick is removed from the list, so no card is picked twice.
	/// </summary>
	private void HealMinimumCards() {
		int numAvailableCards = Deck.CalcNumAvailableCards();
		if (numAvailableCards >= MIN_CARDS_AVAILABLE) {
			return ;
		}
		
		_cardsEligibleToHeal.Clear();
		foreach (Card card in Deck.Library) {
			if (card.UnplayableTurns > 0) {
				_cardsEligibleToHeal.Add(card);
			}
		}

		foreach (Card card in Deck.Hand) {
			if (card.UnplayableTurns > 0) {
				_cardsEligibleToHeal.Add(card);
			}
		}

		int numCardsToReplace = MIN_CARDS_AVAILABLE - numAvailableCards;
		for (int ii = 0; ii < numCardsToReplace; ++ii) {
			if (_cardsEligibleToHeal.Count <= 0) {
				return ;
			}

			int randomIndex = Deterministic.RandomInt(_cardsEligibleToHeal.Count, 252);
			Card randomCard = _cardsEligibleToHeal[randomIndex];
			randomCard.UnplayableTurns = 0;
			_cardsHealed.Add(randomCard);
			_cardsEligibleToHeal.Remove(randomCard);
		}
	}

	/// <summary>
	/// Grid position from an index, with one spacing value on both axes: index 10 with spacing 100
	/// adds 200 to X and 100 to Y.
	/// </summary>
	private Vector2 CalcCardLocation(int index, CardSlot cardSlot) {
		Vector2 location = new Vector2(cardSlot.Data.X, cardSlot.Data.Y);

		location.X += (index % CARDS_PER_ROW) * cardSlot.Data.Spacing;
		location.Y += (index / CARDS_PER_ROW) * cardSlot.Data.Spacing;

		return location;
	}

	/// <summary>
	/// Gives face-down cards a scrambled label: index 0 gives (0 + 17) * 12345678 = 209876526, then
	/// modulo 9999999 gives 9876546, which updateSelected prints in hex as 96B442.
	/// </summary>
	private int CalcExtendedIndex(int index) {
		int extendedIndex = (index + 17) * 12345678;
		extendedIndex = extendedIndex % 9999999;
		return extendedIndex;
	}


	/// <summary>
	/// Merges the hand with the cards in play, sorts them, and gives each its slot, row and column
	/// in that order while counting cards per column for grid movement. Ten cards fill row 0 and
	/// columns 0 and 1 of row 1, so m_columnLengths is [2,2,1,1,1,1,1,1] and NumRows is 1.
	/// </summary>
	private void setupHand() {
		int currentCardCount = 0;
		int currentColumn = 0;
		int currentRow = 0;
		m_columnLengths.Clear();
		List<Card> cards = new List<Card>();
    	cards.AddRange(Deck.Hand);
		List<Card> cardsInPlay = Deck.GetCardsInPlay();
		cards.AddRange(cardsInPlay);
		// Sorting relies on Card's own comparison, so hand and in-play cards are mixed into one
		// order.
		cards.Sort();

		_hand.Clear();
    	foreach (Card card in cards) {
			CardSlot cs = _deck[card.Index];

			cs.show();
			_hand.Add(cs);

			// Each layout puts the slot at the origin first; SetupSlotLocations then gives it its
			// grid target.
			cs.setLocation(Vector2.Zero);
			cs.Row = currentRow;
			cs.Column = currentColumn;

			NumRows = currentRow;

			currentCardCount++;
			// A column entry is added the first time a column is reached, so rows shorter than 8
			// leave trailing columns counted only once.
			if (currentColumn >= m_columnLengths.Count) {
				m_columnLengths.Add(0);
			}
			m_columnLengths[currentColumn]++;

			if (currentCardCount % CARDS_PER_ROW == 0) {
				currentColumn = 0;
				currentRow++;
			} else {
				currentColumn++;
			}
		
			// Cards
			InsertCard(cs, card, CardSlot.State.FACE_UP);

			// Colours are set directly rather than as targets, so cards on hidden rows never flash
			// visible during relayout.
			if (!cs.InVisibleRow()) {
				cs.IconBack.setColor(Color.TransparentWhite);
        		cs.Icon.setColor(Color.TransparentWhite);
		    	cs.IconFront.setColor(Color.TransparentWhite);
        		cs.CostImage.setColor(Color.TransparentWhite);
				cs.CardFx.setColor(Color.TransparentWhite);
			} else {
				cs.IconBack.setColor(Color.White);
        		cs.Icon.setColor(Color.White);
		    	cs.IconFront.setColor(Color.White);
        		cs.CostImage.setColor(Color.White);
				cs.CardFx.setColor(Color.White);
			}

			if (_cardsHealed.Contains(card)) {
				cs.MarkJustHealed();
			}
		}

		// The heal lists are cleared after marking, so each heal is shown once.
		SetupSlotLocations();
		_cardsHealed.Clear();
		_cardsEligibleToHeal.Clear();
	}

	/// <summary>
	/// Targets start at the slot's data location, moved up by CurrentTopRow times Spacing, then
	/// step one Spacing right per card and wrap to a new row every 8. With top row 1, spacing 100
	/// and data Y 400, row 0 targets Y 300 and row 1 targets Y 400.
	/// </summary>
	private void SetupSlotLocations() {
		int currentCardCount = 0;
		Vector2 slotLocation = Vector2.Zero;
		foreach (CardSlot cs in _hand) {
			// Only the first slot starts the walk from the data location; later slots go on from
			// where the previous one left off.
			if (slotLocation == Vector2.Zero) {
				slotLocation = cs.Data.GetLocation();
				slotLocation.Y -= (CurrentTopRow * cs.Data.Spacing);
			}

			cs.InitMoveTarget(slotLocation);
			cs.OriginalLocation = slotLocation;

			currentCardCount++;
			if (currentCardCount % CARDS_PER_ROW == 0) {
				slotLocation.Y += cs.Data.Spacing;
				slotLocation.X = cs.Data.X;
				currentCardCount = 0;
			} else {
				slotLocation.X += cs.Data.Spacing;
			}
		}

		// While the mouse drags a card and no slot dialog is open, the selected card follows the
		// preview image, or the cursor plus the grab offset. DrawSelected is turned off so Draw
		// paints it last, above everything else.
		CardSlot selectedCardSlot = m_selectedComponent as CardSlot;
		if (selectedCardSlot != null && s_isDragging && !App.getScreenManager().HasScreen(typeof(HandScreenSlotDialog))) {
			if (DragPreview != null) {
				selectedCardSlot.InitMoveTarget(DragPreview.getLocation());
				selectedCardSlot.setScale(DragPreview.Data.Scale);
			} else {
				selectedCardSlot.setLocation(Deck.Owner.CursorLocation + s_dragOffset);
				selectedCardSlot.setScale(1f);
			}
			DrawSelected = false;
		} else {
			DrawSelected = true;
		}
	}

	/// <summary>
	/// Maps slots 0 to 3 to the A, B, X and Y weapon images of the HUD and returns their data
	/// location; any other slot gives Vector2.Zero.
	/// </summary>
	private Vector2 CalcSlotLocation(int slot) {
		UISystem uiSystem = GameplayScreen.getInGameUI().findUISystem("WeaponUI");
		if (slot == 0) {
			return uiSystem.findComponent("AButtonWeaponImage").CalcDataLocation();
		} else if (slot == 1) {
			return uiSystem.findComponent("BButtonWeaponImage").CalcDataLocation();
		} else if (slot == 2) {
			return uiSystem.findComponent("XButtonWeaponImage").CalcDataLocation();
		} else if (slot == 3) {
			return uiSystem.findComponent("YButtonWeaponImage").CalcDataLocation();
		}

		return Vector2.Zero;
	}

	/// <summary>
	/// Inserts the card face up and sets the ids used for its type text: power cards use Card,
	/// upgrade cards use an upgrade type id plus the matching upgrade data, and every other type
	/// uses its enum name.
	/// </summary>
	private void InsertCard(CardSlot cardSlot, Card card, CardSlot.State state) {
    	cardSlot.InsertCard(card, state, card.GetIconName());
    	
		if (card.Type == Card.CardType.POWER) {
            cardSlot.TypeId = "Card";
            return;
		} 
		
		if (card.Type == Card.CardType.PLAYER_UPGRADE) {
			PlayerUnit player = PlayerManager.getFirstPlayerUnit();
			UpgradeData statSource = null;
			// Without a break, the last upgrade whose name matches is kept.
			foreach (UpgradeData upgrade in player.getData().Upgrades) {
				if (upgrade.m_name == card.Name) {
					statSource = upgrade;
				}
			}

			cardSlot.TypeId = "PlayerUpgradeType";
			cardSlot.StatSource = statSource;
			return;
		}

		if (card.Type == Card.CardType.ENEMY_UPGRADE) {
			UnitData meleeEnemy = GameDataManager.getUnitData("1_BaseAttacker");
			UpgradeData statSource = null;
			foreach (UpgradeData upgrade in meleeEnemy.Upgrades) {
				if (upgrade.m_name == card.Name) {
					statSource = upgrade;
				}
			}

			cardSlot.TypeId = "EnemyUpgradeType";
			cardSlot.StatSource = statSource;
			return;
		}

        // Other card types use the enum name as their display id.
        cardSlot.TypeId = card.Type.ToString();

	}
	/// <summary>
	/// Countdown to the next setupHand: 0 lays out on the next Update frame, and float.MaxValue
	/// means no layout is pending.
	/// </summary>
	private float _nextHandSetup;

	private bool _finishIntroAnim;
	private bool _finishExitAnim;

	/// <summary>
	/// Returns true only when a card was actually drawn; each draw plays the flip sound and asks
	/// for a relayout on the next frame.
	/// </summary>
	private bool DrawCard() {
    	if (NumDraws <= 0) {
    		return false;
    	}
    	Card card = Deck.DrawCardIfRoom();
    	if (card != null) {
			AudioManager.PlayCue(AudioCues.Data.CARD_FLIP);
			_nextHandSetup = 0f;
			NumDraws--;
			return true;
    	}

    	return false;
	}

	/// <summary>
	/// Slot confirmed through OnConfirmed and setSelection; HandleInput either buys it directly or
	/// opens the slot dialog for it.
	/// </summary>
	private CardSlot m_affordableSelection;
	/// <summary>
	/// The supply bar animates every frame, even under another screen. Then come the intro, any
	/// pending layout or position refresh, auto-draw, the affordability of each slot, the shrine
	/// hint and the scroll arrows.
	/// </summary>
	override
    public void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen) {
    	float elapsedSeconds = (float) (gameTime.ElapsedGameTime.TotalSeconds);
    	UpdateSupplyBar(elapsedSeconds);
    	
    	// While the slot dialog is on top, the pips preview the selected card's cost, or zero for
    	// an equipped card, and nothing else updates.
    	if (otherScreenHasFocus) {
    		CardSlot selected = m_selectedComponent as CardSlot;
			if (selected != null && selected.Card != null && ScreenManager.hasScreen(typeof(HandScreenSlotDialog).ToString())) {
	    		int cost = selected.Card.GetCost();
	    		if (selected.IsEquipped()) {
	    			cost = 0;
	    		}
	    		UpdateSupplyPips(cost);
	    	}
	    	return ;
    	}

	    base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
	    // The menu audio filter follows the screen transition: full while the screen is open,
	    // easing off as it transitions.
	    AudioManager.SetMenuFilterIntensity(1-TransitionPosition);

	    // With no passive slots, the passive description header and icon stay hidden.
	    if (ProgressManager.getCounterValue(ProgressManager.CounterSet.GENERAL, ProgressManager.MAX_PASSIVE_SIZE) <= 0) {
	    	PassiveDescriptionTitle.FadeTarget = 0f;
	    	PassiveIcon.FadeTarget = 0f;
	    }

		// Not in main state, let the transition finish. On the sword's last frame the intro ends
		// (here, as the screen manager runs HandleInput only on frames with input), the hand is
		// laid out and auto-draw begins. The shrine hint is shown only when the initial info
		// panel has already been shown before.
		if (_finishIntroAnim) {
			if (BackgroundSword.Anim.IsOnLastFrame()) {
				_nextAutoDraw = 0f;
				_nextHandSetup = 0f;
				if (!displayInfoPanelOnce(GameDataManager.getDisplayName("HandScreen_Info_Initial")) && ProgressManager.hasFlag(ProgressManager.FlagSet.FLAGS, ProgressManager.SHRINE_UNLOCKED)) {
					displayInfoPanelOnce(GameDataManager.getDisplayName("HandScreen_Info_Shrine"));
				}
				_finishIntroAnim = false;
			}
			return ;
		}

		// Don't let actions complete until the info panel does; a pending layout of the hand runs.
		if (InfoPanel != null && InfoText.FadeOpacity > 0f && _nextHandSetup > 0f) {
			return ;
		}

    	// The countdown keeps running while the info panel is hidden or no layout is pending.
    	_nextHandSetup -= elapsedSeconds;
    	if (_nextHandSetup <= 0f) {
			setupHand();
			_nextHandSetup = float.MaxValue;

			// After a layout with nothing selected, auto-selection prefers unequipped, not yet
			// viewed cards in rows 0 and 1. With no break, the last such slot stays selected;
			// otherwise the grid's first-row index, clamped to the hand, is used, then slot 0.
			if (_hand.Count > 0 && m_selectedComponent == null) {
				// Select a new unviewed card.
				foreach (CardSlot slot in _hand) {
					if (slot.IsEquipped()) {
						continue;
					}
					if (ProgressManager.hasFlag(ProgressManager.FlagSet.CARDS_VIEWED, slot.Card.Name)) {
						continue;
					}
					if (slot.Row > 1) {
						continue;
					}
					selectComponent(slot);
				}

				if (m_selectedComponent == null) {
					// Or the first one.
					int firstIndex = calcComponentNumRowFirst();
					firstIndex = Functions.clamp(firstIndex, 0, _hand.Count - 1);
					selectComponent(_hand[firstIndex]);
				}

				if (m_selectedComponent == null) {
					selectComponent(_hand[0]);
				}
			}
			// A layout frame returns here, so auto-draw and the hints wait until the next frame.
			return ;
		} else {
	    	// Frames without a layout still recompute targets, because scrolling and dragging move
	    	// them, and refresh the description panel.
	    	SetupSlotLocations();
    		updateSelected();
    	}

    	// After the first auto-draw, one more is tried every 0.25 seconds; attemptPurchase delays
    	// the next try to 0.75 seconds.
    	_nextAutoDraw -= elapsedSeconds;
    	if (_nextAutoDraw <= 0f) {
			DrawCard();
			_nextAutoDraw = 0.25f;
		}

		// Each frame, cost images fade in and their texture is refreshed against the current
		// supply and selection.
		foreach (CardSlot slot in _hand) {
			slot.CostImage.FadeTarget = 1;
    		if (slot != null) {
    			slot.checkAffordable();
    		}
			if (slot == m_affordableSelection) {
				slot.markChosen();
			} else {
				slot.unmarkChosen();
			}
		}

		// The shrine button shows its hint animation and alternate text while more limiters are
		// unlocked than viewed.
		int numLimiters = ProgressManager.getFlagSetCount(ProgressManager.FlagSet.LIMITERS_UNLOCKED);
		int numLimitersViewed = ProgressManager.getFlagSetCount(ProgressManager.FlagSet.LIMITERS_VIEWED);
		if (numLimiters > numLimitersViewed) {
			if (ConfigOptions.UseMouse) {
				ShrineButtonIndicator.PlayTertiaryAnimation();
			} else {
				ShrineButtonIndicator.PlayAlternateAnimation();
			}
			ShrineButtonIndicator.setLocation(ShrineButton.getLocation());
			ShrineButtonIndicator.SyncVisibility(ShrineButton);
			ShrineButton.UseAlternateText();
		} else {
			ShrineButtonIndicator.cancelAnimation();
			ShrineButton.UseDefaultText();
		}

		// The up arrow shows when rows lie above; the down arrow shows when CurrentTopRow is below
		// NumRows - 1. With NumRows 2 (rows 0 to 2), a top row of 0 shows down and a top row of 1
		// hides it.
		UpArrow.FadeTarget = 0f;
		DownArrow.FadeTarget = 0f;
		if (CurrentTopRow > 0) {
			UpArrow.FadeTarget = 1f;
		}
		if (CurrentTopRow < (NumRows - 1)) {
			DownArrow.FadeTarget = 1f;
		}
	}

	/// <summary>
	/// Refreshes the selection visuals: the elbow line to the description panel, the supply pip
	/// preview, button states, the description flashing that matches the slot type, and the name,
	/// type and description text for face-up or face-down cards.
	/// </summary>
	private void updateSelected() {
		CardSlot selected = m_selectedComponent as CardSlot;
    	if (selected != null) {
    		selected.Selected = true;
    		ElbowLineStart.setLocation(selected.getLocation() + ElbowLineStart.Data.GetOffset());
			ElbowLineHorizontal.setLocation(selected.getLocation() + ElbowLineHorizontal.Data.GetOffset());

    		// Horizontal stretch is the distance from the panel minus 40, over 100: a card at X
    		// 640 with the panel at X 200 gives 4.0.
    		float distX = selected.getLocation().X - DescriptionPanel.getLocation().X - (40f);
			ElbowLineHorizontal.StretchX = (distX / 100f);

			ElbowLineStart.show();
			ElbowLineEnd.show();
			ElbowLineHorizontal.show();
			ElbowLineVertical.show();

    		// The vertical line is full length for the top visible row and 0.38 of it for the
    		// second; while the card is moving or a drag preview exists, the whole elbow is
    		// hidden.
    		if (selected.IsAtDestination() && DragPreview == null && selected.Row == CurrentTopRow) {
    			ElbowLineVertical.StretchY = ElbowLineVertical.Data.ScaleY;
    		} else if (selected.IsAtDestination() && DragPreview == null && selected.Row == CurrentTopRow + 1) {
    			ElbowLineVertical.StretchY = ElbowLineVertical.Data.ScaleY * 0.38f;
    		} else {
    			ElbowLineStart.hide();
    			ElbowLineEnd.hide();
    			ElbowLineHorizontal.hide();
    			ElbowLineVertical.hide();
    		}

    		// Outside the slot dialog, the pips preview the selected card's cost as an increase,
    		// or as a negative amount for an equipped card, which frees supply when uninstalled:
    		// cost 3 equipped gives -3.
    		int cost = 0;
    		if (!ScreenManager.hasScreen(typeof(HandScreenSlotDialog).ToString()) && selected.Card != null) {
    			int thisCard = selected.Card.GetCost();
    			int currentCard = 0;
    			cost = thisCard - currentCard;
    			if (selected.IsEquipped()) {
    				cost *= -1;
    			}
    		}
    		UpdateSupplyPips(cost);
    	}
		// With no card selected, help text shows when the deck is empty, a HUD tooltip replaces it
		// when present, and confirm is disabled.
		if (selected == null || selected.Card == null)
    	{
    		if ((Deck.Library.Count == 0) && (Deck.Hand.Count == 0) ) {
    			SelectionName.setText(GameDataManager.getDisplayName(SelectionName.Data.HelpTextId));
    			SelectionDescription.setText(GameDataManager.getDescription(SelectionDescription.Data.HelpTextId));
    			SelectionName.FadeTarget = 1;
    			SelectionType.FadeTarget = 0;
    			SelectionDescription.FadeTarget = 1;
    		}

			// The tooltip id comes from the in-game UI, so hovering a HUD element overrides the
			// text shown here.
			string tooltipId = InGameUI.getTooltipId();
			if (!string.IsNullOrEmpty(tooltipId))
			{
				SelectionName.setText(GameDataManager.getDisplayName(tooltipId)); 
				SelectionDescription.setText(GameDataManager.getDescription(tooltipId)); 
				SelectionName.FadeTarget = 1;
				SelectionDescription.FadeTarget = 1;
			}

		    if (ConfirmButton!=null)
		    {
				ConfirmButton.setUseable(false);
				ConfirmButton.clear();
		    }	
			return;
    	}
    	string id = selected.Card.Name;

		// Confirm is usable only for an unequipped, playable card, and flashes on the intro map to
		// prompt the player.
		if (ConfirmButton != null) {
			if (selected != null && !selected.IsEquipped() && selected.Card != null && selected.Card.IsPlayable())
			{
				ConfirmButton.setUseable(true);
				ConfirmButton.setText(GameDataManager.getDisplayName(ConfirmButton.Data.HelpTextId));
				if (World.getMap().isIntro()) {
					ConfirmButton.DefaultFlash();
				}
			} else {
				ConfirmButton.setUseable(false);
				ConfirmButton.UseAlternateText();
				ConfirmButton.stopFlashing();
			}
		}

    	// The uninstall button is managed only after the slot dialog tutorial. It is usable for
    	// equipped cards, and uses its alternate text when uninstalling would trigger the
    	// no-recycle rule.
    	if (ProgressManager.hasFlag(ProgressManager.FlagSet.SCREENS_VIEWED, "HandScreenSlotDialog")) { 
			if (selected.IsEquipped() && CanRecycle()) {
				XButton.setUseable(true);
				if (HandScreen.WillOverLoadOnUninstall()) {
					XButton.UseAlternateText();
				} else {
					XButton.UseDefaultText();
				}
			} else {
				XButton.setUseable(false);
			}
		}

	    // One description section flashes, by the equipped card's slot type or by the type of the
	    // HUD slot previewed during a drag; if neither applies, all three stop flashing.
	    bool selectedIsEquipped = selected.IsEquipped();
	    bool selectedCardHasBeenEquipped = false;
    	if (selected.IsEquipped() || s_isDragging) {
	    	Deck.SlotType slotType = Deck.GetSlotType(selected.Card);
	    	if ((selectedIsEquipped && slotType == Deck.SlotType.ACTIVE)
	    		|| InGameUI.m_weaponUI.IsActive(DragPreview)) {
		    	ActiveDescriptionTitle.DefaultFlash();
				ActiveDescription.DefaultFlash();

				UpgradeDescriptionTitle.stopFlashing();
		    	UpgradeDescription.stopFlashing();

				PassiveDescriptionTitle.stopFlashing();
				PassiveDescription.stopFlashing();

				selectedCardHasBeenEquipped = true;
	    	}

	    	if (selectedIsEquipped && slotType == Deck.SlotType.UPGRADE || InGameUI.m_weaponUI.IsUpgrade(DragPreview)) {
		    	UpgradeDescriptionTitle.DefaultFlash();
				UpgradeDescription.DefaultFlash();

				ActiveDescriptionTitle.stopFlashing();
				ActiveDescription.stopFlashing();

				PassiveDescriptionTitle.stopFlashing();
				PassiveDescription.stopFlashing();

				selectedCardHasBeenEquipped = true;
	    	}

	    	if (selectedIsEquipped && slotType == Deck.SlotType.PASSIVE || InGameUI.m_weaponUI.IsPassive(DragPreview)) {
		    	PassiveDescriptionTitle.DefaultFlash();
				PassiveDescription.DefaultFlash();

				ActiveDescriptionTitle.stopFlashing();
				ActiveDescription.stopFlashing();

				UpgradeDescriptionTitle.stopFlashing();
		    	UpgradeDescription.stopFlashing();

				selectedCardHasBeenEquipped = true;
	    	}
    	}

		if (!selectedCardHasBeenEquipped) {
			ActiveDescriptionTitle.stopFlashing();
			ActiveDescription.stopFlashing();

	    	UpgradeDescriptionTitle.stopFlashing();
	    	UpgradeDescription.stopFlashing();

			PassiveDescriptionTitle.stopFlashing();
			PassiveDescription.stopFlashing();
		}

	    // The inspect hint shows while the card has uses (active, upgrade, passive; 0 to 3) beyond
	    // the count already viewed.
	    if (CalcNumUses(selected.Card.Name) > ProgressManager.getCounterValue(ProgressManager.CounterSet.CARD_USAGE_VIEWED, selected.Card.Name)) {
	    	YButton.UseAlternateText();
	    	if (ConfigOptions.UseMouse) {
				YButtonIndicator.PlayTertiaryAnimation();
			} else {
				YButtonIndicator.PlayAlternateAnimation();
			}
			YButtonIndicator.SyncVisibility(YButton);
	    	YButtonIndicator.setLocation(YButton.getLocation());
	    } else {
	    	YButton.UseDefaultText();
	    	YButtonIndicator.cancelAnimation();
	    }

	   	if (CancelButton!=null)
	    {
	    	// Exit is offered only when CanExit allows it, and flashes on the intro map.
	    	if (CanExit()) {
	    		CancelButton.setUseable(true);
	    		CancelButton.setText(GameDataManager.getDisplayName("HandScreen_Exit"));
				if (World.getMap().isIntro()) {
					CancelButton.DefaultFlash();
				}
	    	} else {
	    		CancelButton.setUseable(false);
				CancelButton.clear();
	    	}
	    }
	      
		// Face-up text: name and type, with the subtype before the type when set.
		if (selected.CardState == CardSlot.State.FACE_UP) { 
			SelectionName.setText(GameDataManager.getDisplayName(selected.TextId));
			if (string.IsNullOrEmpty(selected.SubTypeId)) {
		  		SelectionType.setText(GameDataManager.getDisplayName(selected.TypeId)); 
		  	} else {
		  		SelectionType.setText(GameDataManager.getDisplayName(selected.SubTypeId) + " " + GameDataManager.getDisplayName(selected.TypeId));
		  	}

			if (!selected.Card.IsPlayable()) {
				if (ProgressManager.getCounterValue(ProgressManager.CounterSet.UPGRADE_RANKS, "Limiter_DeathPenalty") <= 0) {
					SelectionDescription.setText(GameDataManager.getDisplayName("HandScreen_Description_CardInTimeOut"));
				} else {
					SelectionDescription.setText(GameDataManager.getDisplayName("HandScreen_Description_CardInTimeOut_Limiter"));
				}
				SelectionDescription.DefaultFlash();
			} else {
				SelectionDescription.stopFlashing();
				// The active text is set first, then overwritten or cleared: a card with weapon
				// data shows its generic and upgrade help, while any other card ends with empty
				// active and upgrade text.
				ActiveDescription.setText(GameDataManager.GetShortDescription(selected.Card.Name));
				ActiveDescription.AddFirstParam(GameDataManager.getDisplayName("BasePower"));

				WeaponData wd = GameDataManager.getWeaponData(selected.Card.Name);
				if (wd != null) {
					SelectionDescription.setText(GameDataManager.GetShortDescription(wd.GenericHelpTextId));
					UpgradeDescription.setText(GameDataManager.GetShortDescription(wd.UpgradeHelpTextId)); 
				} else {
					ActiveDescription.setText(string.Empty);
					UpgradeDescription.setText(string.Empty);
				}

				// The passive section stays hidden unless passive slots exist and the owner's
				// active unit has an upgrade with the card's name.
				PassiveDescriptionTitle.FadeTarget = 0f;
		    	PassiveIcon.FadeTarget = 0f;
				if (ProgressManager.getCounterValue(ProgressManager.CounterSet.GENERAL, ProgressManager.MAX_PASSIVE_SIZE) > 0) {
					foreach(UpgradeData upgrade in Deck.Owner.ActiveUnit.getData().Upgrades) {
						if (upgrade.m_name == selected.Card.Name) {
							PassiveDescriptionTitle.FadeTarget = 1f;
							PassiveDescription.setText(upgrade.GetShortDescription());
							PassiveIcon.FadeTarget = 1f;
							break;
						}
					}
				}
			}

			// Texts are faded in only from fully transparent, so text that is already fading keeps
			// its current course.
			if (SelectionDescription.FadeOpacity <= 0f) {
				SelectionName.FadeTarget = 1;
				SelectionType.FadeTarget = 1;
				SelectionDescription.FadeTarget = 1;
			}

			// Selecting a face-up card marks its name in the store-items viewed set.
			ProgressManager.setFlag(ProgressManager.FlagSet.STORE_ITEMS_VIEWED, id, true);
		} else {
			// Face-down cards show "--" as type and "0x" plus the hex scrambled index, for example
			// "0x96B442" for index 0; the description depends on whether the hand is full.
			SelectionType.setText("--"); 
			SelectionName.setText("0x"); 

			int extendedIndex = CalcExtendedIndex(selected.Card.Index);
			string indexString = extendedIndex.ToString("X");

			SelectionName.addText(indexString);
			if (Deck.isHandFull()) {
				SelectionDescription.setText(GameDataManager.getDescription("FaceDownCard_NoDraws")); 
			} else {
				SelectionDescription.setText(GameDataManager.getDescription("FaceDownCard")); 
			}

			if (SelectionDescription.FadeOpacity <= 0f) {
				SelectionName.FadeTarget = 1;
				SelectionType.FadeTarget = 1;
				SelectionDescription.FadeTarget = 1;
			}
    	}
    }

	// A button under the mouse (Play, Discard, Inspect) acts on the selected card, so it does not
	// take the selection from it.
	protected override void selectComponent(GUIComponent componentToSelect) {
		if (!(componentToSelect is GUIComponentButton && m_selectedComponent is CardSlot)) {
			base.selectComponent(componentToSelect);
		}
	}

	/// <summary>
	/// While a card or HUD slot is dragged, hover is frozen, so the selection stays on the dragged
	/// item.
	/// </summary>
	override
	protected void updateMouseOver(Vector2 cursorLocation) {
		if (s_isDragging || s_slotDragging >= 0) {
			return ;
		}

		base.updateMouseOver(cursorLocation);
	}

	/// <summary>
	/// Input is ignored during the intro, and the exit animation waits for its last frame. The info
	/// panel may consume input; exit keys try to leave; then come grid movement, scrolling, both
	/// kinds of drag, attack-key installs and confirmation of the chosen card.
	/// </summary>
	override
	public void HandleInput(InputHandler input) {
		if (m_affordableSelection != null) {
			m_affordableSelection.Card.needsSlot();
		}
		
		// While the intro plays (Update ends it), no input is handled.
		if (_finishIntroAnim) {
			return ;
		} else if (_finishExitAnim) {
			if (BackgroundSword.Anim.IsOnLastFrame()) {
				exit();
			}
			return ;
		}

		if (HandleInfoPanelInput(input) == false) {
			return ;
		}

		// Start, Back and the inventory control all try to leave through attemptExit, which may
		// show a warning dialog first.
		if (input.wasButtonPressed(Buttons.Start) 
			|| input.wasButtonPressed(Buttons.Back) 
			|| input.wasPressed(Code.GUI.Input.Controls.Inventory)) {
			attemptExit();
			return ;
		}

		base.HandleInput(input);

		if (input.wasPressed(Code.GUI.Input.Controls.Focus)) {
			OpenShrine();
			return ;
		}

		// The selection counts here only if it is one of the hand slots, not a button.
		CardSlot selected = null;
		foreach (CardSlot slot in _hand) {
			if (slot == m_selectedComponent) {
				selected = slot;
				break;
			}
		}

		List<GUIComponent> slotList = new List<GUIComponent>();
		slotList.AddRange(_hand);
        GridMovement(input, slotList);

		if (selected != null) {
			// In mouse mode, the grid cursor follows the selected slot, and the wheel or a click
			// on an arrow scrolls. With keyboard or gamepad, scrolling keeps the selection within
			// the two visible rows: top row 0 with the selection on row 2 scrolls down to 1.
			if (ConfigOptions.UseMouse && !ConfigOptions.KeyboardMenuControl) {
				m_currentRow = selected.Row;
				m_currentColumn = selected.Column;

				int scrollSpeed = input.getScrollWheelChange();
	        	if (scrollSpeed < 0 || (DownArrow.isUnderCursor() && input.wasLeftOrRightMouseButtonPressed())) {
	        		ScrollDown();
				} else if (scrollSpeed > 0 || (UpArrow.isUnderCursor() && input.wasLeftOrRightMouseButtonPressed())) {
					ScrollUp();
				}
			} else if (selected.Row > CurrentTopRow + 1) {
				ScrollDown();
			} else if (selected.Row < CurrentTopRow) {
				ScrollUp();
			}
		}

        // Card dragging runs first; slot dragging then sees s_isDragging and resets, so only one
        // kind of drag is active at a time.
        HandleCardDragging(input);
        HandleSlotDragging(input);

		// In mouse mode, the four attack controls install the selected card straight into slots 0
		// to 3, but only when bound to keys rather than mouse buttons.
		if (selected != null && ConfigOptions.UseMouse && !selected.IsEquipped() && selected.Card != null && selected.Card.IsPlayable() && HasDoneSlotDialogTutorial()) {
			int slot = -1;
			if (input.wasPressed(Code.GUI.Input.Controls.PrimaryAttack) && !Code.GUI.Input.Controls.PrimaryAttack.HasMouseButton()) {
				slot = 0;
			} else if (input.wasPressed(Code.GUI.Input.Controls.SecondaryAttack) && !Code.GUI.Input.Controls.SecondaryAttack.HasMouseButton()) {
				slot = 1;
			} else if (input.wasPressed(Code.GUI.Input.Controls.ThirdAttack) && !Code.GUI.Input.Controls.ThirdAttack.HasMouseButton()) {
				slot = 2;
			} else if (input.wasPressed(Code.GUI.Input.Controls.FourthAttack) && !Code.GUI.Input.Controls.FourthAttack.HasMouseButton()) {
				slot = 3;
			}

			if (slot >= 0) {
				Card.SlotResult result = attemptPurchase(selected, slot);
				if (result == Card.SlotResult.SUCCESS) {
					_nextHandSetup = 0f;
					return ;
				}
			}
		}

		// A select press within 0.5 seconds of OnConfirmed buys a card that needs no slot, with
		// slot -1. A card that needs a slot opens the slot dialog unless it is in time-out, which
		// shows a message, or already equipped.
		if (m_affordableSelection != null) {
			if (input.wasSelectPressed() && !m_affordableSelection.Card.needsSlot()
				&& !ScreenManager.isTimePast(m_affordableSelectionTime + 0.5f)) {
				Card.SlotResult result = attemptPurchase(m_affordableSelection, -1);
				if (result == Card.SlotResult.SUCCESS) {
					setSelection(null);
					return ;
				}
			}
			  
			if (m_affordableSelection.Card.needsSlot()) {
				if (!m_affordableSelection.Card.IsPlayable()) {
					if (ProgressManager.getCounterValue(ProgressManager.CounterSet.UPGRADE_RANKS, "Limiter_DeathPenalty") <= 0) {
						displayInfoPanel(GameDataManager.getDisplayName("HandScreen_Info_CardInTimeOut"));
					} else {
						displayInfoPanel(GameDataManager.getDisplayName("HandScreen_Info_CardInTimeOut_Limiter"));
					}
					m_affordableSelection = null;
					return ;
				}

				if (m_affordableSelection.IsEquipped()) {
					m_affordableSelection = null;
					return ;
				}

				HandScreenSlotDialog dialog = new HandScreenSlotDialog(ScreenManager, this, m_affordableSelection);
    			ScreenManager.AddScreen(dialog);
			}
		}
	}

	/// <summary>
	/// The slot dialog tutorial counts as done in New Game Plus or once its screen has been seen;
	/// until then, dragging and attack-key installs are off.
	/// </summary>
	private bool HasDoneSlotDialogTutorial() {
		if (ProgressHelper.InNewGamePlus()) {
			return true;
		}
		if (ProgressManager.hasFlag(ProgressManager.FlagSet.SCREENS_VIEWED, "HandScreenSlotDialog")) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// A press on the hovered, selected, unequipped playable card starts a drag and stores the grab
	/// offset. While held, DragPreview follows the HUD slot under the cursor and keeps the last
	/// preview while the cursor stays over the weapon panel. Release installs into the previewed
	/// slot; MoveSpeed 3000 makes the card snap back, and CardSlot restores the data speed on
	/// arrival.
	/// </summary>
	private void HandleCardDragging(InputHandler input) {
		if (!HasDoneSlotDialogTutorial()) {
			return ;
		}

		CardSlot selected = m_selectedComponent as CardSlot;
		if (ConfigOptions.UseMouse && !ConfigOptions.KeyboardMenuControl && selected != null) {
			if (input.isLeftOrRightMouseButtonDown()) {
				if (!s_isDragging) {
					if (m_mouseOverComponent == m_selectedComponent && !selected.IsEquipped() 
						&& selected.Card != null && selected.Card.IsPlayable()) {
						s_dragOffset = selected.getLocation() - input.getCursorLocation();
						s_isDragging = true;
						s_dragMoveStarted = false;
					}
				} else {
					if (!s_dragMoveStarted && !selected.IsAtOriginalLocation()) {
						AudioManager.PlayCue(AudioCues.Data.DRAG_START);
						s_dragMoveStarted = true;
					}

					GUIComponentImage prevPreview = DragPreview;
					GUIComponent transferComponent;
					int slot = InGameUI.checkSlotSelection(input, out transferComponent, false, -1);
					if (slot >= 0) {
						DragPreview = InGameUI.m_weaponUI.GetNextInstallImage(slot);
						if (prevPreview != DragPreview && DragPreview != null) {
							AudioManager.PlayCue(AudioCues.Data.DRAG_PREVIEW);
						}
					} else {
						DragPreview = null;
						if (InGameUI.m_weaponUI.WeaponPanel.getArea().Contains(input.getCursorLocation())) {
							DragPreview = prevPreview;
						}
					}
				}
			} else {
				if (s_isDragging) {
					int slot = InGameUI.m_weaponUI.GetSlot(DragPreview);

					if (slot >= 0) {
						Card.SlotResult result = attemptPurchase(selected, slot);

						if (result == Card.SlotResult.SUCCESS) {
							_nextHandSetup = 0f;
						} else if (!selected.IsAtOriginalLocation()) {
							AudioManager.PlayCue(AudioCues.Data.DRAG_RELEASE);
						}
					} else if (!selected.IsAtOriginalLocation()) {
						AudioManager.PlayCue(AudioCues.Data.DRAG_RELEASE);
					}

					s_isDragging = false;
					DragPreview = null;
					selected.MoveSpeed = 3000;
				}
			}
		} else {
			s_isDragging = false;
			DragPreview = null;
		}
	}

	/// <summary>
	/// A press on a HUD slot picks it up and selects its card. While held, the slot follows the
	/// cursor: hovering another active slot moves that slot into the dragged one's place, and
	/// leaving the panel flashes it as an uninstall hint. Release over an active slot swaps the two
	/// slots and their bonus-upgrade flags; release outside the panel discards the slot unless
	/// uninstalling would overload.
	/// </summary>
	private void HandleSlotDragging(InputHandler input) {
		if (!HasDoneSlotDialogTutorial()) {
			return ;
		}

		if (s_isDragging) {
			ResetDragging();
			return ;
		}

		if (ConfigOptions.UseMouse && !ConfigOptions.KeyboardMenuControl) {
			if (input.isLeftOrRightMouseButtonDown()) {
				if (s_slotDragging < 0) {
					GUIComponent transferComponent = null;
					int slot = InGameUI.checkSlotSelection(input, out transferComponent, false, -1);
					if (slot >= 0) {
						s_slotDragging = slot;
						s_dragOffset = transferComponent.getLocation() - input.getCursorLocation();
						s_dragMoveStarted = false;
						WeaponUI.SWAP_SPEED = 1600f;
						if (slot <= 3) {
							// Active slots hold a list, and its first card is selected. Passive
							// slots start after the active ones, so with 4 active slots, slot 5 is
							// passive index 1.
							if (Deck.Active[slot].Count > 0) {
								SelectCard(Deck.Active[slot][0]);
							}
						} else {
							int passiveIndex = slot - Deck.Active.Length;
							if (passiveIndex < Deck.Passive.Length) {
								Card card = Deck.Passive[passiveIndex];
								if (card != null) {
									SelectCard(card);
								}
							}
						}
					}
				} else {
					// The grabbed slot follows the cursor at once (last argument false), while the
					// others move toward their targets.
					InGameUI.m_weaponUI.SetSlotLocation(s_slotDragging, input.getCursorLocation() + s_dragOffset, false);

					GUIComponent transferComponent = null;
					int slot = InGameUI.checkSlotSelection(input, out transferComponent, false, s_slotDragging);

					if (slot >= 0 && slot <= 3 && s_slotDragging <= 3) {
						Vector2 loc = InGameUI.m_weaponUI.GetWeaponImage(s_slotDragging).OriginalLocation;
						InGameUI.m_weaponUI.SetSlotLocation(slot, loc, true);
						InGameUI.m_weaponUI.GetWeaponImage(s_slotDragging).stopFlashing();
					} else {
						Rectangle weaponPanelArea = InGameUI.m_weaponUI.WeaponPanel.getArea();
						if (!weaponPanelArea.Contains(input.getCursorLocation()) && !WillOverLoadOnUninstall())	 {
							InGameUI.m_weaponUI.GetWeaponImage(s_slotDragging).DefaultFlash();
						} else {
							InGameUI.m_weaponUI.GetWeaponImage(s_slotDragging).stopFlashing();
						}
					}

					if (!s_dragMoveStarted && !InGameUI.m_weaponUI.GetWeaponImage(s_slotDragging).IsAtOriginalLocation()) {
						AudioManager.PlayCue(AudioCues.Data.DRAG_START);
						s_dragMoveStarted = true;
					}

					// Only the four active slots other than the grabbed and hovered ones go back
					// home; passive slots are reset by ResetDragging.
					for (int ii = 0; ii < 4; ++ii) {
						if (ii == s_slotDragging || ii == slot) {
							continue;
						}

						InGameUI.m_weaponUI.SetSlotLocation(ii, Vector2.Zero, true);
					}
				}
			} else {
				if (s_slotDragging >= 0) {
					GUIComponent transferComponent = null;
					int slot = InGameUI.m_weaponUI.checkSlotSelection(input, out transferComponent, false, s_slotDragging);

					if (slot >= 0 && slot <= 3) {
						if (slot <= 3 && s_slotDragging <= 3) {
							Deck.swapSlots(s_slotDragging, slot);
							SwapUpgrades(s_slotDragging, slot);

							AudioManager.PlayCue(AudioCues.Data.DRAG_INSTALL);
							// A very high swap speed after a swap makes the images settle at once
							// instead of sliding.
							WeaponUI.SWAP_SPEED = 99999f;
						}
					} else {
						Rectangle weaponPanelArea = InGameUI.m_weaponUI.WeaponPanel.getArea();
						if (!weaponPanelArea.Contains(input.getCursorLocation()) && !WillOverLoadOnUninstall()) {
							Deck.DiscardSlot(s_slotDragging);
							setSelection(null);
							_nextHandSetup = 0f;
							AudioManager.PlayCue(AudioCues.Data.DRAG_UNINSTALL);
							InGameUI.m_weaponUI.DragUninstall(s_slotDragging);
						}
					}

					ResetDragging();
				} else {
					ResetDragging();
				}
			}
		} else {
			ResetDragging();
		}
	}

	/// <summary>
	/// Bonus-upgrade flags follow the swapped weapons. Both are read before removal, so if A had
	/// one and B did not, afterwards B has it and A does not.
	/// </summary>
	void SwapUpgrades(int slotA, int slotB) {
		bool a = HasBonusUpgradeSlot(slotA);
		bool b = HasBonusUpgradeSlot(slotB);

		RemoveBonusUpgradeSlot(slotA);
		RemoveBonusUpgradeSlot(slotB);

		if (a) {
			AddBonusUpgradeSlot(slotB);
		}

		if (b) {
			AddBonusUpgradeSlot(slotA);
		}
	}

	/// <summary>
	/// Slots 0 to 3 map to the A, B, X and Y flags; any other slot has no bonus upgrade.
	/// </summary>
	bool HasBonusUpgradeSlot(int slot) {
		if (slot == 0) {
			return ProgressManager.hasFlag(ProgressManager.FlagSet.META_UPGRADES_UNLOCKED, "BONUS_UPGRADE_SLOT_A");
		} else if (slot == 1) {
			return ProgressManager.hasFlag(ProgressManager.FlagSet.META_UPGRADES_UNLOCKED, "BONUS_UPGRADE_SLOT_B");
		} else if (slot == 2) {
			return ProgressManager.hasFlag(ProgressManager.FlagSet.META_UPGRADES_UNLOCKED, "BONUS_UPGRADE_SLOT_X");
		} else if (slot == 3) {
			return ProgressManager.hasFlag(ProgressManager.FlagSet.META_UPGRADES_UNLOCKED, "BONUS_UPGRADE_SLOT_Y");
		}

		return false;
	}

	void AddBonusUpgradeSlot(int slot) {
		if (slot == 0) {
			ProgressManager.setFlag(ProgressManager.FlagSet.META_UPGRADES_UNLOCKED, "BONUS_UPGRADE_SLOT_A", true);
		} else if (slot == 1) {
			ProgressManager.setFlag(ProgressManager.FlagSet.META_UPGRADES_UNLOCKED, "BONUS_UPGRADE_SLOT_B", true);
		} else if (slot == 2) {
			ProgressManager.setFlag(ProgressManager.FlagSet.META_UPGRADES_UNLOCKED, "BONUS_UPGRADE_SLOT_X", true);
		} else if (slot == 3) {
			ProgressManager.setFlag(ProgressManager.FlagSet.META_UPGRADES_UNLOCKED, "BONUS_UPGRADE_SLOT_Y", true);
		}
	}

	void RemoveBonusUpgradeSlot(int slot) {
		if (slot == 0) {
			ProgressManager.removeFlag(ProgressManager.FlagSet.META_UPGRADES_UNLOCKED, "BONUS_UPGRADE_SLOT_A");
		} else if (slot == 1) {
			ProgressManager.removeFlag(ProgressManager.FlagSet.META_UPGRADES_UNLOCKED, "BONUS_UPGRADE_SLOT_B");
		} else if (slot == 2) {
			ProgressManager.removeFlag(ProgressManager.FlagSet.META_UPGRADES_UNLOCKED, "BONUS_UPGRADE_SLOT_X");
		} else if (slot == 3) {
			ProgressManager.removeFlag(ProgressManager.FlagSet.META_UPGRADES_UNLOCKED, "BONUS_UPGRADE_SLOT_Y");
		}
	}

	/// <summary>
	/// Returns all eight HUD slot images, four active and four passive, to their homes, ends any
	/// slot drag and stops all their flashing.
	/// </summary>
	void ResetDragging() {
		for (int ii = 0; ii < 8; ++ii) {
			InGameUI.m_weaponUI.SetSlotLocation(ii, Vector2.Zero, true);
		}
		s_slotDragging = -1;

		InGameUI.m_weaponUI.AButtonWeaponImage.stopFlashing();
		InGameUI.m_weaponUI.BButtonWeaponImage.stopFlashing();
		InGameUI.m_weaponUI.XButtonWeaponImage.stopFlashing();
		InGameUI.m_weaponUI.YButtonWeaponImage.stopFlashing();

		InGameUI.m_weaponUI.PassiveOneWeaponImage.stopFlashing();
		InGameUI.m_weaponUI.PassiveTwoWeaponImage.stopFlashing();
		InGameUI.m_weaponUI.PassiveThreeWeaponImage.stopFlashing();
		InGameUI.m_weaponUI.PassiveFourWeaponImage.stopFlashing();
	}

	/// <summary>
	/// Selects the first hand slot holding the card; nothing changes if the card is not in the hand
	/// list.
	/// </summary>
	void SelectCard(Card card) {
		foreach (CardSlot cs in _hand) {
			if (cs.Card == card) {
				selectComponent(cs);
				break;
			}
		}
	}

	/// <summary>
	/// The clamp keeps the top row between 0 and NumRows - 1; with NumRows 0 it stays 0, because
	/// Clamp applies the minimum last.
	/// </summary>
	private void ScrollDown() {
    	HandScreen.CurrentTopRow++;
		HandScreen.CurrentTopRow = (int)MathHelper.Clamp(HandScreen.CurrentTopRow, 0, NumRows - 1);
	}

	private void ScrollUp() {
    	HandScreen.CurrentTopRow--;
		HandScreen.CurrentTopRow = (int)MathHelper.Clamp(HandScreen.CurrentTopRow, 0, NumRows - 1);
	}

    /// <summary>
    /// Records the confirm time that opens the 0.5 second window in HandleInput.
    /// </summary>
    void OnConfirmed() {
	        CardSlot cs = m_selectedComponent as CardSlot;
	        if (cs != null && cs.Card != null) {
				setSelection(cs);
				m_affordableSelectionTime = ScreenManager.getElapsedTime();
			}
	  }

	/// <summary>
	/// The increase pips are cleared first. Null clears the choice, asks for a relayout if the
	/// previous choice held a card, and deselects unless told not to. A face-down slot is refused,
	/// and any other slot becomes the choice and is marked viewed.
	/// </summary>
	public void setSelection(CardSlot selection, bool shouldDeselect = true) {
	   	SupplyPipsIncrease.NumImages = 0;
		if (selection == null) {
			if (m_affordableSelection != null && m_affordableSelection.Card != null) {
				 _nextHandSetup = 0f;
			}
			if (shouldDeselect) {
				deselect();
			}
			m_affordableSelection = null;
			return ;
		} else if (selection.CardState == CardSlot.State.FACE_DOWN) {
			m_affordableSelection = null;
			return ;
		}

		m_affordableSelection = selection;
		selection.markViewed();
	}

	/// <summary>
	/// In mouse mode, puts the cursor 60 pixels (times the resolution scale) right of the card.
	/// </summary>
	void resetMouse(CardSlot selected) {
		if (ConfigOptions.UseMouse) {
            Vector2 location = selected.getLocation();
            location.X += 60 * GUIConstants.getResolutionScale();
            Mouse.SetPosition((int)location.X, (int)location.Y);
        }
	}

	/// <summary>
	/// Checks without side effects, in the same order as attemptPurchase: the card's own rule for
	/// an active slot, then an occupied or duplicate passive slot, then supply. A slot of -1 skips
	/// the slot checks, and passive slots are indexed from Active.Length.
	/// </summary>
	public Card.SlotResult CanUseSlot(CardSlot selected, int slot) {
		if (selected.Card == null) {
			return Card.SlotResult.NO_CARD;
		}

		Card.SlotResult result;
		if (slot >= 0 && slot < Deck.Active.Length) {
			result = selected.Card.canUseSlot(Deck.Active[slot], slot, PlayerManager.getPlayer());
			if (result != Card.SlotResult.SUCCESS) {
				return result;
			}
		}

		if (slot > 3) {
			int index = slot - Deck.Active.Length;
			Card card = Deck.Passive[index];
			if (card != null) {
				return Card.SlotResult.SLOT_OCCUPIED;
			}

			foreach (Card passive in Deck.Passive) {
				if (passive != null && passive.Name == selected.Card.Name) {
					return Card.SlotResult.DUPLICATE_PASSIVE;
				}
			}
		}

		if (!ProgressHelper.HasEnoughSupply(selected.Card.GetCost(), 0)) {
			return Card.SlotResult.NOT_ENOUGH_SUPPLY;
		}

		return Card.SlotResult.SUCCESS;
	}

	/// <summary>
	/// On success, plays the card into the slot, empties the grid slot, and schedules a relayout in
	/// 0.25 seconds and the next auto-draw in 0.75. Failures play the insufficient-funds cue,
	/// except a duplicate passive, which returns without a sound.
	/// </summary>
	public Card.SlotResult attemptPurchase(CardSlot selected, int slot) {
		Card.SlotResult result;
		if (slot >= 0 && slot < Deck.Active.Length) {
			result = selected.Card.canUseSlot(Deck.Active[slot], slot, PlayerManager.getPlayer());
			if (result != Card.SlotResult.SUCCESS) {
				AudioManager.PlayCue(AudioCues.Data.INSUFFICIENT_FUNDS);
				return result;
			}
		}

		int spentupgradeScore = 0;
		if (slot > 3) {
			int index = slot - Deck.Active.Length;
			Card card = Deck.Passive[index];
			if (card != null) {
				AudioManager.PlayCue(AudioCues.Data.INSUFFICIENT_FUNDS);
				return Card.SlotResult.SLOT_OCCUPIED;
			}

			foreach (Card passive in Deck.Passive) {
				if (passive != null && passive.Name == selected.Card.Name) {
					return Card.SlotResult.DUPLICATE_PASSIVE;
				}
			}
		}

		if (ProgressHelper.HasEnoughSupply(selected.Card.GetCost(), spentupgradeScore)) {
			Deck.playCard(selected.Card, slot);
			selected.RemoveCard();
			AudioManager.PlayCue(AudioCues.Data.ITEM_PURCHASE_SCREEN_PURCHASE);

			_nextHandSetup = 0.25f;
			_nextAutoDraw = 0.75f;

			return Card.SlotResult.SUCCESS;
		}

		AudioManager.PlayCue(AudioCues.Data.INSUFFICIENT_FUNDS);
		return Card.SlotResult.NOT_ENOUGH_SUPPLY;
	}

	/// <summary>
	/// Exit is refused while CanExit is false. With no active card installed, a notice with only a
	/// cancel button shows; with affordable cards left, a warning lets the player confirm and
	/// leave; otherwise the screen exits at once.
	/// </summary>
	void attemptExit() {
		if (CanExit()) {
			if (shouldShowPowerWarningDialog()) {
				ExitConfirmDialog dialog = new ExitConfirmDialog(ScreenManager, null);
				dialog.Title = "";
				dialog.PromptText.setText(GameDataManager.getDisplayName("HandScreen_NoPowers"));
				dialog.ConfirmButton.HideAndDisable();
				dialog.OnCancelButton += delegate() {
					dialog.ExitScreen();
				};
				ScreenManager.AddScreen(dialog);
			} else if (shouldShowSupplyWarningDialog()) {
				ExitConfirmDialog dialog = new ExitConfirmDialog(ScreenManager, null);
				dialog.Title = "";
				if (World.getMap().getName() == "Showdown01") {
					dialog.PromptText.setText(GameDataManager.getDisplayName("HandScreen_UnspentSupplyShowdown"));
				} else {
					dialog.PromptText.setText(GameDataManager.getDisplayName("HandScreen_UnspentSupply"));
				}
				dialog.OnConfirmButton += delegate() {
					dialog.ExitScreen();
					exit();
				};
				dialog.OnCancelButton += delegate() {
					dialog.ExitScreen();
				};
				ScreenManager.AddScreen(dialog);
			} else {
				exit();
			}
	      }
	}

	/// <summary>
	/// The shrine is open in the endless sandbox until the script reports the fight has started,
	/// closed in every other sandbox, and otherwise open once unlocked.
	/// </summary>
	bool IsShrineEnabled() {
		if (World.getMap().getName() == "SandboxEndless02" && !Convert.ToBoolean(ScriptManager.LuaInterface["fightStarted"], System.Globalization.CultureInfo.InvariantCulture)) {
			return true;
		}

		if (Map.InSandbox()) {
			return false;
		}

		if (ProgressManager.hasFlag(ProgressManager.FlagSet.FLAGS, ProgressManager.SHRINE_UNLOCKED)) {
			return true;
		}

		return false;
	}

	/// <summary>
	/// Opens the inspect screen for the selected card unless the screen is exiting.
	/// </summary>
	private void OpenInspectScreen() {
		if (IsExiting) {
			return ;
		}

		CardSlot cardSlot = m_selectedComponent as CardSlot;
	    if (cardSlot != null && cardSlot.Card != null) {
    		InspectScreen dialog = new InspectScreen(ScreenManager, cardSlot.Card);
    		ScreenManager.AddScreen(dialog);
	    }
    }



    void OpenShrine() {
		if (IsExiting) {
			return ;
		}

		if (IsShrineEnabled()) {
   			EnemyUpgradeScreen dialog = new EnemyUpgradeScreen(ScreenManager, this);
   			ScreenManager.AddScreen(dialog);
		}
  }

    /// <summary>
    /// Uninstalling counts as overload while the recycle lock is set or any Limiter_NoRecycles rank
    /// exists.
    /// </summary>
    public static bool WillOverLoadOnUninstall() {
    	if (HandScreen.NoRecycleLock) {
    		return true;
    	}

		if (ProgressManager.getCounterValue(ProgressManager.CounterSet.UPGRADE_RANKS, "Limiter_NoRecycles") >= 1) {
	    	return true;
	    }

	    return false;
    }

    /// <summary>
    /// Under the no-recycle rule, when more than MIN_CARDS_AVAILABLE cards are available outside a
    /// sandbox, a message names the card and it gets 2 turns of time-out; HealRandomCard lowers
    /// that to 1 on the next opening without healing it. The uninstall counter is raised in every
    /// case.
    /// </summary>
    void DiscardCard( ) {
    	CardSlot selected = m_selectedComponent as CardSlot;
    	if (selected != null) {
    		selected.CardFx.setAnimation("HandScreenIconRemoved");
	    	ProgressManager.IncrementCounter(ProgressManager.CounterSet.GENERAL, ProgressManager.UNINSTALLS);
	    	int overloadPenalty = -1;
	    	if (ProgressManager.getCounterValue(ProgressManager.CounterSet.UPGRADE_RANKS, "Limiter_NoRecycles") >= 1
	    		|| HandScreen.NoRecycleLock) {
	    		if (Deck.CalcNumAvailableCards() > MIN_CARDS_AVAILABLE && !Map.InSandbox()) {
					AudioManager.PlayCue(XButton.Data.ActionSound);
			    	displayInfoPanel(string.Empty);
			    	InfoText.setText(GameDataManager.getDisplayName("LifeLost_DiscardPrefix"));
			    	InfoText.addText(" ");
			    	InfoText.addText(GameDataManager.getDisplayName(selected.Card.Name));
			    	InfoText.addText(" ");
			    	InfoText.addText(GameDataManager.getDisplayName("LifeLost_DiscardSuffix"));
			    	selected.Card.UnplayableTurns = 2;
			    }
	    	}
	    	Deck.DiscardCard(selected.Card, true, true, overloadPenalty);
	    	_nextHandSetup = 0f;
	    	HasRecycled = true;
		}
   	}

   	/// <summary>
   	/// Warns when at least one playable hand card costs no more than the available supply; the
   	/// LoadoutWarnings option turns all such checks off.
   	/// </summary>
   	bool shouldShowSupplyWarningDialog() {
		if (!ConfigOptions.LoadoutWarnings) {
			return false;
		}

    	int numAffordableCards = 0;
   		foreach (Card card in Deck.Hand) {
   			if (!card.IsPlayable()) {
   				continue;
   			}
   			if (card.GetCost() <= ProgressHelper.CalcAvailableSupply()) {
   				numAffordableCards++;
   			}
   		}

   		if (numAffordableCards <= 0) {
   			return false;
   		}

   		return true;
   	}

   	/// <summary>
   	/// Warns when the deck holds cards but no active slot has any.
   	/// </summary>
   	bool shouldShowPowerWarningDialog() {
		if (!ConfigOptions.LoadoutWarnings) {
			return false;
		}

		if (Deck.Library.Count == 0 && Deck.Hand.Count == 0) {
			return false;
		}

    	foreach (List<Card> cards in Deck.Active) {
    		if (cards.Count > 0) {
    			return false;
    		}
    	}

   		return true;
   }

    /// <summary>
    /// Plays the exiting sword animation, resumes the world and audio, lets the owner pick a weapon
    /// slot, sends the four active HUD images home and clears every drag static so the next opening
    /// starts clean.
    /// </summary>
    public void exit() {
    	GC.Collect();
    	
        BackgroundSword.setAnimation(BackgroundSword.Data.AlternateGraphic);
		ExitScreen();
		AudioManager.SetMenuFilterIntensity(0f);

		World.resume();
		AudioManager.SetPauseEffects(false);
		InGameUI.DrawOverScreens = false;

		Deck.Owner.autoSelectWeaponSlot();
		for (int ii = 0; ii < 4; ++ii) {
			InGameUI.m_weaponUI.SetSlotLocation(ii, Vector2.Zero, true);
		}

		s_slotDragging = -1;
		s_isDragging = false;
		s_dragMoveStarted = false;
		s_dragOffset = Vector2.Zero;
	}

	/// <summary>
	/// With warnings on, leaving is blocked while draws remain and the hand has room and the
	/// library has cards, and on the intro map while playable cards exist before the slot tutorial.
	/// </summary>
	bool CanExit() {
		if (!ConfigOptions.LoadoutWarnings) {
			return true;
		}

		if (!Deck.isHandFull() && Deck.Library.Count > 0 && NumDraws > 0) {
			return false;
		}

		if (World.getMap().isIntro() && Deck.CalcNumPlayableCards() > 0 && !ProgressHelper.InNewGamePlus() && !ProgressManager.hasFlag(ProgressManager.FlagSet.SCREENS_VIEWED, "HandScreenSlotDialog")) {
			return false;
		}

		return true;
	}


	/// <summary>
	/// Discards the chosen card from the hand, clears the choice and asks for a relayout.
	/// </summary>
	void discardSelection( ) {
		if (m_affordableSelection == null) {
			return ;
		}
		Deck.discardFromHand(m_affordableSelection.Card);
		setSelection(null);
		_nextHandSetup = 0f;
   	}

   	/// <summary>
   	/// With the slot dialog on top, the whole screen draws normally; otherwise only the info panel
   	/// over the UI is drawn here. A dragged card is then drawn alone in its own batch so it appears
   	/// above everything.
   	/// </summary>
   	override
   	public void Draw(GameTime gameTime) {
		if (ScreenManager.hasScreen(typeof(HandScreenSlotDialog).ToString())) {
            base.Draw(gameTime);
        } else {
			DrawInfoPanelOverUI(gameTime);
		}

		if (m_selectedComponent != null && !DrawSelected) {
			DrawManager.Begin(ScreenManager.SpriteBatch, null, null, null, null, null, null, true);
			m_selectedComponent.Draw(ScreenManager.SpriteBatch);
			DrawManager.End();
		}
	}

	/// <summary>
	/// The displayed supply steps toward the real value at 3 units per second, so going from 5 to 8
	/// takes one second. The whole bar stack is shifted so its bottom sits Spacing times the supply
	/// above the title line.
	/// </summary>
	void UpdateSupplyBar(float elapsedSeconds) {
		// Update Supply Bar.
		int lastBankedSupplyInt = (int) BankedSupply;
		float displaceRatePerSecond = 3f;
    	BankedSupply = Functions.stepToward(BankedSupply, ProgressHelper.CalcSupply(), displaceRatePerSecond * elapsedSeconds);

    	float supplyTop = SupplyTitleLine.getLocation().Y + SupplyBottom.Data.OffsetY + SupplyPips.Data.Spacing * BankedSupply * GUIConstants.getResolutionScale();
    	Vector2 shift = new Vector2(0, supplyTop - SupplyBottom.getLocation().Y);

    	if (shift != Vector2.Zero) {
    		SupplyBottom.shiftLocation(shift);
    		SupplyPips.shiftLocation(shift);
    		SupplyPipsFill.shiftLocation(shift);
    		SupplyPipsIncrease.shiftLocation(shift);
    		SupplyTop.shiftLocation(shift);
    		SupplyUsedText.shiftLocation(shift);
    		SupplyUsedImage.shiftLocation(shift);
    	}

		SupplyPips.NumImages = (int) BankedSupply;
		// Filled pips are the used supply, capped by the whole pips shown; the colour split index
		// is set from the supply penalty.
		SupplyPipsFill.NumImages = (int) MathHelper.Min(SupplyPips.NumImages, ProgressHelper.CalcSupplyUsed());
		SupplyPipsFill.ColorSplitIndex = ProgressHelper.CalcSupplyPenalty();
		SupplyPipsFill.setColor(Color.White);
		SupplyPipsFill.SecondColor = Color.White;
		// The top cap sits one pip above the last whole pip.
		SupplyTop.SetLocationY(SupplyPips.getLocation().Y - ((SupplyPips.NumImages + 1) * SupplyPips.Spacing * GUIConstants.getResolutionScale()) + SupplyTop.Data.OffsetY);

		int bankedSupplyInt = (int) BankedSupply;
		{
			SupplyUsedText.setNumber(ProgressHelper.CalcSupplyUsed());
			SupplyUsedText.addText(" ");
			SupplyUsedText.addText(GameDataManager.getDisplayName("HandScreen_SupplyDivisor"));
			SupplyUsedText.addText(" ");
			SupplyUsedText.addNumber(bankedSupplyInt);
		}
		
		// When the whole part of the displayed supply rises, the increment text pops at full
		// opacity and grows while fading.
		if (lastBankedSupplyInt < bankedSupplyInt) {
			SupplyIncrementText.FadeOpacity = 1f;
			SupplyIncrementText.FadeTarget = 0f;
			SupplyIncrementText.ScaleModifier = 1f;
			SupplyIncrementText.ScaleTarget = 30f;
			SupplyIncrementText.setLocation(SupplyUsedText.getLocation() + SupplyIncrementText.Offset);
		}
    }

    /// <summary>
    /// A positive increase shows new pips, capped by the empty spaces: 6 pips with 4 filled and
    /// cost 3 show 2. Zero clears them. A negative amount shrinks the fill by that much and shows
    /// |increase| pips above it: 4 used and -3 give a fill of 1 and 3 pips.
    /// </summary>
    public void UpdateSupplyPips(int increase) {
    	if (increase > 0) {
    		int emptySpaces = SupplyPips.NumImages - SupplyPipsFill.NumImages;
    		SupplyPipsIncrease.NumImages = (int) MathHelper.Min(increase, emptySpaces);
    	} else if (increase == 0) {
    		SupplyPipsIncrease.NumImages = 0;
    	} else {
    		SupplyPipsFill.NumImages = (int) MathHelper.Min(SupplyPips.NumImages, ProgressHelper.CalcSupplyUsed() + increase);
    		SupplyPipsIncrease.NumImages = Math.Abs(increase); 
    	}

		// The alternate texture marks an increase that would overflow the bar, for example 4
		// filled plus 3 over 6 pips.
		if (SupplyPipsFill.NumImages + increase <= SupplyPips.NumImages) {
			SupplyPipsIncrease.setTexture(SupplyPipsIncrease.Data.Graphic);
		} else {
			SupplyPipsIncrease.setTexture(SupplyPipsIncrease.Data.AlternateGraphic);
		}

		// Increase pips are stacked just above the last filled pip.
		SupplyPipsIncrease.SetLocationY(SupplyPipsFill.getLocation().Y - (SupplyPipsFill.NumImages * SupplyPipsFill.Spacing * GUIConstants.getResolutionScale()));
    }

	/// <summary>
	/// Counts how many of the three uses (active, upgrade, passive) the card name has been flagged
	/// for, from 0 to 3.
	/// </summary>
	int CalcNumUses(string name) {
		int numUses = 0;
		if (ProgressManager.hasFlag(ProgressManager.FlagSet.ACTIVES_USED, name)) {
			numUses++;
		}

		if (ProgressManager.hasFlag(ProgressManager.FlagSet.UPGRADES_USED, name)) {
			numUses++;
		}

		if (ProgressManager.hasFlag(ProgressManager.FlagSet.PASSIVES_USED, name)) {
			numUses++;
		}

		return numUses;
	}

   	/// <summary>
   	/// Draws the given texture full screen at the scaled-to-native ratio as a perspective quad,
   	/// with opacity 1 - TransitionPosition, so it fades with the screen transition.
   	/// </summary>
   	override
   	public void CustomDraw(SpriteBatch spriteBatch, Viewport viewport, TextureHandle texture) {
   		float scale = GUIConstants.SCALED_TO_NATIVE_RATIO.X;
	    Vector2 origin = Vector2.Zero;
	    float rotation = 0f;

	    Vector2 location = getDrawLocation();

		Drawable drawer;
		DrawManager.getDrawable(out drawer);
		drawer.Texture = texture;
		drawer.Location = location;
		drawer.Rotation = rotation;
		drawer.Origin = origin;
		drawer.ScaleVector = new Vector2(scale);
		drawer.SpriteEffect = FullscreenSpriteEffect;
		drawer.MeshType = RenderMeshType.PerspectiveQuad;
		drawer.Color = Functions.setOpacity(Color.White, 1f - TransitionPosition);
		drawer.ScreenSpace = true;

		DrawManager.Begin(spriteBatch, BlendState.AlphaBlend, null, null, null, null, null, false);
        DrawManager.Draw(spriteBatch, ref drawer, null);
		DrawManager.End();
    }
	}
}
