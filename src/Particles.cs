/*
 * Builds fixed pools of game objects for debris, dust, borders, outlines, chains, ropes and goo,
 * and hands them out on request. Each pool stores repeat copies of every sprite or prefab
 * contiguously. A dictionary keyed by the pool's first object remembers that repeat count, so a
 * caller can ask for variant index i and get one of its copies. Pools are used in one of two ways:
 * activated and deactivated with addParticle and removeParticle, or kept active and parked far
 * left, with showParticle and hideParticle treating any x below -30 as free.
 */
using UnityEngine;
using System.Collections.Generic;

public class Particles : MonoBehaviour
{

	public Sprite[] gemDispenserSprites;
	public GameObject[] gemDispenserParticles;
	public Sprite[] dustSprites;
	public GameObject[] dustParticles;
	public GameObject[] borderPrefs;
	public GameObject[] borders;
	public GameObject[] outlinePrefs;
	public GameObject[] outlines;
	private int outlineIndex;

	public Sprite[] cageDebrisSprites;
	public GameObject[] cageDebrisParticles;
	public Sprite[] potDebrisSprites;
	public GameObject[] potDebrisParticles;
	public Sprite[] pot2DebrisSprites;
	public GameObject[] pot2DebrisParticles;
	public Sprite[] pot3DebrisSprites;
	public GameObject[] pot3DebrisParticles;
	public Sprite[] chestDebrisSprites;
	public GameObject[] chestDebrisParticles;

	public GameObject[] chainPrefs;
	public GameObject[] chains;
	public GameObject[] scoreChainPrefs;
	public GameObject[] scoreChains;
	public GameObject[] shacklePrefs;
	public GameObject[] shackles;
	public GameObject[] topRopePrefs;
	public GameObject[] topRopes;
	public GameObject[] backRopePrefs;
	public GameObject[] backRopes;
	public GameObject[] topGoopPrefs;
	public GameObject[] topGoops;
	public GameObject[] backGoopPrefs;
	public GameObject[] backGoops;
	public Sprite[] lockDebrisSprites;
	public GameObject[] lockDebrisParticles;
	public static Particles instance;
	/// <summary>
	/// Keyed by a pool's first element, so a pool needs at least one object when it is built or
	/// queried.
	/// </summary>
	private Dictionary<GameObject, int> repeats = new Dictionary<GameObject, int>();
	/// <summary>
	/// Lazily takes the GameController's instance and builds all pools the first time it is asked
	/// for.
	/// </summary>
	public static Particles getSharedInstance()
	{
		if (instance == null)
		{
			instance = GameController.instance.particles;
			instance.Init();
		}
		return instance;
	}
	public void Init()
	{
		//gem dispensers
		addSpriteToPool("gem dispenser", ref gemDispenserParticles, gemDispenserSprites, 1, true);
		//dust
		addSpriteToPool("dust", ref dustParticles, dustSprites, 20,false);
		//borders
		addPrefToPool(ref borders, borderPrefs, 60, false);
		//outlines
		addPrefToPool(ref outlines, outlinePrefs, 100, false);
		//debris
		addSpriteToPool("cage", ref cageDebrisParticles, cageDebrisSprites, 1, true);
		addSpriteToPool("pot", ref potDebrisParticles, potDebrisSprites, 2, true);
		addSpriteToPool("pot2", ref pot2DebrisParticles, pot2DebrisSprites, 2, true);
		addSpriteToPool("pot3", ref pot3DebrisParticles, pot3DebrisSprites, 2, true);
		addSpriteToPool("chest", ref chestDebrisParticles, chestDebrisSprites, 4, true);
		//chains
		
		addPrefToPool(ref chains, chainPrefs, 6, false);
		addPrefToPool(ref scoreChains, scoreChainPrefs, 4, false);
		addPrefToPool(ref shackles, shacklePrefs, 6, false);
		addPrefToPool(ref topRopes, topRopePrefs, 6, false);
		addPrefToPool(ref backRopes, backRopePrefs, 6, false);
		addPrefToPool(ref topGoops, topGoopPrefs, 6, false);
		addPrefToPool(ref backGoops, backGoopPrefs, 6, false);
		// Uses the default, so lock debris get physics bodies.
		addSpriteToPool("lock", ref lockDebrisParticles, lockDebrisSprites, 1);
	}

