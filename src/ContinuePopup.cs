/*
 * Shows the continue offer after the character dies and then settles the player's choice. open
 * sets the gem price from how many continues have been used, saves a new best score, ends the ad
 * session, and picks either the video-ad path or the free-continue path depending on whether ads
 * are removed. Update then checks the buttons each frame. Closing returns to the game scene and
 * logs a score band, paying spends gems and revives, watching requests a video ad, and the free
 * continue revives. The hasWatchedAd flag is what open reads to stop offering the ad or free
 * continue a second time.
 */
using UnityEngine;

public class ContinuePopup : PopupWindow
{
	public SimpleButton closeButton;
	public SimpleButton payButton;
	public SimpleButton watchButton;
	public SimpleButton freeContinueButton;
	public TextComponent cost;
	public GameObject adUnavailable;
	public GameObject freeContinueUnavailable;
	public Sprite[] freeContinueSprites;

	public TextMesh debug_previous2;
	public TextMesh debug_previous1;
	public TextMesh debug_current;
	
	/// <summary>
	/// The table is indexed by usedContinues and clamped to the last entry, so 0 used costs 15, 2
	/// used costs 60, and 7 used still costs 240.
	/// </summary>
	int[] costs = {15, 30, 60, 120, 240};
	int currentCost;

	public bool hasWatchedAd;

	/// <summary>
	/// Zero means the free-continue animation is off; open sets it to 1 when ads are removed, and
	/// Update then advances it every frame.
	/// </summary>
	int freeContinueTimer;


	public override void Start()
	{
		base.Start();

	}
	
	public override void open(bool _overlay = true)
	{
		base.open(_overlay);
		int index;
		// Clamp step: with 5 entries, any usedContinues above 4 uses index 4.
		if (GameController.instance.usedContinues > costs.Length - 1)
		{
			index = costs.Length - 1;
		}
		else
		{
			index = GameController.instance.usedContinues;
		}
		currentCost = costs[index];
		cost.setStringValue(currentCost.ToString()); 
		// The record is saved as soon as the popup opens, so it is kept even if the player then
		// closes without continuing.
		if (GameController.instance.score > GlobalSettings.getSharedInstance().bestScore)
		{
			GlobalSettings.getSharedInstance().setBestScore(GameController.instance.score);
			GameController.instance.bestText.setStringValue(GlobalSettings.getSharedInstance().bestScore.ToString());
		}

		AdUtils.finishSession();

		// With ads removed, the free continue replaces the watch button, and the early return
		// skips the video-ad availability check.
		if (AdsManager.instance.AreAdsRemoved())
		{
			freeContinueButton.setClickable(!hasWatchedAd);
			freeContinueUnavailable.SetActive(hasWatchedAd);
			watchButton.setActive(false);
			adUnavailable.SetActive(false);

			freeContinueButton.gameObject.GetComponent<SpriteRenderer>().enabled = false;
			freeContinueButton.gameObject.GetComponent<BoxCollider2D>().enabled = false;
			freeContinueTimer = 1;

			return;
		}
		// The ad is offered only while a video is loaded and none has been watched yet in this
		// run.
		bool available = GameServices.IsVideoAdAvailable() && !hasWatchedAd;
		adUnavailable.SetActive(!available);
		watchButton.setClickable(available);
		freeContinueButton.setActive(false);
		freeContinueUnavailable.SetActive(false);

	}

	public override void Update()
	{
		base.Update();

		if (freeContinueTimer > 0)
		{
			// Each sprite is shown for two frames and the loop repeats every 40 frames, so
			// freeContinueSprites needs at least 20 entries; for example, timer 45 gives 22 % 20 =
			// 2.
			freeContinueButton.spriteUp = freeContinueSprites[(freeContinueTimer / 2) % 20];
			freeContinueTimer ++;
			// The shown sprite is replaced only while the button is not held, so the pressed
			// sprite stays visible.
			if (!freeContinueButton.isDown())
			{
				freeContinueButton.spriteRenderer.sprite = freeContinueButton.spriteUp;
			}
		}

		if (closeButton.isPressed() || Input.GetKeyDown(KeyCode.Escape)) 
		{
			 
			AdsManager.instance.EndOfGame();

			Transition.instance.fadeIn("game", Transition.TYPE.TILES);

			// Bands are tested from the top down, so each score falls into exactly one; for
			// example, 17 logs "score 15-19", and anything under 5, including 0, logs "score 1-4".
			if (GameController.instance.score >= 30)
			{
				// google analytics
				GameServices.TrackScreenView("score 30+");
			}
			else if (GameController.instance.score >= 20)
			{
				// google analytics
				GameServices.TrackScreenView("score 20-29");
			}
			else if (GameController.instance.score >= 15)
			{
				// google analytics
				GameServices.TrackScreenView("score 15-19");
			}
			else if (GameController.instance.score >= 10)
			{
				// google analytics
				GameServices.TrackScreenView("score 10-14");
			}
			else if (GameController.instance.score >= 5)
			{
				// google analytics
				GameServices.TrackScreenView("score 5-9");
			}
			else
			{
				// google analytics
				GameServices.TrackScreenView("score 1-4");
			}
		} 
		// A press without enough gems is ignored, with no message.
		if (payButton.isPressed() && GlobalSettings.getSharedInstance().totalGems >= currentCost) 
		{
			GlobalSettings.getSharedInstance().addOrSpendGems(-currentCost);
			GameController.instance.gemText.setStringValue(GlobalSettings.instance.totalGems.ToString());
			GameController.instance.gemCounterFlashTimer = 1;
			close();

			if (GameController.instance.score > 5)
			{
				GameController.instance.best.SetActive(false);
			}
			GameController.instance.character.revive(true);
			SoundManager.getInstance().playSound("gem spend", 0.8f);
			GameServices.TrackEvent("continue popup", "spend gems", string.Empty);
		}
		if (watchButton.isPressed())
		{
			// The button is disabled first so that repeated presses cannot request another ad
			// while one is playing.
			watchButton.setClickable(false);
			SoundManager.getInstance().stopMusic();
			GameServices.ShowVideoAd();
		}
		if (freeContinueButton.isPressed())
		{
			freeContinueButton.setClickable(false);
			// This is the same flag open reads, so after a free continue neither the free continue
			// nor the ad is offered again.
			GameController.instance.continuePopup.hasWatchedAd = true;
			GameController.instance.continuePopup.close();
			GameController.instance.character.revive(false);
			SoundManager.getInstance().playSound("gem spend", 0.8f);
		}
	}
	
}
