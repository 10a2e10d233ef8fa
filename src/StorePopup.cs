using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The gem store. A buy button hands its tier to the billing side (AdUtils.rewardCoins); the gems
/// arrive only through the callbacks (GameController.rwdCoinSuccess, InAppPurchaseListener).
/// </summary>
public class StorePopup : PopupWindow
{
	public enum PROVENANCE
	{
		NONE,
		UNLOCK
	}

	public static string[] tiers = { "gems_tier_1", "gems_tier_2", "gems_tier_3" };
	public static Dictionary<string, string> tierPrices = new Dictionary<string, string>();
	public static Dictionary<string, int> tierQuantities = new Dictionary<string, int>
	{
		{ "gems_tier_1", 200 },
		{ "gems_tier_2", 500 },
		{ "gems_tier_3", 1200 }
	};

	public SimpleButton closeButton;
	public SimpleButton[] buyButtons;
	public TextComponent[] priceTexts;
	public PROVENANCE provenance;

	public override void open(bool _overlay = true)
	{
		base.open(_overlay);
		for (int i = 0; i < tiers.Length; i++)
		{
			string price;
			tierPrices.TryGetValue(tiers[i], out price);
			priceTexts[i].setStringValue(price ?? "");
		}
	}

	public override void Update()
	{
		base.Update();
		for (int i = 0; i < tiers.Length; i++)
		{
			if (buyButtons[i].isPressed())
			{
				AdUtils.rewardCoins(tiers[i]);
			}
		}
		if (closeButton.isPressed())
		{
			close();
		}
	}
}
