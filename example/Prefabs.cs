/*
 * Builds the prefab assets that GameController, Particles, Background, SoundManager and the text
 * labels read. It does this by putting together plain GameObjects with sprites, colliders, bodies
 * and joints of set sizes in world units. build() raises Engine.buildingAssets before the first
 * object and lowers it after the last one, so everything made in between is built as an asset;
 * Host.Start runs it before any scene loads and clones soundManager or game. The chaining helpers
 * at, box, circle and layer return the object they change, so a prefab can be shaped in one
 * expression, and many() fills the arrays of art by index.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Blank art and every prefab that the scripts instantiate or read, built as assets (they get no
/// messages until cloned). The game controller asset carries the prefab and art fields of
/// GameController, Particles and Background that the scripts read.
/// </summary>
static class Prefabs
{
	/// <summary>
	/// The game controller asset; Scenes.game clones it and wires the scene objects onto the clone.
	/// </summary>
	public static GameObject game;
	/// <summary>
	/// Registered by Host as the "sound manager" resource and cloned into each scene by
	/// Scenes.common.
	/// </summary>
	public static GameObject soundManager;
	/// <summary>
	/// Given to every label as its digitPrefab, together with letters.
	/// </summary>
	public static GameObject digit;
	/// <summary>
	/// The 43 character sprites shared by every TextComponent that text() builds.
	/// </summary>
	public static Sprite[] letters;

	/// <summary>
	/// Each name becomes one SOUND whose clip has the same name; ConvertAll keeps this order.
	/// </summary>
	static readonly string[] soundNames = { "appearing spike 1", "appearing spike 2", "best score", "bouncing spike", "break pot", "break1", "chain1", "crusher", "death", "death flesh", "deflate", "gem", "gem spend", "hit_death", "hurt1", "hurt2", "impact", "inflate", "jump", "keyboard", "laugh1", "laugh2", "laugh3", "laugh4", "laugh5", "new level", "pain 1", "pain 2", "pain 3", "printer1", "printer2", "ralnozo", "rat", "rat2", "score", "squeak1", "swish", "telephone" };

	public static void build()
	{
		Engine.buildingAssets = true;
		// Widths go by index: 0 to 9 are 0.8 units, 10 to 35 are 1, 36 to 38 are 0.4 and 39 to 42
		// are 0.8, all 1.2 high; for example i = 37 gives a 4 x 12 pixel texture.
		letters = many(43, i => sprite(i < 10 ? 0.8f : i < 36 ? 1f : i < 39 ? 0.4f : 0.8f, 1.2f));
		digit = spr("digit", null);
		// The digit prefab gets a Material of its own; a sprite() alone carries none.
		digit.GetComponent<SpriteRenderer>().material = new Material();
		SoundManager sm = obj("sound manager", null).AddComponent<SoundManager>();
		sm.musicNames = new[] { sound("game") };
		sm.soundNames = Array.ConvertAll(soundNames, sound);
		soundManager = sm.gameObject;
		// The controller comes last because scorePlate() calls text(), which reads letters and
		// digit, and those must already be set.
		game = gameController();
		Engine.buildingAssets = false;
	}

	/// <summary>
	/// The clip shares the sound's name, which Host.Summary prints for the playing music.
	/// </summary>
	static SoundManager.SOUND sound(string name)
	{
		return new SoundManager.SOUND { name = name, clip = new AudioClip { name = name } };
	}

	/// <summary>
	/// Calls make once for each index from 0 to n - 1, in order; n = 0 gives an empty array.
	/// </summary>
	public static T[] many<T>(int n, Func<int, T> make)
	{
		T[] a = new T[n];
		for (int i = 0; i < n; i++)
		{
			a[i] = make(i);
		}
		return a;
	}

	/// <summary>A blank sprite of w x h units (10 pixels a unit).</summary>
	public static Sprite sprite(float w = 1f, float h = 1f)
	{
		// Pixel size is the unit size times 10, cut to a whole number and at least 1: w = 2.4
		// gives 24 pixels, w = 0.1 gives 1 and w = 0.05 also gives 1. With 10 pixels per unit and
		// a centred pivot, the sprite spans about w x h units around its object.
		int pw = Math.Max(1, (int)(w * 10f));
		int ph = Math.Max(1, (int)(h * 10f));
		return Sprite.Create(new Texture2D(pw, ph), new Rect(0, 0, pw, ph), new Vector2(0.5f, 0.5f), 10f);
	}

	public static Sprite[] sprites(int n)
	{
		return many(n, i => sprite());
	}

	static Texture[] textures(int n)
	{
		return many<Texture>(n, i => new Texture2D(16, 16));
	}

	/// <summary>
	/// A child's local position is reset to zero, so it sits on its parent's origin until at()
	/// moves it; the components are added in the order given.
	/// </summary>
	public static GameObject obj(string name, GameObject parent, params Type[] components)
	{
		GameObject go = new GameObject(name);
		if (parent != null)
		{
			go.transform.parent = parent.transform;
			go.transform.localPosition = Vector3.zero;
		}
		foreach (Type t in components)
		{
			go.AddComponent(t);
		}
		return go;
	}

	/// <summary>An object with a SpriteRenderer showing a blank w x h sprite.</summary>
	public static GameObject spr(string name, GameObject parent, float w = 1f, float h = 1f)
	{
		GameObject go = obj(name, parent);
		go.AddComponent<SpriteRenderer>().sprite = sprite(w, h);
		return go;
	}

	/// <summary>
	/// The position is local, so for a child it is an offset from the parent.
	/// </summary>
	public static GameObject at(this GameObject go, float x, float y, float z = 0f)
	{
		go.transform.localPosition = new Vector3(x, y, z);
		return go;
	}

	public static GameObject box(this GameObject go, float w, float h)
	{
		go.AddComponent<BoxCollider2D>().size = new Vector2(w, h);
		return go;
	}

	public static GameObject circle(this GameObject go, float r)
	{
		go.AddComponent<CircleCollider2D>().radius = r;
		return go;
	}

	public static GameObject layer(this GameObject go, string name)
	{
		go.layer = LayerMask.NameToLayer(name);
		return go;
	}

	/// <summary>
	/// Every body gets gravity scale 6; cage() lowers its own to 4 afterwards.
	/// </summary>
	static Rigidbody2D body(GameObject go, bool kinematic)
	{
		Rigidbody2D b = go.AddComponent<Rigidbody2D>();
		b.isKinematic = kinematic;
		b.gravityScale = 6f;
		return b;
	}

	/// <summary>A text label: TextComponent with the 43 character sprites and the digit prefab.</summary>
	public static TextComponent text(string name, GameObject parent, float x = 0f, float y = 0f)
	{
		// The label's own renderer is a 0.1 x 0.1 unit (1 x 1 pixel) sprite.
		TextComponent t = spr(name, parent, 0.1f, 0.1f).at(x, y).AddComponent<TextComponent>();
		t.numberSprites = letters;
		t.digitPrefab = digit;
		t.align = TextComponent.ALIGN.CENTER;
		return t;
	}

	static GameObject gameController()
	{
		GameObject go = obj("game controller", null);
		GameController g = go.AddComponent<GameController>();
		Particles p = go.AddComponent<Particles>();
		// Four background pieces, each 32 x 102.4 units.
		go.AddComponent<Background>().background_repeat_prefs = many(4, i => spr("background " + i, null, 32f, 102.4f));
		g.particles = p;
		g.character_pref = character();
		g.beard_pref = beard();
		g.cage_pref = cage();
		g.pushCollider_pref = pushCollider();
		Mine mine = spr("mine", null).circle(1f).AddComponent<Mine>();
		mine.sprites = sprites(4);
		g.mine_pref = mine.gameObject;
		g.spike_pref = spr("spike", null).box(1.6f, 1f).AddComponent<Spike>().gameObject;
		// The sheath carries the box; the spike it shows is a child sprite with no collider.
		GameObject sheath = obj("spike sheath", null).box(1.6f, 1f);
		sheath.AddComponent<HiddenSpike>().spike = spr("spike", sheath);
		g.spike_sheath_pref = sheath;
		AppearingSpike appearing = spr("appearing spike", null).box(1.6f, 1.6f).AddComponent<AppearingSpike>();
		appearing.appearSprites = sprites(13);
		appearing.flashSprites = sprites(6);
		g.appearing_spike_pref = appearing.gameObject;
		BouncingSpike bouncing = spr("bouncing spike", null).box(1.6f, 2f).AddComponent<BouncingSpike>();
		bouncing.topSprites = sprites(5);
		bouncing.flashSprites = sprites(6);
		// The detection points sit one unit to each side of the centre, inside the 1.6-wide box.
		bouncing.detectLeft = obj("detect left", bouncing.gameObject).at(-1f, 0f).transform;
		bouncing.detectRight = obj("detect right", bouncing.gameObject).at(1f, 0f).transform;
		bouncing.wallDetectMask = LayerMask.GetMask("Wall");
		g.bouncingSpike_pref = bouncing.gameObject;
		g.torque_pref = spr("torque", null);
		g.shaft_pref = spr("shaft", null, 6.5f, 0.5f);
		g.gem_pref = spr("gem", null);
		g.gemDispenser_pref = spr("gem dispenser", null);
		g.jumppad_pref = spr("jumppad", null);
		g.lamp_pref = spr("lamp", null);
		Pot pot = spr("pot", null).circle(1.2f).AddComponent<Pot>();
		pot.type = Breakable.TYPE.POT;
		pot.sprites = sprites(3);
		pot.gemSprites = sprites(24);
		g.pot_pref = pot.gameObject;
		Chest chest = spr("chest", null, 5f, 5f).box(5f, 5f).AddComponent<Chest>();
		chest.type = Breakable.TYPE.CHEST;
		chest.gemSprites = sprites(24);
		g.chest_pref = chest.gameObject;
		g.chest_base_pref = spr("chest base", null);
		g.crusherLeft_pref = crusher("crusher left", false, 1f);
		g.crusherRight_pref = crusher("crusher right", false, -1f);
		g.deadlyCrusherLeft_pref = crusher("deadly crusher left", true, 1f);
		g.deadlyCrusherRight_pref = crusher("deadly crusher right", true, -1f);
		g.crusherVentLeft_pref = tile("crusher vent left");
		g.crusherVentRight_pref = tile("crusher vent right");
		g.gateOpening_pref = tile("gate opening");
		g.gate_pref = spr("gate", null, 1f, 6.4f).box(1f, 6.4f);
		g.gate_pref.AddComponent<Gate>();
		Button button = spr("gate button", null).box(2f, 0.6f).AddComponent<Button>();
		button.pressedSprites = sprites(6);
		g.gateButton_pref = button.gameObject;
		g.funnel_left_start_pref = spr("funnel left start", null);
		g.funnel_right_start_pref = spr("funnel right start", null);
		g.funnel_middle_pref = spr("funnel middle", null);
		g.funnel_middle_pref.AddComponent<Funnel>();
		g.funnel_left_end_pref = spr("funnel left end", null);
		g.funnel_right_end_pref = spr("funnel right end", null);
		g.pipe_entry_pref = spr("pipe entry", null);
		g.pipe_middle_pref = spr("pipe middle", null);
		g.pipe_exit_pref = spr("pipe exit", null);
		// Index 0 stays null; indices 1 to 9 are 4 x 4 unit tiles.
		g.tilePrefabs = many(10, i => i == 0 ? null : spr("tile " + i, null, 4f, 4f));
		// Runs for i = 2, 4, 6 and 8 only: these get the tag and a 4-unit edge across their
		// centre, which matches the tile's width.
		for (int i = 2; i < 10; i += 2)
		{
			g.tilePrefabs[i].tag = "tile straight";
			g.tilePrefabs[i].AddComponent<EdgeCollider2D>().points = new[] { new Vector2(-2f, 0f), new Vector2(2f, 0f) };
		}
		g.tileSprites_new = sprites(10);
		// Named "bone 1" to "bone 4"; the array holds the objects, each carrying an AttachedItem.
		g.bone_pref = many(4, i => spr("bone " + (i + 1), null).AddComponent<AttachedItem>().gameObject);
		g.spikeBall1_pref = spikeBall();
		g.scorePlate_pref = scorePlate();

		g.shapeMaterial = new Material();
		g.customSprite = new Material();
		g.wallTextures = textures(4);
		g.stoneBorderTextures = textures(4);
		g.normalTopBorderTextures = textures(4);
		g.sideBorderTextures = textures(4);
		g.bottomBorderTextures = textures(4);
		g.dustParticleSprites = sprites(34);

		// Particles' pools: art, borders, outlines and the chains, ropes and goop of the four themes.
		p.gemDispenserSprites = sprites(1);
		p.dustSprites = sprites(1);
		p.borderPrefs = new[] { quad("border stone"), quad("border top"), quad("border side"), quad("border bottom") };
		p.outlinePrefs = new[] { quad("outline") };
		p.cageDebrisSprites = sprites(9);
		p.potDebrisSprites = sprites(6);
		p.pot2DebrisSprites = sprites(6);
		p.pot3DebrisSprites = sprites(6);
		p.chestDebrisSprites = sprites(3);
		p.lockDebrisSprites = sprites(2);
		// Chain i (from 0) has 4 + i links, so chains 1 to 4 have 4 to 7; the shackle and goop
		// sets below run from 3 to 6.
		p.chainPrefs = many(4, i => chain("chain " + (i + 1), 4 + i, 0.7f, onWall: true));
		p.shacklePrefs = many(4, i => chain("shackle " + (i + 1), 3 + i, 0.6f, onWall: true));
		p.topRopePrefs = many(4, i => chain("top rope " + (i + 1), 4 + i, 0.7f, onWall: true));
		p.backRopePrefs = many(4, i => chain("back rope " + (i + 1), 4 + i, 0.7f, onWall: true));
		// goo: true makes these GoopDrip components with isGoo set; their links are 0.5 long.
		p.topGoopPrefs = many(4, i => chain("top goop " + (i + 1), 3 + i, 0.5f, goo: true, onWall: true));
		p.backGoopPrefs = many(4, i => chain("back goop " + (i + 1), 3 + i, 0.5f, goo: true, onWall: true));
		GameObject wallBit = spr("score chain wall bit", null);
		// Both score chains have 9 links and share one wall-bit prefab; they differ in link length
		// and in the gap they span, 24.6 against 5.4. Neither is anchored on a wall.
		p.scoreChainPrefs = new[] { chain("score chain long", 9, 2.8f, 24.6f, wallBit), chain("score chain short", 9, 0.65f, 5.4f, wallBit) };
		return go;
	}

	static GameObject character()
	{
		// The hero is a 2 x 2 box on the "character" layer. Its body is kinematic, and Host sends
		// no contacts for a kinematic mover until the body is changed.
		GameObject go = obj("character").box(2f, 2f).layer("character");
		go.tag = "Player";
		body(go, true);
		Character c = go.AddComponent<Character>();
		c.sprite_go = spr("sprite", go, 2.4f, 2.4f);
		c.beardAttachLeft = obj("beard attach left", go).at(-0.5f, -0.6f);
		c.beardAttachRight = obj("beard attach right", go).at(0.5f, -0.6f);
		c.beardAttachMiddle = obj("beard attach middle", go).at(0f, -0.6f);
		// The detection points are 1.1 units from the centre, just outside the box's half width of
		// 1.
		c.detectLeft = obj("detect left", go).at(-1.1f, 0f).transform;
		c.detectRight = obj("detect right", go).at(1.1f, 0f).transform;
		c.detectTop = obj("detect top", go).at(0f, 1.1f).transform;
		c.detectBottom = obj("detect bottom", go).at(0f, -1.1f).transform;
		c.wallDetectMask = LayerMask.GetMask("Wall");
		c.normalMaterial = new PhysicsMaterial2D();
		c.squishedMaterial = new PhysicsMaterial2D();
		// The collider starts on normalMaterial; squishedMaterial is the other one the script
		// holds.
		go.GetComponent<BoxCollider2D>().sharedMaterial = c.normalMaterial;
		c.anim_slideBottom = sprites(12);
		c.anim_slideLeft_forward = sprites(12);
		c.anim_slideLeft_back = sprites(12);
		c.anim_slideRight_forward = sprites(12);
		c.anim_slideRight_back = sprites(12);
		c.anim_slideTop = sprites(12);
		c.anim_fall = sprites(12);
		c.anim_squished_go = sprites(7);
		c.anim_squished_back = sprites(8);
		c.anim_death = sprites(25);
		c.beardEnd = spr("beard end", null);
		c.beard_outline_left_pref = spr("beard outline left", null, 0.2f, 0.1f);
		c.beard_outline_right_pref = spr("beard outline right", null, 0.2f, 0.1f);
		c.beardMaterial = new Material();
		c.hasBeard = true;
		return go;
	}

	static GameObject obj(string name)
	{
		return obj(name, null);
	}

	static GameObject beard()
	{
		// Two dynamic nodes with 0.4 radius circles hang 1.2 and 2.4 units below the root. The
		// joint keeps node 1 at 1.2 from node 0, which is their starting spacing, so it begins at
		// rest. Host skips these nodes when it looks for contacts.
		GameObject go = obj("beard");
		Beard b = go.AddComponent<Beard>();
		b.nodes = many(2, i => obj("beard node " + i, go).at(0f, -1.2f * (i + 1)).circle(0.4f));
		Rigidbody2D first = body(b.nodes[0], false);
		DistanceJoint2D joint = b.nodes[1].AddComponent<DistanceJoint2D>();
		body(b.nodes[1], false);
		joint.connectedBody = first;
		joint.distance = 1.2f;
		// Five bones, all left at the beard's origin.
		b.skeleton = many(5, i => obj("beard bone " + i, go));
		return go;
	}

	/// <summary>
	/// The cage swings as a pendulum from its pin (which Cage.Start detaches), with a period of
	/// about 140 steps like the opening cut scene's sine; positionCage hands it its start.
	/// </summary>
	static GameObject cage()
	{
		// The cage is a 3 x 4 dynamic box; it hangs from a kinematic pin placed 8 units above it.
		// The joint distance is also 8, so the cage starts at rest length.
		GameObject go = spr("cage", null, 3f, 4f).box(3f, 4f);
		body(go, false).gravityScale = 4f;
		Cage c = go.AddComponent<Cage>();
		c.chain = spr("cage chain", go, 0.5f, 6f).at(0f, 5f);
		c.pin = spr("cage pin", go).at(0f, 8f);
		DistanceJoint2D joint = go.AddComponent<DistanceJoint2D>();
		joint.connectedBody = body(c.pin, true);
		joint.distance = 8f;
		c.cageSprites = sprites(4);
		c.chainSprites = sprites(2);
		return go;
	}

	static GameObject pushCollider()
	{
		// The root and its coll child are both on the "Wall" layer and tagged "push collider";
		// only coll has a box.
		GameObject go = obj("push collider").layer("Wall");
		go.tag = "push collider";
		PushCollider p = go.AddComponent<PushCollider>();
		p.coll = obj("coll", go).box(1f, 1f).layer("Wall");
		p.coll.tag = "push collider";
		return go;
	}

	static GameObject crusher(string name, bool deadly, float direction)
	{
		// The box is 4 x 6 units; direction is +1 for the left crushers and -1 for the right ones.
		GameObject go = spr(name, null, 4f, 6f).box(4f, 6f);
		Crusher c = go.AddComponent<Crusher>();
		c.deadly = deadly;
		c.direction = direction;
		return go;
	}

	static GameObject tile(string name)
	{
		// A 1.4 x 6.4 sprite with a Tile and no collider.
		GameObject go = spr(name, null, 1.4f, 6.4f);
		go.AddComponent<Tile>();
		return go;
	}

	/// <summary>A quad mesh piece for the border and outline pools, with its own material.</summary>
	static GameObject quad(string name)
	{
		GameObject go = obj(name, null, typeof(MeshFilter), typeof(MeshRenderer));
		Mesh mesh = new Mesh();
		// The four corners of a unit square centred on the origin; the two triangles share the
		// diagonal from vertex 1 to vertex 2.
		mesh.vertices = new[] { new Vector3(-0.5f, 0.5f, 0f), new Vector3(0.5f, 0.5f, 0f), new Vector3(-0.5f, -0.5f, 0f), new Vector3(0.5f, -0.5f, 0f) };
		mesh.triangles = new[] { 0, 1, 2, 2, 1, 3 };
		go.GetComponent<MeshFilter>().mesh = mesh;
		// Each quad gets a new Material, so the pooled pieces do not share one.
		go.GetComponent<MeshRenderer>().sharedMaterial = new Material();
		return go;
	}

	/// <summary>
	/// A LinkedChain (GoopDrip when goo) with n links; the first two are set and the rest left null
	/// for LinkedChain to clone. A GAP makes it a score chain hung across an opening; one hung on a
	/// wall (onWall) is anchored to its edge, so that it follows the wall as it swells.
	/// </summary>
	static GameObject chain(string name, int n, float length, float gap = 0f, GameObject wallBit = null, bool goo = false, bool onWall = false)
	{
		GameObject go = obj(name);
		LinkedChain c = goo ? go.AddComponent<GoopDrip>() : go.AddComponent<LinkedChain>();
		c.sections_go = new GameObject[n];
		// Only links 0 and 1 are made, 0.4 wide and one section long; SECTION_LENGTH is set to the
		// same length.
		c.sections_go[0] = spr("link 0", go, 0.4f, length);
		c.sections_go[1] = spr("link 1", go, 0.4f, length);
		c.SECTION_LENGTH = length;
		// GAP stays 0 unless given; spikeBall() passes 1 and the score chains pass larger values.
		c.GAP = gap;
		c.scoreChainWallBit_pref = wallBit;
		c.isGoo = goo;
		c.createAttachedItem = onWall;
		c.checkCollisions = true;
		return go;
	}

	static GameObject scorePlate()
	{
		GameObject go = spr("score plate", null, 3f, 2f);
		// The plate gets a dynamic body and a DistanceJoint2D that is left unconfigured here; its
		// score label is a child.
		body(go, false);
		go.AddComponent<DistanceJoint2D>();
		go.AddComponent<ScorePlate>().scoreText = text("plate score", go);
		return go;
	}

	/// <summary>
	/// A spike ball hanging on a rope: the root is the anchor, the ball a child with its body and
	/// collider, the rope strung from the anchor (end1) to the ball (end2).
	/// </summary>
	static GameObject spikeBall()
	{
		GameObject go = spr("spike ball", null);
		Rigidbody2D anchor = body(go, true);
		// The ball sits 6 units below the anchor, and the joint distance is also 6. Its 1.2 radius
		// circle fills the 2.4-unit sprite; as a SpikeBallBall it becomes a mover in Host's
		// contact pass.
		GameObject ball = spr("ball", go, 2.4f, 2.4f).at(0f, -6f).circle(1.2f);
		body(ball, false);
		DistanceJoint2D joint = ball.AddComponent<DistanceJoint2D>();
		joint.connectedBody = anchor;
		joint.distance = 6f;
		go.AddComponent<SpikeBall>().ball = ball;
		SpikeBallBall b = ball.AddComponent<SpikeBallBall>();
		// The rope has 6 links of length 1. chain() builds it with no parent, so it is moved under
		// the root; end1 is the anchor and end2 the ball.
		b.rope = chain("rope", 6, 1f, 1f).GetComponent<LinkedChain>();
		b.rope.transform.parent = go.transform;
		b.rope.end1.go = go;
		b.rope.end2.go = ball;
		return go;
	}
}
