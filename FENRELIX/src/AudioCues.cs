/*
 * Keeps one shared set of interface, music and vehicle sound cues, each fetched from
 * SoundCueManager by its event path when the single Data instance is built; GetAllCueNames touches
 * Data so these lookups run before it lists cue names.
 */
namespace FENRELIX
{
    /// <summary>
    /// The fixed interface and vehicle cues the code plays by name, e.g.
    /// AudioManager.PlayCue(AudioCues.Data.MENU_CLOSE).
    /// </summary>
    public class AudioCues
    {
        /// <summary>
        /// Built on first use of the type; building it runs every field lookup below in declaration
        /// order.
        /// </summary>
        public static readonly AudioCues Data = new AudioCues();

        /// <summary>
        /// Each field holds whatever GetSoundCue returns for its path; Start returns 0 and plays
        /// nothing when that cue is null or not Valid.
        /// </summary>
        public readonly SoundCue CARD_FLIP = SoundCueManager.GetSoundCue("/SFX/Menu/CardFlip");
        public readonly SoundCue DRAG_INSTALL = SoundCueManager.GetSoundCue("/SFX/Menu/DragInstall");
        public readonly SoundCue DRAG_PREVIEW = SoundCueManager.GetSoundCue("/SFX/Menu/DragPreview");
        public readonly SoundCue DRAG_RELEASE = SoundCueManager.GetSoundCue("/SFX/Menu/DragRelease");
        public readonly SoundCue DRAG_START = SoundCueManager.GetSoundCue("/SFX/Menu/DragStart");
        public readonly SoundCue DRAG_UNINSTALL = SoundCueManager.GetSoundCue("/SFX/Menu/DragUninstall");
        public readonly SoundCue GAME_READY = SoundCueManager.GetSoundCue("/SFX/Menu/GameReady");
        public readonly SoundCue INSUFFICIENT_FUNDS = SoundCueManager.GetSoundCue("/SFX/Menu/InsufficientFunds");
        public readonly SoundCue ITEM_PURCHASE_SCREEN_PURCHASE = SoundCueManager.GetSoundCue("/SFX/Menu/ItemPurchase");
        public readonly SoundCue MENU_CLOSE = SoundCueManager.GetSoundCue("/SFX/Menu/MenuClose");
        /// <summary>
        /// When this is passed to playMusic, any current track is stopped with a one-second fade
        /// and this one gets the menu filter value.
        /// </summary>
        public readonly SoundCue MUSIC_TOWN_ROUGH = SoundCueManager.GetSoundCue("/Music/TownRough");
        public readonly SoundCue THROTTLE_RELEASE = SoundCueManager.GetSoundCue("/SFX/Vehicle/ThrottleRelease");
        public readonly SoundCue THROTTLE_START = SoundCueManager.GetSoundCue("/SFX/Vehicle/ThrottleStart");
        public readonly SoundCue WHEELIE_LAND = SoundCueManager.GetSoundCue("/SFX/Vehicle/WheelieLand");
        public readonly SoundCue WHEELIE_START = SoundCueManager.GetSoundCue("/SFX/Vehicle/WheelieStart");
    }
}
