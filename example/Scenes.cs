/*
 * Registers four scene builders with the Engine under the names that Host.Start loads; each
 * builder creates its objects in code when the scene loads. common() gives every scene a camera, a
 * Transition and a clone of the sound manager asset, and "TitleScreen" holds nothing else. The
 * game scene clones Prefabs.game, copies Host's save and test flags onto the controller, and hangs
 * the HUD, menu and popups on the camera.
 */
using GAF.Core;
using UnityEngine;
using static Prefabs;
using Object = UnityEngine.Object;

/// <summary>
/// The four scenes that the editor would hold, built by code. Each holds the camera, a Transition
/// and a sound manager (the first copies are kept across loads, later ones destroy themselves).
/// </summary>
static class Scenes
{
	public static void register()
	{
		Engine.RegisterScene("intro", intro);
		// The lambda drops the camera that common() returns, since the registered builder returns
		// nothing.
		Engine.RegisterScene("TitleScreen", () => common());
		Engine.RegisterScene("game", game);
		Engine.RegisterScene("ending", ending);
	}

	static GameObject common()
	{
		// An orthographic camera at z = -10 with a half height of 24 units.
		GameObject cam = obj("Main Camera", null, typeof(Camera)).at(0f, 0f, -10f);
		cam.tag = "MainCamera";
		Camera c = cam.GetComponent<Camera>();
		c.orthographic = true;
		c.orthographicSize = 24f;
		Transition t = obj("transition", null).AddComponent<Transition>();
		// Twelve transition frames, each 4.8 x 3.6 units (48 x 36 pixels).
		t.sprites = many(12, i => sprite(4.8f, 3.6f));
		t.overlay = spr("transition overlay", t.gameObject, 40f, 70f);
		t.loadingAnim = spr("loading", t.gameObject).at(0f, -20f);
		t.loadingSprites = sprites(2);
		// The clone is renamed so it carries the plain name, not the one Instantiate gives.
		Object.Instantiate(soundManager).name = "sound manager";
		return cam;
	}

	static void intro()
	{
		common();
		GameObject go = obj("intro", null);
		go.AddComponent<RalnozoIntro>().anim = obj("anim", go).AddComponent<GAFMovieClip>();
		obj("cross promotion", null, typeof(CrossPromotion));
	}

	static void ending()
	{
		common();
		Ending e = obj("ending", null).AddComponent<Ending>();
		e.cutScene = spr("ending cut scene", e.gameObject, 32f, 56f);
		e.theEnd = spr("the end", e.gameObject, 12f, 4f);
		// "the end" starts hidden, and the question mark starts 30 units to the right.
		e.theEnd.SetActive(false);
		e.questionMark = spr("question mark", e.gameObject, 2f, 4f).at(30f, 0f);
	}

	static SimpleButton button(string name, GameObject parent, float x, float y)
	{
		// Each button is a 3 x 3 sprite with a matching box; spriteUp is the sprite it shows, and
		// spriteDown is a separate blank one.
		SpriteRenderer r = spr(name, parent, 3f, 3f).at(x, y).box(3f, 3f).GetComponent<SpriteRenderer>();
		SimpleButton b = r.gameObject.AddComponent<SimpleButton>();
		b.spriteUp = r.sprite;
		b.spriteDown = sprite(3f, 3f);
		b.spriteRenderer = r;
		return b;
	}

	/// <summary>A popup: a panel child of the camera, inactive until opened.</summary>
	static GameObject popup<T>(string name, GameObject cam) where T : Component
	{
		// The panel sits 2 units in front of the camera; it is deactivated after its component is
		// added.
		GameObject go = spr(name, cam, 26f, 30f).at(0f, 0f, 2f);
		go.AddComponent<T>();
		go.SetActive(false);
		return go;
	}

