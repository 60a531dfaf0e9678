namespace FENRELIX
{
	/// <summary>
	/// Slide animations: Current is the slide shown (copied back from Animation.Frame after each
	/// update) and Count the number of slides.
	/// </summary>
	public struct SlideFrame : IComponentValue
	{
		public int Current;
		public int Count;
	}
}
