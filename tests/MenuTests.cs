using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

/// <summary>The continue popup, level select, store, pause menu, sound, cross promotion, achievements, sign-in, the native side's callbacks and sharing (jobs 9-12, 15-20).</summary>
public class MenuTests
{
	/// <summary>
	/// This is the log prefix of a call on the native ad helper. Tests append the method and its
	/// arguments, as in "loadInterstitialAd()", to count exact calls.
	/// </summary>
	const string java = "[java] com.garbenix.utils.AdUtils.";
	GameController g;

	/// <summary>Kills the hero on a spike of the test's own once he can die again and steps until the score has slid in above the continue popup; answers the price it shows.</summary>
	string die()
	{
		// Waits at most 200 steps for the revive timer to reach 0, so a hero revived by an earlier
		// die() can be killed again.
		Assert.True(Play.until(() => g.character.reviveTimer == 0, 200));
		GameObject spike = Object.Instantiate(g.spike_pref);
		Play.touch(spike, g.character.gameObject);
		// The spike is switched off right after the touch, so it plays no part in later frames.
		spike.SetActive(false);
		// A dead timer past 145 is the point die() takes as the score having slid in. The test
		// fails if that point is not reached within 150 steps.
		Assert.True(Play.until(() => g.character.deadTimer > 145, 150));
		Assert.True(g.continuePopup.gameObject.activeSelf);
		return g.continuePopup.cost.getStringValue();
	}

	static void tap(string name)
	{
		Assert.True(Host.Tap(name));
		// Three frames after the tap let its effects show before the next assert.
		Host.Run(3);
	}

	/// <summary>Steps until the scene has loaded that many times, and one frame more so that its scripts have started.</summary>
	static void loads(string scene, int times = 2)
	{
		// The count is of "[scene] name" lines in the whole log, so times is the total number of
		// loads. The default 2 means one reload after the first load.
		Assert.True(Play.until(() => Play.count("[scene] " + scene) == times, 200));
		Host.Step();
	}

	[Fact]
	public void payingGemsRevivesOnceAndClosingRestartsAfterAnInterstitial()
	{
		g = Play.dropped();
		// The first continue costs 15 gems. After one paid continue the second die() shows 30, so
		// the price doubles.
		Assert.Equal("15", die());
		// The popup keeps the pause menu shut.
		Host.Pause();
		tap("cog");
		Assert.False(g.pauseMenu.gameObject.activeSelf);
		// With no gems, paying leaves the popup open.
		tap("continuePay");
		Assert.True(g.continuePopup.gameObject.activeSelf);
		// This gives exactly the 15 needed, so the counter reads 0 after paying.
		GlobalSettings.instance.addOrSpendGems(15);
		g.changeScore(6);
		tap("continuePay");
		Assert.False(g.continuePopup.gameObject.activeSelf);
		Assert.Equal(0, g.character.deadTimer);
		Assert.Equal(1, g.usedContinues);
		Assert.Equal("0", g.gemText.getStringValue());
		Assert.Equal("30", die());
		tap("continueClose");
		// Closing asks the native side for one interstitial, then the game scene reloads.
		Assert.Equal(1, Play.count(java + "loadInterstitialAd()"));
		loads("game");
	}

	[Fact]
	public void watchingAnAdAsksTheNativeSideOnceAndOncePerRun()
	{
		g = Play.dropped();
		die();
		tap("continueWatch");
		// A second tap while waiting sends no second request, and the music stays paused
		// meanwhile.
		tap("continueWatch");
		Assert.Equal(1, Play.count(java + "loadRewardVideoAd()"));
		Assert.False(SoundManager.instance.musicIsPlaying);
		// A revive from an ad does not count as a used continue.
		g.success("ok");
		Assert.Equal(0, g.usedContinues);
		die();
		// After one ad in this run, the next death shows the ad as unavailable, and tapping sends
		// nothing new.
		Assert.True(g.continuePopup.adUnavailable.activeSelf);
		tap("continueWatch");
		Assert.Equal(1, Play.count(java + "loadRewardVideoAd()"));
	}

