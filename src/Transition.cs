/*
 * A persistent full-screen transition that covers the view and then loads a scene. It can cover
 * the view with a 9 by 17 grid of animated sprite tiles, a white alpha fade, or nothing. fadeIn
 * records the target scene and activates the object, Update advances the animation one step per
 * frame and loads the scene when the cover is complete, and playOut later runs the tile wave in
 * reverse to uncover the new scene. skipOut hides everything at once. The frames array is shared
 * by both phases: playOut derives its countdown from the same start delays that fadeIn uses.
 */
using UnityEngine;
using System.Collections;

public class Transition : MonoBehaviour {
	
	public const string GAME = "game";
	public const string TITLE_SCREEN = "TitleScreen";
	public const string ENDING = "ending";
	public Sprite[] sprites;
	public GameObject overlay;
	public static Transition instance;
	/// <summary>
	/// Chosen by each fadeIn call and read by Update to select the animation.
	/// </summary>
	private TYPE type = TYPE.TILES;
	
	//--------------------------
	
	public enum TYPE {
		NONE,
		TILES,
		FADING
	};
	
	//--------------------------
	
	private GameObject[, ] tiles = new GameObject[9, 17];
	private int[, ] startFrames  = new int[9, 17];
	private int[, ] frames       = new int[9, 17];
	private string nextScene;
	private AsyncOperation asyncOp; 
	/// <summary>
	/// Ensures the LoadLevel coroutine starts once per cover; playOut and skipOut clear it.
	/// </summary>
	private bool hasCalledCoroutine = false;
	
	public PHASE transitionPhase = PHASE.NONE;
	
	public enum PHASE {
		NONE,
		FADE_IN,
		FADE_OUT
	};
	
	//------------------------
	
	public GameObject loadingAnim; 
	public Sprite[] loadingSprites;
	private int timer = 0;
	
	//-------------------------
	
	private int fadeInTimer = 0;
	private int fadeOutTimer = 0;
	
	//-------------------------
	
	public static Transition getSharedInstance() {
		return instance;
	}
	
	//-------------------------
	
	public Transition() {
	}
	
	//-----------------------
	
	void Awake () {
		if(instance == null) {
			instance = this;
			
			DontDestroyOnLoad(gameObject);
			// The tiles are built once, then the object is deactivated so Update does not run
			// until fadeIn.
			instance.buildTiles();
			
			gameObject.SetActive(false);
		}
		else {
			Destroy(gameObject);
		}
	}
	
	//-------------------------
	
	private void buildTiles () {
		var cnt = 0;
		
		for (var i = 0; i < 17; i ++) {			
			var extraOffset = 0.0f;
			
			// This is true only for odd rows, where i / 2 truncates; for example, i = 3 gives 1
			// against 1.5, so odd rows shift right by 2.4.
			if(i / 2 != i / 2.0f) {
				extraOffset = 2.4f;
			}
			
			for (var j = 0; j < 9; j ++) {								
				var imgObj   = new GameObject();
				imgObj.name            = "tile " + cnt.ToString();
				imgObj.transform.parent = transform;
				// Tile (0,0) sits at (-19.95, 27.15). Each column is 4.7 further right and each
				// row 3.5 further down.
				imgObj.transform.localPosition = new Vector3(j * 4.7f + extraOffset - 21.15f + 1.2f, -i * 3.5f + 29.75f - 2.6f, 0.0f);
				
				imgObj.AddComponent<SpriteRenderer>();
				// Index 11 is the last animation frame, so sprites needs at least 12 entries.
				imgObj.GetComponent<SpriteRenderer>().sprite = sprites[11];
				imgObj.GetComponent<SpriteRenderer>().enabled = false;
				
				// For example, j = 2 and i = 3 give -10, so that tile waits 10 updates before its
				// first sprite, and the wave spreads diagonally from the top-left tile.
				startFrames[j, i] = -(j * 2 + i * 2);
				
				tiles[j, i] = imgObj;
				
				cnt ++;
			}
		}
	}
	
	//------------------------
	
	public void playOut () {		
		if(transitionPhase == PHASE.FADE_OUT) {
			return;
		}
		
		if(overlay != null) {
			overlay.SetActive(false);
		}
		
		fadeOutTimer = 0;
		
		transitionPhase = PHASE.FADE_OUT;
		
		for (var i = 0; i < tiles.GetLength(1); i ++) {
			for (var j = 0; j < tiles.GetLength(0); j ++) {
				// The countdown starts at 11 minus the delay. Tile (0,0) starts at 11, showing
				// sprite 5, while tile (8,16) starts at 59 and keeps its sprite until the counter
				// falls below 24, so the reveal again spreads from the top left.
				frames[j, i] = -startFrames[j, i] + 11;
			}
		}
		
		hasCalledCoroutine = false;
	}
	
	//---------------------
	
	public void skipOut() {
		if(overlay != null) {
			overlay.SetActive(false);
		}
		
		// The tiles are not animated away; deactivating the object hides them with it.
		loadingAnim.GetComponent<SpriteRenderer>().enabled = false;
		transitionPhase = PHASE.NONE;
		
		hasCalledCoroutine = false;
		
		gameObject.SetActive(false);
	}
	
	//---------------------
	
