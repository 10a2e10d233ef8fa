using UnityEngine;

/// <summary>
/// The ads of a run, handed on to the native side through AdUtils and GameServices.
/// </summary>
public class AdsManager
{
	public static AdsManager instance = new AdsManager();

	public void LoadAd()
	{
		AdUtils.startSession();
	}

	public bool AreAdsRemoved()
	{
		return PlayerPrefs.GetString("AdsRemoved") == "true";
	}

	public void EndOfGame()
	{
		if (!AreAdsRemoved())
		{
			GameServices.ShowAd();
		}
	}
}
