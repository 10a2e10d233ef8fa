/*
 * Runs the title menu: a picker for levels 0 to 3 with lock, exclamation and halo markers, an
 * animated tap-and-hold hint, and a fade-out once the character appears. init runs on the first
 * FixedUpdate with no cutscene and chooses which level to show. Update handles button input and
 * calls updateLevelSelect to redraw the picker after each change. When the character's sprite
 * becomes visible, closeTimer starts: the menu fades, the score container eases into place, and
 * then the menu deactivates itself. unlockLevel saves the picked level and starts the unlock flash
 * and the game load.
 */
using UnityEngine;


public class MainMenu : MonoBehaviour
{
	public Sprite[] centerFrameSprites;
	public GameObject centerFrame;
	public GameObject finger;
	public Sprite[] fingerSprites;
	public GameObject tapAndHold;

	public GameObject lock_go;
	public Sprite[] availableLevelSprites;
	public Sprite[] availableLevelDownSprites;
	public Sprite[] greyedLevelSprites;
	public Sprite[] lockSprites;
	
	public SimpleButton rightButton, leftButton, levelSelectButton, achievementButton, highscoreButton, removeAdsButton, moreRalnozoButton, googleButton;
	
	public UnlockPopup unlockPopup;
	
	int fingerAnimTimer;
	
	/// <summary>
	/// This is the level shown in the picker, which can differ from the level GlobalSettings will
	/// play; the halo marks when the two match.
	/// </summary>
	public int selectedLevel;
	
	int unlockTimer;
	
	int timer;
	
	public Sprite[] unlockFlashSprites;
	
	public LayerMask noClickMask;
	public GameObject noClickArea;
	
	int closeTimer;
	
	public GameObject lockParticle1;
	public GameObject lockParticle2;
	public GameObject unlockFlash;
	
	public GameObject exclamationMark;
	public Sprite[] exclamationSprites;

	public GameObject halo; //spotlight
	int haloTimer;

	int centerFrameIndex;

	/// <summary>
	/// Setup waits for FixedUpdate so that it runs only after any cutscene has gone.
	/// </summary>
	bool hasInitialised;

	float opacity = 1;
	
	
	void Start()
	{
		// Update repeats this hiding on every frame.
		deactiveComponent(transform, "remove ads button");
		deactiveComponent(transform, "more ralnozo button");
	}

	void init()
	{
		hasInitialised = true;
		removeAdsButton.gameObject.SetActive(false);
		moreRalnozoButton.gameObject.SetActive(false);
		deactiveComponent(transform, "remove ads button");
		deactiveComponent(transform, "more ralnozo button");
		googleButton.gameObject.SetActive(false);
		highscoreButton.gameObject.SetActive(false);
		achievementButton.gameObject.SetActive(false);
		
		
		selectedLevel = GlobalSettings.getSharedInstance().selectedLevel;
		// The first of levels 1 to 3 that is available, still locked and not yet seen at its price
		// is shown; otherwise the saved choice is shown. For example, with level 1 unlocked and
		// level 2 available but unseen, level 2 is shown.
		if (GlobalSettings.getSharedInstance().getLevelAvailable(1) && PlayerPrefs.GetInt("has seen price 1") == 0 && !GlobalSettings.getSharedInstance().getLevelUnlocked(1))
		{
			selectedLevel = 1;
		}
		else if (GlobalSettings.getSharedInstance().getLevelAvailable(2) && PlayerPrefs.GetInt("has seen price 2") == 0 && !GlobalSettings.getSharedInstance().getLevelUnlocked(2))
		{
			selectedLevel = 2;
		}
		else if (GlobalSettings.getSharedInstance().getLevelAvailable(3) && PlayerPrefs.GetInt("has seen price 3") == 0 && !GlobalSettings.getSharedInstance().getLevelUnlocked(3))
		{
			selectedLevel = 3;
		}
		updateLevelSelect();
		
		SoundManager.getInstance().fadeOutMusic(0.8f, 0.15f);
	}
	
