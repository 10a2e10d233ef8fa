/*
 * Reads a scene, a frame count, options and a list of (frame, action) input events from the
 * command line. It then starts the scene through Host and steps it for the given number of frames,
 * firing each event just before the Step of its frame. Host.Summary is printed whether or not the
 * run threw. The exit code is 2 for a bad argument (nothing is started), 1 for an exception during
 * the run and 0 otherwise.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Starts a scene and runs it frame by frame with scripted input:
/// [scene] [frames] [down@F up@F tap@F:name key@F:KeyCode pause@F ...] [--seed N]
/// [--platform RuntimePlatform] [--save-mode] [--test-mode]
/// </summary>
static class Program
{
	static int Main(string[] args)
	{
		string scene = "intro";
		int frames = 300;
		int seed = 0;
		int positional = 0;
		RuntimePlatform platform = RuntimePlatform.Android;
		bool saveMode = false;
		bool testMode = false;
		List<(int frame, Action act)> events = new List<(int, Action)>();
		try
		{
			for (int i = 0; i < args.Length; i++)
			{
				string a = args[i];
				// at > 0 means an argument that begins with '@' is not an event and is treated as
				// positional.
				int at = a.IndexOf('@');
				if (a == "--seed")
				{
					seed = int.Parse(args[++i]);
				}
				else if (a == "--platform")
				{
					platform = Enum.Parse<RuntimePlatform>(args[++i]);
				}
				else if (a == "--save-mode")
				{
					saveMode = true;
				}
				else if (a == "--test-mode")
				{
					testMode = true;
				}
				else if (at > 0)
				{
					string kind = a.Substring(0, at);
					// The split is limited to two parts, so colons stay in an object name:
					// "tap@40:a:b" gives frame "40" and name "a:b".
					string[] rest = a.Substring(at + 1).Split(':', 2);
					string arg = rest.Length > 1 ? rest[1] : null;
					// A kind given an argument it does not take, such as "down@5:x", or an unknown
					// kind, throws FormatException and ends with the usage line.
					Action act = kind switch
					{
						"down" when arg == null => Host.Down,
						"up" when arg == null => Host.Up,
						"pause" when arg == null => Host.Pause,
						"tap" when arg != null => () => Host.Tap(arg),
						"key" when arg != null => key(Enum.Parse<KeyCode>(arg)),
						_ => throw new FormatException(a)
					};
					// An event whose frame is negative, or not below frames, never fires.
					events.Add((int.Parse(rest[0]), act));
				}
				else if (positional++ == 0)
				{
					scene = a;
				}
				else
				{
					frames = int.Parse(a);
				}
			}
		}
		catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException || e is OverflowException)
		{
			Console.Error.WriteLine("bad argument (" + e.Message + "); usage: [scene] [frames] [down@F] [up@F] [tap@F:<object name>] [key@F:<KeyCode>] [pause@F] [--seed N] [--platform <RuntimePlatform>] [--save-mode] [--test-mode]");
			return 2;
		}

		int code = 0;
		try
		{
			Host.Start(scene, seed, platform, saveMode, testMode);
			for (int f = 0; f < frames; f++)
			{
				// Events for the same frame run in command-line order.
				foreach ((int frame, Action act) e in events)
				{
					if (e.frame == f)
					{
						e.act();
					}
				}
				Host.Step();
			}
		}
		catch (Exception e)
		{
			Console.WriteLine("[exception] " + e);
			code = 1;
		}
		foreach (string line in Host.Summary())
		{
			Console.WriteLine(line);
		}
		return code;
	}

	/// <summary>
	/// Captures the parsed key, so a bad KeyCode fails while the arguments are read, not during the
	/// run.
	/// </summary>
	static Action key(KeyCode k)
	{
		return () => Host.Key(k);
	}
}
