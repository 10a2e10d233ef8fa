/*
 * A popup that offers to unlock the main menu's selected level for gems. open looks up the price
 * from the selected level, shows it with a matching header, records that the price was seen and
 * refreshes the level select. Update polls the buttons every frame: the no button or Escape
 * closes, and the yes button either spends the gems and unlocks the level or sends the player to
 * the store. close re-enables the main menu buttons.
 */
using UnityEngine;

public class UnlockPopup : PopupWindow  {
	public TextComponent costText;
	public SimpleButton yesButton;
	public SimpleButton noButton;
	
	public GameObject header;
	
	public Sprite[] headerSprites;
	
	public MainMenu mainMenu;
	
	private int cost;
	
	/// <summary>
	/// Indexed by mainMenu.selectedLevel: levels 1 to 3 cost 200, 400 and 600 gems.
	/// </summary>
	private int[] costs = {
		0,
		200,
		400,
		600,
	};
	
	//-------------------------
	
	public override void Start() {
		base.Start();
	}
	
	//------------------------------
	
	public override void open(bool _overlay = true) {
		base.open(_overlay);
		
		cost = costs[mainMenu.selectedLevel];
		costText.setStringValue("A " + cost.ToString());
		
		// Header sprites are offset by one, so level 1 uses headerSprites[0].
		header.GetComponent<SpriteRenderer>().sprite = headerSprites[mainMenu.selectedLevel - 1];
		
		// Keys look like "has seen price 2". The flag is saved before updateLevelSelect so the
		// refreshed menu can read it.
		PlayerPrefs.SetInt("has seen price " + mainMenu.selectedLevel.ToString(), 1);
		PlayerPrefs.Save();
		
		mainMenu.updateLevelSelect();

        GameServices.TrackScreenView("unlock popup");
		GameServices.TrackEventWithValue("unlock popup", "show popup", "gems", GlobalSettings.getSharedInstance().totalGems);
	}
	
	//-------
	
	public override void Update() {
		base.Update();
		
		if(noButton.isPressed() || Input.GetKeyDown(KeyCode.Escape)) {
			close();
			
			GameServices.TrackEvent("unlock popup", "closed", string.Empty);
		}
		
		if(yesButton.isPressed()) {
			// For example, 450 gems against a cost of 400 unlocks the level and leaves 50.
			if(GlobalSettings.getSharedInstance().totalGems >= cost) {
				mainMenu.unlockLevel();
				GlobalSettings.getSharedInstance().addOrSpendGems(-cost);
				
				GameController.instance.gemText.setStringValue(GlobalSettings.instance.totalGems.ToString());
				GameController.instance.gemCounterFlashTimer = 1;

				SoundManager.getInstance().playSound("gem spend", 1.0f, false); 

				// Counts unlocked levels 1 to 3 after this unlock: the first unlock reports
				// SHORTCUT and unlocking all three reports TUNNELS_EVERYWHERE.
				int count = 0;
				if(GlobalSettings.getSharedInstance().getLevelUnlocked(1)) {
					count ++;
				}
				
				if(GlobalSettings.getSharedInstance().getLevelUnlocked(2)) {
					count ++;
				}
				
				if(GlobalSettings.getSharedInstance().getLevelUnlocked(3)) {
					count ++;
				}
				
				if(count == 1) {
					Achievements.report(Achievements.ACHIEVEMENTS.SHORTCUT);
				}
				else if(count == 3) {
					Achievements.report(Achievements.ACHIEVEMENTS.TUNNELS_EVERYWHERE);
				}
				
				close();

                GameServices.TrackEvent("unlock popup", "unlocked", string.Empty);
			}
			else {
				GameController.instance.storePopup.open();
				
				// The store is told the visit came from this popup.
				GameController.instance.storePopup.provenance = StorePopup.PROVENANCE.UNLOCK;
				
				close();
				
				GameServices.TrackEvent("unlock popup", "not enough gems: goes to shop", string.Empty);
			}
		}
	}
	
	//------
	
	public override void close() {
		base.close();
		
		mainMenu.levelSelectButton.setClickable(true);
		
		mainMenu.leftButton.setClickable(true);
		mainMenu.rightButton.setClickable(true);
		
		mainMenu.achievementButton.setClickable(true);
		mainMenu.highscoreButton.setClickable(true);
		
		mainMenu.removeAdsButton.setClickable(true);
		mainMenu.moreRalnozoButton.setClickable(true);
	}
	
	//------
}
