/*
 * Steps the scenes from intro to title to game and checks how a run is set up and carried on:
 * start chunks built from level files, the cage cut scene, the hold that swells a wall and jumps
 * the hero off it, and chunks switched on and off as he falls. It also covers themes changing up
 * to the ending and back, transitions between scenes, level export in save mode, and the beard.
 * After a scene load GameController.instance is a new object, so tests fetch it again, and
 * framesToLoad counts the frames until that change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;
using Xunit;

public class StartTests
{
	/// <summary>
	/// The press and the release each get their own step.
	/// </summary>
	static void tap()
	{
		Host.Down();
		Host.Step();
		Host.Up();
		Host.Step();
	}

	[Fact]
	public void introStartsTheServicesAndFadesToTheTitleScreen()
	{
		Play.start("intro");
		Assert.True(Play.until(() => Engine.scene == "TitleScreen", 3));
		// The services start once, the title scene loads once and one SoundManager exists.
		Assert.Equal(1, Play.count("GameCenterSingleton.Initialize called"));
		Assert.Equal(1, Play.count("[scene] TitleScreen"));
		Assert.Single(UnityEngine.Object.FindObjectsOfType<SoundManager>());
	}

	[Fact]
	public void gameBuildsItsFirstChunksFromTheLevelFiles()
	{
		Play.start();
		GameController g = GameController.instance;
		Chunk start = g.chunks[0];
		Assert.Equal("ch_start", start.template.fileName);
		// The first three chunks are active and the fourth is not.
		Assert.Equal(new[] { true, true, true, false }, g.chunks.ConvertAll(c => c.gameObject.activeSelf));
		// Level files list outlines counter-clockwise; the shapes get them clockwise.
		Assert.Equal(start.template.shapes.Count, start.shapes.Count);
		List<Vector2> outline = new List<Vector2>(start.template.shapes[0].vertices);
		outline.Reverse();
		// A listed outline A, B, C must come out as C, B, A.
		Assert.Equal(outline, start.shapes[0].deflatedVertices);
		Vector2 spawn = start.template.items.Find(i => i.type == "character").pos;
		// The hero starts at the character item's place, its y offset by the chunk's y, with the
		// cage on him.
		Assert.Equal(new Vector3(spawn.x, start.chunkYPos + spawn.y, 0f), g.character.transform.position);
		Assert.Equal(g.character.transform.position, g.cage.transform.position);

		// In test mode the first chunk is the "test" template.
		Play.start(testMode: true);
		Assert.Equal("test", GameController.instance.chunks[0].template.fileName);
	}

	[Fact]
	public void restartPlaysTheCutSceneThenHoldingBreaksTheCage()
	{
		Play.start();
		Host.Step();
		// Loading the scene again plays the cut scene.
		Engine.LoadScene("game");
		GameController g = GameController.instance;
		Rigidbody2D cage = g.cage.GetComponent<Rigidbody2D>();
		Rigidbody2D hero = g.character.GetComponent<Rigidbody2D>();
		Host.Run(10);
		tap();
		// Too early: the cut scene goes on and the tap does not hold.
		Assert.True(g.cutScene != null && !g.holding);
		// The camera sits at x 43 while the cut scene runs.
		Assert.Equal(43f, Camera.main.transform.position.x);
		Host.Run(5);
		tap();
		// Five steps later a tap ends it and the camera returns to x 0.
		Assert.True(g.cutScene == null);
		Assert.Equal(0f, Camera.main.transform.position.x);
		// The cage swings out and back, the hero in it.
		Assert.True(cage.transform.position.x > 0.5f);
		Assert.True(Play.until(() => cage.transform.position.x < 0f, 100));

		Host.Down();
		Assert.True(Play.until(() => !hero.isKinematic, 20));
		// When the hero is freed, the start wall's inflate timer reads 11 and the cage's collider
		// is off.
		Assert.Equal(11, g.chunks[0].shapes[0].inflateTimer);
		Assert.False(g.cage.GetComponent<BoxCollider2D>().enabled);
		// Thrown up at 6, less one step of gravity.
		Assert.Equal(0f, hero.velocity.x);
		Assert.InRange(hero.velocity.y, 4.5f, 6f);
	}

	[Fact]
	public void holdingSwellsTheWallAndTheHeroJumpsOffItOncePerHold()
	{
		GameController g = Play.dropped();
		Character h = g.character;
		Rigidbody2D body = h.GetComponent<Rigidbody2D>();
		// Up to 200 steps for the hero to touch a wall, which is still at its rest outline.
		Assert.True(Play.until(() => h.shape != null && h.lastCollidingTimer == 0, 200));
		Shape s = h.shape;
		Assert.Equal(s.deflatedVertices, s.vertices2D);
		Vector2 normal = Vector2.zero, closest = Vector2.zero;
		int segment = 0;
		// Only the outward normal at the hero's point is used; the returned distance is dropped.
		s.minimumDistanceToAnEdge(h.transform.position - s.transform.position, ref normal, ref segment, ref closest);

		Vector2 before = body.velocity;
		Host.Down();
		Host.Step();
		// A quarter of the speed kept, 32 added along the wall's outward normal.
		Assert.False(g.canJumpAgain);
		// Within 1: from (4, -12) with normal (1, 0) the new velocity is about (1, -3) + (32, 0) =
		// (33, -3).
		Assert.True((body.velocity - before * 0.25f - normal * 32f).magnitude < 1f);
		Host.Run(6);
		// The wall swells: each vertex part way from its rest place to its swollen one.
		Assert.NotEqual(s.deflatedVertices, s.vertices2D);
		for (int i = 0; i < s.vertices2D.Count; i++)
		{
			Vector2 way = s.inflatedVertices[i] - s.deflatedVertices[i], moved = s.vertices2D[i] - s.deflatedVertices[i];
			// && binds before ||, so a vertex either sits at its swollen place or has moved part
			// way toward it in the same direction.
			Assert.True(way == moved || Shape.dotProd(moved, way) > 0f && moved.magnitude < way.magnitude);
		}
		// Still holding: another contact does not jump again.
		Play.touch(h.gameObject, s.pushCollider.gameObject, "OnCollisionStay2D");
		// A speed cap of 20.6 would not hold if this contact added another 32.
		Assert.True(body.velocity.magnitude <= 20.6f);

		Host.Up();
		Host.Step();
		// Release restores the jump, and twelve steps later the wall is back at rest.
		Assert.True(g.canJumpAgain);
		Host.Run(12);
		Assert.Equal(s.deflatedVertices, s.vertices2D);
	}

	[Fact]
	public void fallingSwitchesChunksOnAndOffAndTheCameraFollows()
	{
		GameController g = Play.dropped();
		Character h = g.character;
		Transform cam = Camera.main.transform;
		// The cage's break shakes the camera.
		Assert.NotEqual(0f, cam.position.x);
		// He falls through to chunk 4 within 800 steps without dying.
		Assert.True(Play.until(() => g.currentChunk == 4, 800));
		Assert.Equal(0, h.deadTimer);
		Assert.True(g.chunks.Count > 5);
		// Around chunk 4, chunk 2 is off while 3 and 5 are on.
		Assert.False(g.chunks[2].gameObject.activeSelf);
		Assert.True(g.chunks[3].gameObject.activeSelf && g.chunks[5].gameObject.activeSelf);
		for (int i = 1; i < g.chunks.Count; i++)
		{
			// Each chunk sits below the one before by that one's top: after a chunk at y -40 with
			// top 30, the next is at -70.
			Assert.Equal(g.chunks[i - 1].chunkYPos - g.chunks[i - 1].top, g.chunks[i].chunkYPos, 3);
		}
		float y = h.transform.position.y;
		Host.Step();
		// The camera takes x 0, 10 below the hero's y read before the step, and z -10.
		Assert.Equal(new Vector3(0f, y - 10f, -10f), cam.position);
	}

	[Fact]
	public void nextChunkKeepsToTheDifficultyWindowAndEndsTheThemeOnItsScore()
	{
		GameController g = Play.dropped(24);
		// Flies until the builder moves on to theme 1.
		Play.fly(g, () => g.buildingTheme == 1, 2000);
		int end = g.chunks.FindIndex(c => c.template.topJunction >= ChunkTemplate.JUNCTION.END_THEME_MIDDLE);
		// The chunk just before the theme's end is the one scored chunkscores[0]; the one after it
		// is ch_t2_ML_start, unflipped.
		Assert.Equal(end - 1, g.chunks.FindIndex(c => c.chunkScore == g.chunkscores[0]));
		Assert.Equal("ch_t2_ML_start", g.chunks[end + 1].template.fileName);
		Assert.False(g.chunks[end + 1].flipped);
		foreach (Chunk c in g.chunks.GetRange(1, end - 1).FindAll(x => !x.template.isJunction))
		{
			// Each non-junction chunk in between is within -0.9 to 2.19 of its target difficulty.
			Assert.InRange(c.debugTargetDifficulty - c.debugDifficulty, -0.9f, 2.19f);
		}
		// Hidden spikes come first in their tutorial chunk.
		Assert.Equal("ch_RL_5", g.chunks.Find(c => c.template.hasHiddenSpikes).template.fileName);
	}

	[Fact]
	public void funnelsChangeTheThemeAndTheFirstLoopEndsInTheEndingAndBack()
	{
		Play.start();
		GlobalSettings gs = GlobalSettings.getSharedInstance();
		gs.setLevelAvailable(2);
		gs.setLevelUnlocked(2);
		// Two taps left and one on select, three steps apart, start the level-2 run.
		foreach (string button in new[] { "levelLeft", "levelLeft", "levelSelect" })
		{
			Host.Run(3);
			Host.Tap(button);
		}
		Assert.True(Play.until(() => GameController.instance.theme == 2, 200));
		GameController g = GameController.instance;
		Host.Down();
		Assert.True(Play.until(() => !g.character.GetComponent<Rigidbody2D>().isKinematic, 60));
		Host.Up();
		// With the build score set to chunkscores[2], flying reaches theme 3 within 600 steps,
		// opens level 3 and reports the achievement once.
		g.chunkBuildScoreInLevel = g.chunkscores[2];
		Play.fly(g, () => g.theme == 3, 600);
		Assert.True(gs.getLevelAvailable(3));
		Assert.Equal(1, Play.count("reportAchievement(ACHIEVEMENT_ID_PRISON_VAULT)"));
		Assert.Equal(0, g.totalLoops);

		g.chunkBuildScoreInLevel = g.chunkscores[3];
		Play.fly(g, () => Engine.scene == "ending", 900);
		// The ending hands back to the game at its step 800.
		int from = Engine.frame;
		Assert.True(Play.until(() => Engine.scene == "game", 810));
		// The ending takes exactly 800 frames.
		Assert.Equal(800, Engine.frame - from);
		g = GameController.instance;
		Assert.True(g.score > 0);
		// The run resumes with the score kept from the ending, a ch_e_M_1 first chunk, no cage,
		// the hero free and the loop counted.
		Assert.Equal(gs.scoreAtEnding, g.score);
		Assert.Equal("ch_e_M_1", g.chunks[0].template.fileName);
		Assert.False(g.cage.gameObject.activeSelf);
		Assert.False(g.character.GetComponent<Rigidbody2D>().isKinematic);
		Assert.Equal(1, g.totalLoops);
	}

	static int framesToLoad()
	{
		GameController g = GameController.instance;
		int from = Engine.frame;
		// Fails if no new controller appears within 200 frames; otherwise returns how many frames
		// the load took.
		Assert.True(Play.until(() => GameController.instance != g, 200));
		return Engine.frame - from;
	}

	[Fact]
	public void transitionsLoadByTilesByFadingOrAtOnceAndHideAfterwards()
	{
		GameController g = Play.dropped();
		Transition t = Transition.instance;
		// Up to 80 steps for the main menu and the transition to hide after the drop.
		Assert.True(Play.until(() => !g.mainMenu.gameObject.activeSelf && !t.gameObject.activeSelf, 80));
		SpriteRenderer loading = t.loadingAnim.GetComponent<SpriteRenderer>();
		Host.Tap("cog");
		Host.Run(2);
		// Pausing then restarting loads the scene through the tile transition.
		Host.Tap("pauseRestart");
		Host.Run(2);
		// The tile is fetched before the load, while the transition's tiles exist.
		SpriteRenderer last = GameObject.Find("tile 152").GetComponent<SpriteRenderer>();
		// The tile load takes 60 to 80 frames.
		Assert.InRange(framesToLoad(), 60, 80);
		// Loaded once the wave's last tile shows its last sprite; the game skips the way out.
		Assert.True(loading.enabled && last.sprite == t.sprites[11]);
		Host.Step();
		// The next step hides the transition and its indicator.
		Assert.False(t.gameObject.activeSelf || loading.enabled);

		t.fadeIn("game", Transition.TYPE.FADING);
		// A fade takes exactly 120 frames and ends fully opaque; with no transition the load takes
		// 1.
		Assert.Equal(120, framesToLoad());
		Assert.Equal(1f, t.overlay.GetComponent<SpriteRenderer>().color.a);
		Host.Step();
		t.fadeIn("game", Transition.TYPE.NONE);
		Assert.Equal(1, framesToLoad());

		// From the title screen the way out is played: the indicator goes, then the overlay.
		Host.Step();
		GlobalSettings.getSharedInstance().firstGameFromTitleScreen = true;
		t.fadeIn("game", Transition.TYPE.TILES);
		framesToLoad();
		Assert.True(loading.enabled);
		Host.Run(10);
		// Ten steps in, the indicator is gone while the transition still shows; it hides within 80
		// more.
		Assert.True(t.gameObject.activeSelf && !loading.enabled);
		Assert.True(Play.until(() => !t.gameObject.activeSelf, 80));
	}

	[Fact]
	public void saveModeExportsEveryTemplateThatLoadsBackAsTheSameOutline()
	{
		string old = Directory.GetCurrentDirectory();
		// A fresh temp folder with Assets/Resources/levels becomes the working directory so any
		// export lands there; finally restores the old directory and deletes the folder.
		string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
		string levels = Path.Combine(dir, "Assets", "Resources", "levels");
		Directory.CreateDirectory(levels);
		Directory.SetCurrentDirectory(dir);
		try
		{
			Play.start(saveMode: true);
			Host.Step();
			// Save mode off the editor writes no files.
			Assert.Empty(Directory.GetFiles(levels));

			Play.start(platform: RuntimePlatform.WindowsEditor, saveMode: true);
			Host.Step();
			GameController g = GameController.instance;
			HashSet<string> names = new HashSet<string>(g.chunks.ConvertAll(c => Path.Combine(levels, c.template.fileName + "_p.xml")));
			Assert.True(names.Count > 80);
			// In the editor each chunk's template is written as its name plus "_p.xml": more than
			// 80 files and nothing else.
			Assert.Equal(names, new HashSet<string>(Directory.GetFiles(levels)));

			Chunk original = g.chunks.Find(c => c.template.fileName == "ch_LM_1");
			XmlDocument saved = new XmlDocument();
			saved.Load(Path.Combine(levels, "ch_LM_1_p.xml"));
			foreach (XmlElement shape in saved.GetElementsByTagName("shape"))
			{
				XmlNodeList vertices = shape.GetElementsByTagName("vertex");
				foreach (XmlElement contour in shape.GetElementsByTagName("contour"))
				{
					XmlElement vertex = (XmlElement)vertices[int.Parse(contour.GetAttribute("index"))];
					// Each contour point's x,y text must match the vertex at its index.
					Assert.Equal(vertex.GetAttribute("x") + "," + vertex.GetAttribute("y"), contour.GetAttribute("x") + "," + contour.GetAttribute("y"));
				}
			}
			// The saved copy loads back triangulated and builds shapes with the same indexes and
			// contours as the original.
			ChunkTemplate t = ChunkTemplate.create("ch_LM_1_p", ChunkTemplate.JUNCTION.LEFT, ChunkTemplate.JUNCTION.MIDDLE, -1, false, 1);
			Assert.NotNull(t.shapes[0].triangleIndexes);
			Chunk copy = Chunk.create(t, 0f, false, true);
			Assert.Equal(original.shapes.Count, copy.shapes.Count);
			for (int i = 0; i < copy.shapes.Count; i++)
			{
				Assert.Equal(original.shapes[i].indexes, copy.shapes[i].indexes);
				Assert.Equal(original.shapes[i].contourIndexes, copy.shapes[i].contourIndexes);
				Assert.Equal(original.shapes[i].contours, copy.shapes[i].contours);
			}
		}
		finally
		{
			Directory.SetCurrentDirectory(old);
			Directory.Delete(dir, true);
		}
	}

	[Fact]
	public void theBeardFollowsTheHeroAndHangsBelowHim()
	{
		Character h = Play.dropped().character;
		Host.Key(KeyCode.K);
		Host.Step();
		h.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
		h.transform.position += new Vector3(3f, -6f, 0f);
		Host.Run(40);
		// After 40 steps the beard sits on the hero, at a z one less.
		Assert.Equal(h.transform.position + new Vector3(0f, 0f, -1f), h.beard.transform.position);
		Vector2 top = h.beardAttachMiddle.transform.position;
		Vector2 first = h.beard.nodes[0].transform.position;
		Vector2 second = h.beard.nodes[1].transform.position;
		// Its first node hangs below the attach point and the second below the first.
		Assert.True(first.y < top.y && second.y < first.y);
	}
}
