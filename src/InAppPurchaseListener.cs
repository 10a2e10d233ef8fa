/*
 * Receives store results. RemoveAds stores "AdsRemoved" in PlayerPrefs. PricesFetched parses a
 * JSON object mapping product keys to price strings, formats each price and adds it to
 * StorePopup.tierPrices. PurchaseCompleted credits gems from StorePopup.tierQuantities and
 * refreshes the in-game gem counter.
 */
using UnityEngine;
using System.Collections.Generic;
using MiniJSON;


public class InAppPurchaseListener : MonoBehaviour {

	public void RemoveAds (){
		PlayerPrefs.SetString("AdsRemoved","true");
		PlayerPrefs.Save();
		Debug.Log("In App Purhcase: ads removed");
		GameServices.TrackEvent ("IAP", "purchase completed", "remove ads");

	}

	public void PricesFetched (string msg){
		Dictionary<string, object> data = Json.Deserialize(msg) as Dictionary<string, object>;

		Debug.Log("Alex: Prices fetched = " + msg);

		foreach ( KeyValuePair<string, object> tierPrice in data ){
			Debug.Log(tierPrice.Key + " -> " + tierPrice.Value.ToString());

			string val = tierPrice.Value.ToString();
			bool hasSign = false;

			// Only the first currency code found is swapped for its symbol, for example "0.99 USD"
			// becomes "0.99 $".
			if(val.Contains("USD")){
				val = val.Replace("USD", "$");
				hasSign = true;
			}else if (val.Contains("GBP")){
				val = val.Replace("GBP", "£");
				hasSign = true;
			}else if (val.Contains("EUR")){
				val = val.Replace("EUR", "€");
				hasSign = true;
			}else if (val.Contains("JPY")){
				val = val.Replace("JPY", "¥");
				hasSign = true;
			}


			// With no symbol swap, a space is inserted where the leading run ends: "1,99€" gives
			// "1,99 €", and "€1.99" gives "€ 1.99".
			if(!hasSign){

				if(charIsNumber(val[0])){
					int i=0;
					for (; i < val.Length && charIsNumber(val[i]); ++i);
					val = val.Insert(i," ");
				}else{
					int i=0;
					for (; i < val.Length && !charIsNumber(val[i]); ++i);
					val = val.Insert(i," ");
				}

			}

			// Dictionary.Add throws ArgumentException on a key that is already present, so the
			// same keys cannot be added twice.
			StorePopup.tierPrices.Add(tierPrice.Key,val);

		}
	}

	/// <summary>
	/// Dot, comma and space count as part of a number, so separators stay with the digits when the
	/// split point is found.
	/// </summary>
	bool charIsNumber(char c){
		if(c == '0'|| c == '1'|| c == '2'|| c == '3'|| c == '4'|| c == '5'|| c == '6'|| c == '7'|| c == '8'|| c == '9' || c == '.' || c == ',' || c==' '){
			return true;
		}
		return false;
	}

	public void PurchaseCompleted (string product){
		Debug.Log("PURCHASE COMPLETED: "+product);
		// The indexer throws KeyNotFoundException if the product has no entry in tierQuantities.
		GlobalSettings.getSharedInstance().addOrSpendGems(StorePopup.tierQuantities[product]);
		// The on-screen gem counter is updated only while a GameController instance exists.
		if(GameController.instance!=null){
			GameController.instance.gemText.setStringValue(GlobalSettings.instance.totalGems + "");
			GameController.instance.gemCounterFlashTimer = 1;
		}

		GameServices.TrackEvent("IAP", "purchase completed", product);
	}


}