	[Fact]
	public void removedAdsGiveOneFreeContinueAndNoInterstitial()
	{
		g = Play.dropped();
		PlayerPrefs.SetString("AdsRemoved", "true");
		die();
		// With ads removed, the watch button is hidden. The first free continue revives, the
		// second leaves the hero dead, and the reload shows no interstitial.
		Assert.False(g.continuePopup.watchButton.gameObject.activeSelf);
		tap("freeContinue");
		Assert.Equal(0, g.character.deadTimer);
		die();
		tap("freeContinue");
		Assert.True(g.character.deadTimer > 0);
		tap("continueClose");
		loads("game");
		Assert.Equal(0, Play.count(java + "loadInterstitialAd()"));
	}

	[Fact]
	public void theNativeSidesCallbacksReviveRetryPayAndPause()
	{
		g = Play.dropped();
		die();
		tap("continueWatch");
		// An ad error brings the music back and allows another try, hence two requests.
		g.AdsError("no fill");
		Assert.True(SoundManager.instance.musicIsPlaying);
		tap("continueWatch");
		Assert.Equal(2, Play.count(java + "loadRewardVideoAd()"));
		g.success("ok");
		Assert.False(g.continuePopup.gameObject.activeSelf);
		Assert.Equal(0, g.character.deadTimer);
		// A tier 2 reward plus a tier 1 purchase come to 700 gems, which are shown, flashed and
		// saved under "total gems".
		g.rwdCoinSuccess("gems_tier_2");
		Object.FindObjectOfType<InAppPurchaseListener>().PurchaseCompleted("gems_tier_1");
		Assert.Equal("700", g.gemText.getStringValue());
		Assert.Equal(1, g.gemCounterFlashTimer);
		Assert.Equal(700, PlayerPrefs.GetInt("total gems"));
		Object.FindObjectOfType<InAppPurchaseListener>().RemoveAds();
		die();
		Assert.False(g.continuePopup.watchButton.gameObject.activeSelf);
		IcentivizedAdListener l = Object.FindObjectOfType<IcentivizedAdListener>();
		// An interstitial stops time while it runs and sets the time scale back to 1 when it ends.
		l.InterstitialAdStarted();
		Assert.Equal(0f, Time.timeScale);
		l.InterstitialAdEnded();
		Assert.Equal(1f, Time.timeScale);
	}

	[Fact]
	public void achievementsAreReportedToTheGameServiceOnceEach()
	{
		g = Play.dropped();
		g.changeScore(6);
		die();
		// A score of 6 passes the 5-point achievement, which is reported once, and a later death
		// does not report it again.
		Assert.Equal(1, Play.count("[java] com.ralnozo.unityplugins.Main.reportAchievement(ACHIEVEMENT_ID_SCORE_5)"));
		g.success("ok");
		die();
		Assert.Equal(1, Play.count("reportAchievement(ACHIEVEMENT_ID_SCORE_5)"));
	}

	[Fact]
	public void shareSendsTheRunsScoreWithTheScreenshotTakenAtDeath()
	{
		g = Play.dropped();
		g.changeScore(6);
		die();
		// The screenshot is taken once at death. The share line carries the run's score of 6.
		Assert.Equal(1, Play.count(".takeScreenShotForSharing()"));
		Assert.True(g.shareButton.transform.localPosition.x < 5f);
		tap("share");
		Assert.Contains(" 6 at ", Engine.log.Single(l => l.Contains(".socialShareWithScreenshot(generic, ")));
	}

