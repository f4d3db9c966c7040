// The game's own small types through their callers: CSVReader reading a sheet with quoted cells
// (DB's credits loader), and a GIS line whose DIRECTION is parsed from text ("cpart ... dir$LEFT").
using System;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// Points Application.dataPath at a fresh temp folder, so the resource files a test writes there
/// are the ones the game's loaders read. The engine is reset before and after each test, and the
/// PT2 statics the particle test sets are cleared again. One test feeds a credits CSV to DB's
/// loader and compares the formatted text. The other builds a minimal level builder by hand, runs a
/// cpart instruction, and checks which way the spawned cloud moves.
/// </summary>
[Collection("Engine")]
public class TypesTests : IDisposable {
	readonly string _data_path;
	/// <summary>
	/// Kept so Dispose can restore the shared data path for later tests in the Engine collection.
	/// </summary>
	readonly string _old_data_path;

	public TypesTests() {
		Engine.Reset();
		_old_data_path = Application.dataPath;
		_data_path = Path.Combine(Path.GetTempPath(), "types_tests_" + Guid.NewGuid().ToString("N"));
		Application.dataPath = _data_path;
	}

	public void Dispose() {
		Engine.Reset();
		// These three are set by the cloud test; clearing them keeps the objects from reaching
		// later tests.
		PT2.p_g = null;
		PT2.light_eng = null;
		PT2.sprite_lib = null;
		Application.dataPath = _old_data_path;
		if (Directory.Exists(_data_path)) Directory.Delete(_data_path, true);
	}

	void WriteResource(string path, string text) {
		// A resource name becomes Resources/<name>.csv under the temp data path.
		string file = Path.Combine(_data_path, "Resources", path + ".csv");
		Directory.CreateDirectory(Path.GetDirectoryName(file));
		File.WriteAllText(file, text);
	}

	[Fact]
	public void CreditsSheetKeepsCommasQuotesAndLineBreaksInsideQuotedCells() {
		// The third row's cells hold a comma, doubled quotes and a bare newline inside quotes,
		// while rows themselves end in CRLF.
		WriteResource("Data/Phoenotopia 2 - Spread Sheets - Intro Credits File",
			"Category,Name,Reason\r\n" +
			"Art,,\r\n" +
			",\"Doe, Jane\",\"for \"\"Gale\"\",\nand more\"\r\n" +
			",,\r\n");

		string credits = DB._LoadCreditsFile();

		// Traced output: the category row gives the italic coloured "Art", the name row gives its
		// reason line before the name line, and the all-empty row gives a blank line.
		Assert.Equal(
			"<i><#7bb4c8>Art</color></i>\n" +
			"<size=-1.5><#253058>for \"Gale\",\nand more</color></size>\n" +
			"<size=+1.25>Doe, Jane</size>\n" +
			"\n",
			credits);
	}

	[Fact]
	public void AGisCloudLineParsesItsDirectionAndDriftsThatWay() {
		// A level builder holding the particle generator, its particle prefab, the sprite tables
		// and the light materials the particles use.
		Resources.RegisterPrefab("Test/CustomParticle", () => {
			GameObject p = new GameObject("CustomParticle");
			p.AddComponent<Rigidbody2D>();
			p.AddComponent<BoxCollider2D>();
			GameObject gfx = new GameObject("gfx");
			gfx.transform.parent = p.transform;
			gfx.AddComponent<SpriteRenderer>();
			gfx.AddComponent<Animator>();
			p.AddComponent<CustomParticleLogic>();
			return p;
		});
		GameObject builder = new GameObject("LevelBuilder");
		// The builder stays inactive until the generator's prefab and the light engine are
		// attached, then it is activated.
		builder.SetActive(false);
		ParticleGenerator generator = builder.AddComponent<ParticleGenerator>();
		generator.custom_particle_prefab = Resources.Load<GameObject>("Test/CustomParticle").GetComponent<CustomParticleLogic>();
		PT2.light_eng = builder.AddComponent<LightEngine>();
		builder.SetActive(true);
		PT2.p_g = generator;
		PT2.sprite_lib = new GameObject("SpriteLoader").AddComponent<SpriteLib>();

		// The cloud starts at the origin, with intensity -1, a deviation of 1 on x and y, and
		// direction LEFT.
		PT2.GIS_ProcessInstructions("cpart,P1_CLOUD,pos$vec3(0/0/0),intensity$-1,deviation$vec3(1/1/0),dir$LEFT");
		Engine.Run(20);

		var clouds = generator.custom_particle_prefab.GetSpawned();
		Assert.Single(clouds);
		// Exactly one cloud spawns, and after 20 frames an x below -0.1 shows it drifted left from
		// 0.
		Assert.True(clouds[0].transform.position.x < -0.1f);
	}
}
