/*
 * Keeps an auto-sign-in preference in the PlayerPrefs key "auto sign in", mirrored in a static
 * flag. It also sends the first sign-in request to GooglePlayServicesUserSignIn and every later
 * one to ForceSignIn.
 */
using UnityEngine;

public class GoogleSignoutListener : MonoBehaviour {
	public static bool autoSignIn = false;
	public static bool hasCalledSignIn = false;

	public static void init(){
		// A missing key counts as enabled, so a first launch has auto sign-in turned on.
		if (!PlayerPrefs.HasKey("auto sign in") || (PlayerPrefs.GetInt("auto sign in") == 1))
			autoSignIn = true;
		else
			autoSignIn = false;
	}

	public void ActivateAutoSignIn(){
		autoSignIn = true;
		PlayerPrefs.SetInt("auto sign in", 1);
		PlayerPrefs.Save();
	}

	public void CancelAutoSignIn(){
		autoSignIn = false;
		PlayerPrefs.SetInt("auto sign in", 0);
		PlayerPrefs.Save();
	}

	public static void signIn(){
		if (hasCalledSignIn) {
			GameServices.ForceSignIn();
		} else {
			GameServices.GooglePlayServicesUserSignIn();
			hasCalledSignIn = true;
		}
	}
}