	/// <summary>
	/// The game scene. The HUD, menus and popups are children of the main camera:
	/// GameController places them relative to its orthographic size.
	/// </summary>
	static void game()
	{
		GameObject cam = common();
		cam.AddComponent<CameraScaleController>();
		obj("cross promotion", null, typeof(CrossPromotion));
		GameObject go = Object.Instantiate(Prefabs.game);
		go.name = "game controller";
		GameController g = go.GetComponent<GameController>();
		// The flags come from Host.Start's arguments, as set by the --save-mode and --test-mode
		// options.
		g.SAVE_MODE = Host.saveMode;
		g.TEST_MODE = Host.testMode;
		g.background = go.GetComponent<Background>();

		g.cogButton = button("cog", cam, 0f, 0f);
		g.gemCounter = spr("gem counter", cam, 2f, 2f);
		g.gemCounter.GetComponent<SpriteRenderer>().material = new Material();
		g.gemText = text("gem text", g.gemCounter, 2.5f, 0f);
		g.scoreContainer = obj("score", cam);
		g.scoreText = text("score text", g.scoreContainer);
		g.best = spr("best", g.scoreContainer, 4f, 1.5f);
		g.bestText = text("best text", g.best, 4f, 0f);
		g.shareButton = button("share", g.scoreContainer, 35f, 0f);
		g.bestInGame = spr("best badge", cam, 8f, 3f).at(0f, 12f, 4f);
		g.bestInGame.SetActive(false);
		g.bestInGameFrames = sprites(40);
		g.levelTitle = spr("level title", cam, 16f, 4f).at(0f, 8f, 4f);
		g.levelTitleSprites = sprites(4);
		g.darkOverlay = spr("dark overlay", cam, 40f, 70f).at(0f, 0f, 3f);
		g.darkOverlay.SetActive(false);
		g.cutScene = spr("cut scene", cam, 32f, 56f).at(0f, 0f, 5f);

		MainMenu m = g.mainMenu = obj("main menu", cam).AddComponent<MainMenu>();
		GameObject mg = m.gameObject;
		m.centerFrame = spr("center frame", mg, 10f, 10f).at(0f, 6f);
		m.centerFrameSprites = sprites(7);
		m.finger = spr("finger", mg).at(3f, 3f);
		m.fingerSprites = sprites(12);
		m.tapAndHold = spr("tap and hold", mg, 10f, 2f);
		m.levelSelectButton = button("levelSelect", mg, 0f, -10f);
		m.leftButton = button("levelLeft", mg, -8f, -10f);
		m.rightButton = button("levelRight", mg, 8f, -10f);
		m.achievementButton = button("achievements", mg, -8f, -16f);
		m.highscoreButton = button("highscores", mg, 8f, -16f);
		m.googleButton = button("google", mg, 0f, -16f);
		m.removeAdsButton = button("remove ads button", mg, -4f, -21f);
		m.moreRalnozoButton = button("more ralnozo button", mg, 4f, -21f);
		m.lock_go = spr("lock", m.levelSelectButton.gameObject).at(0f, 0f, -1f);
		m.lockSprites = sprites(4);
		m.availableLevelSprites = sprites(4);
		m.availableLevelDownSprites = sprites(4);
		m.greyedLevelSprites = sprites(4);
		m.unlockFlash = spr("unlock flash", m.levelSelectButton.gameObject).at(0f, 0f, -2f);
		m.unlockFlashSprites = sprites(11);
		m.exclamationMark = spr("exclamation mark", mg).at(2f, -8f, -1f);
		m.exclamationSprites = sprites(16);
		m.halo = spr("halo", mg, 5f, 5f).at(0f, -10f, 1f);
		// The box is on the "UI" layer, which is the one layer noClickMask matches.
		m.noClickArea = obj("no click area", mg).at(0f, -15f).box(26f, 14f).layer("UI");
		m.noClickMask = LayerMask.GetMask("UI");

		GameObject u = popup<UnlockPopup>("unlock popup", cam);
		UnlockPopup up = u.GetComponent<UnlockPopup>();
		up.costText = text("unlock cost", u, 0f, 2f);
		up.yesButton = button("unlockYes", u, -5f, -6f);
		up.noButton = button("unlockNo", u, 5f, -6f);
		up.header = spr("unlock header", u, 12f, 3f).at(0f, 9f);
		up.headerSprites = sprites(3);
		up.mainMenu = m;
		m.unlockPopup = up;

		GameObject pm = popup<PauseMenu>("pause menu", cam);
		g.pauseMenu = pm.GetComponent<PauseMenu>();
		g.pauseMenu.continueButton = button("pauseContinue", pm, 0f, 6f);
		g.pauseMenu.restartButton = button("pauseRestart", pm, 0f, 0f);
		g.pauseMenu.exitButton = button("pauseExit", pm, 0f, -6f);

		GameObject cp = popup<ContinuePopup>("continue popup", cam).at(0f, -4f, 2f);
		ContinuePopup c = g.continuePopup = cp.GetComponent<ContinuePopup>();
		c.closeButton = button("continueClose", cp, 10f, 12f);
		c.payButton = button("continuePay", cp, -5f, -3f);
		c.watchButton = button("continueWatch", cp, 5f, -3f);
		c.freeContinueButton = button("freeContinue", cp, 5f, -3f);
		// open() hides the button's own sprite and box when ads are removed: its animation and hit area are on a child.
		c.freeContinueButton.spriteRenderer = spr("freeContinueSprite", c.freeContinueButton.gameObject, 3f, 3f).box(3f, 3f).GetComponent<SpriteRenderer>();
		c.cost = text("continue cost", cp, -5f, -7f);
		c.adUnavailable = spr("ad unavailable", cp, 3f, 3f).at(5f, -3f, -1f);
		c.freeContinueUnavailable = spr("free continue unavailable", cp, 3f, 3f).at(5f, -3f, -1f);
		c.freeContinueSprites = sprites(20);

		GameObject sp = popup<StorePopup>("store popup", cam);
		StorePopup s = g.storePopup = sp.GetComponent<StorePopup>();
		s.closeButton = button("storeClose", sp, 10f, 13f);
		// There is one button and one price per tier, stepping down 5 units from y = 8: tier 0 at
		// 8, tier 1 at 3.
		s.buyButtons = many(StorePopup.tiers.Length, i => button("buy" + i, sp, -4f, 8f - i * 5f));
		s.priceTexts = many(StorePopup.tiers.Length, i => text("price " + i, sp, 5f, 8f - i * 5f));

		PopupController x = spr("crossPromotion", cam, 20f, 20f).at(0f, 0f, 1f).AddComponent<PopupController>();
		x.overlay = spr("cross promotion overlay", x.gameObject, 40f, 70f).at(0f, 0f, 1f);
		x.frame = spr("cross promotion frame", x.gameObject, 22f, 22f).at(0f, 0f, 0.5f);
		x.closeButton = spr("crossPromotionClose", x.gameObject, 3f, 3f).at(9f, 11f, -1f).box(3f, 3f);
		// The close box starts disabled, and all four renderers start hidden; Host.Summary counts
		// this popup as open only while its root renderer is enabled.
		x.closeButton.GetComponent<BoxCollider2D>().enabled = false;
		x.closeButtonStates = sprites(2);
		foreach (SpriteRenderer r in new[] { x.GetComponent<SpriteRenderer>(), x.overlay.GetComponent<SpriteRenderer>(), x.frame.GetComponent<SpriteRenderer>(), x.closeButton.GetComponent<SpriteRenderer>() })
		{
			r.enabled = false;
		}

		// The listeners are bare objects, each holding a single component.
		obj("fps counter", null, typeof(FpsCounter));
		obj("IcentivizedAdListener", null, typeof(IcentivizedAdListener));
		obj("InAppPurchaseListener", null, typeof(InAppPurchaseListener));
		obj("SocialShareListener", null, typeof(SocialShareListener));
		obj("GoogleSignoutListener", null, typeof(GoogleSignoutListener));
	}
}
