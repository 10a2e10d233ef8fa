/*
 * Reacts to ad outcomes. A watched rewarded video marks the continue popup as used, closes it and
 * revives the character; an unwatched one re-enables the watch button. Interstitial start and end
 * pause and resume time and music.
 */
using UnityEngine;

public class IcentivizedAdListener : MonoBehaviour {
	
	public void VideoWatched (){
		Debug.Log("Video watched");
		GameController.instance.continuePopup.hasWatchedAd = true;
		GameController.instance.continuePopup.close();
		GameController.instance.character.revive(false);
		
		SoundManager.getInstance().playSound("gem spend",0.8f,false);
		if(SoundManager.getInstance().musicEnabled == 1){
			SoundManager.getInstance().playMusic("game", 0.8f,0f);
		}
	}

	public void VideoNotWatched (){
		Debug.Log("Video not watched");
		GameController.instance.continuePopup.watchButton.setClickable(true);
		if(SoundManager.getInstance().musicEnabled == 1){
			SoundManager.getInstance().playMusic("game", 0.8f,0f);
		}		
	}
	
	public void InterstitialAdStarted (){
		SoundManager.instance.fadeOutMusic(0f,0.1f);
		// A time scale of zero freezes scaled-time gameplay while the interstitial runs;
		// InterstitialAdEnded sets it back to 1.
		Time.timeScale = 0f;
	}
	
	public void InterstitialAdEnded (){
		SoundManager.instance.fadeOutMusic(0.8f,0.1f);
		Time.timeScale = 1f;
	}

}
