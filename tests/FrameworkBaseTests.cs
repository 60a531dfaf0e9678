/*
 * Tests small framework pieces on their own, with no engine running: a capped list that keeps the
 * highest scores, a cache that reuses released native buffers, gamepad stick and trigger limits,
 * and keyboard state snapshots. Each test builds its own objects, except the keyboard test, which
 * uses the static Keyboard.Keys set and so clears it before and after.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Tests
{
	public class FrameworkBaseTests
	{
		[Fact]
		public void ShortPriorityListKeepsHighestScoresInOrder()
		{
			var list = new ShortPriorityList<string>(3);
			list.Add(5, "five");
			list.Add(9, "nine");
			list.Add(2, "two");
			// With three entries already held, a score of 1 is below all of them and is dropped; 7
			// then pushes out 2, leaving 9, 7, 5.
			list.Add(1, "one");
			list.Add(7, "seven");
			Assert.Equal(3, list.Count);
			Assert.Equal(new[] { 9, 7, 5 }, list.ToList().ConvertAll(t => t.Item1));
			Assert.Equal("nine", list[0].Item2);
			// An equal score ranks ahead of the earlier five, so the old "five" is the entry
			// pushed out.
			list.Add(5, "five again");
			Assert.Equal("five again", list[2].Item2);
		}

		[Fact]
		public void BufferCacheReusesReleasedBlocksOfFittingSize()
		{
			var cache = new BufferCache();
			IntPtr first = cache.RequestBuffer(1500);
			// A request of 1500 is counted as 2048 bytes in use.
			Assert.Equal(2048, cache.MemUsage);
			cache.ReleaseBuffer(first);
			// 2000 also rounds to 2048, so the released block fits and comes back.
			Assert.Equal(first, cache.RequestBuffer(2000));
			Assert.Equal(1, cache.TotalBuffers);

			// A free block more than twice the rounded request is not handed out.
			IntPtr big = cache.RequestBuffer(200000);
			cache.ReleaseBuffer(big);
			Assert.NotEqual(big, cache.RequestBuffer(1000));
			// Clear drops only the released large block; the two blocks still handed out stay
			// counted.
			cache.Clear();
			Assert.Equal(2, cache.TotalBuffers);
			Assert.Equal(2048 + 1024, cache.MemUsage);
		}

		[Fact]
		public void ThumbStickDeadZonesAndGates()
		{
			var sticks = new GamePadThumbSticks(new Vector2(0.2f, 0.9f), new Vector2(0.1f, 0.1f));
			// Each axis is tested alone: x at 0.2 is under 0.25 and becomes zero, while y keeps
			// 0.9 unscaled.
			sticks.ApplyDeadZone(GamePadDeadZone.IndependentAxes, 0.25f);
			Assert.Equal(new Vector2(0f, 0.9f), sticks.Left);
			Assert.Equal(Vector2.Zero, sticks.Right);

			sticks = new GamePadThumbSticks(new Vector2(0.2f, 0.9f), new Vector2(0.1f, 0.1f));
			// The stick's length is tested instead, so the left stick (about 0.92) keeps both
			// values and the right (about 0.14) is zeroed.
			sticks.ApplyDeadZone(GamePadDeadZone.Circular, 0.25f);
			Assert.Equal(new Vector2(0.2f, 0.9f), sticks.Left);
			Assert.Equal(Vector2.Zero, sticks.Right);

			// The round gate scales a corner value back onto the unit circle.
			sticks = new GamePadThumbSticks(new Vector2(1f, 1f), Vector2.Zero);
			Assert.Equal(1f, sticks.Left.Length(), 4);

			// Trigger values are held to -1..1, so 2 becomes 1 and -3 becomes -1.
			var triggers = new GamePadTriggers(2f, -3f);
			Assert.Equal(1f, triggers.Left);
			Assert.Equal(-1f, triggers.Right);
		}

		[Fact]
		public void KeyboardStateReportsKeysAndComparesBySet()
		{
			Keyboard.Keys.Clear();
			Keyboard.Keys.Add(Keys.A);
			// GetState takes a snapshot, so B, added afterwards, stays up in it.
			KeyboardState state = Keyboard.GetState();
			Keyboard.Keys.Add(Keys.B);
			Assert.True(state.IsKeyDown(Keys.A));
			Assert.True(state.IsKeyUp(Keys.B));
			Assert.Equal(KeyState.Down, state[Keys.A]);
			Assert.True(new KeyboardState().IsKeyUp(Keys.A));
			Assert.True(new KeyboardState() == new KeyboardState());
			Assert.False(state == Keyboard.GetState());
			Keyboard.Keys.Clear();
		}

	}
}
