/*
 * Plays the game scene frame by frame and asserts how a run behaves: scoring and the saved best,
 * spikes, mines, bouncing spikes, spike balls, crushers, pots, chests, the gate, chains, labels
 * and the scrolling background. Each test starts a run with Play.start or Play.dropped and may add
 * a level chunk with build. It then places the hero with put or collides an item with him through
 * touch, and advances with Host.Step or Host.Run while Host.Down and Host.Up press and release the
 * hold. The g, hero, dead, touch, put and build helpers read GameController.instance, so they need
 * a started scene.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// A run's scoring, hazards, breakables, gate, chains and HUD, from the host's game scene. Items a
/// seed's run does not bring are built from their level file with the game's Chunk.create.
/// </summary>
public class RunTests
{
	/// <summary>
	/// Expression-bodied, so each use rereads GameController.instance; after Host.Start("game")
	/// reloads the scene, g and hero name the new controller and hero, not the ones from before the
	/// load.
	/// </summary>
	static GameController g => GameController.instance;
	static Character hero => GameController.instance.character;

	/// <summary>
	/// Returns the active objects of type T; where several match, indexing [0] takes whichever
	/// comes first, so tests that do so depend on the scene holding one relevant item.
	/// </summary>
	static T[] all<T>() where T : Object => Object.FindObjectsOfType<T>();

	static void touch(Component item)
	{
		Play.touch(item.gameObject, hero.gameObject);
	}

	static bool near(Component a, Component b, float d = 1f)
	{
		// The cast to Vector2 drops z, so depth does not count: items at (0, 0, 5) and (0.5, 0, 0)
		// are 0.5 apart and near under the default limit of 1.
		return ((Vector2)(a.transform.position - b.transform.position)).magnitude < d;
	}

	/// <summary>
	/// Death is read from the timer alone; the spike test below sees it at 1 on the step the hero
	/// dies.
	/// </summary>
	static bool dead => hero.deadTimer > 0;

	/// <summary>Builds the level file's hard variant under the run's chunks as the game does; its items start.</summary>
	static Chunk build(string name)
	{
		// Searches the middle and side templates of every set; First throws
		// InvalidOperationException when no template has that file name, failing the test at once.
		ChunkTemplate t = g.chunkTemplates.SelectMany(s => s.chunkTemplatesMiddle.Concat(s.chunkTemplatesSide)).First(c => c.fileName == name);
		Chunk ch = Chunk.create(t, g.currentChunkPos, false, true, true);
		// The chunk joins g.chunks so that it can become g.chunks[g.currentChunk] once the hero
		// reaches it, which several tests wait for.
		g.chunks.Add(ch);
		Host.Step();
		return ch;
	}

	static void put(Vector3 p, Vector2 v = default)
	{
		// Position and velocity are overwritten directly; with v left at its default, put also
		// stops the hero.
		hero.transform.position = p;
		hero.GetComponent<Rigidbody2D>().velocity = v;
	}

	[Fact]
	public void crossingAScoreChainBanksItsPlateOnce()
	{
		Play.dropped();
		Assert.True(Play.until(() => g.score == 1));
		Assert.Equal("1", g.scoreText.getStringValue());
		Assert.True(Play.playing("score") > 0);
		Host.Step();
		// The score label pops above 1.2 scale one step after the point and is back to exactly 1
		// ten steps later.
		Assert.True(g.scoreText.transform.localScale.x > 1.2f);
		Host.Run(10);
		Assert.Equal(1f, g.scoreText.transform.localScale.x);
		// The plate for the first point is found before the second one so the hero can be sent
		// back through it.
		ScorePlate first = all<ScorePlate>().First(p => p.score == 1);
		Assert.True(Play.until(() => g.score == 2));
		// Dropping the hero through the first plate again at 20 downward must leave the score at
		// 2: a plate pays on its first crossing only.
		put(first.transform.position, new Vector2(0f, -20f));
		Host.Run(3);
		Assert.Equal(2, g.score);
	}

	[Fact]
	public void theBestScoreIsSavedWhenTheContinuePopupOpensAndTheBadgeShowsOnlyPastIt()
	{
		Play.dropped();
		Assert.True(Play.until(() => g.score == 2));
		// The in-game best badge shows within 12 steps of the second point.
		Assert.True(Play.until(() => g.bestInGame.activeSelf, 12));
		// Up to 2000 steps for the hero to die and the continue popup to open; the score then is
		// the one saved as best.
		Assert.True(Play.until(() => g.continuePopup.gameObject.activeSelf, 2000));
		int best = g.score;
		// The best is already written when the popup opens.
		Assert.Equal(best, GlobalSettings.getSharedInstance().bestScore);
		Assert.Equal(best.ToString(), g.bestText.getStringValue());
		// Reloading the scene keeps the saved best.
		Host.Start("game");
		Assert.Equal(best, GlobalSettings.getSharedInstance().bestScore);
		Host.Down();
		// Holding until the hero's body stops being kinematic starts the new run.
		Assert.True(Play.until(() => !hero.GetComponent<Rigidbody2D>().isKinematic, 60));
		Host.Up();
		Assert.True(Play.until(() => g.score == 2));
		// Reaching 2 again only equals the best, so the badge stays hidden twelve steps later.
		Host.Run(12);
		Assert.False(g.bestInGame.activeSelf);
	}

	[Fact]
	public void aSpikeKillsAndTheContinuePopupOpensAtDeathStep80()
	{
		Play.dropped();
		Assert.True(Play.until(() => dead, 2000));
		// A single count of the spike clone's name ties the death to one spike.
		Assert.Equal(1, Play.count("- spike(Clone)"));
		Assert.Equal(1, hero.deadTimer);
		Host.Step();
		Assert.True(g.darkOverlay.activeSelf);
		// After the extra step and this second die() call the timer reads 2.
		hero.die();
		Assert.Equal(2, hero.deadTimer);
		// The popup is still hidden at timer 79 and opens on the next step, the 80th of the death.
		Assert.True(Play.until(() => hero.deadTimer == 79, 100));
		Assert.False(g.continuePopup.gameObject.activeSelf);
		Host.Step();
		Assert.True(g.continuePopup.gameObject.activeSelf);
		g.success("");
		// After g.success(""), contact with a spike no longer kills.
		touch(all<Spike>()[0]);
		Assert.False(dead);
	}

	[Fact]
	public void aSpikeOnAWallFollowsItsEdgeAsTheWallSwells()
	{
		Play.dropped();
		Chunk ch = build("ch_MM_6");
		Spike s = all<Spike>().First(x => x.chunk == ch);
		// Distance from the spike to the nearest edge of its wall, in the wall's local space
		// because the wall's position is subtracted; the normal, segment and closest point outputs
		// are not read.
		System.Func<float> gap = () =>
		{
			Vector2 normal = Vector2.zero, closest = Vector2.zero;
			int segment = 0;
			return s.shape.minimumDistanceToAnEdge(s.transform.position - s.shape.transform.position, ref normal, ref segment, ref closest);
		};
		Vector3 rest = s.transform.position;
		float restGap = gap();
		Host.Down();
		Host.Run(12);
		// While held the spike moves more than 1 from rest, yet its gap to the edge is unchanged
		// to one decimal place, so it rides the swelling edge.
		Assert.True((s.transform.position - rest).magnitude > 1f);
		Assert.Equal(restGap, gap(), 1);
		Host.Up();
		Host.Run(12);
		// Twelve steps after release it is back within 0.01 of rest.
		Assert.True((s.transform.position - rest).magnitude < 0.01f);
	}

	[Fact]
	public void holdingAgainstASideWallsInnerEdgeJumpsOffIt()
	{
		Play.dropped();
		Chunk ch = build("ch_MM_12");
		// The right wall's inner edge, x 12.1, whose ends are the wall's only vertices that move.
		Vector3 edge = ch.transform.position + new Vector3(11.4f, -20f);
		put(edge);
		// The hero is kept at the edge until the game counts ch as the current chunk, before the
		// jump is tried.
		Assert.True(Play.until(() => g.chunks[g.currentChunk] == ch, 5));
		// Pressing right into the right wall at 5, the hold must throw him left faster than 20
		// within three steps.
		put(edge, new Vector2(5f, 0f));
		Host.Down();
		Assert.True(Play.until(() => hero.GetComponent<Rigidbody2D>().velocity.x < -20f, 3));
		// No error lines may be counted along the way.
		Assert.Equal(0, Play.count("[error]"));
	}

	[Fact]
	public void aChainHungOnTheCeilingFollowsItAsItSwells()
	{
		Play.start();
		// A chain with GAP 0 that hangs from an item; the 20 steps let it settle before the
		// anchor's height is taken.
		LinkedChain c = all<LinkedChain>().First(x => x.getAttachedItem() != null && x.GAP == 0);
		Transform anchor = c.getAttachedItem().transform;
		Host.Run(20);
		float y = anchor.position.y;
		Host.Down();
		Host.Run(12);
		// The anchor drops 2 with the swollen ceiling, to one decimal place, and the first link
		// follows it below y - 1.5.
		Assert.Equal(y - 2f, anchor.position.y, 1);
		Assert.True(c.sections_go[0].transform.position.y < y - 1.5f);
	}

	[Fact]
	public void aHiddenSpikeKillsOnlyWhileItsWallSwells()
	{
		Play.dropped();
		build("ch_RL_5");
		HiddenSpike s = all<HiddenSpike>()[0];
		// At rest the hidden spike's collider is off; the hold turns it on within two steps, and
		// only then does touching it kill.
		Assert.False(s.GetComponent<BoxCollider2D>().enabled);
		Host.Down();
		Assert.True(Play.until(() => s.GetComponent<BoxCollider2D>().enabled, 2));
		touch(s);
		Assert.True(dead);
	}

	[Fact]
	public void appearingSpikesAreSolidOnlyWhileUp()
	{
		Play.dropped();
		build("ch_MM_11");
		// The spike with syncType 1 starts with its collider off and turns it on within 40 steps;
		// one step standing on it then kills.
		BoxCollider2D c = all<AppearingSpike>().First(s => s.syncType == 1).GetComponent<BoxCollider2D>();
		Assert.False(c.enabled);
		Assert.True(Play.until(() => c.enabled, 40));
		put(c.transform.position);
		Host.Step();
		Assert.True(dead);
	}

	[Fact]
	public void aMineKillsThreeStepsAfterContactUnlessAPotBrokeRightThere()
	{
		Play.dropped();
		build("ch_LL_1_2");
		Mine[] mines = all<Mine>();
		// The pot is the first one within 1 of any mine, and under is the mine next to it.
		Pot pot = all<Pot>().First(p => mines.Any(m => near(m, p)));
		Mine under = mines.First(m => near(m, pot));
		// Breaking the pot before touching its mine spares the hero: three steps later he lives
		// and one would-have-died line is counted.
		touch(pot);
		touch(under);
		Host.Run(3);
		Assert.False(dead);
		Assert.Equal(1, Play.count("would have died"));
		Host.Run(5);
		// A different mine, touched five steps later, leaves him alive after one step and dead
		// after the next.
		touch(mines.First(m => m != under));
		Host.Step();
		Assert.False(dead);
		Host.Step();
		Assert.True(dead);
	}

	[Fact]
	public void aBouncingSpikeLaunchesOnInflateStepsOneToThreeAndKills()
	{
		Play.dropped();
		Chunk ch = build("ch_LM_dont_do_nothin");
		Transform s = all<BouncingSpike>()[0].transform;
		float x = s.position.x;
		Host.Down();
		// By the built chunk's first wall's inflate step 2, the spike has been pushed right.
		Assert.True(Play.until(() => ch.shapes[0].inflateTimer == 2, 3));
		Assert.True(s.position.x > x);
		// From inflate step 20 the spike rests: ten more steps leave x unchanged.
		Assert.True(Play.until(() => ch.shapes[0].inflateTimer == 20, 30));
		x = s.position.x;
		Host.Run(10);
		Assert.Equal(x, s.position.x);
		// After a one-step release and a new hold, by inflate step 3 the spike has moved more than
		// 0.5 left of where it rested, and it kills on contact.
		Host.Up();
		Host.Step();
		Host.Down();
		Assert.True(Play.until(() => ch.shapes[0].inflateTimer == 3, 4));
		Assert.True(s.position.x < x - 0.5f);
		touch(s);
		Assert.True(dead);
	}

	[Fact]
	public void aSpikeBallKillsAndIsLaunchedByAWallOnInflateStepsOneToSix()
	{
		Play.dropped();
		Chunk ch = build("ch_MM_12");
		SpikeBallBall ball = all<SpikeBallBall>()[0];
		Rigidbody2D body = ball.GetComponent<Rigidbody2D>();
		// push is the push collider of a wall in the built chunk, while the inflate clock below is
		// read from the start chunk's first wall.
		GameObject push = all<PushCollider>().First(p => p.shape.chunk == ch).gameObject;
		Play.touch(ball.gameObject, push);
		// At rest the push collider leaves the ball still, and at inflate step 7 it still does.
		Assert.Equal(Vector2.zero, body.velocity);
		Host.Down();
		Assert.True(Play.until(() => g.chunks[0].shapes[0].inflateTimer == 7, 8));
		Play.touch(ball.gameObject, push);
		Assert.Equal(Vector2.zero, body.velocity);
		Host.Up();
		Host.Step();
		Host.Down();
		// After a one-step release and a new hold, contact at inflate step 6 launches the ball at
		// 30, to three decimal places.
		Assert.True(Play.until(() => g.chunks[0].shapes[0].inflateTimer == 6, 7));
		Play.touch(ball.gameObject, push);
		Assert.Equal(30f, body.velocity.magnitude, 3);
		touch(ball);
		Assert.True(dead);
	}

	[Fact]
	public void crushersStrokeOnlyInTheCurrentChunkAndOnlyDeadlyOnesKill()
	{
		Play.dropped();
		Chunk ch = build("ch_MM_the_grinder");
		Crusher plain = ch.crushers.First(c => !c.deadly);
		float x = plain.transform.localPosition.x;
		// With the hero elsewhere the plain crusher does not move in 80 steps.
		Host.Run(80);
		Assert.Equal(x, plain.transform.localPosition.x);
		// K, the game's fly mode, keeps the hero where he is put.
		Host.Key(KeyCode.K);
		put(ch.transform.position + new Vector3(0f, -3f));
		// Once ch is current, the plain crusher starts within 62 steps, reaches 8 along its
		// direction within 6 more, plays its sound, shakes the camera and returns within 80 steps.
		Assert.True(Play.until(() => g.chunks[g.currentChunk] == ch, 10));
		Assert.True(Play.until(() => plain.transform.localPosition.x != x, 62));
		Assert.True(Play.until(() => plain.transform.localPosition.x == x + 8f * plain.direction, 6));
		Assert.True(Play.playing("crusher") > 0);
		Assert.True(Play.until(() => Camera.main.transform.position.x != 0f, 2));
		Assert.True(Play.until(() => plain.transform.localPosition.x == x, 80));
		// Touching the plain crusher is harmless; only the deadly one kills.
		touch(plain);
		Assert.False(dead);
		touch(ch.crushers.First(c => c.deadly));
		Assert.True(dead);
	}

	[Fact]
	public void aPotBreaksBouncesTheHeroAndItsGemPaysOnceAndIsSaved()
	{
		Play.dropped();
		build("ch_MM_4");
		Pot pot = all<Pot>().First(p => p.hasGem);
		// The hero starts 1 right of and 1.5 above the pot, falling at 5; after two touches the
		// counts below still show one break: six particles and one gem.
		put(pot.transform.position + new Vector3(1f, 1.5f), new Vector2(0f, -5f));
		touch(pot);
		touch(pot);
		Vector2 v = hero.GetComponent<Rigidbody2D>().velocity;
		// The bounce is at least 20 and points away from the pot, a positive dot product with the
		// pot-to-hero offset.
		Assert.True(v.magnitude >= 20f);
		Assert.True(Shape.dotProd(v, hero.transform.position - pot.transform.position) > 0f);
		Assert.Equal(6, all<SpriteRenderer>().Count(r => r.name.StartsWith("particle pot")));
		Assert.Equal(1, GlobalSettings.getSharedInstance().totalGems);
		// The gem is counted in settings, saved to PlayerPrefs and shown on the label at once.
		Assert.Equal(1, PlayerPrefs.GetInt("total gems"));
		Assert.Equal("1", g.gemText.getStringValue());
		// The flash timer reads 1, then 2 after a step, is at or below 0 within 11 more steps and
		// still there 5 steps after.
		Assert.Equal(1, g.gemCounterFlashTimer);
		Host.Step();
		Assert.Equal(2, g.gemCounterFlashTimer);
		Assert.True(Play.until(() => g.gemCounterFlashTimer <= 0, 11));
		Host.Run(5);
		Assert.True(g.gemCounterFlashTimer <= 0);
	}

	[Fact]
	public void aChestBouncesTheHeroAlongItsNearestSide()
	{
		Play.dropped();
		build("ch_t4_ML_1");
		Chest chest = all<Chest>()[0];
		put(chest.transform.position + new Vector3(3.5f, 1f), new Vector2(-5f, -7f));
		touch(chest);
		// From 3.5 right of the chest moving at (-5, -7), the hero leaves at (20, -7): the
		// horizontal speed becomes 20 pointing right, the vertical -7 is kept.
		Assert.Equal(new Vector2(20f, -7f), hero.GetComponent<Rigidbody2D>().velocity);
	}

	[Fact]
	public void aFloorButtonOpensTheChunksGateAfterItsPressAnimation()
	{
		Play.dropped();
		Chunk ch = build("ch_t3_LM_deceptive_gate");
		BoxCollider2D gate = ch.gate.GetComponent<BoxCollider2D>();
		float y = gate.transform.position.y;
		Host.Key(KeyCode.K);
		Host.Run(40);
		touch(all<Button>()[0]);
		// For five steps after the press the gate stays solid and the camera still; the sixth
		// opens it and the shake follows within three steps.
		Host.Run(5);
		Assert.True(gate.enabled);
		Assert.Equal(0f, Camera.main.transform.position.x);
		Host.Step();
		Assert.False(gate.enabled);
		Assert.True(Play.until(() => Camera.main.transform.position.x != 0f, 3));
		Host.Run(25);
		// Twenty-five steps later the gate has risen 6, to three decimal places.
		Assert.Equal(y + 6f, gate.transform.position.y, 3);
	}

	/// <summary>
	/// Starts the level and sends the hero past the start chunk's first chain-1 item: how far its
	/// last link swings out (x) in the next 60 steps, and how far back past its rest.
	/// </summary>
	static float[] swing(int level)
	{
		Play.start();
		PlayerPrefs.SetInt("selected level", level);
		PlayerPrefs.Save();
		Host.Start("game");
		LinkedChain c = all<LinkedChain>().First(x => x.GAP == 0);
		// Level 2's chain must be goo on a GoopDrip, any other level's not.
		Assert.Equal(level == 2, c is GoopDrip && c.isGoo);
		// Sixty steps settle the chain; the last link's x then is its rest.
		Host.Run(60);
		Transform last = c.sections_go[c.sections_go.Length - 1].transform;
		float rest = last.position.x;
		// The hero is put on the first link moving right at 30.
		put(c.sections_go[0].transform.position, new Vector2(30f, 0f));
		float[] d = new float[2];
		for (int i = 0; i < 60; i++)
		{
			Host.Step();
			// d[0] keeps the farthest swing right of rest and d[1] the farthest back left; both
			// start at 0, so a side never reached stays 0.
			d[0] = Mathf.Max(d[0], last.position.x - rest);
			d[1] = Mathf.Max(d[1], rest - last.position.x);
		}
		return d;
	}

	[Fact]
	public void chainsSwingAsTheHeroPassesGoopIsDampedHarderAndPlatesHangFromTheirChains()
	{
		float[] goop = swing(2);
		float[] chain = swing(0);
		// Both swing out more than 0.5; with a swing of 1, the chain must come back past rest by
		// over 0.1 and goop by under 0.05.
		Assert.True(goop[0] > 0.5f && chain[0] > 0.5f);
		Assert.True(chain[1] > chain[0] / 10f);
		Assert.True(goop[1] < goop[0] / 20f);
		ScorePlate[] plates = all<ScorePlate>();
		Assert.NotEmpty(plates);
		foreach (ScorePlate p in plates)
		{
			// Every plate must lie within 1.5 of the middle link of some chain.
			Assert.Contains(all<LinkedChain>(), c => near(c.sections_go[c.sections_go.Length / 2].transform, p, 1.5f));
		}
	}

	[Fact]
	public void labelsCentreTheirKnownCharactersAndTheCameraFitsTheScreen()
	{
		Play.start();
		// At the default screen the camera size is 24 * 1136 / 640 / 1.5 = 28.4; after resizing to
		// 768 by 1024 and reloading it is exactly 24.
		Assert.Equal(24f * 1136f / 640f / 1.5f, Camera.main.orthographicSize, 3);
		TextComponent t = g.scoreText;
		Host.Step();
		t.setStringValue("1 x2.");
		Host.Step();
		// Five characters give three child sprites, the first at x -1.3 and the third at (0.9,
		// -0.6).
		Assert.Equal(3, t.transform.childCount);
		Assert.Equal(-1.3f, t.transform.GetChild(0).localPosition.x, 3);
		Assert.Equal(new Vector3(0.9f, -0.6f), t.transform.GetChild(2).localPosition);
		// A digits-only font: "$" has no sprite and takes only the gap.
		t.numberSprites = t.numberSprites.Take(10).ToArray();
		t.indexes.Clear();
		t.setStringValue("$5");
		Host.Step();
		// "$5" still yields two children, the first with a null sprite.
		Assert.Equal(2, t.transform.childCount);
		Assert.Null(t.transform.GetChild(0).GetComponent<SpriteRenderer>().sprite);
		Screen.SetResolution(768, 1024, false);
		Engine.LoadScene("game");
		Assert.Equal(24f, Camera.main.orthographicSize);
	}

	[Fact]
	public void theFpsCounterShowsWhileTheHeroLivesAndTheBackgroundFollowsHim()
	{
		Play.dropped();
		// The shown frame time is smoothed, and it starts from nothing.
		Assert.NotEqual("50 fps", GUI.lastLabel);
		// Only the first two background pieces are checked, so at least two must exist.
		Transform[] pieces = all<SpriteRenderer>().Where(r => r.name.StartsWith("background")).Select(r => r.transform).ToArray();
		int hops = 0;
		for (int i = 0; i < 600; i++)
		{
			float[] y = pieces.Select(p => p.position.y).ToArray();
			// The velocity is read before the step because each piece is expected to move by it /
			// 200 during that step.
			float v = hero.GetComponent<Rigidbody2D>().velocity.y / 200f;
			Host.Step();
			for (int k = 0; k < 2; k++)
			{
				// d is the move beyond that share of velocity: 0 for plain following, or -204.8
				// when a piece jumps back, which counts as a hop.
				float d = pieces[k].position.y - y[k] - v;
				hops += Mathf.Abs(d + 204.8f) < 0.01f ? 1 : 0;
				Assert.True(Mathf.Abs(d) < 0.01f || Mathf.Abs(d + 204.8f) < 0.01f);
			}
		}
		// At least one hop in 600 steps, and the fps label then reads 50 fps.
		Assert.True(hops > 0);
		Assert.Equal("50 fps", GUI.lastLabel);
		hero.die();
		// Cleared before the step, so a null afterwards shows no label was drawn once the hero
		// died.
		GUI.lastLabel = null;
		Host.Step();
		Assert.Null(GUI.lastLabel);
	}
}
