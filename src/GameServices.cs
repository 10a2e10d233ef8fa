using UnityEngine;

public class GameServices : MonoBehaviour
{
	protected static string packageName   = "com.ralnozo.unityplugins";

	//GOOGLE ANALYTICS -------------------------------

	public static void UseAppleAds () {}

	public static void StartGoogleAnalytics (string trackingId) {}

	public static void TrackEvent (string category, string action, string label) {}

	public static void TrackEventWithValue (string category, string action, string label, double value) {}

	public static void TrackScreenView (string screenName) {}

	//INTERSTITIALS -------------------------------

	public static void LoadAd (string adUnitId)
	{
	}

	public static void ShowAd ()
	{
		if(!AdUtils.getIsRemoveAd()){
			AdUtils.loadInterstitialAd();
		}
	}

	public static bool IsAdLoaded ()
	{
		return false;
	}

	public static bool IsAdDisplayed ()
	{
		return false;
	}
	
	public static void ShowExitConfirm()
	{
	}
	//SOCIAL -------------------------------

	public static void SocialShare (string service, string message)
	{
	}

	public static void SocialShareWithScreenshot (string service, string message)
	{
	}

	public static void TakeScreenShotForSharing ()
	{
	}

	//GPGS --------------------------------------

	public static void GooglePlayServicesUserSignIn ()
	{
	}
	
	public static void SubmitScore (string leaderboardId, int score)
	{
	}

	public static void ShowLeaderboard (string leaderboardId)
	{
	}

	public static void ReportAchievement (string achievementId)
	{
	}

	public static void ShowAchievements ()
	{
	}	

	public static bool IsPlayerSignedIn ()
	{
		return false;
	}

	public static void ForceSignIn ()
	{
	}
	
	public static void ForceSignOut ()
	{
	}
	

	//IN APP PURCHASES -----------------------------

	public static void RemoveAdsInApp ()
	{
	}
	
  	public static void FetchInAppProducts ()
	{
	}
	
	
	public static void RestoreInApp ()
	{
	}

	public static void PurchaseInApp (string inAppId)
	{
	}
	
	public static void PurchaseConsumableInApp (string inAppId)
	{
	}	

	//OTHERS -----------------------------

	public static bool IsAppInstalled (string appPackageName)
	{
		return false;
	}	
	
	//VIDEO ADS -------------------------------

	public static void LoadVideoAd(string adId)
	{
	}	
	
	public static void ShowVideoAd()
	{
		if(!AdUtils.getIsRemoveAd()){
			AdUtils.loadRewardVideoAd();
		}
	}
	
	public static bool IsVideoAdAvailable()
	{
		return !AdUtils.getIsRemoveAd();
	}	
	

	//RECORDING -------------------------------

	public static bool recordingIsSupported()
	{
		return false;
	}	
	
	public static void showPreviewRecording()
	{
	}	
	
	public static void startNextRecording()
	{
	}	
		
	
	public static void stopCurrentRecording()
	{
	}		
	
	public static void SaveGameData(string data)
	{
		new AndroidJavaClass(packageName + ".Main").CallStatic("saveGameData", data);
	}
}
