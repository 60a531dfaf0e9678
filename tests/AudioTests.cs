using System.Collections.Generic;
using System.Diagnostics;
using FENRELIX;
using FENRELIX.Code.Things;
using Microsoft.Xna.Framework;
using Xunit;
using Assert = Xunit.Assert;

namespace Tests
{
	[Collection("Engine statics")]
	public class AudioTests : System.IDisposable
	{
		/// <summary>
		/// The lines the FMOD stand-in writes to the trace log (one per event asked for, started
		/// or stopped while playing).
		/// </summary>
		private sealed class FmodLines : TraceListener
		{
			public readonly List<string> Lines = new List<string>();

			public override void Write(string message) { }

			public override void WriteLine(string message)
			{
				if (message.StartsWith("FMOD ")) lock (Lines) Lines.Add(message);
			}
		}

		private readonly FmodLines _fmod = new FmodLines();

		public AudioTests()
		{
			Engine.Start();
			Trace.Listeners.Add(_fmod);
		}

		public void Dispose()
		{
			Trace.Listeners.Remove(_fmod);
			Engine.Stop();
		}

		[Fact]
		public void AnimationPlaysItsDataSoundAndStopsItWhenItEnds()
		{
			// The marker a planned move's click leaves; its data names /SFX/World/MoveMarker and it
			// lasts 0.4 s.
			Animation marker = AnimationManager.World.Create("PlannedMoveMarker", new Vector2(100, 100));
			Assert.Equal(new[] { "FMOD getEvent /SFX/World/MoveMarker", "FMOD start /SFX/World/MoveMarker" }, _fmod.Lines);
			AnimationManager.World.Update(0.2f);
			Assert.Equal(2, _fmod.Lines.Count);
			AnimationManager.World.Update(0.3f);
			Assert.True(marker.IsDisposed);
			Assert.Equal("FMOD stop /SFX/World/MoveMarker", _fmod.Lines[2]);
			Assert.Equal(3, _fmod.Lines.Count);
		}
	}
}
