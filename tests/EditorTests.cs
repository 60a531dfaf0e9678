using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Editor;
using FENRELIX;
using FENRELIX.Code.DataStructures;
using Microsoft.Xna.Framework;
using Xunit;
using Assert = Xunit.Assert;

namespace Tests
{
	/// <summary>
	/// The level editor's map jobs through MapEditor, on a copy of the shipped Campaign map, over
	/// the engine as the tests start it (game data, textures as plain objects).
	/// </summary>
	[Collection("Engine statics")]
	public class EditorTests : IDisposable
	{
		readonly string _dir = Path.Combine(Path.GetTempPath(), "EditorTests-" + Guid.NewGuid().ToString("N"));
		readonly string _map;

		public EditorTests()
		{
			Engine.Start();
			World.IN_EDITOR = true;
			Directory.CreateDirectory(_dir);
			foreach (string file in Directory.GetFiles(MapData.getDefaultMapPath(), "Campaign.*"))
			{
				File.Copy(file, Path.Combine(_dir, Path.GetFileName(file)));
			}
			_map = Path.Combine(_dir, "Campaign" + MapData.MapExtension);
		}

		public void Dispose()
		{
			World.IN_EDITOR = false;
			Engine.Stop();
			Directory.Delete(_dir, true);
		}

		/// <summary>
		/// A MapEditor as the editor's main window makes it, with its view settings in the test folder.
		/// </summary>
		MapEditor NewEditor()
		{
			var map = new Map(new MapData(), new MapBackground(), Vector2.Zero, new Rectangle(0, 0, 1024, 576));
			var editor = new MapEditor(map, null);
			editor.LoadMapSettings(Path.Combine(_dir, "camera.txt"));
			return editor;
		}

		MapEditor Open()
		{
			MapEditor editor = NewEditor();
			editor.Load(_map);
			return editor;
		}

		/// <summary>
		/// Opens the map while a timer answers the dialogs the group fix shows.
		/// </summary>
		MapEditor OpenAnswering(Action<MapEditor> answer)
		{
			MapEditor editor = NewEditor();
			var timer = new Timer { Interval = 50 };
			timer.Tick += (s, e) => answer(editor);
			timer.Start();
			try
			{
				editor.Load(_map);
			}
			finally
			{
				timer.Dispose();
			}
			return editor;
		}

		[Fact]
		public void AMovedThingIsInTheSavedThingFile()
		{
			MapEditor editor = Open();
			MapThing player = MapEditor.getAllThings().Single(t => t.Name == "_PlayerUnit");
			player.setLocation(player.Location.X + 300, player.Location.Y);

			Assert.Equal(MapData.SaveStatus.Saved, editor.Save(_map, editor.EditorData[0]));

			var saved = MapData.LoadThingText(MapData.Serializer, Path.ChangeExtension(_map, MapData.ThingExtension));
			Assert.Equal(27, saved.Count);
			Assert.Equal(new Vector2(1324, 1024), saved.Single(t => t.Name == "_PlayerUnit").Location);
		}

		[Fact]
		public void AttachingAGrandchildToItsGrandparentKeepsTheParentAttached()
		{
			Open();
			MapThing[] free = MapEditor.getAllThings().Where(t => t.AttachToID == 0 && t.AttachedIDs.Count == 0).Take(3).ToArray();
			MapThing grandparent = free[0], parent = free[1], child = free[2];
			// As the editor's attach box does: the selected thing is attached to the chosen one.
			Action<MapThing, MapThing> attach = (thing, to) =>
			{
				SelectionManager.clear();
				SelectionManager.addThing(thing);
				MapEditor.AttachSelectedThingsTo(to);
				SelectionManager.clear();
			};
			attach(parent, grandparent);
			attach(child, parent);
			attach(child, grandparent);

			Assert.Equal(grandparent.getID(), parent.AttachToID);
			Assert.Equal(grandparent.getID(), child.AttachToID);
			Assert.Contains(parent.getID(), grandparent.AttachedIDs);
			Assert.Contains(child.getID(), grandparent.AttachedIDs);
			Assert.Empty(parent.AttachedIDs);
		}

		[Fact]
		public void ASpawnPointAddedInTheSpawnEditorSurvivesSaveAndReopen()
		{
			MapEditor editor = Open();
			Assert.NotNull(SpawnEditor.getSpawnPointData("EnemySpawn"));
			SpawnEditor.addSpawnPointData(new SpawnPointData("NorthGate"));

			editor.Save(_map, editor.EditorData[0]);
			Open();

			Assert.Equal(new[] { "EnemySpawn", "NorthGate" }, SpawnEditor.getSpawnPointData().Select(s => s.Name));
			Assert.Equal(2, SpawnEditor.getSpawnPointData("EnemySpawn").SpawnWaves[0].m_spawns[0].Num);
		}

		[Fact]
		public void AMapWithAThingInTwoGroupsOpensAfterTheGroupFix()
		{
			string things = Path.ChangeExtension(_map, MapData.ThingExtension);
			string text = File.ReadAllText(things);
			int first = text.IndexOf("\"Units\"");
			File.WriteAllText(things, text.Substring(0, first) + "\"Units\", \"Obstacles\"" + text.Substring(first + "\"Units\"".Length));

			// While the group corrector is up, the editor's hover preview asks for the selectable
			// things; then OK keeps the thing in its first group.
			OpenAnswering(editor =>
			{
				var dialog = Application.OpenForms.OfType<ThingGroupCorrectorDialog>().FirstOrDefault();
				if (dialog != null)
				{
					editor.getSelectableThings();
					((Button)dialog.AcceptButton).PerformClick();
				}
			});

			Assert.Equal(27, MapEditor.getAllThings().Count);
			MapThing player = MapEditor.getThing(1);
			Assert.Equal(new[] { "Units" }, player.GroupNames);
			Assert.DoesNotContain(player, MapEditor.getGroup("Obstacles").getThings());
		}

		[Fact]
		public void AThingWithNoGroupIsKeptInTheDefaultGroupAndSaved()
		{
			string things = Path.ChangeExtension(_map, MapData.ThingExtension);
			string text = File.ReadAllText(things);
			int crate = text.IndexOf("\"Obstacles\"", text.IndexOf("\"Id\": 9,"));
			File.WriteAllText(things, text.Substring(0, crate) + text.Substring(crate + "\"Obstacles\"".Length));

			// While the "Missing Group" message is up, the hover preview asks for the selectable
			// things; then the message closes.
			MapEditor editor = OpenAnswering(e =>
			{
				Form message = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "Missing Group");
				if (message != null)
				{
					e.getSelectableThings();
					message.Close();
				}
			});
			editor.Save(_map, editor.EditorData[0]);

			var saved = MapData.LoadThingText(MapData.Serializer, things);
			Assert.Equal(27, saved.Count);
			Assert.Equal(new[] { "Default" }, saved.Single(t => t.Id == 9).GroupNames);
		}
	}
}
