/*
 * Forwards ad, session, reward, pause and quit requests from C# to static methods of a Java class
 * through Unity's Android bridge. Each wrapper builds a fresh AndroidJavaClass from className and
 * calls the Java static method of the same name, passing at most one string, so no state is kept
 * between calls; only getIsRemoveAd reads a result back.
 */
using System;
using UnityEngine;

public class AdUtils{
	/// <summary>
	/// Fully qualified Java class name that every wrapper resolves; changing it redirects all calls
	/// at once.
	/// </summary>
	static String className = "com.garbenix.utils.AdUtils";

	public static void loadInterstitialAd(){
		AndroidJavaClass classObj = new AndroidJavaClass (className);
		classObj.CallStatic ("loadInterstitialAd");
	}

	public static void loadRewardVideoAd(){
		AndroidJavaClass classObj = new AndroidJavaClass (className);
		classObj.CallStatic ("loadRewardVideoAd");
	}

	public static void quitGame(){
		AndroidJavaClass classObj = new AndroidJavaClass (className);
		classObj.CallStatic ("quitGame");
	}

	public static bool getIsRemoveAd(){
		AndroidJavaClass classObj = new AndroidJavaClass (className);
		// CallStatic<bool> converts the Java boolean return value into a C# bool.
		return classObj.CallStatic<bool> ("getIsRemoveAd");
	}

	public static void pauseGame(){
		AndroidJavaClass classObj = new AndroidJavaClass (className);
		classObj.CallStatic ("pauseGame");
	}

	public static void loadInterstitialAdBetweenScreens(String screenname){
		AndroidJavaClass classObj = new AndroidJavaClass (className);
		// The screen name is passed as the only Java argument.
		classObj.CallStatic ("loadInterstitialAdBetweenScreens",screenname);
	}

	public static void startSession(){
		AndroidJavaClass classObj = new AndroidJavaClass (className);
		classObj.CallStatic ("startSession");
	}

	public static void finishSession(){
		AndroidJavaClass classObj = new AndroidJavaClass (className);
		classObj.CallStatic ("finishSession");
	}

	public static void rewardCoins(string key){
		// The key is logged before it is forwarded unchanged.
		Debug.Log ("click pay ====="+key);
		AndroidJavaClass classObj = new AndroidJavaClass (className);
		classObj.CallStatic ("rewardCoins", key);
	}
	public static void autoAd(){
		AndroidJavaClass classObj = new AndroidJavaClass (className);
		classObj.CallStatic ("autoAd");
	}
}
