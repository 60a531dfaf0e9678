/*
 * Tests the private resolution-list helper, reached by reflection, which moves modes of a given
 * aspect from a candidate list into the shared Resolution.Modes list, keeping call order and
 * stopping at nine modes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Resolution = FENRELIX.Resolution;
using Microsoft.Xna.Framework;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Resolution.Modes is static, so this collection keeps tests that touch it from running at the
	/// same time.
	/// </summary>
	[Collection("Engine statics")]
	public class StartTests
	{
		private static void AddModesWithAspect(List<Point> candidates, float aspect)
		{
			typeof(Game.Windows.Program).GetMethod("AddModesWithAspect", BindingFlags.NonPublic | BindingFlags.Static)
				.Invoke(null, new object[] { candidates, aspect });
		}

		[Fact]
		public void ResolutionListTakesPreferredAspectsFirstUpToNineModes()
		{
			var saved = Resolution.Modes.ToList();
			try
			{
				Resolution.Modes.Clear();
				var candidates = new List<Point> { new Point(1920, 1080), new Point(1280, 1024), new Point(1680, 1050), new Point(1366, 768), new Point(1280, 720) };
				AddModesWithAspect(candidates, 16f / 9f);
				AddModesWithAspect(candidates, 1.6f);
				// 1366x768 is not exactly 16:9, so it stays with the 5:4 mode for the last pass.
				Assert.Equal(new[] { new Point(1920, 1080), new Point(1280, 720), new Point(1680, 1050) }, Resolution.Modes);
				Assert.Equal(new[] { new Point(1280, 1024), new Point(1366, 768) }, candidates);

				Resolution.Modes.Clear();
				var many = Enumerable.Range(1, 12).Select(i => new Point(160 * i, 90 * i)).ToList();
				AddModesWithAspect(many, 16f / 9f);
				Assert.Equal(9, Resolution.Modes.Count);
				// Twelve exact 16:9 modes: nine are moved and the last three stay as candidates.
				Assert.Equal(3, many.Count);
			}
			finally
			{
				// Restores the modes saved at the start even when an assertion fails.
				Resolution.Modes.Clear();
				Resolution.Modes.AddRange(saved);
			}
		}
	}
}
