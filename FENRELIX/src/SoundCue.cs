namespace FENRELIX
{
    /// <summary>
    /// A named audio event, such as "/SFX/Menu/Confirm". Data shares one instance per name through
    /// SoundCueManager; InvalidCue stands for "no sound" and is never played.
    /// </summary>
    public class SoundCue
    {
        public static readonly SoundCue InvalidCue = new SoundCue(null);

        public string Name { get; private set; }

        public bool Valid { get { return !string.IsNullOrEmpty(Name); } }

        public SoundCue(string name)
        {
            Name = name;
        }

        public override string ToString()
        {
            return Name ?? "null";
        }
    }
}
