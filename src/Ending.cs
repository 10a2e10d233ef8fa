/*
 * Plays the ending cutscene on a FixedUpdate tick counter. Sounds fire at fixed ticks,
 * achievements are reported at tick 400, and the end card replaces the cutscene at 510. After tick
 * 600 the question mark eases toward x = 8, and at 800 the game scene is loaded. A click after 510
 * leaves early, and both exits set firstGameFromEnding first.
 */
using UnityEngine;

public class Ending : MonoBehaviour
{
	public GameObject cutScene;
	public GameObject theEnd;
	public GameObject questionMark;
	
	int timer;
	
	void Start()
	{
		Application.targetFrameRate = 60;
		Time.timeScale = 1;
		Transition.getSharedInstance().skipOut();
	}
		
	void FixedUpdate()
	{
		// The telephone rings every 88 ticks; the rings at 0 and 88 are quiet because they fall
		// below 120, and from 176 on they are louder.
		if (timer % 88 == 0)
		{
			if (timer < 120) 
			{
				SoundManager.getInstance().playSound("telephone", 0.3f);
			}
			else
			{
				SoundManager.getInstance().playSound("telephone", 0.7f);
			}
		}
		
		
		int adjust = 0;
		// The keyboard sound plays every 48 ticks, starting at tick 0.
		if (Mathf.Abs(timer % (48 - adjust*8)) == 0)
		{
			SoundManager.getInstance().playSound("keyboard", 0.5f);
		}

		if (timer == 170)
		{
			SoundManager.instance.playSound("pain 1", 0.7f);
		}
		
		
		if (timer == 60)
		{
			SoundManager.getInstance().playSound("printer1", 0.5f);
		}
		
		if (timer == 240)
		{
			SoundManager.getInstance().playSound("printer2", 0.5f);
		}
		
		if (timer == 450)
		{
			SoundManager.getInstance().playSound("printer2", 0.5f);
		}
		
		if (timer == 400)
		{
			Achievements.report(Achievements.ACHIEVEMENTS.BACK_TO_WORK);
			// DEEP_DREAM is added only for a run that used no continues.
			if (GameController.instance.usedContinues == 0)
			{
				Achievements.report(Achievements.ACHIEVEMENTS.DEEP_DREAM);
			}
		}
		
		// The counter is advanced before the later checks, so the end card appears right after the
		// cues for tick 509.
		timer ++;
		if (timer == 510) 
		{
			cutScene.SetActive(false);
			theEnd.SetActive(true);
		}
		if (timer > 600)
		{
			float idealXPos = 8;
			// The question mark moves a third of its remaining distance each tick, so from x = 20
			// it goes to 16 and then about 13.3; the end card is shifted by the step worked out
			// from the updated position.
			questionMark.transform.position += new Vector3((idealXPos - questionMark.transform.position.x) / 3, 0, 0);
			if (questionMark.transform.position.x < 9)
			{
				theEnd.transform.position += new Vector3((idealXPos - questionMark.transform.position.x) / 3, 0, 0);
			}
		}
		if (timer == 800) 
		{
			GlobalSettings.getSharedInstance().firstGameFromEnding = true;
			Transition.instance.fadeIn("game", Transition.TYPE.NONE);
		}
	}
	
	void Update()
	{

		// The click threshold matches the moment the end card appears.
		if (Input.GetMouseButtonDown(0) && timer > 510) 
		{
			GlobalSettings.getSharedInstance().firstGameFromEnding = true;
			Transition.instance.fadeIn("game", Transition.TYPE.NONE);
		}
	}
	
}