	void FixedUpdate()
	{

		// While a cutscene exists, the whole menu waits, including init.
		if (GameController.instance.cutScene != null)
		{
			return;
		}

		if (!hasInitialised)
		{
			init();
		}
		timer ++;
		
		// The lock animation moves one frame every 2 ticks and wraps over lockSprites.
		lock_go.GetComponent<SpriteRenderer>().sprite = lockSprites[(timer/2) % lockSprites.Length];

		if (exclamationMark.activeInHierarchy)
		{
			// The exclamation animation moves one frame every 3 ticks over 16 frames, so at least
			// 16 sprites are needed.
			exclamationMark.GetComponent<SpriteRenderer>().sprite = exclamationSprites[(timer/3) % 16];
		}

		// closeTimer only grows while the character sprite is visible; once it is above zero, the
		// closing branch below replaces the idle animation.
		if (GameController.instance.character.sprite_go.GetComponent<SpriteRenderer>().enabled)
		{
			closeTimer++;
		}
		
		if (closeTimer > 0)
		{
			// Opacity drops from 1 to 0.04 after 12 ticks and is clamped to 0 on the 13th.
			opacity-= 0.08f;
			if (opacity < 0)
			{
				opacity = 0;
			}
			centerFrame.GetComponent<SpriteRenderer>().color = new Color(1,1,1,opacity);
			finger.GetComponent<SpriteRenderer>().color = new Color(1,1,1,opacity);
			tapAndHold.GetComponent<SpriteRenderer>().enabled = false;
			levelSelectButton.transform.position += new Vector3 (0,-2,0);


			float idealYPos = Camera.main.orthographicSize - 4.5f;
			// The score container sits 3 units lower when gems reach 1000 or the gem and score
			// texts together are wider than 12.
			if (GlobalSettings.getSharedInstance().totalGems >= 1000 || GameController.instance.gemText.getTotalSize() + GameController.instance.scoreText.getTotalSize() > 12)
			{
				idealYPos -=3;
			} 
			// The container moves a quarter of the remaining gap each tick, snaps into place
			// within 0.1, and then the menu turns itself off, which ends these updates.
			GameController.instance.scoreContainer.transform.localPosition += new Vector3(0,(idealYPos - GameController.instance.scoreContainer.transform.localPosition.y)/4,0);
			
			if (Mathf.Abs(idealYPos - GameController.instance.scoreContainer.transform.localPosition.y) < 0.1f)
			{
				GameController.instance.scoreContainer.transform.localPosition = new Vector3 (0, idealYPos, 4.5f);
				if (lockParticle1 != null)
				{
					Particles.getSharedInstance().removeParticle(lockParticle1);
				}
				if (lockParticle2 != null)
				{
					Particles.getSharedInstance().removeParticle(lockParticle2);
				}
				unlockFlash.SetActive(false);
				gameObject.SetActive(false);
			}
			
		}
		else
		{
			
			// The finger shows each of 12 frames for 5 ticks, which fits the 60-tick cycle that
			// resets fingerAnimTimer.
			finger.GetComponent<SpriteRenderer>().sprite = fingerSprites[(fingerAnimTimer/5) % 12];
			fingerAnimTimer ++;
			// The hint is fully visible at the start of each cycle, fades out over ticks 24 to 27,
			// and stays hidden until the cycle restarts.
			if (fingerAnimTimer == 1)
			{
				tapAndHold.GetComponent<SpriteRenderer>().color = new Color(1,1,1, 1);
			}
			if (fingerAnimTimer == 24)
			{
				tapAndHold.GetComponent<SpriteRenderer>().color = new Color(1,1,1, 0.75f);
			}
			if (fingerAnimTimer == 25)
			{
				tapAndHold.GetComponent<SpriteRenderer>().color = new Color(1,1,1, 0.5f);
			}
			if (fingerAnimTimer == 26)
			{
				tapAndHold.GetComponent<SpriteRenderer>().color = new Color(1,1,1, 0.25f);
			}
			if (fingerAnimTimer == 27)
			{
				tapAndHold.GetComponent<SpriteRenderer>().color = new Color(1,1,1, 0);
			}
			if (fingerAnimTimer == 60)
			{
				fingerAnimTimer = 0;	
			}
			
			// The frame index rises one step per tick to 6 from tick 24 of the cycle and falls
			// back to 0 before that, so centerFrameSprites needs 7 entries.
			if (fingerAnimTimer >= 24)
			{
				centerFrameIndex++;
				if (centerFrameIndex > 6)
				{
					centerFrameIndex = 6;
				}
			}
			else
			{
				centerFrameIndex--;
				if (centerFrameIndex < 0)
				{
					centerFrameIndex = 0;
				}
			}
			centerFrame.GetComponent<SpriteRenderer>().sprite = centerFrameSprites[centerFrameIndex];
		}
		
		// unlockTimer starts at 1 in unlockLevel; it plays 11 flash frames (indexes 0 to 10), then
		// hides the flash, and at tick 100 it removes the lock particles.
		if (unlockTimer > 0)
		{
			if (unlockTimer-1 <= 10)
			{
				unlockFlash.GetComponent<SpriteRenderer>().sprite = unlockFlashSprites[unlockTimer-1];
			}
			else
			{
				unlockFlash.SetActive(false);
			}
			unlockTimer ++;
			if (unlockTimer == 100)
			{
				if (lockParticle1 != null)
				{
					Particles.getSharedInstance().removeParticle(lockParticle1);
				}
				if (lockParticle2 != null)
				{
					Particles.getSharedInstance().removeParticle(lockParticle2);
				}
			}
		}
		if (halo.activeInHierarchy)
		{
			haloTimer ++;
			float pulse;
			// Halo value goes up from 0 to 1 over 15 ticks, down to 0 at tick 30, then starts
			// again.
			if (haloTimer < 15)
			{
				pulse = haloTimer / 15.0f;
			}
			else
			{
				pulse = 2.0f - haloTimer / 15.0f;
			}
			if (haloTimer == 30)
			{
				haloTimer = 0;
			}
			// Alpha is (pulse + 0.9) * 0.5263, which is about 1/1.9, so the lowest alpha is about
			// 0.47.
			pulse += 0.9f; // set min halo opacity to 0.9f
			pulse *= 0.5263158f; // so that its 0.9f after multiplocative shader function
			halo.GetComponent<SpriteRenderer>().color = new Color(1,1,1,pulse);
		}
	}
	
