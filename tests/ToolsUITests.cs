/*
 * Tests three ToolsUI helpers: AppSettings saving to and loading from a stream, the fixed-size
 * stack that discards its oldest entry, and the undo/redo list box's item colours. The settings
 * tests reset a subclass to its declared defaults before use. The list box test reaches the type's
 * non-public members by reflection and draws two items into a bitmap.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Valvanix.ToolsUI;
using Xunit;

namespace Tests
{
	public class ToolsUITests
	{
		public enum Mode { Off, Fast }

		private class TestSettings : AppSettings
		{
			public TestSettings() { Name = "TestSettings"; }

			[DefaultValue(42)]
			public int Count { get; set; }
			public bool Enabled { get; set; }
			public string Path { get; set; }
			public double Scale { get; set; }
			public Mode Mode { get; set; }
		}

		[Fact]
		public void AppSettingsSaveAndLoadRoundTrip()
		{
			var saved = new TestSettings();
			// Count reads 42 after Reset, taken from its DefaultValue attribute.
			saved.Reset();
			Assert.Equal(42, saved.Count);
			saved.Count = 7;
			saved.Enabled = true;
			saved.Path = "maps/level1.map";
			saved.Scale = 1.5;
			saved.Mode = Mode.Fast;

			var stream = new MemoryStream();
			saved.Save(stream);
			// Rewinds the stream so Load reads from the start of what Save wrote.
			stream.Position = 0;

			var loaded = new TestSettings();
			loaded.Reset();
			loaded.Load(stream);
			Assert.Equal(7, loaded.Count);
			Assert.True(loaded.Enabled);
			Assert.Equal("maps/level1.map", loaded.Path);
			Assert.Equal(1.5, loaded.Scale);
			Assert.Equal(Mode.Fast, loaded.Mode);
		}

		[Fact]
		public void AppSettingsLoadReadsEverySettingFromCompactXml()
		{
			// Elements follow alphabetical rather than declaration order, the enum is given by
			// name and the double uses a dot.
			var xml = "<?xml version=\"1.0\"?><TestSettings><Count>7</Count><Enabled>true</Enabled>"
				+ "<Mode>Fast</Mode><Path>maps/level1.map</Path><Scale>1.5</Scale></TestSettings>";
			var loaded = new TestSettings();
			loaded.Reset();
			loaded.Load(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(xml)));
			Assert.Equal(7, loaded.Count);
			Assert.True(loaded.Enabled);
			Assert.Equal(Mode.Fast, loaded.Mode);
			Assert.Equal("maps/level1.map", loaded.Path);
			Assert.Equal(1.5, loaded.Scale);
		}

		[Fact]
		public void StackFixedSizeDropsOldestWhenFull()
		{
			var stack = new StackFixedSize<string>(3);
			stack.Push("a");
			stack.Push("b");
			stack.Push("c");
			stack.Push("d");
			// Pushing a fourth item at capacity 3 drops "a"; enumeration runs newest first.
			Assert.Equal(new[] { "d", "c", "b" }, stack);
			Assert.Equal("d", stack.Pop());
			Assert.Equal("c", stack.Peek());
			// Lowering MaxSize keeps only the newest entries, here "c".
			stack.MaxSize = 1;
			Assert.Equal(new[] { "c" }, stack);
			Assert.Throws<InvalidOperationException>(() => stack.MaxSize = 0);
		}

		[Fact]
		public void UndoRedoListBoxDrawsUndoAndRedoItemsInTheirColours()
		{
			var type = typeof(StackFixedSize<>).Assembly.GetType("Valvanix.ToolsUI.UndoRedoListBox");
			using (var list = (ListBox)Activator.CreateInstance(type))
			using (var bitmap = new Bitmap(100, 40))
			using (var graphics = Graphics.FromImage(bitmap))
			{
				type.GetProperty("UndoBackColor").SetValue(list, Color.Blue);
				type.GetProperty("RedoBackColor").SetValue(list, Color.Red);
				// With UndoCount at 1, item 0 is drawn as an undo entry and item 1 as a redo
				// entry.
				type.GetField("UndoCount").SetValue(list, 1);
				list.Items.Add("move");
				list.Items.Add("delete");
				var onDrawItem = type.GetMethod("OnDrawItem", BindingFlags.Instance | BindingFlags.NonPublic);
				for (int i = 0; i < 2; i++)
				{
					var bounds = new Rectangle(0, i * 20, 100, 20);
					onDrawItem.Invoke(list, new object[] { new DrawItemEventArgs(graphics, list.Font, bounds, i, DrawItemState.None) });
				}
				// x = 95 is near the right edge of each 20-pixel row, away from the item text,
				// where only the background colour is expected.
				Assert.Equal(Color.Blue.ToArgb(), bitmap.GetPixel(95, 5).ToArgb());
				Assert.Equal(Color.Red.ToArgb(), bitmap.GetPixel(95, 25).ToArgb());
			}
		}
	}
}
