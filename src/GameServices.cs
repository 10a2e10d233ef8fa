/*
 * Wraps platform services behind static calls so game code never touches the Java bridge directly.
 * Analytics, screenshot sharing, sign-in, achievements, product fetching, video-ad loading and
 * game-data saving are forwarded to static methods of a Java class named by packageName plus
 * ".Main" through Unity's AndroidJavaClass. Interstitial and rewarded-video display go through
 * AdUtils instead, and only when AdUtils does not report ads as removed. Each bridged call builds
 * its own AndroidJavaClass, so no Java state is held on this side between calls.
 */
using UnityEngine;

public class GameServices : MonoBehaviour
{
	/// <summary>
	/// Every bridge call appends ".Main" to this prefix, so changing it redirects all Java calls at
	/// once.
	/// </summary>
	protected static string packageName   = "com.ralnozo.unityplugins";

	//GOOGLE ANALYTICS -------------------------------

	public static void UseAppleAds () {}

	public static void StartGoogleAnalytics (string trackingId)
	{
		// CallStatic finds the Java method by name and by the types of the arguments, so the Java
		// side must accept one String here.
		new AndroidJavaClass(packageName + ".Main").CallStatic("startGoogleAnalytics", trackingId);
	}

	public static void TrackEvent (string category, string action, string label)
	{
		new AndroidJavaClass(packageName + ".Main").CallStatic("trackEvent", category, action, label);
	}

	public static void TrackEventWithValue (string category, string action, string label, double value)
	{
		// The value is passed as a C# double, so the Java method must take a double as its fourth
		// parameter.
		new AndroidJavaClass(packageName + ".Main").CallStatic("trackEventWithValue", category, action, label, value);
	}

	public static void TrackScreenView (string screenName)
	{
		new AndroidJavaClass(packageName + ".Main").CallStatic("trackScreenView", screenName);
	}

	//INTERSTITIALS -------------------------------

	public static void LoadAd (string adUnitId)
	{
	}

	public static void ShowAd ()
	{
		// Nothing is shown here directly: the request goes to AdUtils.loadInterstitialAd, and it
		// is skipped entirely once ads have been removed.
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
		new AndroidJavaClass(packageName + ".Main").CallStatic("socialShareWithScreenshot", service, message);
	}

	public static void TakeScreenShotForSharing ()
	{
		new AndroidJavaClass(packageName + ".Main").CallStatic("takeScreenShotForSharing");
	}

	//GPGS --------------------------------------

	public static void GooglePlayServicesUserSignIn ()
	{
		new AndroidJavaClass(packageName + ".Main").CallStatic("googlePlayServicesUserSignIn");
	}
	
	public static void SubmitScore (string leaderboardId, int score)
	{
	}

	public static void ShowLeaderboard (string leaderboardId)
	{
	}

	public static void ReportAchievement (string achievementId)
	{
		new AndroidJavaClass(packageName + ".Main").CallStatic("reportAchievement", achievementId);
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
		new AndroidJavaClass(packageName + ".Main").CallStatic("forceSignIn");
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
		new AndroidJavaClass(packageName + ".Main").CallStatic("fetchInAppProducts");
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
		// CallStatic<bool> hands back the Java method's boolean result directly.
		return new AndroidJavaClass(packageName + ".Main").CallStatic<bool>("isAppInstalled", appPackageName);
	}	
	
	//VIDEO ADS -------------------------------

	public static void LoadVideoAd(string adId)
	{
		new AndroidJavaClass(packageName + ".Main").CallStatic("loadVideoAd", adId);
	}	
	
	public static void ShowVideoAd()
	{
		// This uses the same ad-removal check as ShowAd, but for the rewarded video.
		if(!AdUtils.getIsRemoveAd()){
			AdUtils.loadRewardVideoAd();
		}
	}
	
	public static bool IsVideoAdAvailable()
	{
		// This reflects only the ad-removal flag, so it returns true whenever ads are not removed.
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
		// The using block disposes the Java class reference as soon as the call returns, instead
		// of leaving it for garbage collection.
		using (AndroidJavaClass main = new AndroidJavaClass(packageName + ".Main"))
			main.CallStatic("saveGameData", data);
	}
}