	public void updateLevelSelect()
	{
		// The earlier state is read before hiding the mark, so the sound plays only when the mark
		// newly appears.
		bool oldExclamation = exclamationMark.activeInHierarchy;
		exclamationMark.SetActive(false);
		
		int oldPrefValue = PlayerPrefs.GetInt("has seen price " + selectedLevel.ToString()); 
		// A stored value of 0 means that level's price has not been seen; level 0 never gets the
		// mark.
		bool showNewExclamation = selectedLevel > 0 && oldPrefValue == 0;
		
		// The sprite arrays are indexed by level number 0 to 3. An available level gets normal
		// sprites and shows the lock if still locked, while an unavailable one is greyed out and
		// cannot be clicked.
		if (GlobalSettings.getSharedInstance().getLevelAvailable(selectedLevel))
		{
			levelSelectButton.spriteUp = availableLevelSprites[selectedLevel];
			levelSelectButton.spriteDown = availableLevelDownSprites[selectedLevel];
			levelSelectButton.spriteRenderer.sprite = availableLevelSprites[selectedLevel];
			if (!GlobalSettings.getSharedInstance().getLevelUnlocked(selectedLevel))
			{
				lock_go.SetActive(true);
				levelSelectButton.setClickable(true);
				if (showNewExclamation)
				{
					exclamationMark.SetActive(true);
				}
			}
			else
			{
				lock_go.SetActive(false);
				levelSelectButton.setClickable(true);
			}
		}
		else
		{
			levelSelectButton.spriteUp = greyedLevelSprites[selectedLevel];
			levelSelectButton.spriteDown = greyedLevelSprites[selectedLevel];
			levelSelectButton.spriteRenderer.sprite = greyedLevelSprites[selectedLevel];
			lock_go.SetActive(false);
			levelSelectButton.setClickable(false);
		}
		if (exclamationMark.activeInHierarchy && !oldExclamation)
		{
			SoundManager.getInstance().playSound("new level");
		}
		if (selectedLevel == GlobalSettings.getSharedInstance().selectedLevel)
		{
			halo.SetActive(true);
			// Resetting alpha and haloTimer restarts the pulse from its low point.
			halo.GetComponent<SpriteRenderer>().color = new Color(1,1,1,0);
			haloTimer = 0;
		} 
		else 
		{
			halo.SetActive(false);
		}
		
	}
	