	//sprites only
	public void addSpriteToPool(string name, ref GameObject[] particles, Sprite[] sprites, int repeat, bool physics = true)
	{
		// Copies of sprite n fill slots n*repeat to n*repeat+repeat-1. With 3 sprites and repeat 2
		// the pool has 6 slots, and sprite 1 owns slots 2 and 3.
		particles = new GameObject[sprites.Length * repeat];
		for (int n = 0; n < sprites.Length; n++)
		{
			for (int m = 0; m < repeat; m++)
			{
				GameObject particle = new GameObject("particle " + name + n + " " + m);
				SpriteRenderer sr = particle.AddComponent<SpriteRenderer>();
				sr.material = GameController.instance.customSprite;
				sr.sprite = sprites[n];
				if (physics)
				{
					Rigidbody2D body = particle.AddComponent<Rigidbody2D>();
					// Debris falls at six times normal gravity.
					body.gravityScale = 6f;
				}
				particle.SetActive(false);
				particles[n * repeat + m] = particle;
				repeats[particles[0]] = repeat;
			}
		}
	}
	//prefabs
	public void addPrefToPool(ref GameObject[] particles, GameObject[] prefs, int repeat, bool physics = true)
	{
		particles = new GameObject[prefs.Length * repeat];
		for (int n = 0; n < prefs.Length; n++)
		{
			for (int m = 0; m < repeat; m++)
			{
				GameObject particle = GameObject.Instantiate(prefs[n]);
				// Parked far off-screen so that showParticle sees every new copy as free.
				particle.transform.position = new Vector3(-50f, 100f, 0);
				if (physics)
				{
					Rigidbody2D body = particle.AddComponent<Rigidbody2D>();
					body.gravityScale = 6f;
				}
				// Because particles aliases the passed field by ref, comparing it with the borders
				// and outlines fields tells which pool is being built. Those two pools stay active
				// and are shown by moving them.
				if (particles != outlines && particles != borders)
				{
					particle.SetActive(false);
				}
				particles[n * repeat + m] = particle;
				repeats[particles[0]] = repeat;
				if (particles == borders || particles == outlines)
				{
					Mesh mesh = particle.GetComponent<MeshFilter>().mesh;
					Vector3[] vertices = mesh.vertices;
					// Lowers the first four mesh vertices by half a unit.
					for (int v = 0; v < 4; v++)
					{
						vertices[v] += new Vector3(0f, -0.5f, 0);
					}
					mesh.vertices = vertices;
					int theme = GameController.instance.theme;

					// Each border prefab index from 0 to 3 gets the texture for the current theme
					// on its shared material, so every renderer sharing that material shows it.
					if (particles == borders)
					{
						if (n == 0)
						{
							particles[(n * repeat + m)].GetComponent<MeshRenderer>().sharedMaterial.SetTexture("_MainTex", GameController.instance.stoneBorderTextures[theme]);
						}
						if (n == 1)
						{
							particles[(n * repeat + m)].GetComponent<MeshRenderer>().sharedMaterial.SetTexture("_MainTex", GameController.instance.normalTopBorderTextures[theme]);
						}
						if (n == 2)
						{
							particles[(n * repeat + m)].GetComponent<MeshRenderer>().sharedMaterial.SetTexture("_MainTex", GameController.instance.sideBorderTextures[theme]);
						}
						if (n == 3)
						{
							particles[(n * repeat + m)].GetComponent<MeshRenderer>().sharedMaterial.SetTexture("_MainTex", GameController.instance.bottomBorderTextures[theme]);
						}
					}
				}
			}
		}
	}
	public GameObject addParticle(GameObject[] pool, int index, Vector3 pos, Transform transformParent = null)
	{
		// Searches only the copies of the requested variant and returns the first inactive one, or
		// null when all are in use.
		int thisRepeat = repeats[pool[0]];
		for (int n = index * thisRepeat; n < index * thisRepeat + thisRepeat; n++)
		{
			if (!pool[n].activeInHierarchy)
			{
				pool[n].transform.parent = transformParent;
				pool[n].transform.position = pos;
				pool[n].SetActive(true);
				return pool[n];
			}
		}
		return null;
	}
	public void removeParticle(GameObject particle)
	{
		particle.transform.parent = null;
		particle.SetActive(false);
	}
	public GameObject showParticle(GameObject[] pool, int index, Vector3 pos, Transform transformParent = null)
	{
		int thisRepeat = repeats[pool[0]];
		Character character = GameController.instance.character;
		for (int n = index * thisRepeat; n < index * thisRepeat + thisRepeat; n++)
		{
			// A copy counts as free while parked left of x = -30, where hideParticle puts it. Null
			// is returned when none of the variant's copies is free.
			if (pool[n].transform.position.x < -30f)
			{
				pool[n].transform.position = pos;
				return pool[n];
			}
		}
		return null;
	}
	public void hideParticle(GameObject particle)
	{
		particle.transform.position = new Vector3(-40f, particle.transform.position.y, 0);
	}
}
