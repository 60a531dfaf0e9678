/*
 * Tests game data loading and map saving against a fresh temporary folder for each test instance.
 * ReadGameData writes XML files under Content/Game in that folder, makes it the process's current
 * directory and calls GameDataManager.ReadGameData, so the loader reads the test's files through
 * the Windows file layer set up in the constructor. Dispose puts the old current directory back
 * before deleting the folder. The first test traces InheritFrom across entries, files and nested
 * effect lists; the second writes a MapData and its things to text files, loads them back and
 * checks group membership, including what happens when a thing is added again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FENRELIX;
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.Helpers;
using FENRELIX.Code.Platform;
using Game.Windows;
using Microsoft.Xna.Framework;
using Xunit;
using Assert = Xunit.Assert;

namespace Tests
{
	/// <summary>
	/// Game data loaded by GameDataManager from a Content folder the tests write, and maps saved and
	/// loaded back through MapData.
	/// </summary>
	[Collection("Core statics")]
	public class GameDataTests : IDisposable
	{
		private readonly string _dir = Path.Combine(Path.GetTempPath(), "GameDataTests_" + Guid.NewGuid().ToString("N"));
		/// <summary>
		/// Captured at construction because the current directory is process-wide and ReadGameData
		/// changes it.
		/// </summary>
		private readonly string _oldDirectory = Directory.GetCurrentDirectory();

		public GameDataTests()
		{
			Directory.CreateDirectory(_dir);
			PlatformFile.Initialize(new WindowsFile());
		}

		public void Dispose()
		{
			// Restored before the delete, so the process is not left working inside a folder that
			// no longer exists.
			Directory.SetCurrentDirectory(_oldDirectory);
			Directory.Delete(_dir, true);
		}

		/// <summary>
		/// Creates any missing parent folders and returns the full path, which callers can pass
		/// straight to a reader.
		/// </summary>
		private string Write(string path, string xml)
		{
			string full = Path.Combine(_dir, path);
			Directory.CreateDirectory(Path.GetDirectoryName(full));
			File.WriteAllText(full, xml);
			return full;
		}

		/// <summary>
		/// Writes the files under Content/Game and loads them as the game does at start.
		/// </summary>
		private void ReadGameData(params string[] pathsAndXml)
		{
			// The arguments alternate path and XML, for example "Obstacles/A.xml" followed by its
			// text, so the count must be even.
			for (int i = 0; i < pathsAndXml.Length; i += 2)
				Write(Path.Combine("Content", "Game", pathsAndXml[i]), pathsAndXml[i + 1]);
			// Set after the files are written so that the loader's relative Content path resolves
			// to this test's folder.
			Directory.SetCurrentDirectory(_dir);
			GameDataManager.ReadGameData();
		}

		[Fact]
		public void InheritingEntriesTakeTheirParentsValuesExceptNoInheritOnes()
		{
			// CrackedPillar overrides only Tallness (30) and keeps Pillar's CollisionDamage of 5
			// and its graphic. Stump, in a second file, inherits that 30 through CrackedPillar and
			// replaces the damage with 9.
			ReadGameData(
				"Obstacles/A.xml", @"<Obstacles>
  <Obstacle Name=""Pillar"" Tallness=""80"" CollisionDamage=""5"" DisplayInEditor=""false""><Thing Graphic=""PillarArt""/></Obstacle>
  <Obstacle Name=""CrackedPillar"" InheritFrom=""Pillar"" Tallness=""30""/>
</Obstacles>",
				"Obstacles/B.xml", @"<Obstacles><Obstacle Name=""Stump"" InheritFrom=""CrackedPillar"" CollisionDamage=""9""/></Obstacles>",
				"DamageFields/C.xml", @"<DamageFields>
  <DamageField Name=""Tar""><Effect Name=""Stick"" Type=""SLOW"" Active=""false""/></DamageField>
  <DamageField Name=""HotTar"" InheritFrom=""Tar""/>
</DamageFields>");

			ObstacleData pillar = GameDataManager.getObstacleData("Pillar");
			ObstacleData cracked = GameDataManager.getObstacleData("CrackedPillar");
			Assert.Equal(30f, cracked.Tallness);
			Assert.Equal(5f, cracked.CollisionDamage);
			Assert.Equal("PillarArt", cracked.ThingData.Graphic);
			// The child gets its own ThingData object rather than a shared reference, so editing
			// it leaves the parent's untouched.
			Assert.NotSame(pillar.ThingData, cracked.ThingData);
			// DisplayInEditor is NoInherit: the child keeps its own (default) value.
			Assert.False(pillar.DisplayInEditor);
			Assert.True(cracked.DisplayInEditor);

			// A later file inherits from what earlier files loaded; the entry keeps its own file.
			ObstacleData stump = GameDataManager.getObstacleData("Stump");
			Assert.Equal(30f, stump.Tallness);
			Assert.Equal(9f, stump.CollisionDamage);
			// Organization is the name of the file the entry came from, without its extension.
			Assert.Equal("B", stump.Organization);
			Assert.Equal("A", cracked.Organization);

			// An inherited effect is the child's own: switching it on leaves the parent's off.
			var tar = (DamageFieldData)GameDataManager.Get(GameDataType.DamageField, "Tar");
			var hotTar = (DamageFieldData)GameDataManager.Get(GameDataType.DamageField, "HotTar");
			hotTar.activateEffect("Stick");
			Assert.True(hotTar.m_effects[0].Active);
			Assert.False(tar.m_effects[0].Active);

			// Written outside Content/Game and read on its own, so it never joins the loaded data;
			// the missing parent "Nobody" throws.
			string orphan = Write("Orphan.xml", @"<Obstacles><Obstacle Name=""Orphan"" InheritFrom=""Nobody""/></Obstacles>");
			Assert.Throws<ArgumentException>(() => ObstacleData.ReadXml(orphan));
		}

		[Fact]
		public void MapSavedAndLoadedBackKeepsItsThingsAndGroups()
		{
			var map = new MapData { Name = "Arena", Size = new Point(3000, 2000), Brightness = 0.75f };
			map.TerrainLayerData.Add(new TerrainLayerData("Ground") { Contrast = 1.5f });
			map.ThingGroups.Add(new MapThingGroup("Units") { ParentGroup = "Level", DrawWithParent = true });
			map.ThingGroups.Add(new MapThingGroup("Level") { ChildGroups = { "Units" }, Visible = false });
			var things = new List<MapThing>
			{
				new MapThing { Id = 1, Name = "_PlayerUnit", DataType = GameData.Type.UNIT, Location = new Vector2(100, 200), GroupNames = { "Units" } },
				new MapThing { Id = 2, Name = "Rock", DataType = GameData.Type.OBSTACLE, Location = new Vector2(-5, 7.5f), Angle = 45, Scale = 2, GroupNames = { "Units", "Props" } },
			};
			// SaveThingText writes beside the map file with the extension swapped, so
			// Arena.map_text gets Arena.thing_text.
			string file = Path.Combine(_dir, "Arena.map_text");
			map.SaveMapText(MapData.Serializer, file);
			map.SaveThingText(MapData.Serializer, things, file);
			Assert.True(File.Exists(Path.Combine(_dir, "Arena.thing_text")));

			MapData loaded = MapData.LoadMapData(MapData.Serializer, file);
			// Things are loaded separately and added afterwards; AddThings files each thing into
			// every group it names.
			loaded.AddThings(MapData.LoadMapThings(MapData.Serializer, Path.ChangeExtension(file, MapData.ThingExtension)));

			Assert.Equal("Arena", loaded.Name);
			Assert.Equal(new Point(3000, 2000), loaded.Size);
			Assert.Equal(0.75f, loaded.Brightness);
			Assert.Equal(1.5f, loaded.TerrainLayerData.Single().Contrast);
			var rock = loaded.getMapThing(2);
			Assert.Equal(GameData.Type.OBSTACLE, rock.DataType);
			Assert.Equal(new Vector2(-5, 7.5f), rock.Location);
			Assert.Equal(45f, rock.Angle);
			Assert.Equal(2f, rock.Scale);
			Assert.Equal(new[] { 1, 2 }, loaded.getAllThings().Select(t => t.Id));

			// Saved groups keep their links; a group only a thing names is made when it is added.
			Assert.Equal(new[] { "Units", "Level", "Props" }, loaded.ThingGroups.Select(g => g.Name));
			// The two saved groups keep their order, and Props, which only Rock names, is appended
			// third.
			var units = loaded.ThingGroups[0];
			Assert.Equal("Level", units.ParentGroup);
			Assert.True(units.DrawWithParent);
			Assert.Equal(new[] { "Units" }, loaded.ThingGroups[1].ChildGroups);
			Assert.False(loaded.ThingGroups[1].Visible);
			// Units holds both ids because Rock names Units as well as Props.
			Assert.Equal(new[] { 1, 2 }, units.Things.Keys.OrderBy(k => k));
			Assert.Equal(new[] { 2 }, loaded.ThingGroups[2].Things.Keys);

			// A thing added again under the same id replaces the old one, in its groups too.
			loaded.AddThings(new[] { new MapThing { Id = 2, Name = "Crate", GroupNames = { "Level" } } });
			// The new id 2 names only Level. It therefore leaves Units and Props, and Props stays
			// in the list as an empty group.
			Assert.Equal("Crate", loaded.getMapThing(2).Name);
			Assert.Equal(2, loaded.getAllThings().Count);
			Assert.Equal(new[] { 1 }, units.Things.Keys);
			Assert.Empty(loaded.ThingGroups[2].Things);
			Assert.Equal(new[] { 2 }, loaded.ThingGroups[1].Things.Keys);
		}
	}
}