	[Fact]
	public void levelSelectBrowsesAndUnlocksWithGems()
	{
		Play.start();
		// Levels 1 and 2 are available but locked, and 450 gems are enough for one unlock.
		GlobalSettings.instance.setLevelAvailable(1);
		GlobalSettings.instance.setLevelAvailable(2);
		GlobalSettings.instance.addOrSpendGems(450);
		Host.Start("game");
		MainMenu m = GameController.instance.mainMenu;
		UnlockPopup u = m.unlockPopup;
		Host.Run(2);
		Assert.Equal(1, m.selectedLevel);
		tap("levelSelect");
		Assert.Equal("A 200", u.costText.getStringValue());
		tap("unlockNo");
		Assert.False(u.gameObject.activeSelf);
		tap("levelLeft");
		tap("levelLeft");
		// Two steps left from level 1 wrap round to 3, and two steps right from 2 land on 0, so
		// the levels run from 0 to 3.
		Assert.Equal(3, m.selectedLevel);
		tap("levelSelect");
		// Level 3 was never made available, so selecting it opens no unlock popup.
		Assert.False(u.gameObject.activeSelf);
		tap("levelLeft");
		tap("levelSelect");
		Assert.Equal("A 400", u.costText.getStringValue());
		// Unlocking costs 400 of the 450 gems, leaving 50.
		tap("unlockYes");
		loads("game");
		Assert.Equal(2, GameController.instance.theme);
		// Dropping the shared instance makes getSharedInstance build a fresh one, so the asserts
		// show that the unlock, the gems and the selection persisted.
		GlobalSettings.instance = null;
		GlobalSettings s = GlobalSettings.getSharedInstance();
		Assert.True(s.getLevelUnlocked(2));
		Assert.Equal(50, s.totalGems);
		Assert.Equal(2, s.selectedLevel);
		m = GameController.instance.mainMenu;
		// The halo in play pulses up to full and back, never past it.
		Assert.True(m.halo.activeSelf);
		Assert.False(Play.until(() => m.halo.GetComponent<SpriteRenderer>().color.a > 1f, 30));
		tap("levelRight");
		tap("levelRight");
		Assert.Equal(0, m.selectedLevel);
		tap("levelSelect");
		// Level 0 loads straight away, which is the third load of the game scene.
		loads("game", 3);
		Assert.Equal(0, GameController.instance.theme);
	}

	[Fact]
	public void storeShowsFetchedPricesAndPurchasesAddGems()
	{
		Play.start();
		GlobalSettings.instance.setLevelAvailable(1);
		Host.Start("game");
		g = GameController.instance;
		InAppPurchaseListener l = Object.FindObjectOfType<InAppPurchaseListener>();
		// Prices show how codes are turned into text: JPY after the number becomes a symbol
		// ("120¥"), RUB stays with a space ("99,00 RUB"), and a leading CHF stays in front ("CHF
		// 5.00").
		l.PricesFetched("{\"gems_tier_1\":\"1.99USD\",\"gems_tier_2\":\"4.49GBP\",\"gems_tier_3\":\"9.99EUR\",\"a\":\"120JPY\",\"b\":\"99,00RUB\",\"c\":\"CHF5.00\"}");
		Assert.Equal(new[] { "120¥", "99,00 RUB", "CHF 5.00" }, new[] { "a", "b", "c" }.Select(k => StorePopup.tierPrices[k]));
		Host.Run(2);
		tap("levelSelect");
		// With no gems, agreeing to unlock closes the unlock popup and opens the store, marked as
		// coming from the unlock.
		tap("unlockYes");
		Assert.True(g.storePopup.gameObject.activeSelf);
		Assert.Equal(StorePopup.PROVENANCE.UNLOCK, g.storePopup.provenance);
		Assert.False(g.mainMenu.unlockPopup.gameObject.activeSelf);
		Assert.Equal(new[] { "1.99$", "4.49£", "9.99€" }, g.storePopup.priceTexts.Select(t => t.getStringValue()));
		// Buying the first tier calls the native side once and logs the pay click.
		tap("buy0");
		Assert.Equal(1, Play.count(java + "rewardCoins(gems_tier_1)"));
		Assert.Equal(1, Play.count("click pay =====gems_tier_1"));
		tap("storeClose");
		Assert.False(g.storePopup.gameObject.activeSelf);
	}

