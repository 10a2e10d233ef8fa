using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// The engine stand-in and the game keep their state in statics: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game as the host program does, from an empty save, with what an earlier test left in
/// the game's statics cleared, and reads back what a run printed.
/// </summary>
static class Play
{
	public static void start(string scene = "game", int seed = 0, RuntimePlatform platform = RuntimePlatform.Android, bool saveMode = false, bool testMode = false)
	{
		File.Delete("PlayerPrefs.txt");
		StorePopup.tierPrices.Clear();
		((List<string>)typeof(Achievements).GetField("reported", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
		GoogleSignoutListener.hasCalledSignIn = false;
		Host.Start(scene, seed, platform, saveMode, testMode);
	}

	/// <summary>How many printed lines contain the text.</summary>
	public static int count(string text)
	{
		return Engine.log.FindAll(l => l.Contains(text)).Count;
	}

	/// <summary>Steps until the condition holds, at most the given number of frames; answers whether it held.</summary>
	public static bool until(System.Func<bool> condition, int frames = 600)
	{
		for (int i = 0; i < frames && !condition(); i++)
		{
			Host.Step();
		}
		return condition();
	}

	/// <summary>A run past the cage: held until it breaks, then released.</summary>
	public static GameController dropped(int seed = 0)
	{
		start("game", seed);
		Host.Down();
		Assert.True(until(() => !GameController.instance.character.GetComponent<Rigidbody2D>().isKinematic, 60));
		Host.Up();
		Host.Step();
		return GameController.instance;
	}

	/// <summary>The game's fly-around mode (key K, kinematic): the hero drops through everything.</summary>
	public static void fly(GameController g, System.Func<bool> done, int frames)
	{
		Rigidbody2D body = g.character.GetComponent<Rigidbody2D>();
		if (!body.isKinematic)
		{
			Host.Key(KeyCode.K);
			Host.Step();
		}
		for (int i = 0; i < frames && !done(); i++)
		{
			body.velocity = new Vector2(0f, -38f);
			Host.Step();
		}
		Assert.True(done());
	}

	/// <summary>How many live audio sources hold the named clip.</summary>
	public static int playing(string clip)
	{
		return Object.FindObjectsOfType<AudioSource>().Count(a => a.clip != null && a.clip.name == clip);
	}

	public static void touch(GameObject target, GameObject other, string message = "OnCollisionEnter2D")
	{
		Engine.SendCollision(target, other, message);
	}
}
