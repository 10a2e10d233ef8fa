/*
 * Starts the app from the splash scene. Start sets the frame rate, sets up sign-in, in-app
 * products, analytics and video ads, gets the sound manager, hides the animation and requests the
 * fade to TitleScreen. FixedUpdate counts ticks, plays the splash sounds at fixed ticks and
 * requests the same fade on every tick, and a click also requests it.
 */
using UnityEngine;
using GAF;
using GAF.Animation;
using GAF.Core;
using GAF.Loader; 
using GAF.Managers;
using GAF.Modifiers;
using GAF.Network;
using GAF.Objects;
using GAF.Shaders;
using GAF.Utils;

public class RalnozoIntro : MonoBehaviour
{	
	public GAFMovieClip anim;
	int timer;
	
	void Start()
	{
		Application.targetFrameRate = 60;
		
		if (GameCenterSingleton.Instance != null) 
		{
			GameCenterSingleton.Instance.Initialize();
		}
		GoogleSignoutListener.init();
		// Sign-in is attempted only when autoSignIn is set after init.
		if (GoogleSignoutListener.autoSignIn)
		{
			GoogleSignoutListener.signIn();
		}
		
		
		GameServices.FetchInAppProducts();
		GameServices.StartGoogleAnalytics("YOUR_ANALYTICS_TRACKING_ID");
		GameServices.LoadVideoAd("YOUR_VIDEO_AD_ZONE_ID");
		
		// sound manager
		SoundManager.getInstance();
		
		Transition.instance.fadeIn("TitleScreen", Transition.TYPE.NONE);
		anim.gameObject.active = false;
		
		
		
	}
		
	void FixedUpdate()
	{
		timer++;
		// Sound cues are timed in FixedUpdate ticks: the rat at 65, inflate at 120, deflate at
		// 139, the second rat at 150, and the logo sound at 180.
		if (timer == 65)
		{
			SoundManager.getInstance().playSound("rat");
		}
		if (timer == 120) 
		{
			SoundManager.getInstance().playSound("inflate");
		}
		if (timer == 139) 
		{
			SoundManager.getInstance().playSound("deflate", 0.3f);
		}
		if (timer == 150) 
		{
			SoundManager.getInstance().playSound("rat2");
		}
		if (timer == 180)
		{
			SoundManager.getInstance().playSound("ralnozo");
		}
		if (timer == 240)
		{
			Transition.instance.fadeIn("TitleScreen", Transition.TYPE.NONE);
		}
		if (timer >= 0)
		{
			Transition.instance.fadeIn("TitleScreen", Transition.TYPE.NONE);
		}
		
	}
	
	void Update()
	{
		
		if (Input.GetMouseButtonDown(0))
		{
			Transition.instance.fadeIn("TitleScreen", Transition.TYPE.NONE);
		}
		
		
	}
}
