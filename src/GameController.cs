/*
 * Runs one play session of a level that is built from chunks as the character descends. Awake
 * registers the chunk templates for each theme and builds the first four chunks. Update then
 * appends new chunks below the character, choosing each one through chooseNextChunk,
 * loopThroughChunks and checkIfDifficultyIsSuitable from the previous chunk's exit side, the theme
 * being built and a difficulty target that rises with chunkBuildScoreInLevel. Update also handles
 * chunk streaming, menu input, time scale and the score slide animations, while FixedUpdate drives
 * the camera, dust particles and timed effects such as the score pulse, best-score banner and
 * level title. Most effects are counters that start when set to 1, advance once per frame or fixed
 * step and stop when reset to 0. The GlobalSettings flags that describe how the scene was entered
 * are read in Awake and Start and cleared at the end of Start.
 */
using System;
using System.Collections.Generic;
using GAF.Core;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameController : MonoBehaviour
{
	public GameObject character_pref;
	public GameObject cage_pref;
	public GameObject beard_pref;
	public GameObject mine_pref;
	public GameObject spike_pref;
	public GameObject appearing_spike_pref;
	public GameObject spike_sheath_pref;
	public GameObject gem_pref;

	public Sprite[] tileSprites_new;
	public GameObject[] tilePrefabs;

	public GameObject funnel_left_start_pref;
	public GameObject funnel_right_start_pref;
	public GameObject funnel_middle_pref;
	public GameObject funnel_left_end_pref;
	public GameObject funnel_right_end_pref;

	public const float DEPTH_SHAPE = -2f;
	public const float DEPTH_CHARACTER = 0f;
	public const float DEPTH_BACKGROUND = 10f;

	public GameObject pipe_entry_pref;
	public GameObject pipe_middle_pref;
	public GameObject pipe_exit_pref;

	public GameObject crusherLeft_pref;
	public GameObject crusherRight_pref;
	public GameObject crusherVentLeft_pref;
	public GameObject crusherVentRight_pref;
	public GameObject deadlyCrusherLeft_pref;
	public GameObject deadlyCrusherRight_pref;

	public GameObject gemDispenser_pref;

	public GameObject bouncingSpike_pref;
	public GameObject torque_pref;
	public GameObject shaft_pref;

	public GameObject linkedChain_pref;

	public GameObject jumppad_pref;

	public GameObject gate_pref;
	public GameObject gateOpening_pref;
	public GameObject gateButton_pref;

	public GameObject pot_pref;
	public GameObject chest_pref;
	public GameObject chest_base_pref;

	public GameObject lamp_pref;
	public GameObject scorePlate_pref;
	public GameObject scoreChain_short_pref;
	public GameObject scoreChain_long_pref;

	public GameObject shackleWallPin_pref;
	public GameObject ropeWallPin_pref;
	public GameObject drain_pref;

	public GameObject[] chain_big_pref;

	public GameObject[] shackle_pref;

	public GameObject[] rope_front_pref;
	public GameObject[] rope_back_pref;

	public GameObject[] goop_front_pref;
	public GameObject[] goop_back_pref;

	public GameObject[] bone_pref;

	public GameObject spikeBall1_pref;

	public Material shapeMaterial;
	public Texture[] wallTextures;
	public Texture[] stoneBorderTextures;
	public Texture[] normalTopBorderTextures;
	public Texture[] sideBorderTextures;
	public Texture[] bottomBorderTextures;

	public Material customSprite;
	public GameObject pushCollider_pref;
	public Sprite[] dustParticleSprites;

	public GameObject debug_point_pref;

	/// <summary>
	/// Assigned in Awake; a later Awake on another GameController would overwrite it, so the last
	/// one to wake is the one reachable here.
	/// </summary>
	public static GameController instance;
	/// <summary>
	/// Set on mouse-down only after the cut scene has ended and when the press is not on a
	/// main-menu no-click area or over the unlock popup; cleared on release.
	/// </summary>
	public bool holding;

	public SimpleButton cogButton;
	public GameObject gemCounter;
	public TextComponent gemText;
	/// <summary>
	/// Flash counter for the gem counter: setting it to 1 starts a roughly twelve-frame fade up and
	/// down driven by Update, which leaves it at 0 when done.
	/// </summary>
	public int gemCounterFlashTimer;

	public GameObject scoreContainer;
	public TextComponent scoreText;
	public GameObject best;
	public TextComponent bestText;
	public GameObject bestInGame;
	public Sprite[] bestInGameFrames;
	public GameObject levelTitle;
	public Sprite[] levelTitleSprites;
	public SimpleButton shareButton;
	public MainMenu mainMenu;
	public PauseMenu pauseMenu;
	public GameObject darkOverlay;
	public ContinuePopup continuePopup;
	public StorePopup storePopup;

	public Background background;
	public Character character;
	public Cage cage;

	public Particles particles;
	private float xCamera;
	private float yCamera;
	protected float screenShakeXValue;
	protected float screenShakeYValue;
	/// <summary>
	/// Passed unchanged to every Chunk.create call; nothing in this class modifies it.
	/// </summary>
	public float currentChunkPos;
	public ChunkTemplate chunkTemplateEndThemeMiddle;
	public ChunkTemplate chunkTemplateEndThemeLeft;
	public ChunkTemplate chunkTemplateStart;
	/// <summary>
	/// Index into chunks of the chunk the character is in; Update moves it by at most one per frame
	/// in either direction.
	/// </summary>
	public int currentChunk;
	public int timer;
	public int screenShakeTimer;
	public int lastDustTimer;
	public GameObject cutScene;
	/// <summary>
	/// Starts at 1 so updateCamera plays the opening cut scene from its first call; 0 means the cut
	/// scene is over and taps are read as gameplay input.
	/// </summary>
	private int cutSceneTimer = 1;
	/// <summary>
	/// Phase values written each cut-scene step by updateCamera and handed to cage.positionCage by
	/// endCutScene, so the cage continues from the phase the cut scene reached.
	/// </summary>
	private float cutSceneCageVel = 1f;
	private float cutSceneCagePos;
	/// <summary>
	/// theme is the theme on screen (textures, title, dust colours); buildingTheme and
	/// nextBuildingTheme belong to chunk generation, which runs ahead of the player, so they can
	/// differ from theme.
	/// </summary>
	public int theme;
	public int buildingTheme;
	public int nextBuildingTheme;
	public int chunkBuiltScore;
	/// <summary>
	/// Used by chooseNextChunk both as the numerator of the difficulty target and as the counter
	/// compared against chunkscores; reset to 0 when a theme-end chunk is chosen.
	/// </summary>
	public int chunkBuildScoreInLevel;
	/// <summary>
	/// Per-theme threshold indexed by buildingTheme: for theme 0 a theme-end chunk is chosen once
	/// chunkBuildScoreInLevel reaches 15, and the difficulty divisor is 15 - 1 = 14.
	/// </summary>
	public int[] chunkscores = new int[]
	{
		15,
		20,
		25,
		30
	};
	public int score;
	/// <summary>
	/// Score gained since the last changeTheme, which resets it; changeScore adds the same delta
	/// here as to score.
	/// </summary>
	public int scoreInLevel;
	private int scoreChangeTimer;
	public int telephoneTimer;
	public bool SAVE_MODE;
	public bool TEST_MODE;
	public int usedContinues;
	/// <summary>
	/// Each of these runs from 1 to 59 and then returns to 0; starting moveScoreOutTimer cancels a
	/// running moveScoreInTimer.
	/// </summary>
	public int moveScoreInTimer;
	public int moveScoreOutTimer;
	private int bestScoreTimer;
	/// <summary>
	/// How many times the best-score banner has replayed its middle frames; FixedUpdate caps it at
	/// 5.
	/// </summary>
	private int bestScoreLoops = 1;
	public int levelTitleTimer;
	public int hitPotTimer;
	public Pot lastHitPot;
	public int totalBrokenPots;
	public int totalBrokenGemDispensers;
	public int totalGemCollectedInRun;
	public bool hasSeenHiddenSpikes;
	/// <summary>
	/// Indices into theme 0's side and middle template lists, captured during registration in
	/// Awake.
	/// </summary>
	public int indexFirstHiddenSpikesChunk;
	public int indexPotsOnlyChunk;
	/// <summary>
	/// Any value above 0 puts a floor of 3 under the difficulty target; it is set to 1 when the
	/// session starts from the ending.
	/// </summary>
	public int totalLoops;
	public GameObject screenCapture;
	public Camera cameraRT;
	private bool hasPaused;
	private int squeakTimer;
	private bool hasSeenBest;
	/// <summary>
	/// Set back to true on every mouse release.
	/// </summary>
	public bool canJumpAgain = true;

	/// <summary>
	/// One entry per theme, indexed 0 to 3; Awake allocates both lists of each entry before any
	/// template is registered.
	/// </summary>
	public THEME_TEMPLATES[] chunkTemplates = new THEME_TEMPLATES[4];
	/// <summary>
	/// Chunks in creation order, from the top of the level downward; passed chunks are switched off
	/// but stay in the list.
	/// </summary>
	public List<Chunk> chunks = new List<Chunk>();

	public List<PARTICLE> dustParticles = new List<PARTICLE>();

	/// <summary>
	/// The middle list is drawn from after a chunk that exits in the middle, the side list after
	/// one that exits left or right.
	/// </summary>
	public struct THEME_TEMPLATES
	{
		public List<ChunkTemplate> chunkTemplatesMiddle;
		public List<ChunkTemplate> chunkTemplatesSide;
	};

	public float screenRatio;

	private void Awake()
	{
		// Assigned before anything else in startup so the static reference is already in place.
		instance = this;
		Application.targetFrameRate = 60;
		float loadStart = Time.realtimeSinceStartup;
		Time.timeScale = 1f;
		// The same position updateCamera holds the camera at while the cut scene runs.
		Camera.main.transform.position = new Vector3(43f, 0f, Camera.main.transform.position.z);
		// Assigning through the array index writes into the stored struct; copying the element to
		// a local first would leave the array's lists null.
		for (int i = 0; i < 4; i++)
		{
			chunkTemplates[i].chunkTemplatesMiddle = new List<ChunkTemplate>();
			chunkTemplates[i].chunkTemplatesSide = new List<ChunkTemplate>();
		}

		// Editor builds register a short template set; other builds register the full set below.
		if (GlobalSettings.getSharedInstance().isEditorBuild())
		{

			ChunkTemplate.create("test", ChunkTemplate.JUNCTION.START, ChunkTemplate.JUNCTION.MIDDLE, -1, false, 1);
			//Theme 1
			ChunkTemplate.create("ch_MR_1",        ChunkTemplate.JUNCTION.MIDDLE, ChunkTemplate.JUNCTION.RIGHT, -1, false, 1);
			ChunkTemplate.create("ch_RL_3",        ChunkTemplate.JUNCTION.RIGHT,  ChunkTemplate.JUNCTION.LEFT,  -1, false, 1);
			
			//Theme 2
			ChunkTemplate.create("ch_t2_ML_start", ChunkTemplate.JUNCTION.MIDDLE, ChunkTemplate.JUNCTION.LEFT, -1, false, 1);
			ChunkTemplate.create("ch_t2_MM_1",     ChunkTemplate.JUNCTION.MIDDLE, ChunkTemplate.JUNCTION.MIDDLE, -1, false, 1);
			ChunkTemplate.create("ch_t2_RL_1",     ChunkTemplate.JUNCTION.RIGHT,  ChunkTemplate.JUNCTION.LEFT,   -1, false, 1);
			
			//Theme 3
			ChunkTemplate.create("ch_t3_MM_start", ChunkTemplate.JUNCTION.MIDDLE, ChunkTemplate.JUNCTION.MIDDLE, -1, false, 1);
			ChunkTemplate.create("ch_t3_LM_1",     ChunkTemplate.JUNCTION.LEFT,   ChunkTemplate.JUNCTION.MIDDLE, -1, false, 1);
			ChunkTemplate.create("ch_t3_LM_2",     ChunkTemplate.JUNCTION.LEFT,   ChunkTemplate.JUNCTION.MIDDLE, -1, false, 1);
			ChunkTemplate.create("ch_t3_LL_1",     ChunkTemplate.JUNCTION.LEFT,   ChunkTemplate.JUNCTION.LEFT,   -1, false, 1);
		}
		else
		{
			if (TEST_MODE)
			{
				ChunkTemplate.create("test", ChunkTemplate.JUNCTION.START, ChunkTemplate.JUNCTION.MIDDLE, -1, false, 1); //for a test level
			}
			else
			{
				ChunkTemplate.create("ch_start", ChunkTemplate.JUNCTION.START, ChunkTemplate.JUNCTION.LEFT, -1, false, 1);
			}
			
			//Theme 1
			ChunkTemplate.create("ch_MM_1", ChunkTemplate.JUNCTION.MIDDLE, ChunkTemplate.JUNCTION.MIDDLE, -1, false, 1);
			ChunkTemplate.create("ch_MM_2", ChunkTemplate.JUNCTION.MIDDLE, ChunkTemplate.JUNCTION.MIDDLE, -1, false, 1);
			ChunkTemplate.create("ch_MM_3", ChunkTemplate.JUNCTION.MIDDLE, ChunkTemplate.JUNCTION.MIDDLE, -1, false, 1);
			ChunkTemplate.create("ch_MM_4", ChunkTemplate.JUNCTION.MIDDLE, ChunkTemplate.JUNCTION.MIDDLE, -1, false, 1);
			ChunkTemplate.create("ch_MM_4_2", ChunkTemplate.JUNCTION.MIDDLE, ChunkTemplate.JUNCTION.MIDDLE, -1, false, 1);
			ChunkTemplate.create("ch_MM_5", ChunkTemplate.JUNCTION.MIDDLE, ChunkTemplate.JUNCTION.MIDDLE, -1, false, 1);
			ChunkTemplate.create("ch_MM_6", ChunkTemplate.JUNCTION.MIDDLE, ChunkTemplate.JUNCTION.MIDDLE, -1, false, 1);
			ChunkTemplate.create("ch_MM_7", ChunkTemplate.JUNCTION.MIDDLE, ChunkTemplate.JUNCTION.MIDDLE, -1, false, 1);
			ChunkTemplate.create("ch_MM_8", ChunkTemplate.JUNCTION.MIDDLE, ChunkTemplate.JUNCTION.MIDDLE, -1, false, 1);
			
			//important for persisting pot tutorial chunk
			this.indexPotsOnlyChunk = this.chunkTemplates[0].chunkTemplatesMiddle.Count - 1;

			ChunkTemplate.create("ch_MM_9", ChunkTemplate.JUNCTION.MIDDLE, ChunkTemplate.JUNCTION.MIDDLE, -1, false, 1);
			ChunkTemplate.create("ch_MM_10", ChunkTemplate.JUNCTION.MIDDLE, ChunkTemplate.JUNCTION.MIDDLE, -1, false, 1);
			ChunkTemplate.create("ch_MM_11", ChunkTemplate.JUNCTION.MIDDLE, ChunkTemplate.JUNCTION.MIDDLE, -1, false, 1);
			ChunkTemplate.create("ch_MM_12", ChunkTemplate.JUNCTION.MIDDLE, ChunkTemplate.JUNCTION.MIDDLE, -1, false, 1);
			ChunkTemplate.create("ch_MM_13", ChunkTemplate.JUNCTION.MIDDLE, ChunkTemplate.JUNCTION.MIDDLE, -1, false, 1);
			ChunkTemplate.create("ch_MM_the_grinder", ChunkTemplate.JUNCTION.MIDDLE, ChunkTemplate.JUNCTION.MIDDLE, -1, false, 1);
			ChunkTemplate.create("ch_MR_1", ChunkTemplate.JUNCTION.MIDDLE, ChunkTemplate.JUNCTION.RIGHT, -1, false, 1);
			ChunkTemplate.create("ch_MR_2", ChunkTemplate.JUNCTION.MIDDLE, ChunkTemplate.JUNCTION.RIGHT, -1, false, 1);
			ChunkTemplate.create("ch_j_MR_1", ChunkTemplate.JUNCTION.MIDDLE, ChunkTemplate.JUNCTION.RIGHT, 0, true, 3);
			ChunkTemplate.create("ch_ML_chicken_mines", ChunkTemplate.JUNCTION.MIDDLE, ChunkTemplate.JUNCTION.LEFT, -1, false, 1);
			ChunkTemplate.create("ch_ML_playing_chicken", ChunkTemplate.JUNCTION.MIDDLE, ChunkTemplate.JUNCTION.LEFT, -1, false, 1);
			ChunkTemplate.create("ch_ML_1", ChunkTemplate.JUNCTION.MIDDLE, ChunkTemplate.JUNCTION.LEFT, -1, false, 1);
			
			ChunkTemplate.create("ch_e_M_1", ChunkTemplate.JUNCTION.END_THEME_MIDDLE, ChunkTemplate.JUNCTION.MIDDLE, -1, false, 1);
			ChunkTemplate.create("ch_e_L_1", ChunkTemplate.JUNCTION.END_THEME_LEFT, ChunkTemplate.JUNCTION.MIDDLE, -1, false, 1);

			ChunkTemplate.create("ch_LL_1", ChunkTemplate.JUNCTION.LEFT, ChunkTemplate.JUNCTION.LEFT, -1, false, 1);
			ChunkTemplate.create("ch_LL_1_2", ChunkTemplate.JUNCTION.LEFT, ChunkTemplate.JUNCTION.LEFT, -1, false, 1);
			ChunkTemplate.create("ch_LL_2", ChunkTemplate.JUNCTION.LEFT, ChunkTemplate.JUNCTION.LEFT, -1, false, 1);
			ChunkTemplate.create("ch_LL_2_2", ChunkTemplate.JUNCTION.LEFT, ChunkTemplate.JUNCTION.LEFT, -1, false, 1);
			ChunkTemplate.create("ch_LL_3", ChunkTemplate.JUNCTION.LEFT, ChunkTemplate.JUNCTION.LEFT, -1, false, 1);
			ChunkTemplate.create("ch_LL_3_2", ChunkTemplate.JUNCTION.LEFT, ChunkTemplate.JUNCTION.LEFT, -1, false, 1);
			ChunkTemplate.create("ch_LL_4", ChunkTemplate.JUNCTION.LEFT, ChunkTemplate.JUNCTION.LEFT, -1, false, 1);
			ChunkTemplate.create("ch_LL_4_2", ChunkTemplate.JUNCTION.LEFT, ChunkTemplate.JUNCTION.LEFT, -1, false, 1);
			ChunkTemplate.create("ch_LL_4_3", ChunkTemplate.JUNCTION.LEFT, ChunkTemplate.JUNCTION.LEFT, -1, false, 1);
			ChunkTemplate.create("ch_LL_5", ChunkTemplate.JUNCTION.LEFT, ChunkTemplate.JUNCTION.LEFT, -1, false, 1);
			ChunkTemplate.create("ch_LL_5_2", ChunkTemplate.JUNCTION.LEFT, ChunkTemplate.JUNCTION.LEFT, -1, false, 1);
			ChunkTemplate.create("ch_LL_6", ChunkTemplate.JUNCTION.LEFT, ChunkTemplate.JUNCTION.LEFT, -1, false, 1);
			ChunkTemplate.create("ch_LL_7", ChunkTemplate.JUNCTION.LEFT, ChunkTemplate.JUNCTION.LEFT, -1, false, 1);

			ChunkTemplate.create("ch_LM_1", ChunkTemplate.JUNCTION.LEFT, ChunkTemplate.JUNCTION.MIDDLE, -1, false, 1);
			ChunkTemplate.create("ch_LM_2", ChunkTemplate.JUNCTION.LEFT, ChunkTemplate.JUNCTION.MIDDLE, -1, false, 1);
			ChunkTemplate.create("ch_LM_3", ChunkTemplate.JUNCTION.LEFT, ChunkTemplate.JUNCTION.MIDDLE, -1, false, 1);
			ChunkTemplate.create("ch_LM_4", ChunkTemplate.JUNCTION.LEFT, ChunkTemplate.JUNCTION.MIDDLE, -1, false, 1);
			ChunkTemplate.create("ch_LM_dont_do_nothin", ChunkTemplate.JUNCTION.LEFT, ChunkTemplate.JUNCTION.MIDDLE, -1, false, 1);
			ChunkTemplate.create("ch_LM_tap_stop_tap", ChunkTemplate.JUNCTION.LEFT, ChunkTemplate.JUNCTION.MIDDLE, -1, false, 1);

			ChunkTemplate.create("ch_LR_1", ChunkTemplate.JUNCTION.LEFT, ChunkTemplate.JUNCTION.RIGHT, -1, false, 1);
			ChunkTemplate.create("ch_LR_2", ChunkTemplate.JUNCTION.LEFT, ChunkTemplate.JUNCTION.RIGHT, -1, false, 1);
			ChunkTemplate.create("ch_LR_3", ChunkTemplate.JUNCTION.LEFT, ChunkTemplate.JUNCTION.RIGHT, -1, false, 1);
			ChunkTemplate.create("ch_LR_4", ChunkTemplate.JUNCTION.LEFT, ChunkTemplate.JUNCTION.RIGHT, -1, false, 1);
			ChunkTemplate.create("ch_LR_5", ChunkTemplate.JUNCTION.LEFT, ChunkTemplate.JUNCTION.RIGHT, -1, false, 1);
			ChunkTemplate.create("ch_LR_6", ChunkTemplate.JUNCTION.LEFT, ChunkTemplate.JUNCTION.RIGHT, -1, false, 1);
			ChunkTemplate.create("ch_LR_7", ChunkTemplate.JUNCTION.LEFT, ChunkTemplate.JUNCTION.RIGHT, -1, false, 1);

			ChunkTemplate.create("ch_RM_choice_time", ChunkTemplate.JUNCTION.RIGHT, ChunkTemplate.JUNCTION.MIDDLE, -1, false, 1);
			ChunkTemplate.create("ch_RM_choice_time_2", ChunkTemplate.JUNCTION.RIGHT, ChunkTemplate.JUNCTION.MIDDLE, -1, false, 1);
			ChunkTemplate.create("ch_j_RM_1", ChunkTemplate.JUNCTION.RIGHT, ChunkTemplate.JUNCTION.MIDDLE, 0, true, 3);
			ChunkTemplate.create("ch_RL_1", ChunkTemplate.JUNCTION.RIGHT, ChunkTemplate.JUNCTION.LEFT, -1, false, 1);
			ChunkTemplate.create("ch_RL_2", ChunkTemplate.JUNCTION.RIGHT, ChunkTemplate.JUNCTION.LEFT, -1, false, 1);
			ChunkTemplate.create("ch_RL_3", ChunkTemplate.JUNCTION.RIGHT, ChunkTemplate.JUNCTION.LEFT, -1, false, 1);
			ChunkTemplate.create("ch_RL_4", ChunkTemplate.JUNCTION.RIGHT, ChunkTemplate.JUNCTION.LEFT, -1, false, 1);
			ChunkTemplate.create("ch_RL_5", ChunkTemplate.JUNCTION.RIGHT, ChunkTemplate.JUNCTION.LEFT, -1, false, 1);
			//important for the persisting spike tutorial chunk
			this.indexFirstHiddenSpikesChunk = this.chunkTemplates[0].chunkTemplatesSide.Count - 1;
			ChunkTemplate.create("ch_RL_6", ChunkTemplate.JUNCTION.RIGHT, ChunkTemplate.JUNCTION.LEFT, -1, false, 1);

			ChunkTemplate.create("ch_RR_1", ChunkTemplate.JUNCTION.RIGHT, ChunkTemplate.JUNCTION.RIGHT, -1, false, 1);

			//Theme 2 
			ChunkTemplate.create("ch_t2_ML_start", ChunkTemplate.JUNCTION.MIDDLE, ChunkTemplate.JUNCTION.LEFT, -1, false, 1);
			ChunkTemplate.create("ch_t2_RL_1", ChunkTemplate.JUNCTION.RIGHT, ChunkTemplate.JUNCTION.LEFT, -1, false, 1);
			ChunkTemplate.create("ch_t2_RM_bouncing_spike_01", ChunkTemplate.JUNCTION.RIGHT, ChunkTemplate.JUNCTION.MIDDLE, -1, false, 1);
			ChunkTemplate.create("ch_t2_MM_1", ChunkTemplate.JUNCTION.MIDDLE, ChunkTemplate.JUNCTION.MIDDLE, -1, false, 1);
			ChunkTemplate.create("ch_t2_MM_2_1", ChunkTemplate.JUNCTION.MIDDLE, ChunkTemplate.JUNCTION.MIDDLE, -1, false, 1);
			ChunkTemplate.create("ch_t2_MM_jumpy_mine", ChunkTemplate.JUNCTION.MIDDLE, ChunkTemplate.JUNCTION.MIDDLE, -1, false, 1);
			ChunkTemplate.create("ch_t2_MR_crusher_twice", ChunkTemplate.JUNCTION.MIDDLE, ChunkTemplate.JUNCTION.RIGHT, -1, false, 1);
			ChunkTemplate.create("ch_t2_LM_1", ChunkTemplate.JUNCTION.LEFT, ChunkTemplate.JUNCTION.MIDDLE, -1, false, 1);
			ChunkTemplate.create("ch_t2_LM_2", ChunkTemplate.JUNCTION.LEFT, ChunkTemplate.JUNCTION.MIDDLE, -1, false, 1);
			ChunkTemplate.create("ch_t2_LL_1", ChunkTemplate.JUNCTION.LEFT, ChunkTemplate.JUNCTION.LEFT, -1, false, 1);
			ChunkTemplate.create("ch_t2_LL_1_2", ChunkTemplate.JUNCTION.LEFT, ChunkTemplate.JUNCTION.LEFT, -1, false, 1);
			ChunkTemplate.create("ch_t2_LL_2", ChunkTemplate.JUNCTION.LEFT, ChunkTemplate.JUNCTION.LEFT, -1, false, 1);
			ChunkTemplate.create("ch_t2_LL_risky_bouncey", ChunkTemplate.JUNCTION.LEFT, ChunkTemplate.JUNCTION.LEFT, -1, false, 1);

			//Theme 3
			ChunkTemplate.create("ch_t3_MM_start", ChunkTemplate.JUNCTION.MIDDLE, ChunkTemplate.JUNCTION.MIDDLE, 2, false, 1);
			ChunkTemplate.create("ch_t3_MR_sacred_geometry", ChunkTemplate.JUNCTION.MIDDLE, ChunkTemplate.JUNCTION.RIGHT, 2, false, 1);
			ChunkTemplate.create("ch_t3_ML_slopey_run", ChunkTemplate.JUNCTION.MIDDLE, ChunkTemplate.JUNCTION.LEFT, 2, false, 1);
			ChunkTemplate.create("ch_t3_LM_1", ChunkTemplate.JUNCTION.LEFT, ChunkTemplate.JUNCTION.MIDDLE, 2, false, 1);
			ChunkTemplate.create("ch_t3_LM_2", ChunkTemplate.JUNCTION.LEFT, ChunkTemplate.JUNCTION.MIDDLE, 2, false, 1);
			ChunkTemplate.create("ch_t3_LM_deceptive_gate", ChunkTemplate.JUNCTION.LEFT, ChunkTemplate.JUNCTION.MIDDLE, 2, false, 1);
			ChunkTemplate.create("ch_t3_LM_harder_gate", ChunkTemplate.JUNCTION.LEFT, ChunkTemplate.JUNCTION.MIDDLE, 2, false, 1);
			ChunkTemplate.create("ch_t3_LL_1", ChunkTemplate.JUNCTION.LEFT, ChunkTemplate.JUNCTION.LEFT, 2, false, 1);
			ChunkTemplate.create("ch_t3_LR_internal_organs", ChunkTemplate.JUNCTION.LEFT, ChunkTemplate.JUNCTION.RIGHT, 2, false, 1);

			//Theme 4
			ChunkTemplate.create("ch_t4_ML_chest_pockets", ChunkTemplate.JUNCTION.MIDDLE, ChunkTemplate.JUNCTION.LEFT, 3, false, 1);
			ChunkTemplate.create("ch_t4_MM_1", ChunkTemplate.JUNCTION.MIDDLE, ChunkTemplate.JUNCTION.MIDDLE, 3, false, 1);
			ChunkTemplate.create("ch_t4_RR_1", ChunkTemplate.JUNCTION.RIGHT, ChunkTemplate.JUNCTION.RIGHT, 3, false, 1);
			ChunkTemplate.create("ch_t4_LL_1", ChunkTemplate.JUNCTION.LEFT, ChunkTemplate.JUNCTION.LEFT, 3, false, 1);
			ChunkTemplate.create("ch_t4_ML_1", ChunkTemplate.JUNCTION.MIDDLE, ChunkTemplate.JUNCTION.LEFT, 3, false, 1);
			ChunkTemplate.create("ch_t4_MM_delayed_chest", ChunkTemplate.JUNCTION.MIDDLE, ChunkTemplate.JUNCTION.MIDDLE, 3, false, 1);
			ChunkTemplate.create("ch_t4_LM_chests_pots", ChunkTemplate.JUNCTION.LEFT, ChunkTemplate.JUNCTION.MIDDLE, 3, false, 1);
			ChunkTemplate.create("ch_t4_LR_chests_choice", ChunkTemplate.JUNCTION.LEFT, ChunkTemplate.JUNCTION.RIGHT, 3, false, 1);
			ChunkTemplate.create("ch_t4_LR_chests_pinball", ChunkTemplate.JUNCTION.LEFT, ChunkTemplate.JUNCTION.RIGHT, 3, false, 1);
			ChunkTemplate.create("ch_t4_LR_chests_quick", ChunkTemplate.JUNCTION.LEFT, ChunkTemplate.JUNCTION.RIGHT, 3, false, 1);
		
		}
		
		
		float loadEnd = Time.realtimeSinceStartup;

		// All three theme fields start at the level chosen in settings, so the first generated
		// chunks belong to that theme.
		theme = GlobalSettings.getSharedInstance().selectedLevel;
		buildingTheme = theme;
		nextBuildingTheme = theme;

		// Entering from the ending restarts at theme 0 but carries over the score, continues used
		// and ad state, and totalLoops = 1 keeps the difficulty target at 3 or above.
		if (GlobalSettings.getSharedInstance().firstGameFromEnding)
		{
			theme = 0;
			this.buildingTheme = theme;
			this.nextBuildingTheme = theme;
			this.chunkBuiltScore = GlobalSettings.getSharedInstance().scoreAtEnding;
			this.score = this.chunkBuiltScore;
			this.scoreInLevel = this.score;
			this.scoreText.setStringValue(this.score.ToString());
			totalLoops = 1;
			this.usedContinues = GlobalSettings.getSharedInstance().usedContinuesBeforeEnding;
			this.continuePopup.hasWatchedAd = GlobalSettings.getSharedInstance().hasWatchedAdBeforeEnding;
		}
		manageActiveChains(theme, theme);
		
		int j;
		int themeIndex;
		int templateIndex;

		// Builds one chunk for the start template, one for every registered template of every
		// theme and the two theme-end templates, all at currentChunkPos, then returns before
		// normal generation and deactivation.
		if (this.SAVE_MODE)
		{
			chunks.Add(Chunk.create(this.chunkTemplateStart, this.currentChunkPos, false, true, false, 1f));
			for (themeIndex = 0; themeIndex < 4; themeIndex++)
			{
				for (templateIndex = 0; templateIndex < chunkTemplates[themeIndex].chunkTemplatesMiddle.Count; templateIndex++)
				{
					chunks.Add(Chunk.create(chunkTemplates[themeIndex].chunkTemplatesMiddle[templateIndex], this.currentChunkPos, false, true, false, 1f));
				}
				for (templateIndex = 0; templateIndex < chunkTemplates[themeIndex].chunkTemplatesSide.Count; templateIndex++)
				{
					chunks.Add(Chunk.create(chunkTemplates[themeIndex].chunkTemplatesSide[templateIndex], this.currentChunkPos, false, true, false, 1f));
				}
			}
			chunks.Add(Chunk.create(this.chunkTemplateEndThemeMiddle, this.currentChunkPos, false, true, false, 1f));
			chunks.Add(Chunk.create(this.chunkTemplateEndThemeLeft, this.currentChunkPos, false, true, false, 1f));
			return;
		}
		bool firstFlipped = false;
		// From the ending the run opens on the theme-end middle chunk with the cage hidden, the
		// character's body dynamic and the main menu hidden.
		if (GlobalSettings.getSharedInstance().firstGameFromEnding)
		{
			chunks.Add(Chunk.create(this.chunkTemplateEndThemeMiddle, this.currentChunkPos, firstFlipped, true, false, 1f));
			this.cage.gameObject.SetActive(false);
			this.character.GetComponent<Rigidbody2D>().isKinematic = false;
			this.mainMenu.gameObject.SetActive(false);
		}
		else
		{
			chunks.Add(Chunk.create(this.chunkTemplateStart, this.currentChunkPos, firstFlipped, true, false, 1f));
		}

		// Each new chunk is chosen from the last chunk in the list, so exits and entries line up
		// in order.
		for (j = 0; j < 3; j++)
		{
			bool flipped = false;
			bool hard = false;
			float debugTargetDifficulty = 1f;
			ChunkTemplate t = chooseNextChunk(this.chunks[this.chunks.Count - 1], ref flipped, ref hard, ref debugTargetDifficulty);
			this.chunks.Add(Chunk.create(t, this.currentChunkPos, flipped, true, hard, debugTargetDifficulty));
		}
		// With four chunks built, only the fourth starts inactive; Update activates chunks ahead
		// as the character reaches them.
		for (j = 3; j < this.chunks.Count; j++)
		{
			this.chunks[j].gameObject.SetActive(false);
		}
	}

	void Start()
	{
		// The cog sits 2.5 units in from the top-right; for example orthographicSize 16 and
		// screenRatio 1.6 give x = 16 / 1.6 - 2.5 = 7.5 and y = 13.5.
		this.cogButton.transform.localPosition = new Vector3(
			Camera.main.orthographicSize / CameraScaleController.instance.screenRatio - 2.5f, 
			Camera.main.orthographicSize - 2.5f, 
			3.5f
		);
		// Mirror of the cog placement on the left side, 2.2 units in.
		this.gemCounter.transform.localPosition = new Vector3(
			Camera.main.orthographicSize / -CameraScaleController.instance.screenRatio + 2.2f, 
			Camera.main.orthographicSize - 2.2f, 
			4.5f
		);
		
		// From the ending the score starts 4.5 units below orthographicSize; otherwise it starts
		// 4.5 units above it.
		if (GlobalSettings.getSharedInstance().firstGameFromEnding)
		{
			this.scoreContainer.transform.localPosition = new Vector3(0.0f, Camera.main.orthographicSize - 4.5f, 4.5f);
		}
		
		else
		{
			this.scoreContainer.transform.localPosition = new Vector3(0.0f, Camera.main.orthographicSize + 4.5f, 4.5f);
		}
		
		// best and the share button are parked at x -35 and 35, the same limits the score
		// slide-out in Update moves them back to.
		this.best.transform.localPosition = new Vector3(-35f, -4.5f, 0f);
		this.shareButton.transform.localPosition = new Vector3(35f, 0f, 0f);
		this.gemText.setStringValue(GlobalSettings.getSharedInstance().totalGems.ToString());
		this.gemText.setTintIntensity(0f);
		this.scoreText.setStringValue(this.score.ToString());
		this.bestText.setStringValue(GlobalSettings.getSharedInstance().bestScore.ToString());
		this.best.SetActive(false);
		this.shareButton.gameObject.SetActive(false);
		this.levelTitle.SetActive(false);
		this.mainMenu.transform.localPosition = new Vector3(0f, -Camera.main.orthographicSize + 24f, 0f);
		SoundManager.getInstance().playMusic("game", 0.8f, 0f);
		// Entering from the title screen or the ending skips the cut scene; a plain restart keeps
		// it and fades the music.
		if (GlobalSettings.getSharedInstance().firstGameFromTitleScreen || GlobalSettings.getSharedInstance().firstGameFromEnding)
		{
			this.endCutScene();
			this.cutScene.SetActive(false);
			if (GlobalSettings.getSharedInstance().firstGameFromTitleScreen)
			{
				Transition.getSharedInstance().playOut();
			}
			if (GlobalSettings.getSharedInstance().firstGameFromEnding)
			{
				Transition.getSharedInstance().skipOut();
			}
		}
		else
		{
			Transition.getSharedInstance().skipOut();
			SoundManager.getInstance().fadeOutMusic(0.2f, 0.15f);
		}
		// Cleared last because both Awake and this method read these flags.
		GlobalSettings.getSharedInstance().firstGameFromTitleScreen = false;
		GlobalSettings.getSharedInstance().firstGameFromEnding = false;

		AdsManager.instance.LoadAd();

		GameServices.TrackScreenView("game");
	}

	/// <summary>
	/// Draws random templates from one theme's middle or side list for up to 80 tries until one
	/// fits the difficulty target and does not follow a junction with another junction; it also
	/// sets flipped so the template's entry matches the previous exit, and hard to pick which of
	/// the template's two difficulties applies.
	/// </summary>
	private ChunkTemplate loopThroughChunks(int chosenTheme, bool pickFromThisTheme, float targetDifficulty, ChunkTemplate previousTemplate, bool previousExitIsLeft, bool middleList, ref bool flipped, ref bool hard)
	{
		List<ChunkTemplate> templates = new List<ChunkTemplate>();
		if (middleList)
		{
			templates = this.chunkTemplates[chosenTheme].chunkTemplatesMiddle;
		}
		else
		{
			templates = this.chunkTemplates[chosenTheme].chunkTemplatesSide;
		}
		int tries = 0;
		bool twoJunctions = false;
		bool suitable = false;
		int index;
		do
		{
			tries++;
			index = UnityEngine.Random.Range(0, templates.Count);
			// After 19 failed tries from the chosen theme the search falls back to theme 0. This
			// try changes neither suitable nor twoJunctions, which were still failing, so the loop
			// always repeats and redraws from the new list.
			if (pickFromThisTheme && tries == 20)
			{
				pickFromThisTheme = false;
				chosenTheme = 0;
				if (middleList)
				{
					templates = this.chunkTemplates[chosenTheme].chunkTemplatesMiddle;
				}
				else
				{
					templates = this.chunkTemplates[chosenTheme].chunkTemplatesSide;
				}
				Debug.Log("give up theme");
			}
			else
			{
				// In theme 0, before any hidden-spike chunk has been built, hidden-spike middle
				// templates are skipped and a hidden-spike side template is replaced by the stored
				// first one. Theme 0 always searches theme 0's own lists, so the stored index fits
				// this list.
				if (this.buildingTheme == 0 && templates[index].hasHiddenSpikes && !this.hasSeenHiddenSpikes)
				{
					if (middleList)
					{
						continue;
					}
					index = this.indexFirstHiddenSpikesChunk;
				}
				// Blocks the stored pots-only template from appearing twice in a row in theme 0;
				// IndexOf returns -1 when previousTemplate is not in this list, which never
				// matches.
				if (middleList && chosenTheme == 0 && templates.IndexOf(templates[index]) == this.indexPotsOnlyChunk && templates.IndexOf(previousTemplate) == this.indexPotsOnlyChunk)
				{
					continue;
				}
				// Middle templates are mirrored at random; a side template is mirrored only when
				// its top opening is on the opposite side to the previous exit, e.g. previous exit
				// left and top RIGHT gives flipped = true.
				if (middleList)
				{
					flipped = (UnityEngine.Random.Range(0, 2) == 0);
				}
				else
				{
					flipped = false;
					if (previousExitIsLeft)
					{
						if (this.chunkTemplates[chosenTheme].chunkTemplatesSide[index].topJunction == ChunkTemplate.JUNCTION.RIGHT)
						{
							flipped = true;
						}
					}
					else if (this.chunkTemplates[chosenTheme].chunkTemplatesSide[index].topJunction == ChunkTemplate.JUNCTION.LEFT)
					{
						flipped = true;
					}
				}
				if (tries == 80)
				{
					UnityEngine.Debug.Log("*** chooseNextChunk: EXIT LOOP ***");
				}
				// A random half picks difficulty1 or difficulty2; if that misses the target the
				// other one is tried before the template is rejected.
				hard = (UnityEngine.Random.Range(0, 2) == 1);
				float difficulty;
				if (hard)
				{
					difficulty = templates[index].difficulty2;
				}
				else
				{
					difficulty = templates[index].difficulty1;
				}
				suitable = this.checkIfDifficultyIsSuitable(targetDifficulty, difficulty, pickFromThisTheme);
				if (!suitable)
				{
					hard = !hard;
					if (hard)
					{
						difficulty = templates[index].difficulty2;
					}
					else
					{
						difficulty = templates[index].difficulty1;
					}
					suitable = this.checkIfDifficultyIsSuitable(targetDifficulty, difficulty, pickFromThisTheme);
				}
				// Junction templates are always accepted on difficulty, but two junctions in a row
				// still forces another try.
				twoJunctions = (previousTemplate.isJunction && templates[index].isJunction);
				if (templates[index].isJunction)
				{
					suitable = true;
				}
			}
		}
		while (tries < 80 && (twoJunctions || !suitable));
		// If all 80 tries fail, the last template drawn is returned anyway.
		return templates[index];
	}

	/// <summary>
	/// Advances buildingTheme, derives a difficulty target from progress through the theme and
	/// either returns a theme-end template once chunkBuildScoreInLevel reaches the theme's
	/// threshold or delegates the pick to loopThroughChunks. The result depends on the previous
	/// chunk's bottom junction and on whether that chunk was mirrored.
	/// </summary>
	private ChunkTemplate chooseNextChunk(Chunk previous, ref bool flipped, ref bool hard, ref float debugTargetDifficulty)
	{
		this.buildingTheme = this.nextBuildingTheme;
		// Progress fraction through the theme, e.g. theme 0 with chunkBuildScoreInLevel 7 gives 7
		// / 14 = 0.5, which becomes 0.5 * 2 + 1 = 2.0 below.
		float targetDifficulty = this.chunkBuildScoreInLevel / (this.chunkscores[this.buildingTheme] - 1f);

		if (this.buildingTheme == 0)
		{
			targetDifficulty *= 2;
			targetDifficulty += 1;
		}
		else
		{
			// Themes 1 to 3 scale the fraction by 4, e.g. theme 1 at 19 of 20 gives 1 * 4 + 1 = 5.
			targetDifficulty *= 4;
			targetDifficulty += 1;
		}
		if (this.buildingTheme == 1 && targetDifficulty < 2.2f)
		{
			targetDifficulty = 2.2f;
		}
		if (this.buildingTheme == 2 && targetDifficulty < 2.5f)
		{
			targetDifficulty = 2.5f;
		}
		// Theme 3 adds 1.2 and clamps to 3–5, e.g. 0 gives 2.2 → 3 and 29 gives 6.2 → 5.
		if (this.buildingTheme == 3)
		{
			targetDifficulty += 1.2f;
			if (targetDifficulty > 5f)
			{
				targetDifficulty = 5f;
			}
			if (targetDifficulty < 3f)
			{
				targetDifficulty = 3f;
			}
		}
		if (totalLoops > 0)
		{
			if (targetDifficulty < 3)
			{
				targetDifficulty = 3;
			}
		}
		// The final target is reported to the caller, which passes it on to Chunk.create.
		debugTargetDifficulty = targetDifficulty;
		// Right after a theme-end chunk the first middle template of the new building theme is
		// used as is, with no random pick.
		if (previous.template.topJunction == ChunkTemplate.JUNCTION.END_THEME_MIDDLE || previous.template.topJunction == ChunkTemplate.JUNCTION.END_THEME_LEFT)
		{
			return this.chunkTemplates[this.buildingTheme].chunkTemplatesMiddle[0];
		}
		// Themes other than 0 take 40% of their chunks from their own lists and the rest from
		// theme 0.
		bool fromOwnTheme = UnityEngine.Random.Range(0f, 1f) <= 0.4f;
		if (this.buildingTheme == 0)
		{
			fromOwnTheme = false;
		}
		int chosenTheme;
		if (fromOwnTheme)
		{
			chosenTheme = this.buildingTheme;
		}
		else
		{
			chosenTheme = 0;
		}
		if (previous.template.bottomJunction == ChunkTemplate.JUNCTION.MIDDLE)
		{
			// Reaching the threshold moves nextBuildingTheme on (wrapping 3 to 0) and returns the
			// theme-end chunk; that chunk is still built under the old buildingTheme, and the new
			// theme takes effect on the next call.
			if (this.chunkBuildScoreInLevel >= this.chunkscores[this.nextBuildingTheme])
			{
				this.nextBuildingTheme++;
				if (this.nextBuildingTheme == 4)
				{
					this.nextBuildingTheme = 0;
				}
				this.chunkBuildScoreInLevel = 0;
				return this.chunkTemplateEndThemeMiddle;
			}
			ChunkTemplate result = this.loopThroughChunks(chosenTheme, fromOwnTheme, targetDifficulty, previous.template, false, true, ref flipped, ref hard);
			if (result.hasHiddenSpikes)
			{
				this.hasSeenHiddenSpikes = true;
			}
			
			return result;
		}
		else
		{
			// exitsLeft is true when the previous chunk exits on the left: a left exit that is not
			// mirrored, or a right exit that is mirrored. A middle exit counts as right.
			bool exitsLeft = true;
			if (previous.template.bottomJunction == ChunkTemplate.JUNCTION.LEFT)
			{
				exitsLeft = !previous.flipped;
			}
			else if (previous.template.bottomJunction == ChunkTemplate.JUNCTION.RIGHT)
			{
				exitsLeft = previous.flipped;
			}
			if (this.chunkBuildScoreInLevel >= this.chunkscores[this.nextBuildingTheme])
			{
				this.nextBuildingTheme++;
				if (this.nextBuildingTheme == 4)
				{
					this.nextBuildingTheme = 0;
				}
				this.chunkBuildScoreInLevel = 0;
				// Mirror the left-type theme-end chunk when the previous chunk exits on the right,
				// so its opening lines up.
				flipped = !exitsLeft;
				return this.chunkTemplateEndThemeLeft;
			}
			ChunkTemplate result = this.loopThroughChunks(chosenTheme, fromOwnTheme, targetDifficulty, previous.template, exitsLeft, false, ref flipped, ref hard);
			if (result.hasHiddenSpikes)
			{
				// Marking hidden spikes as seen lets later theme-0 picks use any hidden-spike
				// template.
				this.hasSeenHiddenSpikes = true;
			}
			return result;
		}
	}

	/// <summary>
	/// Accepts a chunk when target minus chunk difficulty lies in [-0.9, 2.2), or in [-0.9, 3) when
	/// picking from the building theme's own list. Example: target 3 accepts 3.8 (margin -0.8) but
	/// not 4.0 (-1.0), and rejects 0.7 (2.3) unless fromTheme is true.
	/// </summary>
	private bool checkIfDifficultyIsSuitable(float targetDifficulty, float chunkDifficulty, bool fromTheme)
	{
		float margin = targetDifficulty - chunkDifficulty;
		if (!fromTheme)
		{
			if (margin >= -0.9f && margin < 2.2f)
			{
				return true;
			}
		}
		else if (margin >= -0.9f && margin < 3f)
		{
			return true;
		}
		return false;
	}

	void Update()
	{
		// Score slide-in: each frame the container closes one fifth of its distance to 17 units
		// above the continue popup; once within 0.2, best and the share button slide in by thirds,
		// the share button landing 1.5 units right of the score text scaled by 1.3.
		if (this.moveScoreInTimer > 0)
		{
			this.best.SetActive(true);
			this.bestInGame.SetActive(false);
			this.bestScoreTimer = 0;
			this.levelTitle.SetActive(false);
			this.levelTitleTimer = 0;
			this.shareButton.gameObject.SetActive(true);
			float targetY = this.continuePopup.transform.position.y + 17f;
			this.scoreText.setScale2(1.3f);
			this.scoreContainer.transform.position += new Vector3(0f, (targetY - this.scoreContainer.transform.position.y) / 5f, 0f);
			if (Mathf.Abs(targetY - this.scoreContainer.transform.position.y) < 0.2f)
			{
				this.best.transform.localPosition += new Vector3(-this.best.transform.localPosition.x / 3f, 0f, 0f);
				float scoreWidth = this.scoreText.getTotalSize() * 1.3f;
				this.shareButton.transform.localPosition += new Vector3((scoreWidth / 2f + 1.5f - this.shareButton.transform.localPosition.x) / 3f, 0f, 0f);
			}
			// Achievements are reported on the first step only; a score of 10 or more reports only
			// SCORE_10, 5 to 9 reports SCORE_5.
			if (this.moveScoreInTimer == 1)
			{
				if (score >= 10)
				{
					Achievements.report(Achievements.ACHIEVEMENTS.SCORE_10);
				}
				else if (score >= 5)
				{
					Achievements.report(Achievements.ACHIEVEMENTS.SCORE_5);
				}
			}
			this.moveScoreInTimer++;
			if (this.moveScoreInTimer == 60)
			{
				this.moveScoreInTimer = 0;
			}
		}
		if (this.moveScoreOutTimer > 0)
		{
			this.moveScoreInTimer = 0;
			// best and share move 1.5 units per frame until they pass -35 and 35; only then are
			// they hidden and the score eased back toward the top.
			if (this.best.transform.localPosition.x >= -35f)
			{
				this.best.transform.localPosition += new Vector3(-1.5f, 0f, 0f);
			}
			if (this.shareButton.transform.localPosition.x <= 35f)
			{
				this.shareButton.transform.localPosition += new Vector3(1.5f, 0f, 0f);
			}
			if (this.best.transform.localPosition.x < -35f)
			{
				this.best.SetActive(false);
				this.shareButton.gameObject.SetActive(false);
				float topY = Camera.main.orthographicSize - 4.5f;
				// The score's resting height drops 3 units when the gem total has four digits or
				// the gem and score texts together are wider than 12.
				if (GlobalSettings.getSharedInstance().totalGems >= 1000 || instance.gemText.getTotalSize() + instance.scoreText.getTotalSize() > 12f)
				{
					topY -= 3f;
				}
				this.scoreContainer.transform.localPosition += new Vector3(0f, (topY - this.scoreContainer.transform.localPosition.y) / 5f, 0f);
				this.scoreText.setScale2(1f);
			}
			this.moveScoreOutTimer++;
			if (this.moveScoreOutTimer == 60)
			{
				this.moveScoreOutTimer = 0;
			}
		}

		if (this.gemCounterFlashTimer > 0)
		{
			float percentage;
			
			// Fade in over steps 1–6 at t/4 capped at 1 (0.25, 0.5, 0.75, 1, 1, 1), then out as 1
			// - (t - 6)/6; at t = 12 the value is 0, the timer is set to -1 and the increment
			// below brings it to 0, which stops the flash.
			if (this.gemCounterFlashTimer <= 6)
			{
				percentage = this.gemCounterFlashTimer / 4f;
				if (percentage > 1f)
				{
					percentage = 1f;
				}
				
				
			}
			else
			{
				percentage = 1f - (this.gemCounterFlashTimer - 6) / 6f;
				if (percentage <= 0f)
				{
					this.gemCounterFlashTimer = -1;
					
				}
			}
			this.gemText.setTintIntensity(percentage);
			this.gemCounter.GetComponent<SpriteRenderer>().material.SetFloat("_Intensity", percentage);
			this.gemCounterFlashTimer++;
		}
		
		// The character has dropped below the next chunk's top, so it becomes current and chunks
		// ahead are activated or created until their template tops sum to at least 50, e.g. tops
		// 20, 20 and 15 stop after three.
		if (this.chunks.Count > 1 && this.character.transform.position.y < this.chunks[this.currentChunk + 1].chunkYPos)
		{
			this.currentChunk++;
			int ahead = 1;
			float totalTop = 0f;
			do
			{
				if (this.chunks.Count > this.currentChunk + ahead)
				{
					this.chunks[this.currentChunk + ahead].gameObject.SetActive(true);
					totalTop += this.chunks[this.currentChunk + ahead].template.top;
				}
				else
				{
					bool flipped = false;
					bool hard = false;
					float debugTargetDifficulty = 1f;
					ChunkTemplate t = this.chooseNextChunk(this.chunks[this.chunks.Count - 1], ref flipped, ref hard, ref debugTargetDifficulty);
					this.chunks.Add(Chunk.create(t, this.currentChunkPos, flipped, false, hard, debugTargetDifficulty));
					totalTop += t.top;
				}
				ahead++;
			}
			while (totalTop < 50f);
			// The chunk two behind the new current one is switched off, so at most two chunks
			// above the character stay live.
			if (this.currentChunk >= 2)
			{
				this.chunks[this.currentChunk - 2].switchOff();
			}
		}
		else if (this.character.transform.position.y > this.chunks[this.currentChunk].chunkYPos && this.currentChunk > 0)
		{
			// Moving back above the current chunk's top steps back one chunk, without reactivating
			// anything.
			this.currentChunk--;
		}
		if (this.cogButton.isPressed() || Input.GetKeyDown(KeyCode.Escape))
		{
			// Ignored while dying, during a scene transition or with the store open; on the main
			// menu it leaves for the title screen, otherwise it toggles the pause menu.
			if (this.character.deadTimer == 0 && !Transition.getSharedInstance().isPlaying() && !this.storePopup.gameObject.activeInHierarchy)
			{
				if (this.mainMenu.gameObject.activeInHierarchy)
				{
					Transition.getSharedInstance().fadeIn("TitleScreen", Transition.TYPE.TILES);
				}
				else if (this.pauseMenu.isOpen())
				{
					this.pauseMenu.close();
				}
				else
				{
					this.pauseMenu.open();
				}
			}
		}
		if (this.shareButton.isPressed()) //share button
		{
			int message;
			// One of two share messages is chosen at random, each containing the current score,
			// and posted with a screenshot.
			message = UnityEngine.Random.Range(0, 2);
			if (message == 0)
			{
				GameServices.SocialShareWithScreenshot("generic", "Can anyone beat " + score + " at Stretch Dungeon? www.ralnozo.com #Ralnozo #StretchDungeon");
			}
			if (message == 1)
			{
				GameServices.SocialShareWithScreenshot("generic", "Just got " + score + " at Stretch Dungeon! www.ralnozo.com #Ralnozo #StretchDungeon");
			}
		}
		if (Input.GetMouseButtonDown(0))
		{
			// A tap after the cut scene's first 15 steps skips it; taps during those first steps
			// are ignored.
			if (this.cutSceneTimer > 15)
			{
				this.endCutScene();
			}
			else if (this.cutSceneTimer == 0)
			{
				float screenX = GlobalSettings.getScreenX();
				float screenY = GlobalSettings.getScreenY();
				
				this.holding = true;
				
				if (this.mainMenu.gameObject.activeInHierarchy)
				{
					// The tap point is the screen-space offset plus the camera position, tested
					// against the main menu's no-click layers with a 0.5 radius.
					if (Physics2D.OverlapCircle(new Vector2(screenX + Camera.main.transform.position.x, screenY + Camera.main.transform.position.y), 0.5f, mainMenu.noClickMask))
					{
						this.holding = false;
					}
					if (this.mainMenu.unlockPopup.gameObject.activeInHierarchy)
					{
						this.holding = false;
					}
				}
			}
		}
		if (Input.GetMouseButtonUp(0))
		{
			if (!this.hasPaused)
			{
				this.holding = false;
			}
			canJumpAgain = true;
			
		}
		if (Input.GetKeyDown(KeyCode.P))
		{
			Debug.Break();
		}
		// kinematic fly around mode
		if (Input.GetKeyDown(KeyCode.K))
		{
			this.character.GetComponent<Rigidbody2D>().isKinematic = !this.character.GetComponent<Rigidbody2D>().isKinematic;

		}
		// Time stops whenever the pause menu, unlock popup or store is open or the character is
		// dying.
		if (!this.pauseMenu.gameObject.activeInHierarchy && !this.mainMenu.unlockPopup.gameObject.activeInHierarchy && !this.storePopup.gameObject.activeInHierarchy && this.character.deadTimer <= 0)
		{
			Time.timeScale = 1f;
		}
		else
		{
			Time.timeScale = 0f;
		}
		// FixedUpdate does not run while timeScale is 0, so during death the camera is updated
		// from here instead.
		if (this.character.deadTimer > 0)
		{
			this.updateCamera();
		}
	}

	/// <summary>
	/// Runs on both pause and resume, since pauseStatus is not read, and opens the pause menu only
	/// when play is live and no menu, store or transition is active.
	/// </summary>
	void OnApplicationPause(bool pauseStatus)
	{
		if (this.character.deadTimer == 0 && !Transition.getSharedInstance().isPlaying() && !this.storePopup.gameObject.activeInHierarchy && !this.mainMenu.gameObject.activeInHierarchy && !this.pauseMenu.isOpen())
		{
			this.pauseMenu.open();
			AdUtils.pauseGame();
		}
	}

	/// <summary>
	/// While cutSceneTimer is positive it runs the cut scene and returns; otherwise it follows the
	/// character and applies decaying screen shake.
	/// </summary>
	void updateCamera()
	{
		if (cutSceneTimer > 0)
		{
			// squeakTimer is the step within a 72-step cycle; the squeak plays at step 40 of each
			// cycle.
			squeakTimer = cutSceneTimer % 72;
			if (cutSceneTimer < 250 && squeakTimer == 40)
			{
				SoundManager.getInstance().playSound("squeak1", 0.3f, false);
			}
			if (cutSceneTimer == 76)
			{
				int voice = UnityEngine.Random.Range(0, 3);
				if (voice == 0)
				{
					SoundManager.instance.playVoice("pain 1", 0.9f, 30);
				}
				if (voice == 1)
				{
					SoundManager.instance.playVoice("pain 2", 0.9f, 30);
				}
				if (voice == 2)
				{
					SoundManager.instance.playVoice("pain 3", 0.7f, 30);
				}
			}
			// The camera is pinned to the cut-scene position each step.
			Camera.main.transform.position = new Vector3(43f, 0f, Camera.main.transform.position.z);
			cutSceneTimer++;
			// Cage phase advances by one 140-step sine cycle; at step 35 pos is 1 and vel is 0.
			cutSceneCagePos = Mathf.Sin(this.cutSceneTimer / 70f * Mathf.PI);
			cutSceneCageVel = Mathf.Cos(this.cutSceneTimer / 70f * Mathf.PI);
			// The cut scene ends itself after 210 steps if no tap skipped it.
			if (cutSceneTimer == 210)
			{
				this.endCutScene();
			}
			return;
		}
		// The cut-scene object is destroyed on the first gameplay step and the reference cleared,
		// so this runs once.
		if (this.cutScene != null)
		{
			UnityEngine.Object.Destroy(this.cutScene);
			this.cutScene = null;
		}
		this.screenShakeTimer++;
		// The camera is locked at x 0 and stays 10 units below the character.
		yCamera = this.character.transform.position.y - 10;
		xCamera = 0;
		Camera.main.transform.position = new Vector3(xCamera, yCamera, Camera.main.transform.position.z);
		if (this.screenShakeXValue > 0f || this.screenShakeYValue > 0f)
		{
			Vector3 shakeOffset = new Vector3(0f, 0f, 0f);
			// Both axes share one sine with a 5-step period, scaled by their amplitudes.
			shakeOffset.x = Mathf.Sin(this.screenShakeTimer * 3.14f / 2.5f) * this.screenShakeXValue;
			shakeOffset.y = Mathf.Sin(this.screenShakeTimer * 3.14f / 2.5f) * this.screenShakeYValue;
			Camera.main.transform.position += shakeOffset;
			// Amplitudes shrink by 0.03 per step and stop at 0, e.g. 0.3 settles after 10 steps.
			this.screenShakeXValue -= 0.03f;
			if (this.screenShakeXValue < 0f)
			{
				this.screenShakeXValue = 0f;
			}
			this.screenShakeYValue -= 0.03f;
			if (this.screenShakeYValue < 0f)
			{
				this.screenShakeYValue = 0f;
			}
		}
	}

	/// <summary>
	/// Replaces, rather than adds to, any shake in progress.
	/// </summary>
	public void screenShake(float xValue, float yValue)
	{
		this.screenShakeXValue = xValue;
		this.screenShakeYValue = yValue;
	}

	/// <summary>
	/// Takes the new absolute score, not an increment: going from 12 to 15 adds 3 to scoreInLevel,
	/// then starts the score pulse and plays the score sound.
	/// </summary>
	public void changeScore(int s)
	{
		
		int delta = s - this.score;
		this.score = s;
		this.scoreInLevel += delta;
		this.scoreText.setStringValue(this.score.ToString());
		this.scoreChangeTimer = 1;
		SoundManager.instance.playSound("score", 0.35f,false);
	}

	

	void FixedUpdate()
	{
		this.timer++;
		this.lastDustTimer++;
		this.updateCamera();
		this.updateDustParticles();
		// Once set positive it stays nonzero for four fixed steps and then returns to 0.
		if (this.hitPotTimer > 0)
		{
			this.hitPotTimer++;
			if (this.hitPotTimer == 5)
			{
				this.hitPotTimer = 0;
			}
		}
		// A positive value plays the telephone sound at step 60 and the printer sound at step 150,
		// then stops.
		if (this.telephoneTimer > 0)
		{
			this.telephoneTimer++;
			if (this.telephoneTimer == 60)
			{
				SoundManager.getInstance().playSound("telephone", 0.3f, false);
			}
			if (this.telephoneTimer == 150)
			{
				SoundManager.getInstance().playSound("printer1", 0.6f, false);
				this.telephoneTimer = 0;
			}
		}
		if (this.scoreChangeTimer > 0)
		{
			this.scoreChangeTimer++;
			// Pulse starts at 1.45 - 2/18 ≈ 1.34 and reaches 1 at step 9 (1.45 - 0.5 = 0.95,
			// clamped).
			float scale = 1.45f - this.scoreChangeTimer / 18f;
			if (scale <= 1f)
			{
				scale = 1f;
				this.scoreChangeTimer = 0;
				// At the end of a pulse, the first time in the session that the score passes the
				// stored best (and is at least 2), the best-score banner starts.
				if (!this.hasSeenBest && score > GlobalSettings.getSharedInstance().bestScore && score >= 2)
				{
					this.bestScoreTimer = 1;
					SoundManager.instance.playSound("best score", 1f, false);
					this.hasSeenBest = true;
				}
			}
			
			this.scoreText.setScale2(scale);
		}
		if (this.bestScoreTimer > 0)
		{
			if (this.bestScoreTimer == 1)
			{
				this.bestInGame.SetActive(true);
				this.bestScoreLoops = 1;
			}
			// Frame index is timer/2 minus 15 per completed loop. The banner plays frames 0–23,
			// replays roughly frames 8–23 until bestScoreLoops reaches 5, then runs on to frame
			// 31.
			int frame = this.bestScoreTimer / 2 - (this.bestScoreLoops - 1) * 15;
			if (frame == 23 && this.bestScoreLoops <= 5)
			{
				if (this.bestScoreLoops < 5)
				{
					this.bestScoreLoops++;
				}
			}
			else
			{
				if (frame > 8 + 15 * this.bestScoreLoops)
				{
					frame -= 15 * this.bestScoreLoops;
				}
			}
			this.bestInGame.GetComponent<SpriteRenderer>().sprite = this.bestInGameFrames[frame];
			this.bestScoreTimer++;
			// With bestScoreLoops at 5 this stops when bestScoreTimer/2 reaches 5 * 15 + 17 = 92,
			// after about 184 fixed steps.
			if ((this.bestScoreTimer / 2) == this.bestScoreLoops * 15 + 17)
			{
				this.bestScoreTimer = 0;
				this.bestInGame.SetActive(false);
			}
		}
		// A running level title cancels the best-score banner.
		if (this.levelTitleTimer > 0)
		{
			this.bestInGame.SetActive(false);
			this.bestScoreTimer = 0;
			this.levelTitle.SetActive(true);
			this.levelTitleTimer++;
			float alpha = 1f;
			// Alpha rises as t/15 until 1 at step 15, holds until step 100, then falls over 15
			// steps and hides the title at step 115.
			if (this.levelTitleTimer < 15 * 2)
			{
				alpha = this.levelTitleTimer / 15f;
				if (alpha > 1f)
				{
					alpha = 1f;
				}
			}
			else if (this.levelTitleTimer >= 100)
			{
				alpha = 1f - (this.levelTitleTimer - 100) / 15f;
				if (alpha <= 0f)
				{
					this.levelTitleTimer = 0;
					this.levelTitle.SetActive(false);
				}
			}
			// The sprite follows theme on every step, so it always shows the theme currently
			// displayed.
			this.levelTitle.GetComponent<SpriteRenderer>().sprite = this.levelTitleSprites[this.theme];
			this.levelTitle.GetComponent<SpriteRenderer>().color = new Color(1f, 1f, 1f, alpha);
		}
	}

	/// <summary>
	/// Spawns a dust sprite through Particles and tracks it for updateDustParticles. Outside theme
	/// 2 at most one is made every 11 fixed steps and it is drawn at z -5. A throttled call returns
	/// a default PARTICLE whose go is null, so callers must check go.
	/// </summary>
	public PARTICLE generateDustParticle(Vector3 pos, Vector3 speed)
	{
		if (this.lastDustTimer > 0 && this.lastDustTimer <= 10 && instance.theme != 2)
		{
			return default(PARTICLE);
		}
		this.lastDustTimer = 0;
		if (this.theme != 2)
		{
			pos.z = -5f;
		}
		PARTICLE result = new PARTICLE();
		result.go = Particles.instance.addParticle(Particles.instance.dustParticles, 0, pos, null);
		result.speed = speed;
		// Two thirds of particles start at frame 0–8, one third at 9–14, and a later start gives a
		// shorter life.
		int roll = UnityEngine.Random.Range(0, 3);
		if (roll <= 1)
		{
			result.frame = UnityEngine.Random.Range(0, 9);
		}
		if (roll == 2)
		{
			result.frame = UnityEngine.Random.Range(9, 15);
		}
		// If Particles supplied no object, the result is returned untracked.
		if (result.go == null)
		{
			return result;
		}
		roll = UnityEngine.Random.Range(0, 2);
		// Theme 2 picks between two tints, all other themes between two different tints.
		if (this.theme == 2)
		{
			if (roll == 0)
			{
				result.go.GetComponent<SpriteRenderer>().color = new Color(0.720000029f, 0.910f, 0.290f, 1f);
			}
			if (roll == 1)
			{
				result.go.GetComponent<SpriteRenderer>().color = new Color(0.610f, 0.750f, 0.250f, 1f);
			}
		}
		else
		{
			if (roll == 0)
			{
				result.go.GetComponent<SpriteRenderer>().color = new Color(0.69f, 0.57f, 0.86f, 1f);
			}
			if (roll == 1)
			{
				result.go.GetComponent<SpriteRenderer>().color = new Color(0.760f, 0.550f, 0.740f, 1f);
			}
		}
		this.dustParticles.Add(result);
		return result;
	}

	/// <summary>
	/// Moves each dust particle by its per-step speed and advances its sprite frame, removing it
	/// after showing frame 33. Iterating backward lets entries be removed inside the loop.
	/// </summary>
	private void updateDustParticles()
	{
		for (int i = this.dustParticles.Count - 1; i >= 0; i--)
		{
			this.dustParticles[i].go.transform.position += this.dustParticles[i].speed;
			SpriteRenderer sr = this.dustParticles[i].go.GetComponent<SpriteRenderer>();
			int frame = this.dustParticles[i].frame;
			sr.sprite = this.dustParticleSprites[this.dustParticles[i].frame];
			frame++;
			// PARTICLE is a struct, so the list slot is overwritten with a new value; changing a
			// copy would not change the stored frame.
			this.dustParticles[i] = new PARTICLE
			{
				go = this.dustParticles[i].go,
				frame = frame,
				speed = this.dustParticles[i].speed
			};
			// The old frame was shown before the increment, so dustParticleSprites needs indices
			// 0–33.
			if (frame == 34)
			{
				Particles.instance.removeParticle(this.dustParticles[i].go);
				this.dustParticles.Remove(this.dustParticles[i]);
			}
		}
	}

	/// <summary>
	/// Zeroing the timer switches taps to gameplay input and lets updateCamera follow the
	/// character; the cage takes over the cut scene's phase only if it is active.
	/// </summary>
	private void endCutScene()
	{
		this.cutSceneTimer = 0;
		if (this.cage.gameObject.activeInHierarchy)
		{
			this.cage.positionCage(this.cutSceneCagePos, this.cutSceneCageVel);
		}
		

	}

	/// <summary>
	/// Applies a new displayed theme: wall and border textures, background, the current chunk's
	/// texture scales, level unlock and theme achievements.
	/// </summary>
	public void changeTheme(int newTheme)
	{
		this.theme = newTheme;
		this.shapeMaterial.SetTexture("_MainTex", this.wallTextures[this.theme]);
		this.scoreInLevel = 0;
		// Particles.instance.borders is handled as four bands of 60: 0–59 stone, 60–119 top,
		// 120–179 side, 180–239 bottom border textures.
		for (int i = 0; i < 240; i++)
		{
			if (i >= 180)
			{
				// Setting a texture on sharedMaterial changes it for every renderer that uses that
				// material.
				Particles.instance.borders[i].GetComponent<MeshRenderer>().sharedMaterial.SetTexture("_MainTex", this.bottomBorderTextures[this.theme]);
			}
			else if (i >= 120)
			{
				Particles.instance.borders[i].GetComponent<MeshRenderer>().sharedMaterial.SetTexture("_MainTex", this.sideBorderTextures[this.theme]);
			}
			else if (i >= 60)
			{
				Particles.instance.borders[i].GetComponent<MeshRenderer>().sharedMaterial.SetTexture("_MainTex", this.normalTopBorderTextures[this.theme]);
			}
			else
			{
				Particles.instance.borders[i].GetComponent<MeshRenderer>().sharedMaterial.SetTexture("_MainTex", this.stoneBorderTextures[this.theme]);
			}
		}
		this.background.change(this.theme);
		// Only the current chunk's shapes are refreshed here.
		for (int j = 0; j < this.chunks[this.currentChunk].shapes.Count; j++)
		{
			this.chunks[this.currentChunk].shapes[j].setMainTextureScale();
		}

		if (!GlobalSettings.getSharedInstance().getLevelAvailable(this.theme))
		{
			GlobalSettings.getSharedInstance().setLevelAvailable(this.theme);
		}
		if (theme == 1)
		{
			Achievements.report(Achievements.ACHIEVEMENTS.CLOCK_TOWER);
		}
		if (theme == 2)
		{
			Achievements.report(Achievements.ACHIEVEMENTS.RUINED_AQUEDUCT);
		}
		if (theme == 3)
		{
			Achievements.report(Achievements.ACHIEVEMENTS.PRISON_VAULT);
		}
	}

	public void manageActiveChains(int buildingTheme, int currentTheme)
	{
	}

	/// <summary>
	/// Reward-ad success: marks the ad as used on the continue popup, closes it, revives the
	/// character and resumes music if enabled.
	/// </summary>
	public void success(string ok)
	{
		UnityEngine.Debug.Log("Video watched");
		instance.continuePopup.hasWatchedAd = true;
		instance.continuePopup.close();
		instance.character.revive(false);
		SoundManager.getInstance().playSound("gem spend", 0.8f, false);
		if (SoundManager.getInstance().musicEnabled == 1)
		{
			SoundManager.getInstance().playMusic("game", 0.8f, 0f);
		}
	}

	/// <summary>
	/// Reward-ad failure: makes the watch button clickable again so another attempt can be made.
	/// </summary>
	public void AdsError(string err)
	{
		UnityEngine.Debug.Log("Video not watched");
		instance.continuePopup.watchButton.setClickable(true);
		if (SoundManager.getInstance().musicEnabled == 1)
		{
			SoundManager.getInstance().playMusic("game", 0.8f, 0f);
		}
	}

	/// <summary>
	/// Adds the gem amount looked up for key in StorePopup.tierQuantities, refreshes the gem text
	/// and starts the gem counter flash.
	/// </summary>
	public void rwdCoinSuccess(string key)
	{
		GlobalSettings.getSharedInstance().addOrSpendGems(StorePopup.tierQuantities[key]);
		this.gemText.setStringValue(GlobalSettings.instance.totalGems.ToString());
		this.gemCounterFlashTimer = 1;
	}

	/// <summary>
	/// A tracked dust particle: its object, the index into dustParticleSprites shown next, and the
	/// offset added to its position every fixed step.
	/// </summary>
	public struct PARTICLE
    {
        public GameObject go;
        public int frame;
        public Vector3 speed;
    }
}
