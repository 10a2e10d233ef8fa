/*
 * Picks one cross-promoted game per launch from a remotely fetched XML list. Awake lets only the
 * first object run Init, which counts sessions in PlayerPrefs and starts the XML request. When the
 * download succeeds, LoadCrossPromotionParameters reads the timing settings and slot elements into
 * AdUnit components on this object, leaving out games already installed and this game itself. It
 * then calls SelectCurrentSlot, which decides from the session number and a rolling counter kept
 * in PlayerPrefs whether to set popupAd. If the request fails, no units are built and popupAd
 * stays null.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

public class CrossPromotion : MonoBehaviour {
	protected string gameIdentifier = "stretchdungeon";
	protected string crossPromotionConfigFileURL = "http://www.gamestudio.example/interchange/crosspromotion/xml/";
	
	protected string moreRalnozoURL = "http://www.gamestudio.example/";
	
	protected int currentSession;
	protected int frequency = 1; // 0 = deactivate cross promotion for this game
	protected int startSessionThreshold = 1;
	protected int resetPeriod = 24;
	/// <summary>
	/// Index source for choosing a slot; it is saved under "crossPromotionRollingCounter" so it
	/// advances across sessions until the reset period passes.
	/// </summary>
	protected int rollingCounter;
	protected int currentSlotId = -1;
	protected bool crossPromotionDisplayed = false;
	public bool crossPromotionCurrentlyDisplayed = false;
	
	public List<AdUnit> units = new List<AdUnit>();
	public AdUnit popupAd;
	
	public static CrossPromotion instance;
	
	//------------------------------

	void Awake() {
		// Only the first object becomes the instance and survives scene loads; any later copy is
		// destroyed, so Init and the download run once.
		if(!instance) {
            Init();
			
			instance = this;
			DontDestroyOnLoad(gameObject);	
		}
		else {
			Destroy(gameObject);
		}
	}

	//------------------------------
	
	void Init() {
		
		// Read before it is incremented, so currentSession is 0 on the first launch and 1 on the
		// second.
		currentSession = PlayerPrefs.GetInt("crossPromotionSessionNumber", 0);
		
		
		PlayerPrefs.SetInt("crossPromotionSessionNumber", currentSession + 1);
		
		PlayerPrefs.Save();
		
		// Seconds are counted from 08:00 UTC on 1 Jan 1970, so the value is Unix time minus 28800.
		// SelectCurrentSlot uses the same formula, so the stored times stay comparable.
		var t0 = new System.DateTime(1970, 1, 1, 8, 0, 0, System.DateTimeKind.Utc);
		var t  =System.DateTime.UtcNow;
		var currentTimestamp = (int)((t - t0).TotalSeconds);
		
		// Editor and other platforms also send "ios" and keep the default studio URL.
		var platformString = "ios";
		
		if(Application.platform == RuntimePlatform.Android) {
			if(GlobalSettings.AMAZON) {
				platformString = "amazon";			
				moreRalnozoURL = "http://www.amazon.com/s/ref=bl_sr_mobile-apps?_encoding=UTF8&field-brandtextbin=Ralnozo%20Limited&node=2350149011";
			}
			else {
				platformString = "play";			
				moreRalnozoURL = "https://play.google.com/store/apps/developer?id=Ralnozo";
			}
		}
		else if(Application.platform == RuntimePlatform.IPhonePlayer) {
			platformString = "ios";
			
			moreRalnozoURL = "https://itunes.apple.com/developer/ralnozo/id568079484";
		}
		
		// With the Play store, the request is the base URL followed by
		// "?app=stretchdungeon&type=play&t=" and the current timestamp.
		StartCoroutine(WaitForXMLFileRequest(new WWW(crossPromotionConfigFileURL + "?app=" + gameIdentifier + "&type=" + platformString + "&t=" + currentTimestamp)));
	}
	
	//------------------------------
	
	private System.Collections.IEnumerator WaitForXMLFileRequest(WWW www) {
        // Wait for download to complete
        yield return www;
        
		// On error, SelectCurrentSlot is never called, so no slot is chosen for this session.
		if (www.error == null) {
			LoadCrossPromotionParameters(www.text);
		} else {
			Debug.Log("Cross-promotion Error");
		}
    }

	//------------------------------
	
	void LoadCrossPromotionParameters(string data) {
		
		var xmlDoc = new XmlDocument();
		// With no resolver, external resources referenced by the document are not fetched.
		xmlDoc.XmlResolver = null;
		xmlDoc.LoadXml(data);
		
		// Only the first crossPromotion element is read; if it or an attribute is missing, the
		// field defaults are kept. A non-numeric attribute makes int.Parse throw, which stops the
		// method before any slot is read.
		var crossPromotionList = xmlDoc.GetElementsByTagName("crossPromotion");
		XmlNode crossPromotion = null;
		if (crossPromotionList.Count > 0) {
			crossPromotion = crossPromotionList.Item(0);
		}
		
		if (crossPromotion?.Attributes.GetNamedItem("frequency") != null) {
			frequency = int.Parse(crossPromotion.Attributes.GetNamedItem("frequency").Value);
		}
		if (crossPromotion?.Attributes.GetNamedItem("start") != null) {
			startSessionThreshold = int.Parse(crossPromotion.Attributes.GetNamedItem("start").Value);
		}
		if (crossPromotion?.Attributes.GetNamedItem("reset") != null) {
			resetPeriod = int.Parse(crossPromotion.Attributes.GetNamedItem("reset").Value);
		}
		
		// Slots are matched by tag anywhere in the document, and a slot lacking "image" or "url"
		// is ignored.
		var slotList = xmlDoc.GetElementsByTagName("slot");
		foreach (XmlNode slot in slotList) {
			
			if(slot.Attributes.GetNamedItem("image") != null && slot.Attributes.GetNamedItem("url") != null) {
				AdUnit unit = gameObject.AddComponent<AdUnit>();
				unit.Init(slot.Attributes.GetNamedItem("url").Value, slot.Attributes.GetNamedItem("image").Value);
				if(slot.Attributes.GetNamedItem("urlScheme") != null) {
					unit.urlScheme = slot.Attributes.GetNamedItem("urlScheme").Value;
				}
				if(slot.Attributes.GetNamedItem("packageName") != null) {
					unit.packageName = slot.Attributes.GetNamedItem("packageName").Value;
				}
				
				// Skipped slots never reach the units list, so units keeps XML order minus
				// installed and own games, and that order decides which slot the rolling counter
				// picks.
				if(IsGameInstalled(unit.urlScheme, unit.packageName)) {
					continue;
				}
				
				if(unit.packageName == "com.ralnozo." + gameIdentifier) {
					continue;
				}
				
				unit.Load();			
				
				units.Add(unit);
			}
		}
		
		SelectCurrentSlot();
	}
	
	//------------------------------
	
	void SelectCurrentSlot() {
		
		// Defaults to 0 when never stored, so the first eligible session always takes the reset
		// branch.
		var lastSessionTime = PlayerPrefs.GetInt("crossPromotionLastSessionTime", 0);
		
		var t0 = new System.DateTime(1970, 1, 1, 8, 0, 0, System.DateTimeKind.Utc);
		var t  =System.DateTime.UtcNow;
		var currentTimestamp = (int)((t - t0).TotalSeconds);
		
		var timestampDifference = currentTimestamp - lastSessionTime;
		
		// A session is eligible when it is at least the start value and its distance from it is a
		// multiple of frequency. For example, start 1 and frequency 3 give sessions 1, 4, 7.
		// Checking frequency > 0 first keeps a zero out of the modulo.
		if(frequency > 0 && ((currentSession - startSessionThreshold) % frequency == 0) && currentSession >= startSessionThreshold) {
			
			// The period is in hours, so 24 means 86400 seconds. The stored time changes only on a
			// reset, so the window runs from the last reset, not from the last session.
			if(timestampDifference >= (resetPeriod * 3600)) {
				PlayerPrefs.SetInt("crossPromotionLastSessionTime", currentTimestamp);
				
				rollingCounter = 0;
			}
			else {				
				// A missing counter reads as -1 and becomes 0.
				rollingCounter = PlayerPrefs.GetInt("crossPromotionRollingCounter", -1) + 1;
			}
			
			PlayerPrefs.SetInt("crossPromotionRollingCounter", rollingCounter);
			
			if(units.Count > 0) {
				// For example, counter 4 with 3 units gives slot 1. With no units, currentSlotId
				// stays -1.
				currentSlotId = rollingCounter % units.Count;
			}
		}
		
		// Outside an eligible session currentSlotId is still -1, so popupAd is left null.
		if(currentSlotId >= 0) {
			popupAd = units[currentSlotId];
			popupAd.Load();
		}
		
		PlayerPrefs.Save();
		
	}
	
	//------------------------------
	
	public void SetCrossPromotionDisplayed(bool value) {
		crossPromotionDisplayed = value;
	}
	
	public bool GetCrossPromotionDisplayed() {
		return crossPromotionDisplayed;
	}
	
	//------------------------------
	
	public bool IsGameInstalled(string urlScheme, string packageName) {
		if(Application.platform == RuntimePlatform.Android) {
			return GameServices.IsAppInstalled(packageName);
		}
		else if(Application.platform == RuntimePlatform.IPhonePlayer) {
			return GameServices.IsAppInstalled(urlScheme);
		}
		
		return false;
	}
	
	//-----------------------------
	
	public void OpenMoreRalnozo() {
		// Set in Init to a store developer page on Android and iOS; other platforms keep the
		// studio site.
		if(moreRalnozoURL != null) {
			Application.OpenURL(moreRalnozoURL);
		}
	}
}
