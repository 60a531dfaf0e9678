using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FENRELIX;
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.Platform;
using FENRELIX.Code.Things;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Valvanix.DataDef.AnimationDataDef;
using Xunit;
using Assert = Xunit.Assert;

namespace Tests
{
	/// <summary>
	/// Values the live editor and the debug tools set that must reach the saved map, the drawing
	/// and the play.
	/// </summary>
	[Collection("Engine statics")]
	public class DebugDrawTests
	{
		/// <summary>
		/// Keeps the corners and tint of each mesh the render thread would draw.
		/// </summary>
		private sealed class RecordingBatch : SpriteBatch
		{
			public readonly List<(Vector4[] Corners, Color Tint, float Ambient)> Drawn = new List<(Vector4[], Color, float)>();

			public RecordingBatch(GraphicsDevice device) : base(device) { }

			public override void End(bool clearEffect = true)
			{
				Drawn.AddRange(Meshes.Select(m => (m.Vertices.Take(4).Select(v => v.Position).ToArray(), m.Vertices[0].Color, m.Vertices[0].Material.X)));
				Meshes.Clear();
			}
		}

		[Fact]
		public void LiveEditorSaveKeepsTheLoadedMapsGroupsAndTheirBlendMode()
		{
			Engine.Start();
			string name = "DebugDrawTests" + Guid.NewGuid().ToString("N");
			string path = Map.getFullName(name);
			try
			{
				// A map of its own, so the shipped one is not rewritten.
				File.Copy(Map.getFullName("Menus"), path);
				File.Copy(Path.ChangeExtension(Map.getFullName("Menus"), MapData.ThingExtension), Path.ChangeExtension(path, MapData.ThingExtension));
				Engine.LoadMap(name);
				World.getMap().Data.Name = name;
				// The tool's SetBlendMode and Save, read as the live editor F5 turns on reads them.
				LiveEditor.ToggleEditingMode();
				LiveEditorServer.ReadClientMessage("SetBlendMode 1 [1:Obstacles]");
				LiveEditorServer.ReadClientMessage("Save");

				MapData saved = MapData.LoadMapText(MapData.Serializer, path);
				Assert.Equal(new[] { "Terrain", "Obstacles", "Units" }, saved.ThingGroups.Select(g => g.Name));
				Assert.Equal(new[] { 0, 1, 0 }, saved.ThingGroups.Select(g => g.BlendMode));
				// F5 before the save's thumbnail is taken gives the game its view back.
				LiveEditor.ToggleEditingMode();
				Assert.Equal(1f, Camera.Zoom);
				Assert.True(ConfigOptions.ShowUIAnimations);
				// A restart after the save builds the map with its groups again.
				DebugFunctions.RestartWorld(true);
				World.Update(1 / 60f);
				Assert.Equal("Obstacles", World.GroupManager.Groups[1].Name);
			}
			finally
			{
				File.Delete(path);
				File.Delete(Path.ChangeExtension(path, MapData.ThingExtension));
				if (ConfigOptions.EditingMode) LiveEditor.ToggleEditingMode();
				Engine.Stop();
			}
		}

		[Fact]
		public void DrawablesSkewTintAndAmbientReachTheSubmittedMesh()
		{
			IPlatformRenderer renderer = Renderer.Instance;
			Renderer.Instance = RenderTests.NoDevice();
			try
			{
				var device = new GraphicsDevice(new PresentationParameters { BackBufferWidth = 800, BackBufferHeight = 600 });
				var batch = new RecordingBatch(device);
				DrawManager.Initialize(device, batch);
				DrawManager.EndDraw();
				RenderCommands.EndWrite();
				if (RenderCommands.BeginRead(0)) RenderCommands.EndRead();
				TextureHandle image = TextureHandleManager.Add(new TextureAtlasEntry
				{
					Name = "DebugDrawTests\\square", Texture = new Texture2D(10, 10, SurfaceFormat.Color) { Id = 91 },
					Rect = new Rectangle(0, 0, 10, 10), ScaleRatio = Vector2.One,
				});

				Drawable drawable = Drawable.Default;
				drawable.Texture = image;
				drawable.Location = new Vector2(100, 50);
				drawable.MeshType = RenderMeshType.Flat;
				DrawManager.Begin(null);
				DrawManager.Draw(null, ref drawable);
				drawable.IsometricSkew = IsometricSkewType.X;
				drawable.Hsv = new Vector3(0f, 0f, -0.5f);
				drawable.Ambient = 0.25f;
				DrawManager.Draw(null, ref drawable);
				DrawManager.End();
				DrawManager.EndDraw();
				RenderCommands.EndWrite();
				Assert.True(RenderCommands.BeginRead(0));
				RenderCommands.Execute();
				RenderCommands.EndRead();

				Assert.Equal(2, batch.Drawn.Count);
				var plain = batch.Drawn[0];
				var changed = batch.Drawn[1];
				// Top-left and top-right corners: level when plain, along the isometric X axis when skewed.
				Assert.Equal(plain.Corners[0].Y, plain.Corners[1].Y);
				Assert.NotEqual(changed.Corners[0].Y, changed.Corners[1].Y);
				Assert.Equal(Color.White, plain.Tint);
				Assert.InRange(changed.Tint.R, 126, 128);
				Assert.Equal(changed.Tint.R, changed.Tint.B);
				Assert.Equal(0.25f, changed.Ambient);
			}
			finally
			{
				Renderer.Instance = renderer;
			}
		}

		[Fact]
		public void GodModesSpeedMultiplierSpeedsThePlayerUp()
		{
			Engine.Start();
			try
			{
				Engine.LoadMap("Campaign");
				PlayerUnit player = UnitManager.GetPlayerControlled().Single(u => u.GetName() == "_PlayerUnit");
				World.start();
				float Walk()
				{
					Vector2 start = player.getLocation();
					player.MoveInput(start + new Vector2(0, 300), 1f, true);
					for (int i = 0; i < 15; i++) World.Update(1 / 60f);
					float moved = Vector2.Distance(start, player.getLocation());
					player.StopMoving();
					for (int i = 0; i < 30; i++) World.Update(1 / 60f);
					player.TeleportTo(start, false);
					return moved;
				}
				float normal = Walk();
				ConfigOptions.SpeedMultiplier = 2f;
				float fast = Walk();
				Assert.True(normal > 0f);
				Assert.True(fast > 1.5f * normal, $"{fast} against {normal}");
			}
			finally
			{
				ConfigOptions.SpeedMultiplier = 1f;
				Engine.Stop();
			}
		}
	}
}
