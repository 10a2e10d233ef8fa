/*
 * Detects the character falling 14 units below the funnel and runs a timed sequence from that
 * moment, counted in enterTimer ticks. On the first pass through theme 0 it saves the run stats
 * and fades to the ending. Otherwise it adds reverb, lowers the music and changes to the next
 * building at tick 40. totalLoops counts the completed passes through theme 0's funnel.
 */
using UnityEngine;

public class Funnel : MonoBehaviour
{
	bool goToEnding;
	int enterTimer;
	/// <summary>
	/// The trigger needs the character to have been at or above the exit line first, so starting
	/// below it does nothing.
	/// </summary>
	bool startedInside = true;

	void FixedUpdate()
	{
		if (GameController.instance.character.transform.position.y >= transform.position.y-14) 
		{
			startedInside = false;
		}
		if (GameController.instance.character.transform.position.y < transform.position.y-14 && !startedInside) 
		{
			// enterTimer is never reset here, so each funnel runs its sequence only once.
			if (enterTimer == 0)
			{
				enterTimer = 1;
				if (GameController.instance.buildingTheme == 0)
				{
					if (GameController.instance.totalLoops == 0)
					{
						goToEnding = true;
					}
				}
			}
		}
		if (enterTimer > 0)
		{
			enterTimer ++;

			if (enterTimer == 2)
			{
				if (!goToEnding)
				{
					SoundManager.instance.addReverbFilter();
					SoundManager.instance.fadeOutMusic(0.22f, 0.03f);
				}
			}

			if (enterTimer == 20) 
			{
				if (goToEnding)
				{
					GlobalSettings.getSharedInstance().scoreAtEnding = GameController.instance.score;
					Transition.instance.fadeIn("ending", Transition.TYPE.FADING);
					SoundManager.getInstance().fadeOutMusic(0, 0.006f);
					GlobalSettings.getSharedInstance().hasWatchedAdBeforeEnding = GameController.instance.continuePopup.hasWatchedAd;
					GlobalSettings.getSharedInstance().usedContinuesBeforeEnding = GameController.instance.usedContinues;
				}

				// For example, the first pass through theme 0 with totalLoops at 0 heads to the
				// ending, and the achievement is reported when totalLoops reaches 2.
				if (GameController.instance.buildingTheme == 0)
				{
					GameController.instance.totalLoops ++;
					if (GameController.instance.totalLoops == 2)
					{
						Achievements.report(Achievements.ACHIEVEMENTS.DREAM_WITHIN_A_DREAM);
					}
				}
			} 
			if (enterTimer == 40 && !goToEnding) // next building
			{
				GameController.instance.changeTheme(GameController.instance.buildingTheme);
			}
			if (enterTimer == 40 && !goToEnding)
			{
				SoundManager.instance.playVoice("laugh1", 0.8f, 120);
			}

			if (enterTimer == 85 && goToEnding) 
			{
				// At tick 85 the character stops being moved by physics while the ending fade
				// runs.
				GameController.instance.character.GetComponent<Rigidbody2D>().isKinematic = true;
			}
			if (enterTimer == 120) 
			{
				if (GameController.instance.totalLoops == 0) 
				{
					GameController.instance.levelTitleTimer = 1;
				}
			}
		}

		if (GameController.instance.character.transform.position.y < transform.position.y - 94)
		{
			// Checking that the reverb filter is still present keeps the removal and music restore
			// from running again on later ticks.
			if (Camera.main.GetComponent<AudioReverbFilter>() != null)
			{
				SoundManager.instance.removeReverbFilter();
				SoundManager.instance.fadeOutMusic(0.8f, 0.07f);
			}
		}


	}

}
