/*
 * Lazily built singleton. getSharedInstance reads gems, best score and selected level from
 * PlayerPrefs once, and the setters write each change through save. The ending and first-game
 * fields live only in memory and are never stored. Level 0 counts as available and unlocked
 * without any stored key.
 */
using UnityEngine;

/// <summary>
/// The saved settings (PlayerPrefs) and the values that hand a run from one scene to the next.
/// </summary>
public class GlobalSettings
{
	public const bool AMAZON = false;
	/// <summary>
	/// Whether this is the editor's build; a published build is not.
	/// </summary>
	public const bool EDITOR_BUILD = false;

	public static GlobalSettings instance;

	public int totalGems;
	public int bestScore;
	public int selectedLevel;

	public bool firstGameFromTitleScreen;
	public bool firstGameFromEnding;
	public int scoreAtEnding;
	public int usedContinuesBeforeEnding;
	public bool hasWatchedAdBeforeEnding;

	public static GlobalSettings getSharedInstance()
	{
		if (instance == null)
		{
			instance = new GlobalSettings();
			// A key that was never saved reads as 0.
			instance.totalGems = PlayerPrefs.GetInt("total gems");
			instance.bestScore = PlayerPrefs.GetInt("best score");
			instance.selectedLevel = PlayerPrefs.GetInt("selected level");
		}
		return instance;
	}

	public bool isEditorBuild()
	{
		return EDITOR_BUILD;
	}

	public void setBestScore(int score)
	{
		bestScore = score;
		save("best score", score);
	}

	public void addOrSpendGems(int gems)
	{
		// The amount is added as given, so a negative value spends gems. For example, 100 plus
		// -150 stores -50.
		totalGems += gems;
		save("total gems", totalGems);
	}

	public bool getLevelAvailable(int level)
	{
		// Keys take the form "level available 3", with 1 meaning set.
		return level == 0 || PlayerPrefs.GetInt("level available " + level) == 1;
	}

	public void setLevelAvailable(int level)
	{
		save("level available " + level, 1);
	}

	public bool getLevelUnlocked(int level)
	{
		return level == 0 || PlayerPrefs.GetInt("level unlocked " + level) == 1;
	}

	public void setLevelUnlocked(int level)
	{
		save("level unlocked " + level, 1);
	}

	void save(string key, int value)
	{
		PlayerPrefs.SetInt(key, value);
		// This flushes to disk on every change rather than once per run.
		PlayerPrefs.Save();
	}

	public static float getScreenX()
	{
		// This gives the mouse's world x relative to the camera centre, so it is 0 at the middle
		// of the view.
		return Camera.main.ScreenToWorldPoint(Input.mousePosition).x - Camera.main.transform.position.x;
	}

	public static float getScreenY()
	{
		return Camera.main.ScreenToWorldPoint(Input.mousePosition).y - Camera.main.transform.position.y;
	}
}