	[Fact]
	public void pauseMenuStopsTimeContinuesAndExits()
	{
		g = Play.dropped();
		// Not over the main menu.
		Host.Pause();
		Assert.False(g.pauseMenu.gameObject.activeSelf);
		// Waits until the main menu is gone and no transition is playing, since the cog only opens
		// the menu after that.
		Assert.True(Play.until(() => !g.mainMenu.gameObject.activeSelf && !Transition.instance.isPlaying()));
		tap("cog");
		Assert.True(g.pauseMenu.gameObject.activeSelf);
		Assert.Equal(0f, Time.timeScale);
		tap("pauseContinue");
		Assert.False(g.pauseMenu.gameObject.activeSelf);
		Assert.Equal(1f, Time.timeScale);
		// Leaving the app tells the native side once; the cog closing the menu does not.
		Host.Pause();
		tap("cog");
		Assert.False(g.pauseMenu.gameObject.activeSelf);
		Assert.Equal(1, Play.count(java + "pauseGame()"));
		Host.Pause();
		// A second app pause opens the menu again, and exiting loads the title screen once.
		Assert.True(g.pauseMenu.gameObject.activeSelf);
		tap("pauseExit");
		loads("TitleScreen", 1);
	}

	[Fact]
	public void soundPlaysOnRoundRobinSourcesAndObeysTheSettings()
	{
		Play.start();
		Host.Run(10);
		SoundManager s = SoundManager.instance;
		string[] clips = { "jump", "gem", "score", "swish", "impact", "chain1", "crusher", "break1" };
		foreach (string c in clips)
		{
			s.playSound(c, 0.8f, c == "jump");
		}
		// break1 takes the looping jump's source and plays once.
		Assert.Equal(1, Play.count("[sound] jump at 0.8, loop"));
		Assert.Equal(0, Play.count("[sound] break1 at 0.8, loop"));
		Assert.Equal(0, Play.playing("jump"));
		Assert.Equal(1, Play.playing("gem"));
		// An immediate second break1 does not take the gem's source. After 8 frames another break1
		// plays beside the first.
		s.playSound("break1");
		Assert.Equal(1, Play.playing("gem"));
		Host.Run(8);
		s.playSound("break1");
		Assert.Equal(2, Play.playing("break1"));
		s.playVoice("pain 1", 1f, 30);
		s.playVoice("pain 2", 1f, 30);
		// The same voice is refused within its 30-frame gap and plays once that gap has passed.
		Assert.Equal(0, Play.playing("pain 2"));
		Host.Run(30);
		s.playVoice("pain 2", 1f, 30);
		Assert.Equal(1, Play.playing("pain 2"));
		Assert.True(s.musicIsPlaying);
		s.fadeOutMusic(0f, 0.2f);
		Host.Run(5);
		Assert.False(s.musicIsPlaying);
		Assert.True(s.playMusic("game"));
		s.stopMusic();
		Assert.False(s.musicIsPlaying);
		// With music and effects both switched off and saved, a fresh game with a tap logs no
		// sound line at all in 60 frames.
		PlayerPrefs.SetInt("music enabled", 0);
		PlayerPrefs.SetInt("sfx enabled", 0);
		PlayerPrefs.Save();
		Host.Start("game");
		Host.Down();
		Host.Run(60);
		Assert.Equal(0, Play.count("[sound]"));
	}