	void Update()
	{
		removeAdsButton.gameObject.SetActive(false);
		moreRalnozoButton.gameObject.SetActive(false);
		deactiveComponent(transform, "remove ads button");
		deactiveComponent(transform, "more ralnozo button");
		if (leftButton.isPressed())
		{
			// Selection wraps around, so pressing left from 0 goes to 3 and pressing right from 3
			// goes to 0.
			selectedLevel--;
			if (selectedLevel < 0)
			{
				selectedLevel = 3;
			}
			updateLevelSelect();
		}
		if (rightButton.isPressed())
		{
			selectedLevel++;
			if (selectedLevel > 3)
			{
				selectedLevel = 0;
			}
			updateLevelSelect();
		}
		if (levelSelectButton.isPressed())
		{
			// Pressing the level that is already selected and unlocked does nothing. A different
			// unlocked level is saved and loaded, and an available locked level opens the unlock
			// popup with the picker disabled.
			if (GlobalSettings.getSharedInstance().getLevelUnlocked(selectedLevel))
			{
				if (selectedLevel != GlobalSettings.getSharedInstance().selectedLevel)
				{
					GlobalSettings.getSharedInstance().selectedLevel = selectedLevel;
					PlayerPrefs.SetInt("selected level", selectedLevel);
					PlayerPrefs.Save();
					GlobalSettings.getSharedInstance().firstGameFromTitleScreen = true;
					Transition.instance.fadeIn("game", Transition.TYPE.TILES);
					// Returning here skips the Escape check for this frame while the scene
					// changes.
					return;
				}
			}
			else
			{
				if (GlobalSettings.getSharedInstance().getLevelAvailable(selectedLevel))
				{
					levelSelectButton.setClickable(false);
					leftButton.setClickable(false);
					rightButton.setClickable(false);
					unlockPopup.open();
				}
			}
		}
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			Debug.Log("back buttone clicked: " + gameObject.name);
			AdUtils.quitGame();
		}
	}
	
	public void unlockLevel()
	{
		GlobalSettings.getSharedInstance().selectedLevel = selectedLevel;
		GlobalSettings.getSharedInstance().setLevelUnlocked(selectedLevel);
		PlayerPrefs.SetInt("selected level", selectedLevel);
		PlayerPrefs.Save();
		// Setting unlockTimer to 1 starts the flash sequence in FixedUpdate.
		unlockTimer = 1;
		
		GlobalSettings.getSharedInstance().firstGameFromTitleScreen = true;
		Transition.instance.fadeIn("game", Transition.TYPE.TILES);
	}
	
	/// <summary>
	/// Walks all descendants depth first and deactivates every child with the matching name,
	/// without searching inside a child that matched.
	/// </summary>
	void deactiveComponent(Transform root, string targetName)
	{
		for (int c = 0; c < root.childCount; c++)
		{
			Transform child = root.GetChild(c);
			if (child.name == targetName)
			{
				child.gameObject.SetActive(false);
			}
			else
			{
				deactiveComponent(child, targetName);
			}
		}
	}
	
}