	public void fadeIn (string scene = GAME, TYPE id = TYPE.TILES) {		
		// A second call during a fade-in is ignored, including its scene name.
		if(transitionPhase == PHASE.FADE_IN) {
			return;
		}
		
		type = id;
		
		if(type == TYPE.TILES) {
			if(overlay != null) {
				overlay.SetActive(false);
			}
		}
		
		if(type == TYPE.FADING) {
			// Unlike the other branches, FADING uses overlay without a null check, so it needs an
			// overlay assigned.
			overlay.SetActive(true);
			overlay.GetComponent<SpriteRenderer>().color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
		}
		
		if(type == TYPE.NONE) {
			if(overlay != null) {
				overlay.SetActive(false);
			}
		}
		
		fadeInTimer = 0;
		
		nextScene = scene;
		transitionPhase = PHASE.FADE_IN;
		
		for (var i = 0; i < tiles.GetLength(1); i ++) {
			for (var j = 0; j < tiles.GetLength(0); j ++) {
				frames[j, i] = startFrames[j, i];
				
				tiles[j, i].GetComponent<SpriteRenderer>().enabled = false;
			}
		}		
		
		loadingAnim.GetComponent<SpriteRenderer>().enabled = false;

		gameObject.SetActive(true);
	}
	
	//---------------------
	
	void Update () {
		// Kept 3 units in front of the main camera along z so it stays in view as the camera
		// moves.
		transform.position = Camera.main.transform.position + new Vector3(0, 0, 3);
		
		timer ++;
		
		if(loadingAnim) {
			// The timer rises by 2 per frame when loadingAnim is set, so the two loading sprites
			// swap every 10 frames.
			timer ++;
			
			loadingAnim.GetComponent<SpriteRenderer>().sprite = loadingSprites[(timer / 20) % 2];	
		}
		
		if(transitionPhase == PHASE.FADE_IN) {	
			fadeInTimer ++;

			var hasFinished = true;
			
			if(type == TYPE.TILES) {
				for (var i = 0; i < tiles.GetLength(1); i ++) {				
					for (var j = 0; j < tiles.GetLength(0); j ++) {
						// Integer division truncates toward zero, so a counter of -1 already shows
						// sprite 0.
						if(Mathf.RoundToInt(frames[j, i] / 2) >= 0 && Mathf.RoundToInt(frames[j, i] / 2) <= 11) {
							tiles[j, i].GetComponent<SpriteRenderer>().enabled = true;
							tiles[j, i].GetComponent<SpriteRenderer>().sprite = sprites[frames[j, i] / 2];
						}
						
						frames[j, i] ++;
						
						// A tile is finished once its counter reaches 24. The last tile starts at
						// -48, so the tile cover takes 72 updates.
						if(Mathf.RoundToInt(frames[j, i] / 2) < 12) {
							hasFinished = false;
						}
					}
				}
			}
			
			if(type == TYPE.FADING) {
				hasFinished = false;
				
				// Alpha reaches 1 after 80 frames and holds until frame 120, when the fade counts
				// as finished.
				var alpha = fadeInTimer / 80.0f;
				
				if(alpha > 1.0f) {
					alpha = 1.0f;
				}
				
				overlay.GetComponent<SpriteRenderer>().color = new Color(1.0f, 1.0f, 1.0f, alpha);
				if(fadeInTimer == 120) {
					hasFinished = true;
				}
			}
			
			// With TYPE.NONE, nothing clears hasFinished, so the scene loads on the first update.
			if(fadeInTimer == 56 && type == TYPE.TILES) {
				loadingAnim.GetComponent<SpriteRenderer>().enabled = true;	
			}
			
			if(hasFinished) {
				// Without a loading animation the scene loads synchronously after unused assets
				// are freed; otherwise it loads asynchronously so the animation keeps running.
				if(!loadingAnim)
				{
					Resources.UnloadUnusedAssets();
					System.GC.Collect();
					Application.LoadLevel(nextScene);
				}
				else
				{
					if(!hasCalledCoroutine)
					{
						StartCoroutine("LoadLevel");
						hasCalledCoroutine = true;
					}
				}
				
				// The object stays active and keeps the view covered until playOut or skipOut.
				transitionPhase = PHASE.NONE;
			}
		}
		else if(transitionPhase == PHASE.FADE_OUT) {
			
			fadeOutTimer ++;
			
			var hasFinished = true;
			
			for (var i = 0; i < tiles.GetLength(1); i ++) {				
				for (var j = 0; j < tiles.GetLength(0); j ++) {
					if(Mathf.RoundToInt(frames[j, i] / 2) >= 0 && Mathf.RoundToInt(frames[j, i] / 2) <= 11) {
						tiles[j, i].GetComponent<SpriteRenderer>().enabled = true;
						tiles[j, i].GetComponent<SpriteRenderer>().sprite = sprites[frames[j, i] / 2];
					}
					
					if(Mathf.RoundToInt(frames[j, i] / 2) < 0) {
						tiles[j, i].GetComponent<SpriteRenderer>().enabled = false;
					}
					
					frames[j, i] --;
					
					// Here the raw counter is tested, so fade-out ends only when every counter has
					// dropped to 0 or below.
					if(frames[j, i] > 0) {
						hasFinished = false;
					}
				}
			}
			
			if(fadeOutTimer == 8) {
				loadingAnim.GetComponent<SpriteRenderer>().enabled = false;	
			}
				
			if(hasFinished) {
				transitionPhase = PHASE.NONE;			
				
				gameObject.SetActive(false);
			}
		}
	}
	
	//---------------------
	
	public bool isPlaying () {
		if(transitionPhase == PHASE.FADE_IN || transitionPhase == PHASE.FADE_OUT) {
			// Reports true only when a phase is running and the object is active.
			return gameObject.activeInHierarchy;
		}
		
		return false;
	}
	
	//-------------------------
	
	IEnumerator LoadLevel()
    {
		asyncOp = Application.LoadLevelAsync(nextScene);
		
        yield return asyncOp;
    }
	
	//----------------------
}