	[Fact]
	public void aFunnelPutsTheEchoOnAndFarBelowItTakesItOffWithTheMusicBack()
	{
		g = Play.dropped();
		g.chunkBuildScoreInLevel = g.chunkscores[0];
		System.Func<AudioReverbFilter> echo = () => Camera.main.GetComponent<AudioReverbFilter>();
		Play.fly(g, () => echo() != null, 1500);
		Funnel f = Object.FindObjectOfType<Funnel>();
		AudioSource music = Object.FindObjectsOfType<AudioSource>().Single(a => a.clip != null && a.clip.name == "game");
		// Once the echo is on, the music drops to 0.22 within 30 frames. It goes back to 0.8 after
		// the echo comes off, which happens 94 to 95 units below the funnel.
		Assert.True(Play.until(() => music.volume == 0.22f, 30));
		Play.fly(g, () => echo() == null, 300);
		Assert.InRange(f.transform.position.y - g.character.transform.position.y, 94f, 95f);
		Assert.True(Play.until(() => music.volume == 0.8f, 20));
		// The funnel's last step, the new level's title, still runs on a fast drop.
		Play.fly(g, () => g.levelTitle.activeSelf, 30);
	}

	[Fact]
	public void theIntroSignsInUntilTheNativeSideCancelsAutoSignIn()
	{
		Play.start("intro");
		Host.Step();
		Assert.Equal(1, Play.count("[java] com.ralnozo.unityplugins.Main.googlePlayServicesUserSignIn()"));
		Host.Start("game");
		Object.FindObjectOfType<GoogleSignoutListener>().CancelAutoSignIn();
		Host.Start("intro");
		Host.Step();
		// After the native side cancels auto sign-in, the intro makes no sign-in call.
		Assert.Equal(0, Play.count("SignIn()"));
	}

	[Fact]
	public void crossPromotionShowsThisSessionsSlot()
	{
		// A local server on a free port is made the default proxy, so the game's web requests
		// reach it.
		TcpListener server = Server.Start(0);
		IWebProxy proxy = HttpClient.DefaultProxy;
		HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)server.LocalEndpoint).Port);
		try
		{
			Play.start();
			PopupController x = Object.FindObjectOfType<PopupController>();
			Assert.True(Play.until(() => x.GetComponent<Renderer>().enabled, 10));
			AdUnit ad = CrossPromotion.instance.popupAd;
			// The server offers two units, and this session's popup shows the first.
			Assert.Equal(2, CrossPromotion.instance.units.Count);
			Assert.Equal("https://www.gamestudio.example/moleminer", ad.url);
			tap("crossPromotion");
			Assert.Equal(1, Play.count("[url] https://www.gamestudio.example/moleminer"));
			Assert.True(Play.until(() => !x.GetComponent<Renderer>().enabled, 30));
			Host.Start("game");
			Host.Run(5);
			// The second session shows no popup, and the third shows the other unit.
			Assert.Null(CrossPromotion.instance.popupAd);
			Host.Start("game");
			Host.Run(5);
			Assert.Equal("https://www.gamestudio.example/cloudhopper", CrossPromotion.instance.popupAd.url);
			x = Object.FindObjectOfType<PopupController>();
			// Its close button shows once it has faded in; the overlay fades out with it.
			Assert.True(Play.until(() => x.closeButton.GetComponent<SpriteRenderer>().enabled, 30));
			tap("crossPromotionClose");
			// The overlay's alpha stays at 0.6 times the popup's while both fade, compared to 3
			// decimals.
			Assert.Equal(0.6f * x.GetComponent<SpriteRenderer>().color.a, x.overlay.GetComponent<SpriteRenderer>().color.a, 3);
			Assert.True(Play.until(() => !x.GetComponent<Renderer>().enabled, 30));
			// A tap after closing opens no URL.
			Host.Tap("crossPromotion");
			Host.Run(3);
			Assert.Equal(0, Play.count("[url] https://www.gamestudio.example/cloudhopper"));
		}
		finally
		{
			HttpClient.DefaultProxy = proxy;
			server.Stop();
		}
		Play.start();
		Host.Run(5);
		// With the server stopped and the proxy restored, a fresh start logs one cross-promotion
		// error.
		Assert.Equal(1, Play.count("Cross-promotion Error"));
	}
}
