/*
 * Maps each ACHIEVEMENTS value to a string key, and sends each key to GameServices at most once
 * per run by remembering sent keys in a static list.
 */
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

using UnityEngine;

public class Achievements : MonoBehaviour {
	public enum ACHIEVEMENTS
	{
		DELINQUENT,
		CASINO_NIGHT,
		GEM_HAPPY,
		GEM_MAD,
		DREAM_WITHIN_A_DREAM,
		DEEP_DREAM,
		CLOCK_TOWER,
		RUINED_AQUEDUCT,
		PRISON_VAULT,
		SCORE_5,
		SCORE_10,
		BACK_TO_WORK,
		MEDITATION,
		INDIGESTION,
		TUNNELS_EVERYWHERE,
		SHORTCUT
	};
	
	static List<string >reported = new List<string>();

	/// <summary>
	/// Indexed by the enum's ordinal, so entries must stay in the same order as ACHIEVEMENTS;
	/// DEEP_DREAM (5) reads the sixth string.
	/// </summary>
	public static string[] achievements =
	{
		"ACHIEVEMENT_ID_DELINQUENT",
		"ACHIEVEMENT_ID_CASINO_NIGHT",
		"ACHIEVEMENT_ID_GEM_HAPPY",
		"ACHIEVEMENT_ID_GEM_MAD",
		"ACHIEVEMENT_ID_DREAM_WITHIN_A_DREAM",
		"ACHIEVEMENT_ID_DEEP_DREAM",
		"ACHIEVEMENT_ID_CLOCK_TOWER",
		"ACHIEVEMENT_ID_RUINED_AQUEDUCT",
		"ACHIEVEMENT_ID_PRISON_VAULT",
		"ACHIEVEMENT_ID_SCORE_5",
		"ACHIEVEMENT_ID_SCORE_10",
		"ACHIEVEMENT_ID_BACK_TO_WORK",
		"ACHIEVEMENT_ID_MEDITATION",
		"ACHIEVEMENT_ID_INDIGESTION",
		"ACHIEVEMENT_ID_TUNNELS_EVERYWHERE",
		"ACHIEVEMENT_ID_SHORTCUT"
	};

	public static void report(ACHIEVEMENTS id)
	{
		string key = achievements[(int)id];
		// Repeat calls for an achievement already sent do nothing.
		if (!reported.Contains(key))
		{
			reported.Add(key);
			GameServices.ReportAchievement(key);
		}
	}
}
