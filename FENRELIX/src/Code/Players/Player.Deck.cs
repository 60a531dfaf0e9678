using FENRELIX.Code.Combat;
using FENRELIX.Code.GUI;
using FENRELIX.Code.Things;

namespace FENRELIX.Code.Players {

	//	----------------------------------------------------------------------------

	/// <summary>
	/// The player's deck, standing and the focus (plan, execute, recover) cycle of the unit it
	/// controls, and the lookups of its unit and partner.
	/// </summary>
	public partial class Player {

		public enum FocusPhase {
			NONE,
			PLANNING,
			EXECUTING,
			RECOVERING,
			INACTIVE,
		}

		/// <summary>
		/// The debug screen opened for the player, if any.
		/// </summary>
		public static MenuScreen DebugScreen { get; set; }

		public Deck				Deck { get; set; }
		public PlayerData		Data { get; private set; } = new PlayerData();

		public FocusPhase		FocusMode { get; set; } = FocusPhase.NONE;
		public bool				CanFocus { get; set; } = true;
		public float			FocusCooldown { get; set; }

		private PlayerUnit		_originalUnit;

		/// <summary>
		/// The first unit the player controlled in this world; it stays while that unit lives.
		/// </summary>
		public PlayerUnit OriginalUnit {
			get {
				if( this._originalUnit == null || this._originalUnit.IsDisposed ) {
					this._originalUnit = this.ActiveUnit;
				}
				return this._originalUnit;
			}
		}

		public PlayerUnit getUnit() {
			return this.ActiveUnit;
		}	//	getUnit

		public PlayerUnit getPartner() {
			return this.ActiveUnit != null ? this.ActiveUnit.Partner : null;
		}	//	getPartner

		/// <summary>
		/// The controlled unit, or the original unit while its partner is the one controlled.
		/// </summary>
		public PlayerUnit GetNonPartnerUnit() {
			PlayerUnit original = this.OriginalUnit;
			if( original != null && this.ActiveUnit != null && this.ActiveUnit == original.Partner ) {
				return original;
			}
			return this.ActiveUnit;
		}	//	GetNonPartnerUnit

		/// <summary>
		/// The named weapon of the unit, or else of its partner.
		/// </summary>
		public Weapon getWeapon( string name ) {
			PlayerUnit unit = this.getUnit();
			Weapon weapon = unit != null ? unit.GetWeapon( name ) : null;
			if( weapon == null ) {
				PlayerUnit partner = this.getPartner();
				weapon = partner != null ? partner.GetWeapon( name ) : null;
			}
			return weapon;
		}	//	getWeapon

		public void autoSelectWeaponSlot() {
			this.AutoSelectWeaponSlot();
		}	//	autoSelectWeaponSlot

	}	//	Player

}	//	FENRELIX.Code.Players
