/*
 * Runs one play session of the game: the run's score, combo, HP, defense gauge and boost gauge,
 * and every screen built in code on one canvas (title menu, ship select, options, ranking, pause,
 * result, name entry and the demo ending). Static fields outlive scene reloads. Prepare* methods
 * set them before GameScene is reloaded, and InitializeValues in the new instance's Awake reads
 * them to choose between the menu and a run, and to carry score and max combo into the next stage.
 * Update is a polled state machine with a fixed priority: pause, demo complete, main menu, result,
 * game-over delay, then gameplay timers and keys. Other gameplay code reports kills, damage, boost
 * gain and boss events through the public methods on the Instance singleton.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;
using UnityEngine.UI;
using UnityEngine.InputSystem;

public class GameManager : MonoBehaviour
{
    /// <summary>
    /// The same scene is loaded for a new run, the next stage and a return to the title. What it
    /// shows depends only on the static flags that InitializeValues reads after the reload.
    /// </summary>
    private const string GameSceneName = "GameScene";
    /// <summary>
    /// Loaded only by RestartGame, and only from a result screen for a Stage5 clear that was not a
    /// game over.
    /// </summary>
    private const string EndingSceneName = "EndingScene";

    // ゲーム内の状態を管理する。
    private enum GameState
    {
        MainMenu,
        Playing,
        /// <summary>
        /// IsStageClear treats StageClear, TheEnd and DemoComplete alike, so code that asks for a
        /// stage clear also sees the ending and demo-complete states as cleared.
        /// </summary>
        StageClear,
        GameOver,
        Result,
        /// <summary>
        /// Set by MarkStageClear(true), and by ShowResult when Stage5 ends without a game over.
        /// </summary>
        TheEnd,
        DemoComplete
    }

    /// <summary>
    /// Picks which branch UpdateMainMenuInput and UpdateMainMenuText run while gameState is
    /// MainMenu. Each mode keeps its own cursor index.
    /// </summary>
    private enum MainMenuMode
    {
        Main,
        Ranking,
        Options,
        ShipSelect,
        DebugStageSelect
    }

    /// <summary>
    /// selectedPauseIndex is shared by all three modes. Each switch between them resets it or
    /// points it at the item that opened the submenu, so the cursor stays within that mode's item
    /// count.
    /// </summary>
    private enum PauseMenuMode
    {
        Main,
        Settings,
        ConfirmMainMenu
    }

    /// <summary>
    /// Holds the objects CreateGaugeBar builds so that UpdateGaugeBar can rewrite the label and
    /// fill width. MaxValue can be changed after creation, as ShowBossHpBar does for each boss.
    /// </summary>
    private class GaugeBar
    {
        public string Label;
        public int MaxValue;
        public TextMeshProUGUI Text;
        public Image FillImage;
        public GameObject RootObject;
    }

    /// <summary>
    /// InitializeValues assigns this to hp and then replaces it at once with the selected ship's
    /// HP, so the ship data decides the starting HP.
    /// </summary>
    private const int InitialHp = 3;
    /// <summary>
    /// Also used as the boost maximum and as the divisor for the defense wall rate. Each remaining
    /// point is worth 100 in the stage-clear defense bonus.
    /// </summary>
    private const int MaxDefenseGauge = 100;
    /// <summary>
    /// Fixed boss bonus used by CalculateStageClearResult, which multiplies it by the current combo
    /// multiplier to get the boss score.
    /// </summary>
    private const int StageClearBossBonus = 5000;
    /// <summary>
    /// Seconds between the GAME OVER message and ShowResult. It is counted down with scaled
    /// Time.deltaTime in Update.
    /// </summary>
    private const float GameOverResultDelay = 1f;
    /// <summary>
    /// Every kill or refresh sets comboTimer back to this many seconds. UpdateComboTimer breaks the
    /// combo when it runs out, unless the timer is paused.
    /// </summary>
    private const float ComboDuration = 5f;
    /// <summary>
    /// How long COMBO BREAK stays in the center message before UpdateComboBreakMessage hides it.
    /// </summary>
    private const float ComboBreakDisplayTime = 1f;
    private const float BossPhaseCenterDisplayTime = 1f;
    /// <summary>
    /// Length of an active boost. When it ends, UpdateBoostTimer empties the gauge to zero.
    /// </summary>
    private const float BoostDuration = 5f;
    /// <summary>
    /// Name entry cycles through these 36 characters with wraparound. A character not in the list
    /// is treated as index 0.
    /// </summary>
    private const string RankingAllowedCharacters = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
    /// <summary>
    /// PlayerPrefs stores 1 for fullscreen and 0 for windowed. A missing key reads as windowed.
    /// </summary>
    private const string FullScreenPrefsKey = "FullScreen";
    /// <summary>
    /// The item counts here are used as modulo bases for cursor wrap, so each must equal the number
    /// of rows its text builder draws, or the cursor can land on a row that does not exist.
    /// </summary>
    private const int OptionsItemCount = 4;
    private const int PauseMainItemCount = 3;
    private const int PauseSettingsItemCount = 3;
    private const int PauseConfirmItemCount = 2;
    /// <summary>
    /// Percent added or removed per left or right press. For example, 50 becomes 45 after one left
    /// press.
    /// </summary>
    private const int VolumeStep = 5;

    // シーン間で引き継ぐ値。
    private static bool hasCarriedProgress;
    /// <summary>
    /// True only between a Prepare* call and the next InitializeValues. If the scene loads without
    /// it, InitializeValues throws away all carried progress and starts at the menu.
    /// </summary>
    private static bool isSceneLoadRequestedByGame;
    private static int carriedScore;
    private static int carriedMaxCombo;
    /// <summary>
    /// One-shot request to start with a full boost gauge. PrepareNewRun gates it on
    /// AreDebugFeaturesEnabled, and InitializeValues clears it once read.
    /// </summary>
    private static bool shouldStartWithFullBoost;

    // 点数、コンボなどは表示前に使えるように固定の初期値を用意する。
    private int score;
    /// <summary>
    /// Score at the start of the current stage. The stage's enemy score is score minus this, and
    /// ApplyStageClearResultToScore moves it up to the new total.
    /// </summary>
    private int stageStartScore;
    private int currentCombo;
    private int maxCombo;
    private int hp;
    private int defenseGauge;
    /// <summary>
    /// InitializeValues overwrites this with MaxDefenseGauge, so the boost and defense gauges share
    /// the same maximum.
    /// </summary>
    private int maxBoostGauge = 100;
    private int boostGauge;
    private bool isGameOver;
    private bool isResult;
    private bool isNameEntry;
    private bool isShowingRankingAfterResult;
    /// <summary>
    /// Guards ApplyStageClearResultToScore so that the stage bonuses are added to score only once
    /// per calculation.
    /// </summary>
    private bool isStageResultApplied;
    /// <summary>
    /// Tells a game over result from a clear. Result titles, the TheEnd state and the choice of
    /// ending scene in RestartGame all read it.
    /// </summary>
    private bool isGameOverResult;
    private bool isWaitingForGameOverResult;
    /// <summary>
    /// Set before a scene load so that repeated Enter presses cannot start a second load. The new
    /// instance starts with it false.
    /// </summary>
    private bool isRestarting;
    private bool isComboTimerPaused;
    private bool isBoostActive;
    private bool isDebugStageSelectFlow;
    private bool isEndlessStartFlow;
    /// <summary>
    /// Chooses between the normal and endless ranking tables in the ranking screens. Up or down
    /// toggles it.
    /// </summary>
    private bool rankingViewEndless;
    private bool hasPlayedBoostReadySe;
    private bool isPaused;
    private GameState gameState = GameState.MainMenu;
    private MainMenuMode mainMenuMode = MainMenuMode.Main;
    private PauseMenuMode pauseMenuMode = PauseMenuMode.Main;
    private int selectedMainMenuIndex;
    private int selectedOptionsIndex;
    private int selectedPauseIndex;
    private int selectedShipIndex;
    private int selectedDebugStageIndex;
    /// <summary>
    /// The ship whose ranking is on screen. It starts as the played ship and left or right cycles
    /// it through ShipSelectionMenu.ShipOptions.
    /// </summary>
    private ShipType rankingViewShip = ShipType.STANDARD;
    /// <summary>
    /// Highest endless wave reported through SetEndlessReachedWave. It never goes down within a
    /// run.
    /// </summary>
    private int endlessReachedWave;
    private int endlessKillCount;
    private float defenseLineY;
    private float comboTimer;
    /// <summary>
    /// Caches the last value computed by GetComboMultiplier. Nothing reads it back in this class.
    /// </summary>
    private float comboMultiplier = 1f;
    private float comboBreakTimer;
    private float bossPhaseCenterTimer;
    private float boostTimer;
    private float gameOverResultTimer;
    /// <summary>
    /// Edited one character at a time during name entry. NormalizeRankingInputName keeps it at
    /// exactly three uppercase characters whenever it is read.
    /// </summary>
    private string rankingInputName = "AAA";
    private int rankingInputPosition;
    private TextMeshProUGUI scoreText;
    private TextMeshProUGUI comboText;
    private TextMeshProUGUI hpText;
    private TextMeshProUGUI bossPhaseText;
    private TextMeshProUGUI centerMessageText;
    private TextMeshProUGUI resultText;
    private TextMeshProUGUI mainMenuText;
    private TextMeshProUGUI pauseMenuText;
    private TextMeshProUGUI demoCompleteText;
    private TextMeshProUGUI titleVersionText;
    private TextMeshProUGUI englishTitleText;
    private TextMeshProUGUI shipSelectTitleText;
    private TextMeshProUGUI[] shipSelectItemTexts;
    private TextMeshProUGUI shipSelectRoleText;
    private TextMeshProUGUI shipSelectDescriptionText;
    private TextMeshProUGUI shipSelectHelpText;
    private DefenseWall defenseWall;
    private GaugeBar defenseBar;
    private GaugeBar boostBar;
    private GaugeBar bossHpBar;
    private GameObject gameplayUiRoot;
    private GameObject resultPanelObject;
    private GameObject mainMenuPanelObject;
    private GameObject pauseMenuPanelObject;
    private GameObject demoCompletePanelObject;
    private GameObject titleLogoRoot;
    private Image titleLogoImage;
    private Image mainMenuFadeImage;
    private GameObject shipSelectTextRoot;
    private GameObject shipSelectIconRoot;
    private Image[] shipSelectIconImages;
    private Sprite[] shipSelectIconSprites;
    /// <summary>
    /// DecideMainMenu maps indices 0 to 3 to start, endless, ranking and options, and the last
    /// index to quit, so reordering this array changes what each row does.
    /// </summary>
    private readonly string[] mainMenuItems = { "START GAME", "ENDLESS MODE", "RANKING", "OPTIONS", "QUIT GAME" };
    /// <summary>
    /// Paired by index with debugStageStartWaves, and both arrays must stay the same length.
    /// Entries whose start wave is 6 are labelled Boss Test in the stage list.
    /// </summary>
    private readonly StageId[] debugStageOptions =
    {
        StageId.Stage1,
        StageId.Stage2,
        StageId.Stage3,
        StageId.Stage4,
        StageId.Stage5,
        StageId.Stage1,
        StageId.Stage2,
        StageId.Stage3,
        StageId.Stage4,
        StageId.Stage5,
        StageId.TestStage
    };
    private readonly int[] debugStageStartWaves =
    {
        1,
        1,
        1,
        1,
        1,
        6,
        6,
        6,
        6,
        6,
        1
    };

    // 今プレイしているステージ。
    public StageId CurrentStage = StageId.Stage1;

    /// <summary>
    /// Passed to HyakkiUIUtility in Awake before any text is created, so that CreateText can apply
    /// it to every label.
    /// </summary>
    [Header("Fonts")]
    [SerializeField] private TMP_FontAsset japaneseFontAsset;

    [Header("Title Screen")]
    [SerializeField] private Sprite titleLogoSprite;
    /// <summary>
    /// The main menu panel stretches over the whole canvas with this color, so gameplay behind it
    /// shows through only faintly at the default alpha.
    /// </summary>
    [SerializeField] private Color mainMenuBackgroundColor = new Color(0.024f, 0.067f, 0.125f, 0.88f);
    [SerializeField] private Vector2 titleLogoPosition = new Vector2(0f, 235f);
    [SerializeField] private Vector2 titleLogoSize = new Vector2(520f, 180f);
    [SerializeField] private float englishTitleFontSize = 24f;
    /// <summary>
    /// With a value of zero or less there is no fade, and menu input is accepted on the first
    /// frame.
    /// </summary>
    [SerializeField] private float fadeInDuration = 1f;
    [SerializeField] private bool enableLogoBlink = true;
    /// <summary>
    /// Blink rate in half-cycles per second. For example, 2 gives one full bright-dim-bright cycle
    /// per second, and values below 0.01 are raised to 0.01.
    /// </summary>
    [SerializeField] private float logoBlinkSpeed = 2f;
    [SerializeField] private float logoBlinkMinAlpha = 0.8f;

    [Header("Title Version Info")]
    [SerializeField] private string versionText = "Ver 1.0.0";
    [SerializeField] private string copyrightText = "© 2026 Sample Studio";
    [SerializeField] private float titleVersionFontSize = 12f;
    [SerializeField] private Vector2 titleVersionPosition = new Vector2(24f, 18f);
    [SerializeField] private bool showDebugHelpOnTitle;

    /// <summary>
    /// Horizontal offset shared by the main menu text, result panel, title logo, ship select root,
    /// icons and attack demo, so one value shifts the whole central column.
    /// </summary>
    [SerializeField] private float centralUIXPosition = 0f;
    [Header("Central Menu Layout")]
    [SerializeField] private float centralUIWidth = 620f;
    [SerializeField] private float centralUIHeight = 900f;
    /// <summary>
    /// Vertical shift applied to the title logo root, the attack demo and the ship icons, but not
    /// to the ship select text root.
    /// </summary>
    [SerializeField] private float shipSelectVerticalOffset = 60f;
    [SerializeField] private Vector2 shipSelectIconPosition = new Vector2(72f, 0f);
    [SerializeField] private float resultPanelWidth = 560f;
    [SerializeField] private float resultPanelHeight = 820f;
    [SerializeField] private float rankingTextSize = 22f;
    [SerializeField] private float nameEntryTextSize = 42f;

    [Header("Gameplay UI Layout")]
    [SerializeField] private float uiTextSize = 22f;
    /// <summary>
    /// Top-left anchored origin of the left column. Rows step down by leftUILineSpacing: score 0,
    /// combo 1, HP 2, DEF 3, BOOST 4. With the defaults, (16, -18) and 54, the DEF bar sits at (16,
    /// -180).
    /// </summary>
    [SerializeField] private Vector2 leftUIStartPosition = new Vector2(16f, -18f);
    [SerializeField] private float leftUILineSpacing = 54f;
    [SerializeField] private float barWidth = 260f;
    [SerializeField] private float barHeight = 18f;
    [SerializeField] private Vector2 bossHpBarPosition = new Vector2(0f, -18f);
    [SerializeField] private float bossHpBarWidth = 460f;
    /// <summary>
    /// Boost text and fill use the normal color below full, the ready color when full and the
    /// active color while a boost runs. UpdateBoostUI chooses among them.
    /// </summary>
    [SerializeField] private Color boostNormalColor = Color.white;
    [SerializeField] private Color boostReadyColor = new Color(1f, 0.92f, 0.25f, 1f);
    [SerializeField] private Color boostActiveColor = new Color(0.3f, 0.95f, 1f, 1f);
    [Header("Right Side Decoration")]
    [SerializeField] private Sprite standardRightDecorationSprite;
    [SerializeField] private Sprite pierceRightDecorationSprite;
    [SerializeField] private Sprite spreadRightDecorationSprite;
    [SerializeField] private string standardRightDecorationResourceName = "UI_Right_Standard";
    [SerializeField] private string pierceRightDecorationResourceName = "UI_Right_Pierce";
    [SerializeField] private string spreadRightDecorationResourceName = "UI_Right_Spread";
    [SerializeField] private Vector2 rightDecorationSize = new Vector2(330f, 780f);
    [SerializeField] private Vector2 rightDecorationOffset = new Vector2(0f, -28f);
    /// <summary>
    /// While the decoration is visible, a value at or below 0.01 is drawn as 1 so the image cannot
    /// be invisible by mistake.
    /// </summary>
    [SerializeField, Range(0f, 1f)] private float rightDecorationAlpha = 1f;
    private Image rightDecorationImage;
    /// <summary>
    /// Set before loading, so a failed lookup is not retried every frame from
    /// UpdateRightDecoration.
    /// </summary>
    private bool hasLoadedRightDecorationSprites;
    private bool hasLoggedMissingRightDecorationSprite;
    private bool hasLoggedRightDecorationAlphaWarning;
    private Sprite lastLoggedRightDecorationSprite;
    /// <summary>
    /// A 1x1 white sprite created on first use. Demo images fall back to it so that their tint
    /// color still shows when a sprite is missing.
    /// </summary>
    private Sprite uiFallbackSprite;
    /// <summary>
    /// Advanced with scaled time only while the ship select attack demo is active.
    /// LayoutShipAttackDemo turns it into the phase of the animation loop.
    /// </summary>
    private float shipAttackDemoTimer;
    private float mainMenuFadeTimer;
    private bool isMainMenuFadingIn;

    private GameObject shipAttackDemoRoot;
    private Image shipAttackDemoShipImage;
    private Image[] shipAttackDemoEnemyImages;
    private Image[] shipAttackDemoBulletImages;
    [SerializeField] private Vector2 shipSelectDemoPosition = new Vector2(0f, 60f);

    [Header("Debug Features")]
    [SerializeField] private bool enableDebugFeatures = true;

    /// <summary>
    /// Singleton handle. Awake destroys any later copy, and OnDestroy clears it only when the
    /// destroyed object is the current Instance.
    /// </summary>
    public static GameManager Instance { get; private set; }
    /// <summary>
    /// Defaults to true so that a scene loaded without a request opens at the title.
    /// </summary>
    private static bool shouldShowMainMenu = true;
    /// <summary>
    /// Static so that the ship chosen on the menu survives the reload into the run. PrepareMainMenu
    /// resets it to STANDARD.
    /// </summary>
    private static ShipType selectedShip = ShipType.STANDARD;

    // エクスポート済みの結果値。
    public int resultBaseScore;
    public int resultBossBonus;
    public int resultBossScore;
    public int resultDefenseBonus;
    public int resultHpBonus;
    public int resultStageTotal;
    public int resultFinalScore;
    public int resultMaxCombo;
    public float resultComboMultiplier;

    public bool IsGameOver
    {
        get { return isGameOver; }
    }

    public bool IsResult
    {
        get { return isResult; }
    }

    public bool IsMainMenu
    {
        get { return gameState == GameState.MainMenu; }
    }

    public bool IsStageClear
    {
        get { return gameState == GameState.StageClear || gameState == GameState.TheEnd || gameState == GameState.DemoComplete; }
    }

    public bool IsDemoComplete
    {
        get { return gameState == GameState.DemoComplete; }
    }

    public ShipType SelectedShip
    {
        get { return selectedShip; }
    }

    public static ShipType CurrentSelectedShip
    {
        get { return selectedShip; }
    }

    public static bool AreDebugFeaturesEnabled
    {
        // False when no GameManager exists; otherwise it mirrors IsDebugFeaturesActive.
        // PrepareNewRun reads it to decide whether a full-boost start is allowed.
        get { return Instance != null && Instance.IsDebugFeaturesActive; }
    }

    private bool IsDebugFeaturesActive
    {
        get { return false; }
    }

    /// <summary>
    /// Set through SetDefenseLineY and reset to 0 in InitializeValues.
    /// </summary>
    public float DefenseLineY
    {
        get { return defenseLineY; }
    }

    // Unityのドメインリロード無効Play設定でも前回プレイの値が残らないようにする。
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    private static void ResetStatics()
    {
        // Clearing Instance here means a stale reference from an earlier play session cannot make
        // Awake destroy the new GameManager.
        Instance = null;
        shouldShowMainMenu = true;
        hasCarriedProgress = false;
        isSceneLoadRequestedByGame = false;
        carriedScore = 0;
        carriedMaxCombo = 0;
        selectedShip = ShipType.STANDARD;
        shouldStartWithFullBoost = false;
        // Unsubscribing here pairs with RegisterSceneLoadedEvent, which runs later in the same
        // startup, so the handler ends up registered exactly once.
        SceneManager.sceneLoaded -= CreateGameManagerAfterSceneLoad;
    }

    /// <summary>
    /// The overloads chain down to the three-argument form, with STANDARD and no full boost as
    /// defaults.
    /// </summary>
    public static void PrepareNewRun()
    {
        PrepareNewRun(ShipType.STANDARD);
    }

    public static void PrepareNewRun(ShipType shipType)
    {
        PrepareNewRun(shipType, false);
    }

    /// <summary>
    /// Must run before SceneManager.LoadScene. It marks the load as requested, clears carried
    /// progress and picks the ship, and InitializeValues then starts in Playing rather than
    /// MainMenu.
    /// </summary>
    public static void PrepareNewRun(ShipType shipType, bool startWithFullBoost)
    {
        shouldShowMainMenu = false;
        hasCarriedProgress = false;
        isSceneLoadRequestedByGame = true;
        carriedScore = 0;
        carriedMaxCombo = 0;
        selectedShip = shipType;
        // Even when the caller asks for a full boost, it is kept only while debug features are
        // enabled.
        shouldStartWithFullBoost = AreDebugFeaturesEnabled && startWithFullBoost;
    }

    /// <summary>
    /// Used before every reload that should land on the title. It also resets the ship to STANDARD,
    /// so the ship select cursor and the ranking view start from the first ship.
    /// </summary>
    public static void PrepareMainMenu()
    {
        shouldShowMainMenu = true;
        hasCarriedProgress = false;
        isSceneLoadRequestedByGame = true;
        carriedScore = 0;
        carriedMaxCombo = 0;
        selectedShip = ShipType.STANDARD;
        shouldStartWithFullBoost = false;
    }

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void RegisterSceneLoadedEvent()
    {
        // Removing before adding keeps the subscription count at one if this runs more than once.
        SceneManager.sceneLoaded -= CreateGameManagerAfterSceneLoad;
        SceneManager.sceneLoaded += CreateGameManagerAfterSceneLoad;
    }

    /// <summary>
    /// Runs after every scene load. It creates a GameManager only in GameScene, and only when the
    /// scene does not already contain one, so a GameManager placed in the scene is kept.
    /// </summary>
    private static void CreateGameManagerAfterSceneLoad(Scene scene, LoadSceneMode mode)
    {
        if (scene.name != GameSceneName)
        {
            return;
        }

        if (FindFirstObjectByType<GameManager>() != null)
        {
            return;
        }

        GameObject gameManagerObject = new GameObject("GameManager");
        // AddComponent runs Awake at once, so the whole UI and world setup happens inside this
        // call.
        gameManagerObject.AddComponent<GameManager>();
    }

    // Sceneに配置されたGameManagerから、ゲーム開始時のUI生成を行う。
    private void Awake()
    {
        // A second GameManager destroys its own object and stops before touching any state, which
        // leaves the existing Instance's UI and values unchanged.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        // Must precede CreateGameUI, because CreateText applies the font that this call registers.
        HyakkiUIUtility.SetJapaneseFontAsset(japaneseFontAsset);

        ApplySavedScreenMode();
        EnsureAudioListener();

        // Values are initialized before any object is built: CreateDefenseWall and CreateGameUI
        // read defenseGauge, boostGauge and gameState.
        InitializeValues();
        CreatePlayAreaView();
        CreateStarField();
        CreateDefenseWall();
        // Canvas がないとテキストが表示できないため、ここで生成する。
        CreateGameUI();

        // 初期表示でも拡張可能な表示用メソッドを使い、点数・コンボ・HPを合わせる。
        UpdateAllUI();
        // ShowMainMenu must come after the UI exists, because it hides the gameplay UI, the player
        // sprites and the defense wall that were just created.
        if (IsMainMenu)
        {
            ShowMainMenu();
        }
    }

    private void ApplySavedScreenMode()
    {
        // Passing save as false applies the stored mode without writing the same value back to
        // PlayerPrefs.
        bool isFullScreen = PlayerPrefs.GetInt(FullScreenPrefsKey, 0) == 1;
        ApplyScreenMode(isFullScreen, false);
    }

    /// <summary>
    /// With save true, the choice is written and flushed at once so that it survives the next
    /// launch.
    /// </summary>
    private void ApplyScreenMode(bool isFullScreen, bool save = true)
    {
        Screen.fullScreen = isFullScreen;

        if (!save)
        {
            return;
        }

        PlayerPrefs.SetInt(FullScreenPrefsKey, isFullScreen ? 1 : 0);
        PlayerPrefs.Save();
    }

    private void EnsureAudioListener()
    {
        // Any existing listener in the loaded scenes counts; only when none is found is one added
        // to the main camera.
        AudioListener audioListener = FindFirstObjectByType<AudioListener>();
        if (audioListener != null)
        {
            Debug.Log("AudioListener found. Object=" + audioListener.gameObject.name);
            return;
        }

        Camera camera = Camera.main;
        if (camera == null)
        {
            Debug.LogWarning("GameManager: AudioListener is missing, but Main Camera was not found.");
            return;
        }

        camera.gameObject.AddComponent<AudioListener>();
        Debug.Log("GameManager: AudioListener was missing and has been added to Main Camera.");
    }

    private void Update()
    {
        // While paused, only pause menu input runs, so combo, boost and game-over timers are
        // frozen in addition to timeScale being 0.
        if (isPaused)
        {
            UpdatePauseMenuInput();
            return;
        }

        // Demo complete sets timeScale to 0, but Update still runs, so Enter or a back key can
        // leave this screen.
        if (IsDemoComplete)
        {
            UpdateDemoCompleteInput();
            return;
        }

        if (IsMainMenu)
        {
            // The attack demo and title effects keep animating during the fade, but menu input
            // waits until the fade has finished.
            UpdateShipAttackDemoAnimation();
            UpdateTitleScreenEffects();
            if (isMainMenuFadingIn)
            {
                return;
            }

            UpdateMainMenuInput();
            return;
        }

        if (isResult)
        {
            // Name entry takes all input until Enter registers the score and switches to the
            // ranking view.
            if (isNameEntry)
            {
                UpdateRankingNameInput();
                return;
            }

            // A left, right, up or down press changes the ranking view and redraws. Any other
            // frame falls through to the Enter check below.
            if (isShowingRankingAfterResult)
            {
                if (TryUpdateRankingViewShip())
                {
                    ShowRankingAfterResult();
                    return;
                }
            }

            // isRestarting stops a second scene load if Enter is pressed again before the load
            // completes.
            if (!isRestarting && IsEnterKeyPressed())
            {
                AudioManager.Instance.PlayConfirmSe();
                RestartGame();
            }

            return;
        }

        // Counts down GameOverResultDelay after StartGameOver. Gameplay timers and keys are
        // skipped during the delay.
        if (isWaitingForGameOverResult)
        {
            gameOverResultTimer -= Time.deltaTime;
            if (gameOverResultTimer <= 0f)
            {
                isWaitingForGameOverResult = false;
                ShowResult();
            }

            return;
        }

        // Escape only pauses during active Playing. Returning straight after pausing keeps this
        // frame's gameplay updates from running.
        if (CanPauseGameplay() && IsEscapeKeyPressed())
        {
            PauseGame();
            return;
        }

        // Gameplay frame: the decoration's visibility is refreshed first, then the combo, combo
        // break message, boss phase message and boost timers each advance by scaled
        // Time.deltaTime.
        UpdateRightDecoration();
        UpdateComboTimer();
        UpdateComboBreakMessage();
        UpdateBossPhaseCenterMessage();
        UpdateBoostTimer();

        if (!isGameOver && IsSpaceKeyPressed())
        {
            TryActivateBoost();
        }

        if (isGameOver && !isRestarting && IsEnterKeyPressed())
        {
            AudioManager.Instance.PlayConfirmSe();
            RestartGame();
        }
    }

    private void OnDestroy()
    {
        // Only the current Instance clears the static, so destroying a rejected duplicate does not
        // remove the live one.
        if (Instance == this)
        {
            Instance = null;
        }
    }

    private void InitializeValues()
    {
        // A scene can be loaded while paused or on the demo complete screen with timeScale 0, so
        // the new session always restores normal speed first.
        Time.timeScale = 1f;

        // A load that did not go through a Prepare* method, such as opening the scene directly,
        // starts fresh at the title with no carried score.
        if (!isSceneLoadRequestedByGame)
        {
            shouldShowMainMenu = true;
            hasCarriedProgress = false;
            carriedScore = 0;
            carriedMaxCombo = 0;
        }

        // On a stage transition the score continues, and stageStartScore marks where this stage's
        // enemy score begins.
        score = hasCarriedProgress ? carriedScore : 0;
        stageStartScore = score;
        currentCombo = 0;
        maxCombo = hasCarriedProgress ? carriedMaxCombo : 0;
        // HPは選択中の自機データから受け取る。
        hp = InitialHp;
        hp = ShipData.Get(selectedShip).HP;
        defenseGauge = MaxDefenseGauge;
        maxBoostGauge = MaxDefenseGauge;
        // Only a debug start request fills the gauge; otherwise the gauge starts empty.
        boostGauge = shouldStartWithFullBoost ? maxBoostGauge : 0;
        isGameOver = false;
        isResult = false;
        isNameEntry = false;
        isShowingRankingAfterResult = false;
        isStageResultApplied = false;
        isGameOverResult = false;
        isWaitingForGameOverResult = false;
        isRestarting = false;
        isComboTimerPaused = false;
        isBoostActive = false;
        isDebugStageSelectFlow = false;
        isEndlessStartFlow = false;
        rankingViewEndless = false;
        hasPlayedBoostReadySe = false;
        isPaused = false;
        // gameState is chosen from the static request, but the check below can still send a
        // requested run back to the menu.
        gameState = shouldShowMainMenu ? GameState.MainMenu : GameState.Playing;
        mainMenuMode = MainMenuMode.Main;
        pauseMenuMode = PauseMenuMode.Main;
        selectedMainMenuIndex = 0;
        selectedOptionsIndex = 0;
        selectedPauseIndex = 0;
        selectedShipIndex = 0;
        selectedDebugStageIndex = 0;
        // The ranking view starts on the played ship, so the post-result ranking shows that ship's
        // table first.
        rankingViewShip = selectedShip;
        endlessReachedWave = 0;
        endlessKillCount = 0;
        defenseLineY = 0f;
        comboTimer = 0f;
        comboMultiplier = 1f;
        comboBreakTimer = 0f;
        bossPhaseCenterTimer = 0f;
        boostTimer = 0f;
        gameOverResultTimer = 0f;
        rankingInputName = "AAA";
        rankingInputPosition = 0;
        resultBaseScore = 0;
        resultBossBonus = 0;
        resultBossScore = 0;
        resultDefenseBonus = 0;
        resultHpBonus = 0;
        resultStageTotal = 0;
        resultFinalScore = 0;
        resultMaxCombo = 0;
        resultComboMultiplier = 1f;

        // A run requested without a stage queued in WaveManager, and without carried progress,
        // falls back to the title instead of starting with no stage.
        if (!shouldShowMainMenu && !hasCarriedProgress && !WaveManager.HasRequestedStage)
        {
            shouldShowMainMenu = true;
            gameState = GameState.MainMenu;
        }

        // Both one-shot flags are cleared, so a later scene load that was not requested is treated
        // as a fresh start.
        isSceneLoadRequestedByGame = false;
        shouldStartWithFullBoost = false;
    }

    // 次ステージへ進む直前に、到達済みの点数・最大コンボだけを引き継ぐ。
    public void PrepareNextStageProgress()
    {
        shouldShowMainMenu = false;
        hasCarriedProgress = true;
        isSceneLoadRequestedByGame = true;
        // Whatever score holds now is carried over. If ApplyStageClearResultToScore has already
        // run, that includes the stage's boss, defense and HP bonuses.
        carriedScore = score;
        carriedMaxCombo = maxCombo;
    }

    public void MarkStageClear(bool isFinalStage)
    {
        // The final stage goes to TheEnd, any other stage to StageClear. The decoration is
        // refreshed because it shows only during Playing.
        gameState = isFinalStage ? GameState.TheEnd : GameState.StageClear;
        UpdateRightDecoration();
    }

    private void StartNewGameFromMainMenu()
    {
        // The overloads chain down to the five-argument form. The defaults are Stage1, the current
        // ship, no full boost and wave 1.
        StartNewGameFromMainMenu(StageId.Stage1, selectedShip);
    }

    private void StartNewGameFromMainMenu(ShipType shipType)
    {
        StartNewGameFromMainMenu(StageId.Stage1, shipType);
    }

    private void StartNewGameFromMainMenu(StageId stageId, ShipType shipType)
    {
        StartNewGameFromMainMenu(stageId, shipType, false);
    }

    private void StartNewGameFromMainMenu(StageId stageId, ShipType shipType, bool startWithFullBoost)
    {
        StartNewGameFromMainMenu(stageId, shipType, startWithFullBoost, 1);
    }

    /// <summary>
    /// Queues a stage and reloads GameScene. It returns at once if a load is already in progress.
    /// </summary>
    private void StartNewGameFromMainMenu(StageId stageId, ShipType shipType, bool startWithFullBoost, int debugStartWave)
    {
        if (isRestarting)
        {
            return;
        }

        // Without debug features, the full-boost request and the custom start wave are replaced
        // with normal values, so only the stage and ship choice reach the next scene.
        if (!IsDebugFeaturesActive)
        {
            startWithFullBoost = false;
            debugStartWave = 1;
        }

        isRestarting = true;
        // The static flags and the WaveManager request must both be set before LoadScene, because
        // the new instance reads them in its Awake.
        PrepareNewRun(shipType, startWithFullBoost);
        WaveManager.RequestStageStart(stageId, debugStartWave);
        Time.timeScale = 1f;
        SceneManager.LoadScene(GameSceneName);
    }

    public void AddScore(int amount)
    {
        // Same as AddDefeatScore, so a call through this name also advances the combo.
        AddDefeatScore(amount);
    }

    /// <summary>
    /// Counts a kill. The combo is raised before the score is multiplied, so a kill benefits from
    /// its own combo step. For example, combo 4 becomes 5, the multiplier is 1.5 and a base of 100
    /// adds 150. A base of zero or less still adds a combo.
    /// </summary>
    public void AddDefeatScore(int baseScore)
    {
        if (IsMainMenu || isGameOver)
        {
            return;
        }

        AddCombo();

        if (baseScore > 0)
        {
            int finalScore = Mathf.RoundToInt(baseScore * GetComboMultiplier());
            score += finalScore;
            UpdateScoreUI();
        }
    }

    public void RegisterEnemyKill()
    {
        // Only counted in endless mode during play. The count appears on the result and is passed
        // to the endless ranking.
        if (CurrentStage != StageId.Endless || IsMainMenu || isGameOver)
        {
            return;
        }

        endlessKillCount++;
    }

    public void SetEndlessReachedWave(int waveNumber)
    {
        if (CurrentStage != StageId.Endless)
        {
            return;
        }

        // Keeps the highest wave seen, so a report of an earlier wave cannot lower the recorded
        // reach.
        endlessReachedWave = Mathf.Max(endlessReachedWave, waveNumber);
    }

    public void AddBossScore(int amount)
    {
        if (IsMainMenu || isGameOver || amount <= 0)
        {
            return;
        }

        // コンボ倍率は使わず、固定のボーナス点にする。
        score += amount;
        UpdateScoreUI();
    }

    /// <summary>
    /// Ignored on the menu, after game over and for non-positive amounts. HP stops at 0, any hit
    /// breaks the combo, and reaching 0 starts game over instead of playing the hit sound.
    /// </summary>
    public void TakeDamage(int amount)
    {
        if (IsMainMenu || isGameOver || amount <= 0)
        {
            return;
        }

        // For example, 1 HP and 3 damage gives 0, not -2, so the game-over check below still
        // fires.
        hp = Mathf.Max(0, hp - amount);
        UpdateHpUI();
        ResetCombo();

        if (hp == 0)
        {
            StartGameOver();
        }
        else
        {
            AudioManager.Instance.PlayPlayerHitSe();
        }
    }

    // 敵機が画面下まで到達したときに消費される、防壁の残量を減らす。
    public void TakeDefenseDamage(int amount)
    {
        if (IsMainMenu || isGameOver || amount <= 0)
        {
            return;
        }

        // The previous value is kept so that the wall flashes only when the gauge actually drops,
        // not when it was already at 0.
        int previousDefenseGauge = defenseGauge;
        defenseGauge = Mathf.Max(0, defenseGauge - amount);
        UpdateDefenseUI();

        if (defenseGauge < previousDefenseGauge && defenseWall != null)
        {
            defenseWall.FlashDamage();
        }

        // An empty defense gauge ends the run in the same way as losing all HP.
        if (defenseGauge == 0)
        {
            StartGameOver();
        }
    }

    // 共有ブーストゲージを 0 から最大値の範囲で設定する。
    public void SetBoostGauge(int value)
    {
        int previousBoostGauge = boostGauge;
        boostGauge = Mathf.Clamp(value, 0, maxBoostGauge);
        TryPlayBoostReadySe(previousBoostGauge);
        UpdateBoostUI();
    }

    public void AddBoost(int amount)
    {
        // Gains are dropped entirely while a boost runs, so the gauge cannot refill during its own
        // duration.
        if (IsMainMenu || isGameOver || isBoostActive || amount <= 0)
        {
            return;
        }

        int previousBoostGauge = boostGauge;
        boostGauge = Mathf.Clamp(boostGauge + amount, 0, maxBoostGauge);
        TryPlayBoostReadySe(previousBoostGauge);
        UpdateBoostUI();
    }

    // ゲージが満タンのときにブーストを発動する。
    public void TryActivateBoost()
    {
        // Needs a full gauge and no active boost. The gauge stays full during the boost and is
        // emptied by UpdateBoostTimer when boostTimer runs out.
        if (IsMainMenu || isGameOver || isBoostActive || boostGauge < maxBoostGauge)
        {
            return;
        }

        isBoostActive = true;
        // The ready sound is re-armed, so the next time the gauge fills it plays again.
        hasPlayedBoostReadySe = false;
        boostTimer = BoostDuration;
        AudioManager.Instance.PlayBoostStartSe();
        SetPlayerBoostActive(true);
        UpdateBoostUI();
    }

    /// <summary>
    /// Plays the ready sound once, on the step where the gauge goes from below max to max. Any
    /// later value below max re-arms it, so a gauge held at full stays silent.
    /// </summary>
    private void TryPlayBoostReadySe(int previousBoostGauge)
    {
        if (!hasPlayedBoostReadySe && previousBoostGauge < maxBoostGauge && boostGauge >= maxBoostGauge)
        {
            hasPlayedBoostReadySe = true;
            AudioManager.Instance.PlayBoostReadySe();
        }

        if (boostGauge < maxBoostGauge)
        {
            hasPlayedBoostReadySe = false;
        }
    }

    public void SetDefenseLineY(float lineY)
    {
        defenseLineY = lineY;
    }

    // ボスの戦闘中だけ、最後に敵を倒してからの時間が切れないようにする。
    public void SetComboTimerPaused(bool paused)
    {
        // While paused, UpdateComboTimer leaves comboTimer alone. Zeroing comboBreakTimer stops
        // UpdateComboBreakMessage from counting down.
        isComboTimerPaused = paused;
        if (paused && comboBreakTimer > 0f)
        {
            comboBreakTimer = 0f;
        }
    }

    public void AddCombo()
    {
        if (IsMainMenu || isGameOver)
        {
            return;
        }

        // maxCombo only ever rises. It is reset only by InitializeValues and restored from the
        // carried value on a stage transition.
        currentCombo += 1;
        maxCombo = Mathf.Max(maxCombo, currentCombo);
        comboTimer = ComboDuration;
        comboBreakTimer = 0f;
        UpdateComboUI();
    }

    /// <summary>
    /// Builds the clear breakdown without changing score. Example: score 12000, stage start 2000,
    /// combo 10 (x2.0), defense 80, HP 2 gives base 10000, boss score 10000, defense 8000, HP 2000,
    /// stage total 30000 and final 32000.
    /// </summary>
    public void CalculateStageClearResult()
    {
        if (isGameOver)
        {
            return;
        }

        // Cleared so that the next ApplyStageClearResultToScore call adds these new bonuses
        // exactly once.
        isStageResultApplied = false;
        resultBaseScore = Mathf.Max(0, score - stageStartScore);
        resultBossBonus = StageClearBossBonus;
        resultComboMultiplier = GetComboMultiplier();
        resultBossScore = Mathf.RoundToInt(StageClearBossBonus * resultComboMultiplier);
        resultDefenseBonus = defenseGauge * 100;
        resultHpBonus = hp * 1000;
        resultStageTotal = resultBaseScore + resultBossScore + resultDefenseBonus + resultHpBonus;
        // The final score is projected from the current score plus the three bonuses.
        // ApplyStageClearResultToScore later sets it to the real score after adding them.
        resultFinalScore = score + resultBossScore + resultDefenseBonus + resultHpBonus;
        resultMaxCombo = maxCombo;
        isGameOverResult = false;
        Debug.Log(
            "=== STAGE RESULT ===\n" +
            $"EnemyScore : {resultBaseScore}\n" +
            $"BossBonus : {resultBossBonus}\n" +
            $"ComboBonus : x{resultComboMultiplier:0.0}\n" +
            $"BossScore : {resultBossScore}\n" +
            $"DefenseBonus : {resultDefenseBonus}\n" +
            $"HpBonus : {resultHpBonus}\n" +
            $"StageTotal : {resultStageTotal}\n" +
            $"MaxCombo : {resultMaxCombo}\n" +
            "=============="
        );
    }

    // 結果計算と表示で二重加算しないため、最終的なScoreへの反映だけを先に行う。
    public void ApplyStageClearResultToScore()
    {
        if (isGameOver || isStageResultApplied)
        {
            return;
        }

        // Only the bonuses are added, because the enemy score is already in score. With the
        // example above, 20000 is added, bringing 12000 to 32000.
        int resultOnlyScore = resultBossScore + resultDefenseBonus + resultHpBonus;
        score += resultOnlyScore;
        resultFinalScore = score;
        // Moving the stage start up to the new total means the next stage's enemy score counts
        // from here.
        stageStartScore = score;
        isStageResultApplied = true;
        UpdateScoreUI();
    }

    public void ShowStageResult()
    {
        if (resultPanelObject != null)
        {
            resultPanelObject.SetActive(true);
        }

        if (resultText == null)
        {
            return;
        }

        // Stage5 is treated as the last stage: it shows MISSION COMPLETE and leads to the ranking
        // instead of the next stage.
        bool isLastStage = CurrentStage == StageId.Stage5;
        string title = isLastStage ? "MISSION COMPLETE" : GetCurrentStageName() + " CLEAR";
        string nextText = isLastStage ? "ENTER : RANKING" : "ENTER : NEXT";

        // Numeric columns are right-aligned to width 7 so that the values line up in the panel.
        resultText.text =
            "<size=32>" + title + "</size>\n\n" +
            $"ENEMY SCORE     {resultBaseScore,7}\n" +
            $"BOSS BONUS      {resultBossBonus,7}\n" +
            $"COMBO RATE      x{resultComboMultiplier:0.0}\n" +
            $"BOSS SCORE      {resultBossScore,7}\n\n" +
            $"DEFENSE BONUS   {resultDefenseBonus,7}\n" +
            $"HP BONUS        {resultHpBonus,7}\n\n" +
            $"<size=30>STAGE TOTAL   {resultStageTotal,7}</size>\n\n" +
            "<size=18>" + nextText + "</size>";
    }

    // 同じコンボを続けている間は、経過時間を分けず同じコンボとして進める。
    public void RefreshComboTimer()
    {
        // Does nothing with no combo running. Otherwise it resets the timer without adding a combo
        // step, so the current chain lasts longer.
        if (isGameOver || currentCombo == 0)
        {
            return;
        }

        comboTimer = ComboDuration;
        comboBreakTimer = 0f;
        UpdateComboUI();
    }

    // コンボは撃破を止めるとリセットする。
    public void ResetCombo()
    {
        // Returning early when the combo is already zero keeps hits and game over from showing
        // COMBO BREAK when there is no chain to break.
        if (currentCombo == 0)
        {
            return;
        }

        currentCombo = 0;
        comboTimer = 0f;
        UpdateComboUI();
        // The message is shown before its timer is set; UpdateComboBreakMessage hides it only if
        // the center text still reads COMBO BREAK when the time is up.
        ShowCenterMessage("COMBO BREAK");
        comboBreakTimer = ComboBreakDisplayTime;
    }

    // 現在のコンボから、敵撃破時に加算したいスコアへ掛ける倍率を返す。
    public float GetComboMultiplier()
    {
        // Rises 0.1 per combo step from x1.0 and stops at x3.0 from combo 20 on. For example,
        // combo 7 gives 1.7.
        comboMultiplier = Mathf.Min(1f + currentCombo * 0.1f, 3f);
        return comboMultiplier;
    }

    public void AddBoostFromEnemy(int boostAmount)
    {
        // 旧呼び出し名を残しつつ、共有ブーストへ加算する。
        AddBoost(boostAmount);
    }

    // プレイエリア表示を生成する。
    private void CreatePlayAreaView()
    {
        // The play area view needs the main camera; without one it is skipped silently, while the
        // star field and wall below log errors.
        Camera camera = Camera.main;
        if (camera == null)
        {
            return;
        }

        PlayAreaView.Create(camera);
    }

    private void CreateStarField()
    {
        Camera camera = Camera.main;
        if (camera == null)
        {
            Debug.LogError("GameManager: 星背景生成には MainCamera タグの付いた Camera が必要です。");
            return;
        }

        StarField.Create(camera);
    }

    // 防壁とゲージは敵や当たり判定とまとめて読めるようGameManager付近で生成する（UI Canvasの表示要素ではない）。
    private void CreateDefenseWall()
    {
        Camera camera = Camera.main;
        if (camera == null)
        {
            Debug.LogError("GameManager: 防壁生成には MainCamera タグの付いた Camera が必要です。");
            return;
        }

        // The wall receives this manager. UpdateDefenseUI runs right after, so the wall starts at
        // the rate of the current gauge.
        defenseWall = DefenseWall.Create(camera, this);
        UpdateDefenseUI();
    }

    // TextMeshProUGUIはCanvasの子オブジェクトでないと表示されないので、ここでCanvasを生成する。
    private void CreateGameUI()
    {
        GameObject canvasObject = new GameObject("GameUICanvas");
        // The canvas is a child of this object, so destroying the manager on a scene load destroys
        // all of its UI with it.
        canvasObject.transform.SetParent(transform);

        Canvas canvas = canvasObject.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        // A high sorting order keeps this overlay above other canvases with a lower order.
        canvas.sortingOrder = 100;

        CanvasScaler canvasScaler = canvasObject.AddComponent<CanvasScaler>();
        HyakkiUIUtility.ConfigureCanvasScaler(canvasScaler);

        canvasObject.AddComponent<GraphicRaycaster>();

        RectTransform canvasTransform = canvasObject.GetComponent<RectTransform>();

        // Creation order sets sibling order, which is also draw order: gameplay UI first, then the
        // center message, result, menu and demo panels, and the pause panel last so that it covers
        // everything.
        CreateLeftTopUI(canvasTransform);
        CreateTopCenterUI(canvasTransform);
        CreateBossHpUI(canvasTransform);
        CreateGameOverUI(canvasTransform);
        CreateResultUI(canvasTransform);
        CreateMainMenuUI(canvasTransform);
        CreateDemoCompleteUI(canvasTransform);
        CreatePauseMenuUI(canvasTransform);
    }

    // 左上の点数、コンボ、防壁、ブーストのUIを作成する。
    private void CreateLeftTopUI(RectTransform canvasTransform)
    {
        // One full-canvas root holds every gameplay element, so SetGameplayUIVisible can show or
        // hide them all at once.
        gameplayUiRoot = new GameObject("GameplayUIRoot");
        gameplayUiRoot.transform.SetParent(canvasTransform, false);
        RectTransform gameplayUiTransform = gameplayUiRoot.AddComponent<RectTransform>();
        gameplayUiTransform.anchorMin = Vector2.zero;
        gameplayUiTransform.anchorMax = Vector2.one;
        gameplayUiTransform.offsetMin = Vector2.zero;
        gameplayUiTransform.offsetMax = Vector2.zero;

        Vector2 statusWindowSize = new Vector2(barWidth, 48f);
        Vector2 barSectionSize = new Vector2(barWidth, 48f);

        // The score, combo and HP rows share the top-left anchor and are offset down by whole
        // multiples of leftUILineSpacing.
        scoreText = CreateText(gameplayUiTransform, "ScoreText", new Vector2(0f, 1f), leftUIStartPosition, statusWindowSize, uiTextSize, TextAlignmentOptions.TopLeft);
        comboText = CreateText(gameplayUiTransform, "ComboText", new Vector2(0f, 1f), leftUIStartPosition + new Vector2(0f, -leftUILineSpacing), statusWindowSize, uiTextSize, TextAlignmentOptions.TopLeft);
        hpText = CreateText(gameplayUiTransform, "HpText", new Vector2(0f, 1f), leftUIStartPosition + new Vector2(0f, -leftUILineSpacing * 2f), new Vector2(barWidth, 34f), uiTextSize, TextAlignmentOptions.TopLeft);

        defenseBar = CreateGaugeBar(
            gameplayUiTransform,
            "DefenseGauge",
            "DEF",
            new Vector2(0f, 1f),
            leftUIStartPosition + new Vector2(0f, -leftUILineSpacing * 3f),
            MaxDefenseGauge,
            true,
            barSectionSize,
            barHeight
        );

        boostBar = CreateGaugeBar(
            gameplayUiTransform,
            "BoostGauge",
            "BOOST",
            new Vector2(0f, 1f),
            leftUIStartPosition + new Vector2(0f, -leftUILineSpacing * 4f),
            maxBoostGauge,
            true,
            barSectionSize,
            barHeight
        );

        // The decoration goes under the same root, so it disappears with the gameplay UI on the
        // menu.
        CreateRightDecorationUI(gameplayUiTransform);
    }

    private void CreateRightDecorationUI(RectTransform parentTransform)
    {
        GameObject decorationObject = new GameObject("RightShipDecoration");
        decorationObject.transform.SetParent(parentTransform, false);
        // As the first sibling it draws behind the bars and text that share this root.
        decorationObject.transform.SetAsFirstSibling();

        rightDecorationImage = decorationObject.AddComponent<Image>();
        rightDecorationImage.raycastTarget = false;
        rightDecorationImage.preserveAspect = true;

        RectTransform decorationTransform = rightDecorationImage.rectTransform;
        decorationTransform.anchorMin = new Vector2(0.5f, 0.5f);
        decorationTransform.anchorMax = new Vector2(0.5f, 0.5f);
        decorationTransform.pivot = new Vector2(0.5f, 0.5f);
        decorationTransform.sizeDelta = rightDecorationSize;
        // Size and position are set again on each UpdateRightDecoration call, so changes to
        // rightDecorationSize or the offset at runtime take effect.
        decorationTransform.anchoredPosition = GetRightDecorationAnchoredPosition();

        Debug.Log("GameManager: Right side decoration Image created.");

        // Applies the sprite and visibility for the current ship and state straight away, instead
        // of waiting for the first gameplay frame.
        UpdateRightDecoration();
    }

    private void CreateTopCenterUI(RectTransform canvasTransform)
    {
    }

    // ボス戦のHPと画面内フェーズ表示を作成して、通常時は非表示にしておく。
    private void CreateBossHpUI(RectTransform canvasTransform)
    {
        // Parented to the gameplay root when it exists, so the boss bar and phase label hide with
        // the rest of the gameplay UI.
        RectTransform parent = gameplayUiRoot != null ? gameplayUiRoot.GetComponent<RectTransform>() : canvasTransform;
        // 250 is only a starting maximum; ShowBossHpBar replaces it with the boss's real maximum,
        // and the bar stays inactive until then.
        bossHpBar = CreateGaugeBar(
            parent,
            "BossHpGauge",
            "BOSS HP",
            new Vector2(0.5f, 1f),
            bossHpBarPosition,
            250,
            false,
            new Vector2(bossHpBarWidth, 50f),
            20f
        );
        bossPhaseText = CreateText(parent, "BossPhaseText", new Vector2(0.5f, 1f), GetBossPhaseTextAnchoredPosition(), new Vector2(220f, 28f), Mathf.Max(18f, uiTextSize - 2f), TextAlignmentOptions.TopRight);
        // The phase label exists from the start but is hidden until ShowBossPhase enables it.
        bossPhaseText.enabled = false;
    }

    private Vector2 GetBossPhaseTextAnchoredPosition()
    {
        float panelLeftX = 295f;
        float sideUiWidth = PlayAreaUtility.GetReferenceSideUiWidthPixels();
        // Places the label from the side panel's left edge at 295 plus the reference side width,
        // less 76, and 158 below the top.
        return new Vector2(panelLeftX + sideUiWidth - 76f, -158f);
    }

    /// <summary>
    /// Centers the decoration in the right-hand panel, between 295 and 640, and clamps it inside.
    /// Example: side width 345 gives center 467.5; with the default width 330, x is limited to
    /// 460..475, so 467.5 is used.
    /// </summary>
    private Vector2 GetRightDecorationAnchoredPosition()
    {
        float sideUiWidth = PlayAreaUtility.GetReferenceSideUiWidthPixels();
        float panelLeftX = 295f;
        float panelCenterX = panelLeftX + sideUiWidth * 0.5f;
        // 右側UI領域を超えない位置にclampする。
        float panelRightX = 640f;
        float halfDecorationWidth = Mathf.Max(0f, rightDecorationSize.x * 0.5f);
        float minX = panelLeftX + halfDecorationWidth;
        float maxX = panelRightX - halfDecorationWidth;
        float x = panelCenterX + rightDecorationOffset.x;
        // When the decoration is wider than the panel, minX exceeds maxX and the center plus
        // offset is used without clamping.
        return new Vector2(minX <= maxX ? Mathf.Clamp(x, minX, maxX) : x, rightDecorationOffset.y);
    }
    private Sprite GetRightDecorationSprite()
    {
        // Loads from Resources at most once, so this can be called every frame from
        // UpdateRightDecoration.
        LoadRightDecorationSpritesIfNeeded();

        switch (selectedShip)
        {
            case ShipType.PIERCE:
                return pierceRightDecorationSprite;
            case ShipType.SPREAD:
                return spreadRightDecorationSprite;
            default:
                return standardRightDecorationSprite;
        }
    }

    private void LoadRightDecorationSpritesIfNeeded()
    {
        if (hasLoadedRightDecorationSprites)
        {
            return;
        }

        hasLoadedRightDecorationSprites = true;
        standardRightDecorationSprite = LoadSpriteIfMissing(standardRightDecorationSprite, standardRightDecorationResourceName, "UI_Right_Standard");
        pierceRightDecorationSprite = LoadSpriteIfMissing(pierceRightDecorationSprite, pierceRightDecorationResourceName, "UI_Right_Pierce");
        spreadRightDecorationSprite = LoadSpriteIfMissing(spreadRightDecorationSprite, spreadRightDecorationResourceName, "UI_Right_Spread");
    }

    /// <summary>
    /// An assigned sprite wins. Otherwise each non-blank name is tried in order and the first hit
    /// is returned; if none is found, one warning lists every name tried.
    /// </summary>
    private Sprite LoadSpriteIfMissing(Sprite currentSprite, params string[] spriteNames)
    {
        if (currentSprite != null)
        {
            return currentSprite;
        }

        for (int i = 0; i < spriteNames.Length; i++)
        {
            string spriteName = spriteNames[i];
            if (string.IsNullOrWhiteSpace(spriteName))
            {
                continue;
            }

            Sprite sprite = TryLoadSpriteByName(spriteName);
            if (sprite != null)
            {
                return sprite;
            }
        }

        Debug.LogWarning("GameManager: Right decoration sprite not found. Searched Resources names: " + string.Join(", ", spriteNames) + ".");
        return null;
    }

    private Sprite TryLoadSpriteByName(string spriteName)
    {
        Sprite sprite = Resources.Load<Sprite>(spriteName);
        if (sprite != null)
        {
            return sprite;
        }

        // LoadAll covers a texture sliced into several sprites and takes the first one. The
        // null-coalesce keeps the length check safe.
        Sprite[] sprites = Resources.LoadAll<Sprite>(spriteName) ?? new Sprite[0];
        return sprites.Length > 0 ? sprites[0] : null;
    }

    private void UpdateRightDecoration()
    {
        if (rightDecorationImage == null)
        {
            return;
        }

        Sprite decorationSprite = GetRightDecorationSprite();
        // Shown only during Playing with a sprite, and hidden after game over and on the result.
        // The same object serves all three ships, with only the sprite changing.
        bool visible = decorationSprite != null && gameState == GameState.Playing && !isGameOver && !isResult;
        // The missing-sprite warning is logged once per instance, because this method runs every
        // gameplay frame.
        if (decorationSprite == null && !hasLoggedMissingRightDecorationSprite)
        {
            hasLoggedMissingRightDecorationSprite = true;
            Debug.LogWarning(
                "GameManager: Right decoration sprite is missing. " +
                $"Ship={selectedShip}, searched Resources names: " +
                $"{standardRightDecorationResourceName}, {pierceRightDecorationResourceName}, {spreadRightDecorationResourceName}.");
        }

        // Logs a change only when the sprite reference differs from the last one logged, so the
        // log line appears on a ship change, not every frame.
        if (decorationSprite != null && lastLoggedRightDecorationSprite != decorationSprite)
        {
            lastLoggedRightDecorationSprite = decorationSprite;
            Debug.Log($"GameManager: Right decoration sprite set to '{decorationSprite.name}' for ship {selectedShip}.");
        }

        float alpha = Mathf.Clamp01(rightDecorationAlpha);
        if (visible && alpha <= 0.01f)
        {
            alpha = 1f;
            if (!hasLoggedRightDecorationAlphaWarning)
            {
                hasLoggedRightDecorationAlphaWarning = true;
                Debug.LogWarning("GameManager: Right Decoration Alpha was 0, so it is rendered as 1.0 for visibility.");
            }
        }

        // The object stays active whenever a sprite exists; the enabled flag below handles
        // ordinary hiding by state.
        rightDecorationImage.gameObject.SetActive(decorationSprite != null);
        rightDecorationImage.sprite = decorationSprite;
        rightDecorationImage.enabled = visible;
        rightDecorationImage.color = new Color(1f, 1f, 1f, alpha);

        RectTransform decorationTransform = rightDecorationImage.rectTransform;
        decorationTransform.sizeDelta = rightDecorationSize;
        decorationTransform.anchoredPosition = GetRightDecorationAnchoredPosition();
    }

    // ゲームオーバー表示はResult画面に移行する前に画面中央へ短く出す演出として使う。
    private void CreateGameOverUI(RectTransform canvasTransform)
    {
        // This label is shared by GAME OVER, COMBO BREAK and PHASE messages. Each timer that hides
        // it first checks that the text is still its own message.
        centerMessageText = CreateText(
            canvasTransform,
            "CenterMessageText",
            new Vector2(0.5f, 0.5f),
            Vector2.zero,
            new Vector2(760f, 320f),
            64f,
            TextAlignmentOptions.Center
        );
        centerMessageText.richText = true;
        centerMessageText.text = "";
        centerMessageText.enabled = false;
    }

    // リザルト表示用のパネルとテキストを作成する。
    private void CreateResultUI(RectTransform canvasTransform)
    {
        // Black at 0.9 alpha, centered on the central column and inactive until a result or name
        // entry screen activates it.
        resultPanelObject = new GameObject("ResultPanel");
        resultPanelObject.transform.SetParent(canvasTransform, false);

        Image panelImage = resultPanelObject.AddComponent<Image>();
        panelImage.color = new Color(0f, 0f, 0f, 0.9f);

        RectTransform panelTransform = panelImage.rectTransform;
        panelTransform.anchorMin = new Vector2(0.5f, 0.5f);
        panelTransform.anchorMax = new Vector2(0.5f, 0.5f);
        panelTransform.pivot = new Vector2(0.5f, 0.5f);
        panelTransform.anchoredPosition = new Vector2(centralUIXPosition, 0f);
        panelTransform.sizeDelta = new Vector2(resultPanelWidth, resultPanelHeight);

        // The text box is 44 smaller than the panel in each dimension, leaving a 22-unit margin on
        // every side.
        resultText = CreateText(
            panelTransform,
            "ResultText",
            new Vector2(0.5f, 0.5f),
            Vector2.zero,
            new Vector2(resultPanelWidth - 44f, resultPanelHeight - 44f),
            20f,
            TextAlignmentOptions.Center
        );
        resultText.richText = true;

        resultPanelObject.SetActive(false);
    }

    private void CreateDemoCompleteUI(RectTransform canvasTransform)
    {
        // Nearly opaque and full-screen, so gameplay behind it is hidden while it is shown.
        demoCompletePanelObject = new GameObject("DemoCompletePanel");
        demoCompletePanelObject.transform.SetParent(canvasTransform, false);

        Image panelImage = demoCompletePanelObject.AddComponent<Image>();
        panelImage.color = new Color(0.01f, 0.02f, 0.04f, 0.96f);

        RectTransform panelTransform = panelImage.rectTransform;
        panelTransform.anchorMin = Vector2.zero;
        panelTransform.anchorMax = Vector2.one;
        panelTransform.offsetMin = Vector2.zero;
        panelTransform.offsetMax = Vector2.zero;

        demoCompleteText = CreateText(
            panelTransform,
            "DemoCompleteText",
            new Vector2(0.5f, 0.5f),
            Vector2.zero,
            new Vector2(centralUIWidth, centralUIHeight),
            24f,
            TextAlignmentOptions.Center
        );

        demoCompletePanelObject.SetActive(false);
    }

    private void CreatePauseMenuUI(RectTransform canvasTransform)
    {
        pauseMenuPanelObject = new GameObject("PauseMenuPanel");
        pauseMenuPanelObject.transform.SetParent(canvasTransform, false);

        // A light full-screen dim with a darker centered box. The whole panel stays inactive until
        // PauseGame activates it.
        Image panelImage = pauseMenuPanelObject.AddComponent<Image>();
        panelImage.color = new Color(0f, 0f, 0f, 0.35f);

        RectTransform panelTransform = panelImage.rectTransform;
        panelTransform.anchorMin = Vector2.zero;
        panelTransform.anchorMax = Vector2.one;
        panelTransform.offsetMin = Vector2.zero;
        panelTransform.offsetMax = Vector2.zero;

        GameObject contentObject = new GameObject("PauseMenuContent");
        contentObject.transform.SetParent(panelTransform, false);
        Image contentImage = contentObject.AddComponent<Image>();
        contentImage.color = new Color(0.02f, 0.04f, 0.08f, 0.92f);
        RectTransform contentTransform = contentImage.rectTransform;
        contentTransform.anchorMin = new Vector2(0.5f, 0.5f);
        contentTransform.anchorMax = new Vector2(0.5f, 0.5f);
        contentTransform.pivot = new Vector2(0.5f, 0.5f);
        contentTransform.anchoredPosition = Vector2.zero;
        contentTransform.sizeDelta = new Vector2(520f, 430f);

        pauseMenuText = CreateText(
            contentTransform,
            "PauseMenuText",
            new Vector2(0.5f, 0.5f),
            Vector2.zero,
            new Vector2(480f, 390f),
            26f,
            TextAlignmentOptions.Center
        );
        pauseMenuText.richText = true;

        pauseMenuPanelObject.SetActive(false);
    }

    private void CreateMainMenuUI(RectTransform canvasTransform)
    {
        mainMenuPanelObject = new GameObject("MainMenuPanel");
        mainMenuPanelObject.transform.SetParent(canvasTransform, false);

        Image panelImage = mainMenuPanelObject.AddComponent<Image>();
        panelImage.color = mainMenuBackgroundColor;

        RectTransform panelTransform = panelImage.rectTransform;
        panelTransform.anchorMin = Vector2.zero;
        panelTransform.anchorMax = Vector2.one;
        panelTransform.offsetMin = Vector2.zero;
        panelTransform.offsetMax = Vector2.zero;

        // The logo is created first and the fade overlay last, so the fade covers the logo, text,
        // icons and demo while it plays.
        CreateTitleLogoUI(panelTransform);

        mainMenuText = CreateText(
            panelTransform,
            "MainMenuText",
            new Vector2(0.5f, 0.5f),
            new Vector2(centralUIXPosition, 0f),
            new Vector2(centralUIWidth, centralUIHeight),
            34f,
            TextAlignmentOptions.Center
        );
        mainMenuText.richText = true;
        CreateTitleVersionInfoUI(panelTransform);
        CreateShipSelectTextUI(panelTransform);
        CreateShipSelectIcons(panelTransform);
        CreateShipAttackDemo(panelTransform);
        CreateMainMenuFadeUI(panelTransform);

        // The panel starts hidden; ShowMainMenu activates it only when the session starts on the
        // title.
        mainMenuPanelObject.SetActive(false);
    }
    private void CreateTitleVersionInfoUI(RectTransform panelTransform)
    {
        titleVersionText = CreateText(
            panelTransform,
            "TitleVersionInfoText",
            new Vector2(0f, 0f),
            titleVersionPosition,
            new Vector2(360f, 46f),
            titleVersionFontSize,
            TextAlignmentOptions.BottomLeft
        );
        // A dark shadow is added below so that the light text stays readable over the menu
        // background.
        titleVersionText.color = new Color(0.86f, 0.88f, 0.9f, 1f);
        titleVersionText.text = GetTitleVersionInfoText();

        Shadow shadow = titleVersionText.gameObject.AddComponent<Shadow>();
        shadow.effectColor = new Color(0f, 0f, 0f, 0.75f);
        shadow.effectDistance = new Vector2(2f, -2f);
    }

    // タイトルロゴを中央配置する。
    private void CreateTitleLogoUI(RectTransform panelTransform)
    {
        titleLogoRoot = new GameObject("TitleLogoRoot");
        titleLogoRoot.transform.SetParent(panelTransform, false);
        RectTransform titleLogoRootTransform = titleLogoRoot.AddComponent<RectTransform>();
        titleLogoRootTransform.anchorMin = new Vector2(0.5f, 0.5f);
        titleLogoRootTransform.anchorMax = new Vector2(0.5f, 0.5f);
        titleLogoRootTransform.pivot = new Vector2(0.5f, 0.5f);
        titleLogoRootTransform.anchoredPosition = new Vector2(centralUIXPosition, shipSelectVerticalOffset);
        titleLogoRootTransform.sizeDelta = new Vector2(centralUIWidth, 320f);

        GameObject logoObject = new GameObject("KanjiTitleLogo");
        logoObject.transform.SetParent(titleLogoRootTransform, false);

        titleLogoImage = logoObject.AddComponent<Image>();
        // Uses the assigned sprite, or else the first of two Resources names that loads. With
        // neither found, the image is disabled so that no blank white box appears.
        titleLogoImage.sprite = titleLogoSprite != null
            ? titleLogoSprite
            : (LoadSpriteByName("hyakk2i") ?? LoadSpriteByName("hyakki"));
        titleLogoImage.preserveAspect = true;
        titleLogoImage.color = Color.white;
        titleLogoImage.enabled = titleLogoImage.sprite != null;

        RectTransform logoTransform = titleLogoImage.rectTransform;
        logoTransform.anchorMin = new Vector2(0.5f, 0.5f);
        logoTransform.anchorMax = new Vector2(0.5f, 0.5f);
        logoTransform.pivot = new Vector2(0.5f, 0.5f);
        logoTransform.anchoredPosition = titleLogoPosition;
        logoTransform.sizeDelta = titleLogoSize;

        englishTitleText = CreateText(
            titleLogoRootTransform,
            "EnglishTitleText",
            new Vector2(0.5f, 0.5f),
            titleLogoPosition + new Vector2(0f, -105f),
            new Vector2(360f, 42f),
            englishTitleFontSize,
            TextAlignmentOptions.Center
        );
        // The English title sits 105 below the logo position inside the same root, so both move
        // together.
        englishTitleText.text = "HYAKKI";
    }

    // タイトル表示開始を暗転から描画する。
    private void CreateMainMenuFadeUI(RectTransform panelTransform)
    {
        GameObject fadeObject = new GameObject("MainMenuFadeOverlay");
        fadeObject.transform.SetParent(panelTransform, false);
        // Starts opaque black over the whole menu. StartMainMenuFadeIn and UpdateMainMenuFadeIn
        // drive its alpha and switch it off.
        mainMenuFadeImage = fadeObject.AddComponent<Image>();
        mainMenuFadeImage.color = Color.black;

        RectTransform fadeTransform = mainMenuFadeImage.rectTransform;
        fadeTransform.anchorMin = Vector2.zero;
        fadeTransform.anchorMax = Vector2.one;
        fadeTransform.offsetMin = Vector2.zero;
        fadeTransform.offsetMax = Vector2.zero;
    }

    private void CreateShipSelectTextUI(RectTransform panelTransform)
    {
        shipSelectTextRoot = new GameObject("ShipSelectTextRoot");
        shipSelectTextRoot.transform.SetParent(panelTransform, false);

        RectTransform root = shipSelectTextRoot.AddComponent<RectTransform>();
        root.anchorMin = new Vector2(0.5f, 0.5f);
        root.anchorMax = new Vector2(0.5f, 0.5f);
        root.pivot = new Vector2(0.5f, 0.5f);
        root.anchoredPosition = new Vector2(centralUIXPosition, 0f);
        root.sizeDelta = new Vector2(centralUIWidth, centralUIHeight);

        shipSelectTitleText = CreateText(root, "ShipSelectTitleText", new Vector2(0.5f, 0.5f), new Vector2(0f, 310f), new Vector2(centralUIWidth, 54f), 34f, TextAlignmentOptions.Center);
        shipSelectTitleText.text = "SHIP SELECT";

        // One row per ship option plus a final BACK row, which is why the selection index may
        // equal ShipOptions.Length.
        shipSelectItemTexts = new TextMeshProUGUI[ShipSelectionMenu.ShipOptions.Length + 1];
        for (int i = 0; i < shipSelectItemTexts.Length; i++)
        {
            shipSelectItemTexts[i] = CreateText(root, "ShipSelectItem_" + i, new Vector2(0.5f, 0.5f), GetShipSelectItemPosition(i), new Vector2(300f, 34f), 24f, TextAlignmentOptions.Left);
        }

        shipSelectRoleText = CreateText(root, "ShipSelectRoleText", new Vector2(0.5f, 0.5f), new Vector2(0f, -244f), new Vector2(centralUIWidth - 40f, 40f), 18f, TextAlignmentOptions.Center);
        shipSelectDescriptionText = CreateText(root, "ShipSelectDescriptionText", new Vector2(0.5f, 0.5f), new Vector2(0f, -294f), new Vector2(centralUIWidth - 40f, 52f), 16f, TextAlignmentOptions.Center);
        shipSelectHelpText = CreateText(root, "ShipSelectHelpText", new Vector2(0.5f, 0.5f), new Vector2(0f, -340f), new Vector2(centralUIWidth - 40f, 40f), 15f, TextAlignmentOptions.Center);
        shipSelectHelpText.text = "UP / DOWN : SELECT\nENTER : OK    ESC : BACK";

        // Hidden until ship select mode; UpdateShipSelectTextUI turns it on.
        SetShipSelectTextVisible(false);
    }

    private void CreateShipAttackDemo(RectTransform panelTransform)
    {
        shipAttackDemoRoot = new GameObject("ShipAttackDemo");
        shipAttackDemoRoot.transform.SetParent(panelTransform, false);

        RectTransform root = shipAttackDemoRoot.AddComponent<RectTransform>();
        root.anchorMin = new Vector2(0.5f, 0.5f);
        root.anchorMax = new Vector2(0.5f, 0.5f);
        root.pivot = new Vector2(0.5f, 0.5f);
        root.anchoredPosition = shipSelectDemoPosition + new Vector2(centralUIXPosition, shipSelectVerticalOffset);
        // Width is clamped to 240..360 from the central width less 80. With the default 620 it is
        // 360.
        root.sizeDelta = new Vector2(Mathf.Max(240f, Mathf.Min(centralUIWidth - 80f, 360f)), 210f);

        Image frame = shipAttackDemoRoot.AddComponent<Image>();
        frame.color = new Color(0f, 0f, 0f, 0.28f);

        TextMeshProUGUI label = CreateText(root, "ShipAttackDemoTitle", new Vector2(0.5f, 1f), new Vector2(0f, -10f), new Vector2(320f, 28f), 16f, TextAlignmentOptions.Center);
        label.text = "NORMAL ATTACK";

        // Three enemies cover the widest layout, the three-way spread. Seven bullet images are
        // created, but LayoutShipAttackDemo places at most three.
        shipAttackDemoEnemyImages = new Image[3];
        for (int i = 0; i < shipAttackDemoEnemyImages.Length; i++)
        {
            shipAttackDemoEnemyImages[i] = CreateDemoImage(root, "DemoEnemy_" + i, new Vector2(42f, 42f), new Color(0.95f, 0.55f, 0.55f, 1f), LoadSpriteByName("Durability") ?? LoadSpriteByName("Durability(1)") ?? LoadSpriteByName("basic"));
        }

        shipAttackDemoBulletImages = new Image[7];
        for (int i = 0; i < shipAttackDemoBulletImages.Length; i++)
        {
            shipAttackDemoBulletImages[i] = CreateDemoImage(root, "DemoBullet_" + i, new Vector2(16f, 32f), new Color(0.35f, 0.9f, 1f, 1f), null);
        }

        shipAttackDemoShipImage = CreateDemoImage(root, "DemoShip", new Vector2(54f, 54f), Color.white, LoadSpriteByName("STANDARD"));
        SetShipAttackDemoVisible(false);
    }

    private Image CreateDemoImage(RectTransform parent, string objectName, Vector2 size, Color color, Sprite sprite)
    {
        GameObject imageObject = new GameObject(objectName);
        imageObject.transform.SetParent(parent, false);
        Image image = imageObject.AddComponent<Image>();
        // A missing sprite falls back to the white 1x1 sprite, so the given color still draws as a
        // solid shape.
        image.sprite = sprite != null ? sprite : GetUIFallbackSprite();
        image.color = color;
        image.preserveAspect = true;

        RectTransform imageTransform = image.rectTransform;
        imageTransform.anchorMin = new Vector2(0.5f, 0.5f);
        imageTransform.anchorMax = new Vector2(0.5f, 0.5f);
        imageTransform.pivot = new Vector2(0.5f, 0.5f);
        imageTransform.sizeDelta = size;

        return image;
    }

    private void CreateShipSelectIcons(RectTransform panelTransform)
    {
        shipSelectIconRoot = new GameObject("ShipSelectIcons");
        shipSelectIconRoot.transform.SetParent(panelTransform, false);

        shipSelectIconImages = new Image[ShipSelectionMenu.ShipOptions.Length];
        shipSelectIconSprites = new Sprite[ShipSelectionMenu.ShipOptions.Length];

        // Icons are built in the same order as ShipOptions, so icon index i always matches the
        // ship select row i.
        for (int i = 0; i < ShipSelectionMenu.ShipOptions.Length; i++)
        {
            ShipType shipType = ShipSelectionMenu.ShipOptions[i];
            shipSelectIconSprites[i] = LoadSpriteByName(GetShipIconSpriteName(shipType));
            shipSelectIconImages[i] = CreateShipSelectIconImage(shipSelectIconRoot.transform, i, shipSelectIconSprites[i]);
        }

        SetShipSelectIconsVisible(false);
    }

    private Image CreateShipSelectIconImage(Transform parent, int index, Sprite iconSprite)
    {
        GameObject imageObject = new GameObject("ShipIcon_" + ShipSelectionMenu.ShipOptions[index]);
        imageObject.transform.SetParent(parent, false);

        Image image = imageObject.AddComponent<Image>();
        image.sprite = iconSprite;
        image.preserveAspect = true;
        image.color = Color.white;
        // An icon whose sprite failed to load stays disabled instead of drawing a white square.
        image.enabled = iconSprite != null;

        RectTransform imageTransform = image.rectTransform;
        imageTransform.anchorMin = new Vector2(0.5f, 0.5f);
        imageTransform.anchorMax = new Vector2(0.5f, 0.5f);
        imageTransform.pivot = new Vector2(0.5f, 0.5f);
        imageTransform.sizeDelta = new Vector2(46f, 46f);
        imageTransform.anchoredPosition = shipSelectIconPosition + new Vector2(centralUIXPosition, 0f);

        return image;
    }

    private Vector2 GetShipSelectIconPosition(int index)
    {
        // The BACK row index is clamped onto the last ship. Example: with defaults, index 1 maps
        // to item y -130, plus 0 and 60 gives y -70, and x = 0 + 72 = 72.
        int iconIndex = Mathf.Clamp(index, 0, ShipSelectionMenu.ShipOptions.Length - 1);
        Vector2 itemPosition = GetShipSelectItemPosition(iconIndex);
        return new Vector2(centralUIXPosition + shipSelectIconPosition.x, itemPosition.y + shipSelectIconPosition.y + shipSelectVerticalOffset);
    }

    private Vector2 GetShipSelectItemPosition(int index)
    {
        // Rows are 38 units apart from -92: row 0 at -92, row 1 at -130, row 2 at -168.
        return new Vector2(-118f, -92f - 38f * index);
    }

    private string GetShipIconSpriteName(ShipType shipType)
    {
        switch (shipType)
        {
            case ShipType.PIERCE: return "PIERCE_AICON";
            case ShipType.SPREAD: return "SPREAD_AICON";
            default: return "STANDARD_AICON";
        }
    }

    // 簡易貼り付け用に、Sceneへの直接参照を持たず必要なときだけ読み込む。
    private Sprite LoadSpriteByName(string spriteName)
    {
        Sprite sprite = Resources.Load<Sprite>(spriteName);
        if (sprite != null)
        {
            return sprite;
        }

        // LoadAll also finds sprites sliced out of a sheet. Only the first is used. A miss logs a
        // warning and returns null for the caller's fallback.
        Sprite[] sprites = Resources.LoadAll<Sprite>(spriteName);
        if (sprites != null && sprites.Length > 0)
        {
            return sprites[0];
        }

        Debug.LogWarning("GameManager: Sprite not found. Searched Resources/" + spriteName + ". Put the sprite under Assets/Resources or assign it in the scene.");
        return null;
    }

    private void UpdateShipSelectIcons()
    {
        SetShipSelectIconsVisible(true);
        if (shipSelectIconRoot != null)
        {
            // Moving the icon root to the last sibling draws it above the ship select text and
            // demo that were created after it.
            shipSelectIconRoot.transform.SetAsLastSibling();
        }

        if (shipSelectIconImages == null)
        {
            return;
        }

        for (int i = 0; i < shipSelectIconImages.Length; i++)
        {
            Image image = shipSelectIconImages[i];
            if (image == null)
            {
                continue;
            }

            bool isSelected = i == selectedShipIndex;
            bool hasSprite = image.sprite != null;

            // 選択中のアイコンだけを1つ表示し、他のAICONは表示しない。
            image.enabled = hasSprite && isSelected;
            RectTransform imageTransform = image.rectTransform;

            imageTransform.anchoredPosition = GetShipSelectIconPosition(i);
            imageTransform.localScale = Vector3.one;
        }
    }

    private void UpdateShipSelectTextUI()
    {
        SetShipSelectTextVisible(true);

        if (shipSelectItemTexts != null)
        {
            for (int i = 0; i < shipSelectItemTexts.Length; i++)
            {
                TextMeshProUGUI itemText = shipSelectItemTexts[i];
                if (itemText == null)
                {
                    continue;
                }

                // Rows past the ship list show BACK. Names come from ShipData, so the menu follows
                // the ship definitions.
                string label = i < ShipSelectionMenu.ShipOptions.Length ? ShipData.Get(ShipSelectionMenu.ShipOptions[i]).DisplayName : "BACK";
                string cursor = i == selectedShipIndex ? "> " : "  ";
                itemText.text = cursor + label;
                itemText.color = i == selectedShipIndex ? new Color(1f, 0.92f, 0.25f, 1f) : Color.white;
            }
        }

        // The index is checked against the ship list so that the BACK row yields null and gets the
        // fixed BACK texts below.
        ShipData selectedData = selectedShipIndex >= 0 && selectedShipIndex < ShipSelectionMenu.ShipOptions.Length
            ? ShipData.Get(ShipSelectionMenu.ShipOptions[selectedShipIndex])
            : null;

        if (selectedData != null)
        {
            // Each " / " separator in the role string becomes a line break, so a combined role
            // label stacks into lines.
            shipSelectRoleText.text = selectedData.Role.Replace(" / ", "\n");
            shipSelectDescriptionText.text = GetShortShipDescription(selectedData.Type);
        }
        else
        {
            shipSelectRoleText.text = "BACK";
            shipSelectDescriptionText.text = "Return to Main Menu.";
        }
    }

    private string GetShortShipDescription(ShipType shipType)
    {
        switch (shipType)
        {
            case ShipType.PIERCE: return "High-power piercing shot.\nStrong against columns.";
            case ShipType.SPREAD: return "Wide multi-shot attack.\nGood for clearing groups.";
            default: return "Stable rapid fire.\nEasy to use.";
        }
    }

    private void SetShipSelectTextVisible(bool visible)
    {
        if (shipSelectTextRoot != null)
        {
            shipSelectTextRoot.SetActive(visible);
        }
    }

    private void SetShipSelectIconsVisible(bool visible)
    {
        if (shipSelectIconRoot != null)
        {
            shipSelectIconRoot.SetActive(visible);
        }
    }

    private void SetShipAttackDemoVisible(bool visible)
    {
        if (shipAttackDemoRoot != null)
        {
            shipAttackDemoRoot.SetActive(visible);
        }
    }

    private void SetTitleLogoVisible(bool visible)
    {
        if (titleLogoRoot != null)
        {
            titleLogoRoot.SetActive(visible);
        }
    }

    private void StartMainMenuFadeIn()
    {
        mainMenuFadeTimer = 0f;
        // The fade is only marked as running for a positive duration. The overlay is still reset
        // to opaque black first and then switched off when there is no fade.
        isMainMenuFadingIn = fadeInDuration > 0f;

        if (mainMenuFadeImage == null)
        {
            isMainMenuFadingIn = false;
            return;
        }

        mainMenuFadeImage.enabled = true;
        mainMenuFadeImage.color = Color.black;
        if (!isMainMenuFadingIn)
        {
            mainMenuFadeImage.enabled = false;
        }
    }

    private void UpdateTitleScreenEffects()
    {
        UpdateTitleLogoBlink();
        UpdateMainMenuFadeIn();
    }

    private void UpdateTitleLogoBlink()
    {
        if (!enableLogoBlink || titleLogoImage == null || !titleLogoImage.enabled)
        {
            return;
        }

        // Sine over unscaled time, so the blink continues at timeScale 0. Mapped to 0..1 and then
        // lerped from the clamped minimum alpha up to 1; with defaults, alpha swings between 0.8
        // and 1.
        float normalized = (Mathf.Sin(Time.unscaledTime * Mathf.Max(0.01f, logoBlinkSpeed) * Mathf.PI) + 1f) * 0.5f;
        float alpha = Mathf.Lerp(Mathf.Clamp01(logoBlinkMinAlpha), 1f, normalized);
        Color color = titleLogoImage.color;
        color.a = alpha;
        titleLogoImage.color = color;
    }

    private void UpdateMainMenuFadeIn()
    {
        if (!isMainMenuFadingIn || mainMenuFadeImage == null)
        {
            return;
        }

        // Unscaled time keeps the fade moving even if timeScale is 0. Example: duration 1 and 0.25
        // s elapsed gives overlay alpha 0.75.
        mainMenuFadeTimer += Time.unscaledDeltaTime;
        float normalized = Mathf.Clamp01(mainMenuFadeTimer / Mathf.Max(0.01f, fadeInDuration));
        Color color = Color.black;
        color.a = 1f - normalized;
        mainMenuFadeImage.color = color;

        // At full progress the overlay is switched off, which also lets UpdateMainMenuInput accept
        // keys from the next frame.
        if (normalized >= 1f)
        {
            isMainMenuFadingIn = false;
            mainMenuFadeImage.enabled = false;
        }
    }
    private void UpdateShipAttackDemo()
    {
        // The demo appears only for ship rows; on BACK it is hidden and the sprites are left as
        // they were.
        bool visible = selectedShipIndex >= 0 && selectedShipIndex < ShipSelectionMenu.ShipOptions.Length;
        SetShipAttackDemoVisible(visible);
        if (!visible || shipAttackDemoShipImage == null)
        {
            return;
        }

        ShipType shipType = ShipSelectionMenu.ShipOptions[selectedShipIndex];
        ShipData data = ShipData.Get(shipType);

        // Sprites are looked up by the ship's name each time the selection changes. Missing ones
        // fall back to the white sprite, tinted by the color set here.
        shipAttackDemoShipImage.sprite = LoadSpriteByName(GetShipBodySpriteName(shipType)) ?? GetUIFallbackSprite();
        shipAttackDemoShipImage.color = Color.white;

        Sprite bulletSprite = LoadSpriteByName(GetDemoBulletSpriteName(shipType));
        Color bulletColor = GetDemoBulletColor(shipType);
        for (int i = 0; i < shipAttackDemoBulletImages.Length; i++)
        {
            Image bullet = shipAttackDemoBulletImages[i];
            if (bullet == null)
            {
                continue;
            }

            bullet.sprite = bulletSprite != null ? bulletSprite : GetUIFallbackSprite();
            bullet.color = bulletColor;
            bullet.rectTransform.localRotation = Quaternion.identity;
        }

        LayoutShipAttackDemo(data);
    }

    private void UpdateShipAttackDemoAnimation()
    {
        // Advances only while the demo is on screen in ship select, so the timer does not run on
        // other menu pages.
        if (mainMenuMode != MainMenuMode.ShipSelect || selectedShipIndex < 0 || selectedShipIndex >= ShipSelectionMenu.ShipOptions.Length || shipAttackDemoRoot == null || !shipAttackDemoRoot.activeSelf)
        {
            return;
        }

        shipAttackDemoTimer += Time.deltaTime;
        ShipType shipType = ShipSelectionMenu.ShipOptions[selectedShipIndex];
        LayoutShipAttackDemo(ShipData.Get(shipType));
    }

    private void LayoutShipAttackDemo(ShipData shipData)
    {
        if (shipData == null)
        {
            return;
        }

        // Every image is hidden first, and only the ones the current layout needs are placed, so a
        // layout with fewer bullets leaves none behind.
        HideDemoImages(shipAttackDemoEnemyImages);
        HideDemoImages(shipAttackDemoBulletImages);
        SetDemoImagePosition(shipAttackDemoShipImage, new Vector2(0f, -86f), Vector2.one, 0f, true);

        // Loop length follows the ship's fire rate with a 0.9 s floor. Example: a 0.5 s interval
        // gives 1.6 s, and enemies vanish between 1.248 s and 1.504 s of each loop to look hit.
        float cycle = Mathf.Max(0.9f, shipData.ShotInterval * 3.2f);
        float normalized = Mathf.Repeat(shipAttackDemoTimer, cycle) / cycle;
        bool enemiesVisible = normalized < 0.78f || normalized > 0.94f;
        float count = Mathf.Max(1, shipData.ProjectileCount);

        // Piercing ships get two enemies in one column and one stretched bullet that passes
        // through both.
        if (shipData.CanPierce)
        {
            SetDemoEnemy(0, new Vector2(0f, 54f), enemiesVisible);
            SetDemoEnemy(1, new Vector2(0f, 8f), enemiesVisible);
            SetDemoBullet(0, Vector2.Lerp(new Vector2(0f, -62f), new Vector2(0f, 70f), normalized), 0f, new Vector2(1.15f, 1.35f));
            return;
        }

        // Three or more projectiles use the three-way fan, with the outer bullets tilted 10
        // degrees toward their targets.
        if (count >= 3f)
        {
            SetDemoEnemy(0, new Vector2(-74f, 46f), enemiesVisible);
            SetDemoEnemy(1, new Vector2(0f, 62f), enemiesVisible);
            SetDemoEnemy(2, new Vector2(74f, 46f), enemiesVisible);

            SetDemoBullet(0, Vector2.Lerp(new Vector2(0f, -62f), new Vector2(-78f, 40f), normalized), 10f, Vector2.one);
            SetDemoBullet(1, Vector2.Lerp(new Vector2(0f, -62f), new Vector2(0f, 54f), normalized), 0f, Vector2.one);
            SetDemoBullet(2, Vector2.Lerp(new Vector2(0f, -62f), new Vector2(78f, 40f), normalized), -10f, Vector2.one);
            return;
        }

        // Any other ship shows one bullet rising to a single enemy.
        SetDemoEnemy(0, new Vector2(0f, 60f), enemiesVisible);
        SetDemoBullet(0, Vector2.Lerp(new Vector2(0f, -62f), new Vector2(0f, 52f), normalized), 0f, Vector2.one);
    }

    private void SetDemoEnemy(int index, Vector2 position, bool visible)
    {
        // Indices outside the created images are ignored, so a layout cannot write past the
        // arrays.
        if (shipAttackDemoEnemyImages == null || index < 0 || index >= shipAttackDemoEnemyImages.Length)
        {
            return;
        }

        SetDemoImagePosition(shipAttackDemoEnemyImages[index], position, Vector2.one, 0f, visible);
    }

    private void SetDemoBullet(int index, Vector2 position, float rotationZ, Vector2 scale)
    {
        if (shipAttackDemoBulletImages == null || index < 0 || index >= shipAttackDemoBulletImages.Length)
        {
            return;
        }

        SetDemoImagePosition(shipAttackDemoBulletImages[index], position, scale, rotationZ, true);
    }

    private void HideDemoImages(Image[] images)
    {
        if (images == null)
        {
            return;
        }

        for (int i = 0; i < images.Length; i++)
        {
            if (images[i] != null)
            {
                images[i].enabled = false;
            }
        }
    }

    private void SetDemoImagePosition(Image image, Vector2 position, Vector2 scale, float rotationZ, bool visible)
    {
        if (image == null)
        {
            return;
        }

        // Visibility, position, scale and rotation are all set on every call, so each frame's
        // layout fully overwrites the one before.
        image.enabled = visible;
        RectTransform rectTransform = image.rectTransform;
        rectTransform.anchoredPosition = position;
        rectTransform.localScale = new Vector3(scale.x, scale.y, 1f);
        rectTransform.localRotation = Quaternion.Euler(0f, 0f, rotationZ);
    }

    private string GetShipBodySpriteName(ShipType shipType)
    {
        switch (shipType)
        {
            case ShipType.PIERCE: return "PIERCE";
            case ShipType.SPREAD: return "SPREAD";
            default: return "STANDARD";
        }
    }

    private string GetDemoBulletSpriteName(ShipType shipType)
    {
        switch (shipType)
        {
            case ShipType.PIERCE: return "PIERCE_BLLT";
            case ShipType.SPREAD: return "SPREAD_BLLT";
            default: return "STANDARAD_BLLT";
        }
    }

    private Color GetDemoBulletColor(ShipType shipType)
    {
        switch (shipType)
        {
            case ShipType.PIERCE: return new Color(1f, 0.45f, 0.12f, 1f);
            case ShipType.SPREAD: return new Color(0.35f, 1f, 0.45f, 1f);
            default: return new Color(0.35f, 0.85f, 1f, 1f);
        }
    }

    private Sprite GetUIFallbackSprite()
    {
        // Created lazily once and reused by every demo image that lacks a sprite.
        if (uiFallbackSprite == null)
        {
            Texture2D texture = new Texture2D(1, 1);
            texture.name = "HyakkiUIFallbackTexture";
            texture.SetPixel(0, 0, Color.white);
            texture.Apply();
            uiFallbackSprite = Sprite.Create(texture, new Rect(0f, 0f, 1f, 1f), new Vector2(0.5f, 0.5f), 1f);
            uiFallbackSprite.name = "HyakkiUIFallbackSprite";
        }

        return uiFallbackSprite;
    }

    private TextMeshProUGUI CreateText(RectTransform parent, string objectName, Vector2 anchor, Vector2 anchoredPosition, Vector2 size, float fontSize, TextAlignmentOptions alignment)
    {
        GameObject textObject = new GameObject(objectName);
        textObject.transform.SetParent(parent, false);

        TextMeshProUGUI text = textObject.AddComponent<TextMeshProUGUI>();
        HyakkiUIUtility.ApplyFont(text);
        text.fontSize = fontSize;
        text.color = Color.white;
        text.alignment = alignment;

        RectTransform textTransform = text.rectTransform;
        textTransform.anchorMin = anchor;
        textTransform.anchorMax = anchor;
        // The pivot equals the anchor, so the anchored position is measured from the same corner
        // or edge the text is pinned to.
        textTransform.pivot = anchor;
        textTransform.anchoredPosition = anchoredPosition;
        textTransform.sizeDelta = size;

        return text;
    }

    private GaugeBar CreateGaugeBar(RectTransform parent, string objectName, string label, Vector2 anchor, Vector2 anchoredPosition, int maxValue, bool visible)
    {
        // Uses a 240x48 root with an 18-unit bar.
        return CreateGaugeBar(parent, objectName, label, anchor, anchoredPosition, maxValue, visible, new Vector2(240f, 48f), 18f);
    }

    // ラベルテキスト、背景、塗りつぶしを持つゲージを作成する。
    private GaugeBar CreateGaugeBar(RectTransform parent, string objectName, string label, Vector2 anchor, Vector2 anchoredPosition, int maxValue, bool visible, Vector2 rootSize, float barHeight)
    {
        GameObject rootObject = new GameObject(objectName);
        rootObject.transform.SetParent(parent, false);

        RectTransform rootTransform = rootObject.AddComponent<RectTransform>();
        rootTransform.anchorMin = anchor;
        rootTransform.anchorMax = anchor;
        rootTransform.pivot = anchor;
        rootTransform.anchoredPosition = anchoredPosition;
        rootTransform.sizeDelta = rootSize;

        // The label sits along the top of the root, and the bar background along its bottom edge.
        TextMeshProUGUI gaugeText = CreateText(rootTransform, objectName + "Text", new Vector2(0f, 1f), Vector2.zero, new Vector2(rootSize.x, 24f), Mathf.Max(16f, uiTextSize - 4f), TextAlignmentOptions.TopLeft);

        GameObject backgroundObject = new GameObject(objectName + "Background");
        backgroundObject.transform.SetParent(rootTransform, false);
        Image backgroundImage = backgroundObject.AddComponent<Image>();
        backgroundImage.color = new Color(0.15f, 0.15f, 0.15f, 0.9f);

        RectTransform backgroundTransform = backgroundImage.rectTransform;
        backgroundTransform.anchorMin = new Vector2(0f, 0f);
        backgroundTransform.anchorMax = new Vector2(1f, 0f);
        backgroundTransform.pivot = new Vector2(0f, 0f);
        backgroundTransform.anchoredPosition = Vector2.zero;
        // Anchored across the full root width at the bottom, with barHeight as its only fixed
        // size.
        backgroundTransform.sizeDelta = new Vector2(0f, barHeight);

        GameObject fillObject = new GameObject(objectName + "Fill");
        fillObject.transform.SetParent(backgroundObject.transform, false);
        Image fillImage = fillObject.AddComponent<Image>();
        fillImage.color = Color.white;

        RectTransform fillTransform = fillImage.rectTransform;
        fillTransform.anchorMin = new Vector2(0f, 0f);
        // The fill's right anchor starts at x 0, so the bar reads empty until UpdateGaugeBar sets
        // anchorMax.x to the fill rate.
        fillTransform.anchorMax = new Vector2(0f, 1f);
        fillTransform.pivot = new Vector2(0f, 0.5f);
        fillTransform.anchoredPosition = Vector2.zero;
        fillTransform.sizeDelta = new Vector2(0f, 0f);

        GaugeBar gaugeBar = new GaugeBar();
        gaugeBar.Label = label;
        gaugeBar.MaxValue = maxValue;
        gaugeBar.Text = gaugeText;
        gaugeBar.FillImage = fillImage;
        gaugeBar.RootObject = rootObject;

        rootObject.SetActive(visible);
        return gaugeBar;
    }

    public void ShowBossHpBar(int currentHp, int maxHp)
    {
        if (bossHpBar == null)
        {
            return;
        }

        // Each boss sets its own maximum before the first update, so the text and fill use that
        // boss's scale.
        bossHpBar.MaxValue = maxHp;
        bossHpBar.RootObject.SetActive(true);
        UpdateGaugeBar(bossHpBar, currentHp);
    }

    public void UpdateBossHpBar(int currentHp)
    {
        // Null-safe through UpdateGaugeBar, so bosses can call it before the UI exists.
        UpdateGaugeBar(bossHpBar, currentHp);
    }

    public void HideBossHpBar()
    {
        if (bossHpBar != null)
        {
            bossHpBar.RootObject.SetActive(false);
        }

        // Hiding the bar also hides the phase label and stops the phase message timer.
        HideBossPhase();
    }

    public void ShowBossPhase(int phase)
    {
        ShowBossPhase(phase, false);
    }

    /// <summary>
    /// The small label always updates. The large center message and its timer are used only when
    /// asked, and that message replaces whatever the center text showed.
    /// </summary>
    public void ShowBossPhase(int phase, bool showCenterMessage)
    {
        if (bossPhaseText == null)
        {
            return;
        }

        bossPhaseText.text = $"PHASE {phase}";
        bossPhaseText.enabled = true;

        if (showCenterMessage)
        {
            ShowCenterMessage($"PHASE {phase}");
            bossPhaseCenterTimer = BossPhaseCenterDisplayTime;
        }
    }

    public void HideBossPhase()
    {
        if (bossPhaseText != null)
        {
            bossPhaseText.enabled = false;
        }

        bossPhaseCenterTimer = 0f;
    }

    private void UpdateGaugeBar(GaugeBar gaugeBar, int currentValue)
    {
        if (gaugeBar == null)
        {
            return;
        }

        // Clamped to 0..MaxValue, with a rate of 0 when the max is 0 or below. Example: 180 of 250
        // gives a rate of 0.72 and the text BOSS HP 180 / 250.
        int clampedValue = Mathf.Clamp(currentValue, 0, gaugeBar.MaxValue);
        float rate = gaugeBar.MaxValue > 0 ? (float)clampedValue / gaugeBar.MaxValue : 0f;

        if (gaugeBar.Text != null)
        {
            gaugeBar.Text.text = $"{gaugeBar.Label} {clampedValue} / {gaugeBar.MaxValue}";
        }

        if (gaugeBar.FillImage != null)
        {
            RectTransform fillTransform = gaugeBar.FillImage.rectTransform;
            fillTransform.anchorMax = new Vector2(rate, 1f);
            // Resetting sizeDelta keeps the fill exactly equal to its anchor span, so its width is
            // the rate times the background width.
            fillTransform.sizeDelta = Vector2.zero;
        }
    }

    private void UpdateAllUI()
    {
        // Brings every gameplay label and bar in line with the values after Awake.
        UpdateHpUI();
        UpdateScoreUI();
        UpdateComboUI();
        UpdateDefenseUI();
        UpdateBoostUI();
        UpdateRightDecoration();
    }

    private void UpdateHpUI()
    {
        if (hpText != null)
        {
            hpText.text = $"HP: {hp}";
        }
    }

    private void UpdateScoreUI()
    {
        if (scoreText != null)
        {
            scoreText.text = $"SCORE\n{score}";
        }
    }

    private void UpdateComboUI()
    {
        if (comboText != null)
        {
            comboText.text = $"COMBO\nx{currentCombo}";
        }
    }

    private void UpdateDefenseUI()
    {
        UpdateGaugeBar(defenseBar, defenseGauge);

        if (defenseWall != null)
        {
            // The wall receives a 0..1 fraction of the fixed 100 maximum. Example: 35 gives 0.35.
            float defenseRate = (float)defenseGauge / MaxDefenseGauge;
            defenseWall.SetDefenseRate(defenseRate);
        }
    }

    public void UpdateBoostUI()
    {
        // The bar update writes the plain label first; the active and ready states below overwrite
        // that text and recolor both text and fill.
        UpdateGaugeBar(boostBar, boostGauge);

        if (boostBar != null && boostBar.Text != null)
        {
            Color boostColor = boostNormalColor;
            if (isBoostActive)
            {
                boostBar.Text.text = $"BOOST ACTIVE {boostGauge} / {maxBoostGauge}";
                boostColor = boostActiveColor;
            }
            else if (boostGauge >= maxBoostGauge)
            {
                boostBar.Text.text = $"BOOST READY {boostGauge} / {maxBoostGauge}";
                boostColor = boostReadyColor;
            }

            boostBar.Text.color = boostColor;
            if (boostBar.FillImage != null)
            {
                boostBar.FillImage.color = boostColor;
            }
        }
    }

    private void StartGameOver()
    {
        // ResetCombo is called before isGameOver is set, so the combo can still break. Its COMBO
        // BREAK text is then replaced by GAME OVER at the end of this method.
        ResetCombo();
        // The score is captured as the result before any other state changes, with no bonuses.
        SaveGameOverResult();
        isGameOver = true;
        AudioManager.Instance.PlayPlayerDeadSe();
        gameState = GameState.GameOver;
        UpdateRightDecoration();
        // Update shows the result only after GameOverResultDelay has counted down.
        isWaitingForGameOverResult = true;
        gameOverResultTimer = GameOverResultDelay;
        // The boost visual on the player is switched off at once, even though the gauge fields are
        // left as they are.
        SetPlayerBoostActive(false);
        ShowCenterMessage("GAME OVER");
    }

    private void SaveGameOverResult()
    {
        resultBaseScore = score;
        resultBossBonus = 0;
        resultBossScore = 0;
        resultDefenseBonus = 0;
        resultHpBonus = 0;
        resultStageTotal = score;
        resultFinalScore = score;
        resultMaxCombo = maxCombo;
        resultComboMultiplier = 1f;
        isGameOverResult = true;
    }

    public void ShowCenterMessage(string message)
    {
        if (centerMessageText != null)
        {
            centerMessageText.text = message;
            centerMessageText.enabled = true;
        }
    }

    public void HideCenterMessage()
    {
        if (centerMessageText != null)
        {
            centerMessageText.enabled = false;
        }
    }

    public void ShowResult()
    {
        isResult = true;
        isNameEntry = false;
        isShowingRankingAfterResult = false;
        // Only a Stage5 clear, not a game over, becomes TheEnd. Every other path becomes Result.
        gameState = !isGameOverResult && CurrentStage == StageId.Stage5 ? GameState.TheEnd : GameState.Result;
        UpdateRightDecoration();
        SetPlayerBoostActive(false);
        HideCenterMessage();
        rankingViewShip = selectedShip;
        rankingViewEndless = CurrentStage == StageId.Endless;

        // The demo build skips rankings entirely and shows only a short result.
        if (BuildVariant.IsDemo)
        {
            ShowDemoResultAfterGameOver();
            return;
        }

        // Endless scores register straight away with no name entry, and the ranking is shown
        // whether or not they placed.
        if (CurrentStage == StageId.Endless)
        {
            if (RankingManager.IsEndlessRankIn(resultFinalScore, endlessReachedWave, endlessKillCount, selectedShip))
            {
                RankingManager.RegisterEndlessScore(resultFinalScore, endlessReachedWave, endlessKillCount, selectedShip);
                AudioManager.Instance.PlayNewRecordSe();
            }

            ShowRankingAfterResult();
            return;
        }

        // A placing normal score starts name entry from AAA with the cursor on the first letter.
        // Otherwise the ranking is shown directly.
        if (RankingManager.IsRankIn(resultFinalScore, selectedShip))
        {
            rankingInputName = "AAA";
            rankingInputPosition = 0;
            AudioManager.Instance.PlayNewRecordSe();
            ShowRankingNameEntry();
            return;
        }

        ShowRankingAfterResult();
    }

    private void ShowDemoResultAfterGameOver()
    {
        if (resultText != null)
        {
            // The demo result shows only the ship and final score. Enter then goes through
            // RestartGame back to the title.
            resultText.text =
                "<size=34>RESULT</size>\n\n<size=28>GAME OVER</size>\n\nSHIP\n" +
                ShipData.Get(selectedShip).DisplayName + "\n\n" +
                $"<size=38>Final Score\n{resultFinalScore}</size>\n\n" +
                "<size=18>Press Enter to Main Menu</size>";
        }

        if (resultPanelObject != null)
        {
            resultPanelObject.SetActive(true);
        }
    }

    public void ShowDemoComplete()
    {
        // Only a demo build that is running the test stage can reach this screen.
        if (!BuildVariant.IsDemo || CurrentStage != StageId.TestStage)
        {
            return;
        }

        // Gameplay stops at timeScale 0, while UpdateDemoCompleteInput still reads keys because
        // Update keeps running.
        Time.timeScale = 0f;
        isResult = false;
        isNameEntry = false;
        isShowingRankingAfterResult = false;
        isWaitingForGameOverResult = false;
        isGameOver = false;
        gameState = GameState.DemoComplete;
        UpdateRightDecoration();
        SetPlayerBoostActive(false);
        SetGameplayUIVisible(false);
        SetPlayerVisualVisible(false);
        SetDefenseWallVisible(false);
        HideCenterMessage();
        // Enemies, bullets, boss objects and effects are destroyed so that none remain behind the
        // panel.
        ClearGameplayWorldObjectsForMenu();

        if (resultPanelObject != null)
        {
            resultPanelObject.SetActive(false);
        }

        if (pauseMenuPanelObject != null)
        {
            pauseMenuPanelObject.SetActive(false);
        }

        if (demoCompleteText != null)
        {
            demoCompleteText.text =
                "<size=38>MISSION COMPLETE</size>\n\n" +
                "Thank you for playing!\n\n" +
                "Continue your adventure\nin the Full Version!\n\n" +
                "Available now on itch.io\n\n\n" +
                "<size=28>> Back to Title</size>\n\n" +
                "<size=16>ENTER : OK</size>";
        }

        if (demoCompletePanelObject != null)
        {
            demoCompletePanelObject.SetActive(true);
            // The panel is moved to the last sibling so that it draws above the pause panel, which
            // was created after it.
            demoCompletePanelObject.transform.SetAsLastSibling();
        }
    }

    private void UpdateDemoCompleteInput()
    {
        // Either Enter or a back key (Escape or Backspace) leaves this screen.
        if (!IsEnterKeyPressed() && !IsBackKeyPressed())
        {
            return;
        }

        AudioManager.Instance.PlayConfirmSe();
        ReturnToDemoTitle();
    }

    private void ReturnToDemoTitle()
    {
        // Shares the isRestarting guard with RestartGame, so only one scene load can be started.
        if (isRestarting)
        {
            return;
        }

        isRestarting = true;
        Time.timeScale = 1f;
        // PrepareMainMenu makes the reloaded scene open at the title with default values.
        PrepareMainMenu();
        SceneManager.LoadScene(GameSceneName);
    }

    private string CreateResultSummaryText()
    {
        // Each optional block is an empty string when it does not apply, so the sections can be
        // joined without further checks.
        string gameOverText = isGameOverResult ? "<size=28>GAME OVER</size>\n\n" : "";
        string theEndText = !isGameOverResult && CurrentStage == StageId.Stage5 ? "<size=30>THE END</size>\n\n" : "";
        string endlessText = CurrentStage == StageId.Endless
            ? $"REACHED WAVE  {endlessReachedWave}\nKILL COUNT  {endlessKillCount}\n\n"
            : "";

        return
            gameOverText +
            GetResultStageTitle() + "\n\n" +
            $"Base Score  {resultBaseScore}\n" +
            $"Boss Bonus  {resultBossBonus}\n" +
            $"Defense Bonus  {resultDefenseBonus}\n" +
            $"Max Combo  {resultMaxCombo}\n\n" +
            endlessText +
            "SHIP\n" + ShipData.Get(selectedShip).DisplayName + "\n\n" +
            $"<size=38>Final Score\n{resultFinalScore}</size>\n\n" +
            theEndText;
    }

    private void ShowRankingNameEntry()
    {
        // Each press rebuilds this whole screen, so the text always shows the current letters and
        // cursor.
        isNameEntry = true;
        isShowingRankingAfterResult = false;

        if (resultText != null)
        {
            resultText.text =
                "<size=34>NEW RECORD!</size>\n\n<size=26>ENTER YOUR NAME</size>\n\n" +
                $"<size={nameEntryTextSize:0}>{GetRankingInputDisplay()}</size>\n" +
                "<size=28>" + GetRankingInputCaretDisplay() + "</size>\n\n" +
                "<size=18>SHIP  " + ShipData.Get(selectedShip).DisplayName + "</size>\n" +
                $"<size=20>SCORE  {resultFinalScore}</size>\n\n" +
                "<size=18>UP / DOWN : CHANGE\nLEFT / RIGHT : SELECT\nENTER : OK</size>";
        }

        if (resultPanelObject != null)
        {
            resultPanelObject.SetActive(true);
        }
    }

    private void ShowRankingAfterResult()
    {
        isNameEntry = false;
        // From here Update accepts ranking view keys and Enter, which leaves through RestartGame.
        isShowingRankingAfterResult = true;

        if (resultText != null)
        {
            resultText.text =
                "<size=32>RESULT</size>\n\n" +
                CreateResultSummaryText() +
                $"<size={rankingTextSize:0}>{CreateCurrentRankingText()}</size>\n" +
                "<size=16>LEFT / RIGHT : SHIP\nUP / DOWN : MODE\n" + GetResultEnterText() + "</size>";
        }

        if (resultPanelObject != null)
        {
            resultPanelObject.SetActive(true);
        }
    }

    private bool TryUpdateRankingViewShip()
    {
        if (IsLeftKeyPressed())
        {
            // Left, right, up and down each change the view and return true, which tells the
            // caller to redraw.
            CycleRankingViewShip(-1);
            AudioManager.Instance.PlayCursorMoveSe();
            return true;
        }

        if (IsRightKeyPressed())
        {
            CycleRankingViewShip(1);
            AudioManager.Instance.PlayCursorMoveSe();
            return true;
        }

        if (IsUpKeyPressed() || IsDownKeyPressed())
        {
            rankingViewEndless = !rankingViewEndless;
            AudioManager.Instance.PlayCursorMoveSe();
            return true;
        }

        return false;
    }

    private void CycleRankingViewShip(int direction)
    {
        ShipType[] shipOptions = ShipSelectionMenu.ShipOptions;
        if (shipOptions == null || shipOptions.Length == 0)
        {
            rankingViewShip = ShipType.STANDARD;
            return;
        }

        // A ship missing from the list counts as index 0. The wrap handles -1: with 3 ships, (0 -
        // 1 + 3) % 3 = 2.
        int currentIndex = 0;
        for (int i = 0; i < shipOptions.Length; i++)
        {
            if (shipOptions[i] == rankingViewShip)
            {
                currentIndex = i;
                break;
            }
        }

        int nextIndex = (currentIndex + direction + shipOptions.Length) % shipOptions.Length;
        rankingViewShip = shipOptions[nextIndex];
    }

    private string GetRankingBodyText(ShipType shipType)
    {
        string rankingText = CreateCurrentRankingText(shipType);
        // Drops the first line of the ranking text; the menu draws its own heading instead. If the
        // text has no line break, or ends right after the first one, it is returned whole.
        int firstLineEnd = rankingText.IndexOf('\n');
        if (firstLineEnd < 0 || firstLineEnd >= rankingText.Length - 1)
        {
            return rankingText;
        }

        return rankingText.Substring(firstLineEnd + 1);
    }

    private string CreateCurrentRankingText()
    {
        return CreateCurrentRankingText(rankingViewShip);
    }

    private string CreateCurrentRankingText(ShipType shipType)
    {
        return rankingViewEndless
            ? RankingManager.CreateEndlessRankingText(shipType)
            : RankingManager.CreateRankingText(shipType);
    }

    private void UpdateRankingNameInput()
    {
        if (IsUpKeyPressed())
        {
            ChangeRankingInputCharacter(1);
            AudioManager.Instance.PlayCursorMoveSe();
            ShowRankingNameEntry();
            return;
        }

        if (IsDownKeyPressed())
        {
            ChangeRankingInputCharacter(-1);
            AudioManager.Instance.PlayCursorMoveSe();
            ShowRankingNameEntry();
            return;
        }

        if (IsLeftKeyPressed())
        {
            // Adding 2 mod 3 is one step left with wraparound: 0 goes to 2, 2 to 1.
            rankingInputPosition = (rankingInputPosition + 2) % 3;
            AudioManager.Instance.PlayCursorMoveSe();
            ShowRankingNameEntry();
            return;
        }

        if (IsRightKeyPressed())
        {
            rankingInputPosition = (rankingInputPosition + 1) % 3;
            AudioManager.Instance.PlayCursorMoveSe();
            ShowRankingNameEntry();
            return;
        }

        if (IsEnterKeyPressed())
        {
            AudioManager.Instance.PlayConfirmSe();
            // The score is saved under the normalized three-letter name, and the ranking view then
            // opens on the played ship.
            RankingManager.RegisterScore(NormalizeRankingInputName(), resultFinalScore, selectedShip);
            rankingViewShip = selectedShip;
            ShowRankingAfterResult();
        }
    }

    private string GetRankingInputDisplay()
    {
        string inputName = NormalizeRankingInputName();
        string display = "";
        for (int i = 0; i < 3; i++)
        {
            if (i > 0)
            {
                display += " ";
            }

            // The letter under the cursor is colored; the caret line below marks the same position
            // with ^.
            if (i == rankingInputPosition)
            {
                display += $"<color=#FFE600>{inputName[i]}</color>";
            }
            else
            {
                display += inputName[i].ToString();
            }
        }

        return display;
    }

    private string GetRankingInputCaretDisplay()
    {
        string caret = "";
        for (int i = 0; i < 3; i++)
        {
            if (i > 0)
            {
                caret += " ";
            }

            caret += i == rankingInputPosition ? "^" : " ";
        }

        return caret;
    }

    private void ChangeRankingInputCharacter(int direction)
    {
        char[] characters = NormalizeRankingInputName().ToCharArray();
        // A character not in the allowed list restarts from index 0. Wrap example: Z (25) +1 gives
        // 0 (26), and 9 (35) +1 gives A.
        int currentIndex = RankingAllowedCharacters.IndexOf(characters[rankingInputPosition]);
        if (currentIndex < 0)
        {
            currentIndex = 0;
        }

        int nextIndex = (currentIndex + direction + RankingAllowedCharacters.Length) % RankingAllowedCharacters.Length;
        characters[rankingInputPosition] = RankingAllowedCharacters[nextIndex];
        rankingInputName = new string(characters);
    }

    private string NormalizeRankingInputName()
    {
        // Null or empty becomes AAA. The name is then uppercased, padded with A up to three
        // characters and cut to three, and the cursor is clamped to 0..2 so the indexing above
        // stays valid.
        if (string.IsNullOrEmpty(rankingInputName))
        {
            rankingInputName = "AAA";
        }

        rankingInputName = rankingInputName.ToUpperInvariant();
        while (rankingInputName.Length < 3)
        {
            rankingInputName += "A";
        }

        if (rankingInputName.Length > 3)
        {
            rankingInputName = rankingInputName.Substring(0, 3);
        }

        rankingInputPosition = Mathf.Clamp(rankingInputPosition, 0, 2);
        return rankingInputName;
    }

    public string GetCurrentStageName()
    {
        // Any stage not listed here, Stage1 included, is named STAGE 1.
        switch (CurrentStage)
        {
            case StageId.TestStage: return "TestStage";
            case StageId.Endless: return "ENDLESS";
            case StageId.Stage2: return "STAGE 2";
            case StageId.Stage3: return "STAGE 3";
            case StageId.Stage4: return "STAGE 4";
            case StageId.Stage5: return "STAGE 5";
            default: return "STAGE 1";
        }
    }

    private string GetResultStageTitle()
    {
        // The test stage keeps a two-line title whether cleared or lost. A game over shows the
        // stage name, and a clear appends CLEAR.
        if (CurrentStage == StageId.TestStage)
        {
            return "STAGE\nTestStage";
        }

        if (isGameOverResult)
        {
            return "STAGE\n" + GetCurrentStageName();
        }

        return GetCurrentStageName() + " CLEAR";
    }

    private string GetResultEnterText()
    {
        return "Press Enter to Main Menu";
    }

    private void ShowMainMenu()
    {
        // Also switches the player boost off and hides the gameplay UI, the player sprites and the
        // wall, then clears leftover world objects, so the title starts over an empty play area.
        AudioManager.Instance.PlayMainMenuBgm();
        SetPlayerBoostActive(false);
        SetGameplayUIVisible(false);
        SetPlayerVisualVisible(false);
        SetDefenseWallVisible(false);
        ClearGameplayWorldObjectsForMenu();

        if (resultPanelObject != null)
        {
            resultPanelObject.SetActive(false);
        }

        if (demoCompletePanelObject != null)
        {
            demoCompletePanelObject.SetActive(false);
        }

        HideCenterMessage();
        // Every menu cursor and flow flag is reset, so the title always opens on its first item.
        mainMenuMode = MainMenuMode.Main;
        selectedMainMenuIndex = 0;
        selectedOptionsIndex = 0;
        selectedShipIndex = 0;
        selectedDebugStageIndex = 0;
        isDebugStageSelectFlow = false;
        isEndlessStartFlow = false;

        if (mainMenuPanelObject != null)
        {
            mainMenuPanelObject.SetActive(true);
        }

        // The fade starts before the first text build, so the title appears out of black.
        StartMainMenuFadeIn();
        UpdateMainMenuText();
    }

    private void HideMainMenu()
    {
        // Stopping the fade here matters when a run starts mid-fade, since otherwise the overlay
        // would keep its state for later.
        isMainMenuFadingIn = false;
        if (mainMenuFadeImage != null)
        {
            mainMenuFadeImage.enabled = false;
        }

        SetShipSelectIconsVisible(false);

        if (mainMenuPanelObject != null)
        {
            mainMenuPanelObject.SetActive(false);
        }

        // Gameplay UI, player sprites and the wall come back before the scene reload that
        // StartNewGameFromMainMenu begins.
        SetGameplayUIVisible(true);
        SetPlayerVisualVisible(true);
        SetDefenseWallVisible(true);
    }

    private void UpdateMainMenuInput()
    {
        if (!BuildVariant.IsDemo && IsDebugFeaturesActive && IsFunctionKeyPressed(12))
        {
            AudioManager.Instance.PlayConfirmSe();
            rankingViewShip = selectedShip;
            rankingViewEndless = false;
            mainMenuMode = MainMenuMode.Ranking;
            UpdateMainMenuText();
            return;
        }

        // On the ranking page only view changes and back are handled. Back returns to the main
        // list.
        if (mainMenuMode == MainMenuMode.Ranking)
        {
            if (IsDebugFeaturesActive && IsDeleteKeyPressed())
            {
                RankingManager.ResetRankings();
                AudioManager.Instance.PlayConfirmSe();
                UpdateMainMenuText();
                return;
            }

            if (TryUpdateRankingViewShip())
            {
                UpdateMainMenuText();
                return;
            }

            if (IsBackKeyPressed())
            {
                AudioManager.Instance.PlayCancelSe();
                mainMenuMode = MainMenuMode.Main;
                UpdateMainMenuText();
            }

            return;
        }

        if (mainMenuMode == MainMenuMode.ShipSelect)
        {
            UpdateShipSelectInput();
            return;
        }

        if (mainMenuMode == MainMenuMode.Options)
        {
            UpdateOptionsInput();
            return;
        }

        // If debug features are off, this mode falls back to the main list instead of showing an
        // empty stage list.
        if (mainMenuMode == MainMenuMode.DebugStageSelect)
        {
            if (!IsDebugFeaturesActive)
            {
                mainMenuMode = MainMenuMode.Main;
                selectedMainMenuIndex = Mathf.Clamp(selectedMainMenuIndex, 0, GetMainMenuItemCount() - 1);
                UpdateMainMenuText();
                return;
            }

            UpdateDebugStageSelectInput();
            return;
        }

        int itemCount = GetMainMenuItemCount();
        // The clamp guards against an index left over from a list of another length, such as the
        // demo's three items.
        selectedMainMenuIndex = Mathf.Clamp(selectedMainMenuIndex, 0, itemCount - 1);

        if (IsUpKeyPressed())
        {
            selectedMainMenuIndex = (selectedMainMenuIndex + itemCount - 1) % itemCount;
            AudioManager.Instance.PlayCursorMoveSe();
            UpdateMainMenuText();
        }
        else if (IsDownKeyPressed())
        {
            selectedMainMenuIndex = (selectedMainMenuIndex + 1) % itemCount;
            AudioManager.Instance.PlayCursorMoveSe();
            UpdateMainMenuText();
        }

        // Enter is checked after movement in the same frame, so pressing both moves the cursor
        // first and then confirms the new item.
        if (IsEnterKeyPressed())
        {
            AudioManager.Instance.PlayConfirmSe();
            DecideMainMenu();
        }
    }

    private void DecideMainMenu()
    {
        if (BuildVariant.IsDemo)
        {
            DecideDemoMainMenu();
            return;
        }

        // The last item is quit, found from the array length rather than a fixed index.
        int quitIndex = mainMenuItems.Length - 1;
        if (selectedMainMenuIndex == 0)
        {
            isDebugStageSelectFlow = false;
            isEndlessStartFlow = false;
            mainMenuMode = MainMenuMode.ShipSelect;
            selectedShipIndex = 0;
            UpdateMainMenuText();
            return;
        }

        // The endless row goes through the same ship select, and the flag makes ship confirmation
        // start the endless stage.
        if (selectedMainMenuIndex == 1)
        {
            isDebugStageSelectFlow = false;
            isEndlessStartFlow = true;
            mainMenuMode = MainMenuMode.ShipSelect;
            selectedShipIndex = 0;
            UpdateMainMenuText();
            return;
        }

        if (selectedMainMenuIndex == 2)
        {
            rankingViewShip = selectedShip;
            rankingViewEndless = false;
            mainMenuMode = MainMenuMode.Ranking;
            UpdateMainMenuText();
            return;
        }

        if (selectedMainMenuIndex == 3)
        {
            mainMenuMode = MainMenuMode.Options;
            selectedOptionsIndex = 0;
            UpdateMainMenuText();
            return;
        }

        if (selectedMainMenuIndex == quitIndex)
        {
            QuitGame();
        }
    }

    private void DecideDemoMainMenu()
    {
        // The demo list has three rows: start, options and quit.
        if (selectedMainMenuIndex == 0)
        {
            isDebugStageSelectFlow = false;
            isEndlessStartFlow = false;
            mainMenuMode = MainMenuMode.ShipSelect;
            selectedShipIndex = 0;
            UpdateMainMenuText();
            return;
        }

        if (selectedMainMenuIndex == 1)
        {
            mainMenuMode = MainMenuMode.Options;
            selectedOptionsIndex = 0;
            UpdateMainMenuText();
            return;
        }

        if (selectedMainMenuIndex == 2)
        {
            QuitGame();
        }
    }

    private void UpdateMainMenuText()
    {
        if (mainMenuText == null)
        {
            return;
        }

        // The same debug fallback as the input handler, so the text never draws a debug stage list
        // when debug is off.
        if (mainMenuMode == MainMenuMode.DebugStageSelect && !IsDebugFeaturesActive)
        {
            mainMenuMode = MainMenuMode.Main;
            selectedMainMenuIndex = Mathf.Clamp(selectedMainMenuIndex, 0, GetMainMenuItemCount() - 1);
        }

        // The version and credit line shows only on the main list page.
        UpdateTitleVersionInfoUI(mainMenuMode == MainMenuMode.Main);

        if (mainMenuMode == MainMenuMode.Ranking)
        {
            SetTitleLogoVisible(false);
            SetShipSelectTextVisible(false);
            mainMenuText.enabled = true;
            SetMainMenuTextLayout(
                new Vector2(centralUIXPosition, 0f),
                new Vector2(centralUIWidth, centralUIHeight - 120f),
                TextAlignmentOptions.Center
            );
            SetShipSelectIconsVisible(false);
            SetShipAttackDemoVisible(false);
            // The ranking body drops its own first line, so the title, mode and ship selector
            // above act as its heading.
            string rankingBodyText = GetRankingBodyText(rankingViewShip);
            mainMenuText.fontSize = 24f;
            string rankingModeText = rankingViewEndless ? "ENDLESS" : "NORMAL";
            mainMenuText.text =
                "<size=44>RANKING</size>\n\n" +
                "<size=22>" + rankingModeText + "</size>\n" +
                "<size=24>< " + ShipData.Get(rankingViewShip).DisplayName + " ></size>\n\n" +
                rankingBodyText +
                (IsDebugFeaturesActive
                    ? "\n<size=18>LEFT / RIGHT : SHIP\nUP / DOWN : MODE\nESC / BACKSPACE : BACK\nDELETE : RESET RANKING</size>"
                    : "\n<size=18>LEFT / RIGHT : SHIP\nUP / DOWN : MODE\nESC / BACKSPACE : BACK</size>");
            return;
        }

        // Ship select hides the shared menu text and uses its own labels, icons and attack demo.
        if (mainMenuMode == MainMenuMode.ShipSelect)
        {
            SetTitleLogoVisible(false);
            mainMenuText.enabled = false;
            UpdateShipSelectTextUI();
            UpdateShipSelectIcons();
            UpdateShipAttackDemo();
            return;
        }

        if (mainMenuMode == MainMenuMode.Options)
        {
            SetTitleLogoVisible(false);
            SetShipSelectTextVisible(false);
            mainMenuText.enabled = true;
            SetMainMenuTextLayout(
                new Vector2(centralUIXPosition, 0f),
                new Vector2(centralUIWidth, centralUIHeight - 120f),
                TextAlignmentOptions.Center
            );
            SetShipSelectIconsVisible(false);
            SetShipAttackDemoVisible(false);
            mainMenuText.fontSize = 28f;
            mainMenuText.text = CreateOptionsText();
            return;
        }

        if (mainMenuMode == MainMenuMode.DebugStageSelect)
        {
            SetTitleLogoVisible(false);
            SetShipSelectTextVisible(false);
            mainMenuText.enabled = true;
            SetMainMenuTextLayout(
                new Vector2(centralUIXPosition, 0f),
                new Vector2(centralUIWidth, centralUIHeight - 120f),
                TextAlignmentOptions.Center
            );
            SetShipSelectIconsVisible(false);
            SetShipAttackDemoVisible(false);
            mainMenuText.fontSize = 28f;
            mainMenuText.text = CreateDebugStageSelectText();
            return;
        }

        SetShipSelectIconsVisible(false);
        SetShipSelectTextVisible(false);
        SetShipAttackDemoVisible(false);
        // The title logo shows only outside demo builds; the demo uses a text title inside the
        // menu body instead.
        SetTitleLogoVisible(!BuildVariant.IsDemo);

        mainMenuText.enabled = true;
        // Demo builds move the list up and give it more height, because there is no logo above it.
        SetMainMenuTextLayout(
            new Vector2(centralUIXPosition, BuildVariant.IsDemo ? -16f : -84f),
            new Vector2(centralUIWidth, BuildVariant.IsDemo ? 620f : 470f),
            TextAlignmentOptions.Center
        );
        mainMenuText.fontSize = 34f;
        string bodyText = BuildVariant.IsDemo ? "<size=46>HYAKKI DEMO</size>\n\n\n" : "";

        int visibleItemCount = GetMainMenuItemCount();
        selectedMainMenuIndex = Mathf.Clamp(selectedMainMenuIndex, 0, visibleItemCount - 1);
        for (int i = 0; i < visibleItemCount; i++)
        {
            string cursor = i == selectedMainMenuIndex ? "> " : "  ";
            bodyText += cursor + GetMainMenuItemLabel(i) + "\n\n";
        }

        bodyText += "<size=20>\nUP / DOWN : SELECT\nENTER : OK</size>";
        // Debug help is added only when both checks pass.
        if (IsDebugFeaturesActive && ShouldShowDebugHelpOnTitle())
        {
            bodyText += "\n\n<size=18>DEBUG:\nF1-F5 BOSS TEST\nF7-F11 STAGE\nF12 RANKING</size>";
        }

        mainMenuText.text = bodyText;
    }

    private void UpdateTitleVersionInfoUI(bool visible)
    {
        if (titleVersionText == null)
        {
            return;
        }

        // Text, font size and position are set again on each call, so inspector changes apply the
        // next time the menu redraws.
        titleVersionText.gameObject.SetActive(visible);
        titleVersionText.text = GetTitleVersionInfoText();
        titleVersionText.fontSize = titleVersionFontSize;
        titleVersionText.rectTransform.anchoredPosition = titleVersionPosition;
    }

    private string GetTitleVersionInfoText()
    {
        return versionText + "\n" + copyrightText;
    }

    private bool ShouldShowDebugHelpOnTitle()
    {
        // タイトル画面には公開してよいキーだけを表示する。
        return false;
    }

    private void SetMainMenuTextLayout(Vector2 anchoredPosition, Vector2 size, TextAlignmentOptions alignment)
    {
        if (mainMenuText == null)
        {
            return;
        }

        RectTransform rectTransform = mainMenuText.rectTransform;
        rectTransform.anchoredPosition = anchoredPosition;
        rectTransform.sizeDelta = size;
        mainMenuText.alignment = alignment;
    }

    private int GetMainMenuItemCount()
    {
        // The demo menu has three items, while the full build uses every entry in mainMenuItems.
        return BuildVariant.IsDemo ? 3 : mainMenuItems.Length;
    }

    private string GetMainMenuItemLabel(int index)
    {
        if (BuildVariant.IsDemo)
        {
            switch (index)
            {
                case 0: return "START";
                case 1: return "OPTIONS";
                case 2: return "QUIT GAME";
                default: return "START";
            }
        }

        // The index is clamped, so an out-of-range row reuses the first or last label instead of
        // throwing.
        return mainMenuItems[Mathf.Clamp(index, 0, mainMenuItems.Length - 1)];
    }

    private void UpdateOptionsInput()
    {
        // Options rows are 0 BGM, 1 SE, 2 screen mode and 3 back. Back, or Enter on row 3, returns
        // to the main list.
        if (IsBackKeyPressed())
        {
            AudioManager.Instance.PlayCancelSe();
            mainMenuMode = MainMenuMode.Main;
            UpdateMainMenuText();
            return;
        }

        if (IsUpKeyPressed())
        {
            selectedOptionsIndex = (selectedOptionsIndex + OptionsItemCount - 1) % OptionsItemCount;
            AudioManager.Instance.PlayCursorMoveSe();
            UpdateMainMenuText();
            return;
        }

        if (IsDownKeyPressed())
        {
            selectedOptionsIndex = (selectedOptionsIndex + 1) % OptionsItemCount;
            AudioManager.Instance.PlayCursorMoveSe();
            UpdateMainMenuText();
            return;
        }

        if (IsLeftKeyPressed())
        {
            ChangeOptionValue(-1);
            return;
        }

        if (IsRightKeyPressed())
        {
            ChangeOptionValue(1);
            return;
        }

        if (IsEnterKeyPressed())
        {
            // On the volume rows, Enter only plays a sound; left and right change the values.
            if (selectedOptionsIndex == 3)
            {
                AudioManager.Instance.PlayCancelSe();
                mainMenuMode = MainMenuMode.Main;
                UpdateMainMenuText();
            }
            else if (selectedOptionsIndex == 2)
            {
                ToggleScreenMode();
            }
            else
            {
                AudioManager.Instance.PlayConfirmSe();
            }
        }
    }

    private void ChangeOptionValue(int direction)
    {
        if (selectedOptionsIndex == 0)
        {
            // The new percent is the current value plus one step in the pressed direction. Keeping
            // it within range is left to SetBgmVolumePercent.
            int bgmVolume = AudioManager.Instance.BgmVolumePercent + direction * VolumeStep;
            AudioManager.Instance.SetBgmVolumePercent(bgmVolume);
            AudioManager.Instance.PlayConfirmSe();
            UpdateMainMenuText();
            return;
        }

        if (selectedOptionsIndex == 1)
        {
            int seVolume = AudioManager.Instance.SeVolumePercent + direction * VolumeStep;
            AudioManager.Instance.SetSeVolumePercent(seVolume);
            AudioManager.Instance.PlayConfirmSe();
            UpdateMainMenuText();
            return;
        }

        // ScreenModeはLeft / RightどちらでもWINDOW / FULLSCREENを切り替える。
        if (selectedOptionsIndex == 2)
        {
            // Both directions toggle, because there are only two modes.
            ToggleScreenMode();
        }
    }

    private void ToggleScreenMode()
    {
        // Reads the live screen state instead of a stored flag, so the toggle always flips what is
        // currently on screen, and the result is saved.
        bool changeToFullScreen = !Screen.fullScreen;
        ApplyScreenMode(changeToFullScreen, true);
        AudioManager.Instance.PlayConfirmSe();
        UpdateMainMenuText();
    }

    private string CreateOptionsText()
    {
        string bgmLine = selectedOptionsIndex == 0 ? "> " : "  ";
        string seLine = selectedOptionsIndex == 1 ? "> " : "  ";
        string screenLine = selectedOptionsIndex == 2 ? "> " : "  ";
        string backLine = selectedOptionsIndex == 3 ? "> " : "  ";
        // The label reflects Screen.fullScreen as read when the text is built.
        string screenModeText = Screen.fullScreen ? "FULLSCREEN" : "WINDOW";

        return
            "<size=44>OPTIONS</size>\n\n" +
            $"{bgmLine}BGM VOLUME  {AudioManager.Instance.BgmVolumePercent:000}\n\n" +
            $"{seLine}SE VOLUME   {AudioManager.Instance.SeVolumePercent:000}\n\n" +
            $"{screenLine}SCREEN MODE {screenModeText}\n\n" +
            $"{backLine}BACK\n\n" +
            "<size=20>UP / DOWN : SELECT\nLEFT / RIGHT : CHANGE\nENTER : OK\nESC / BACKSPACE : BACK</size>";
    }

    private bool CanPauseGameplay()
    {
        // Pausing is allowed only during active play: not on menus or results, not after game
        // over, and not during the delay before the result.
        return gameState == GameState.Playing
            && !isGameOver
            && !isResult
            && !isWaitingForGameOverResult;
    }

    private void PauseGame()
    {
        isPaused = true;
        pauseMenuMode = PauseMenuMode.Main;
        selectedPauseIndex = 0;
        // timeScale 0 freezes physics and scaled timers; Update still polls the pause menu.
        Time.timeScale = 0f;

        if (pauseMenuPanelObject != null)
        {
            pauseMenuPanelObject.SetActive(true);
        }

        AudioManager.Instance.PlayConfirmSe();
        UpdatePauseMenuText();
    }

    private void ResumeGame(bool playCancelSe)
    {
        isPaused = false;
        // Restores timeScale 1. Resume from the menu passes false because confirming has already
        // played a sound.
        Time.timeScale = 1f;

        if (pauseMenuPanelObject != null)
        {
            pauseMenuPanelObject.SetActive(false);
        }

        if (playCancelSe)
        {
            AudioManager.Instance.PlayCancelSe();
        }
    }

    private void UpdatePauseMenuInput()
    {
        if (pauseMenuMode == PauseMenuMode.Settings)
        {
            UpdatePauseSettingsInput();
            return;
        }

        if (pauseMenuMode == PauseMenuMode.ConfirmMainMenu)
        {
            UpdatePauseConfirmInput();
            return;
        }

        // In the main pause list, Escape resumes. In submenus, Escape or Backspace goes back
        // instead.
        if (IsEscapeKeyPressed())
        {
            ResumeGame(true);
            return;
        }

        if (IsUpKeyPressed())
        {
            selectedPauseIndex = (selectedPauseIndex + PauseMainItemCount - 1) % PauseMainItemCount;
            AudioManager.Instance.PlayCursorMoveSe();
            UpdatePauseMenuText();
            return;
        }

        if (IsDownKeyPressed())
        {
            selectedPauseIndex = (selectedPauseIndex + 1) % PauseMainItemCount;
            AudioManager.Instance.PlayCursorMoveSe();
            UpdatePauseMenuText();
            return;
        }

        if (!IsEnterKeyPressed())
        {
            return;
        }

        // Pause中はキーボードだけで選択を進める。
        AudioManager.Instance.PlayConfirmSe();
        // Rows: 0 resume, 1 settings, 2 return to title through a confirm screen. Each submenu
        // starts its cursor at 0.
        if (selectedPauseIndex == 0)
        {
            ResumeGame(false);
        }
        else if (selectedPauseIndex == 1)
        {
            pauseMenuMode = PauseMenuMode.Settings;
            selectedPauseIndex = 0;
            UpdatePauseMenuText();
        }
        else
        {
            pauseMenuMode = PauseMenuMode.ConfirmMainMenu;
            selectedPauseIndex = 0;
            UpdatePauseMenuText();
        }
    }

    private void UpdatePauseSettingsInput()
    {
        if (IsBackKeyPressed())
        {
            pauseMenuMode = PauseMenuMode.Main;
            // Returning puts the cursor back on SETTINGS, the row that opened this submenu.
            selectedPauseIndex = 1;
            AudioManager.Instance.PlayCancelSe();
            UpdatePauseMenuText();
            return;
        }

        if (IsUpKeyPressed())
        {
            selectedPauseIndex = (selectedPauseIndex + PauseSettingsItemCount - 1) % PauseSettingsItemCount;
            AudioManager.Instance.PlayCursorMoveSe();
            UpdatePauseMenuText();
            return;
        }

        if (IsDownKeyPressed())
        {
            selectedPauseIndex = (selectedPauseIndex + 1) % PauseSettingsItemCount;
            AudioManager.Instance.PlayCursorMoveSe();
            UpdatePauseMenuText();
            return;
        }

        if (IsLeftKeyPressed())
        {
            ChangePauseSettingValue(-1);
            return;
        }

        if (IsRightKeyPressed())
        {
            ChangePauseSettingValue(1);
            return;
        }

        // Only the BACK row reacts to Enter; the volume rows change with left and right.
        if (IsEnterKeyPressed() && selectedPauseIndex == 2)
        {
            pauseMenuMode = PauseMenuMode.Main;
            selectedPauseIndex = 1;
            AudioManager.Instance.PlayCancelSe();
            UpdatePauseMenuText();
        }
    }

    private void ChangePauseSettingValue(int direction)
    {
        if (selectedPauseIndex == 0)
        {
            int bgmVolume = AudioManager.Instance.BgmVolumePercent + direction * VolumeStep;
            AudioManager.Instance.SetBgmVolumePercent(bgmVolume);
            AudioManager.Instance.PlayConfirmSe();
            UpdatePauseMenuText();
        }
        else if (selectedPauseIndex == 1)
        {
            int seVolume = AudioManager.Instance.SeVolumePercent + direction * VolumeStep;
            AudioManager.Instance.SetSeVolumePercent(seVolume);
            AudioManager.Instance.PlayConfirmSe();
            UpdatePauseMenuText();
        }
    }

    private void UpdatePauseConfirmInput()
    {
        if (IsBackKeyPressed())
        {
            pauseMenuMode = PauseMenuMode.Main;
            selectedPauseIndex = 2;
            AudioManager.Instance.PlayCancelSe();
            UpdatePauseMenuText();
            return;
        }

        // With two choices, any arrow key just flips between YES and NO.
        if (IsUpKeyPressed() || IsDownKeyPressed() || IsLeftKeyPressed() || IsRightKeyPressed())
        {
            selectedPauseIndex = (selectedPauseIndex + 1) % PauseConfirmItemCount;
            AudioManager.Instance.PlayCursorMoveSe();
            UpdatePauseMenuText();
            return;
        }

        if (!IsEnterKeyPressed())
        {
            return;
        }

        AudioManager.Instance.PlayConfirmSe();
        // YES (0) leaves to the title. NO goes back to the pause list with the cursor on MAIN
        // MENU.
        if (selectedPauseIndex == 0)
        {
            ReturnToMainMenuFromPause();
        }
        else
        {
            pauseMenuMode = PauseMenuMode.Main;
            selectedPauseIndex = 2;
            UpdatePauseMenuText();
        }
    }

    private void ReturnToMainMenuFromPause()
    {
        // Unpauses and restores timeScale before the reload, and PrepareMainMenu makes the new
        // scene open at the title.
        isPaused = false;
        Time.timeScale = 1f;

        if (pauseMenuPanelObject != null)
        {
            pauseMenuPanelObject.SetActive(false);
        }

        PrepareMainMenu();
        SceneManager.LoadScene(GameSceneName);
    }

    private void UpdatePauseMenuText()
    {
        if (pauseMenuText == null)
        {
            return;
        }

        if (pauseMenuMode == PauseMenuMode.Settings)
        {
            pauseMenuText.text = CreatePauseSettingsText();
            return;
        }

        if (pauseMenuMode == PauseMenuMode.ConfirmMainMenu)
        {
            pauseMenuText.text = CreatePauseConfirmText();
            return;
        }

        string resumeLine = selectedPauseIndex == 0 ? "> " : "  ";
        string settingsLine = selectedPauseIndex == 1 ? "> " : "  ";
        string mainMenuLine = selectedPauseIndex == 2 ? "> " : "  ";

        pauseMenuText.text =
            "<size=44>PAUSE</size>\n\n" +
            resumeLine + "RESUME\n\n" +
            settingsLine + "SETTINGS\n\n" +
            mainMenuLine + "MAIN MENU\n\n" +
            "<size=18>UP / DOWN : SELECT\nENTER : OK\nESC : RESUME</size>";
    }

    private string CreatePauseSettingsText()
    {
        string bgmLine = selectedPauseIndex == 0 ? "> " : "  ";
        string seLine = selectedPauseIndex == 1 ? "> " : "  ";
        string backLine = selectedPauseIndex == 2 ? "> " : "  ";

        return
            "<size=38>SETTINGS</size>\n\n" +
            bgmLine + "BGM Volume " + $"{AudioManager.Instance.BgmVolumePercent:000}" + "\n\n" +
            seLine + "SE Volume  " + $"{AudioManager.Instance.SeVolumePercent:000}" + "\n\n" +
            backLine + "BACK\n\n" +
            "<size=18>LEFT / RIGHT : CHANGE\nENTER : OK\nESC : BACK</size>";
    }

    private string CreatePauseConfirmText()
    {
        string yesLine = selectedPauseIndex == 0 ? "> " : "  ";
        string noLine = selectedPauseIndex == 1 ? "> " : "  ";

        return
            "<size=34>Return to Title?</size>\n\n" +
            yesLine + "YES\n\n" +
            noLine + "NO\n\n" +
            "<size=18>ENTER : OK\nESC : BACK</size>";
    }
    private void UpdateShipSelectInput()
    {
        // The ship rows plus one BACK row, matching the labels built in CreateShipSelectTextUI.
        int itemCount = ShipSelectionMenu.ShipOptions.Length + 1;

        if (IsBackKeyPressed())
        {
            AudioManager.Instance.PlayCancelSe();
            mainMenuMode = MainMenuMode.Main;
            isDebugStageSelectFlow = false;
            isEndlessStartFlow = false;
            UpdateMainMenuText();
            return;
        }

        if (IsUpKeyPressed())
        {
            selectedShipIndex = (selectedShipIndex + itemCount - 1) % itemCount;
            AudioManager.Instance.PlayCursorMoveSe();
            UpdateMainMenuText();
        }
        else if (IsDownKeyPressed())
        {
            selectedShipIndex = (selectedShipIndex + 1) % itemCount;
            AudioManager.Instance.PlayCursorMoveSe();
            UpdateMainMenuText();
        }

        if (!IsEnterKeyPressed())
        {
            return;
        }

        // Confirming on the BACK row returns to the main list and clears both flow flags.
        if (selectedShipIndex >= ShipSelectionMenu.ShipOptions.Length)
        {
            AudioManager.Instance.PlayCancelSe();
            mainMenuMode = MainMenuMode.Main;
            isDebugStageSelectFlow = false;
            isEndlessStartFlow = false;
            UpdateMainMenuText();
            return;
        }

        AudioManager.Instance.PlayConfirmSe();
        // Setting the static ship here lets it survive the reload into the run.
        selectedShip = ShipSelectionMenu.ShipOptions[selectedShipIndex];
        if (isEndlessStartFlow)
        {
            HideMainMenu();
            StartNewGameFromMainMenu(StageId.Endless, selectedShip);
            return;
        }

        // The debug flow goes on to stage select only while debug features are on; otherwise it
        // starts a normal run.
        if (isDebugStageSelectFlow && IsDebugFeaturesActive)
        {
            mainMenuMode = MainMenuMode.DebugStageSelect;
            selectedDebugStageIndex = 0;
            UpdateMainMenuText();
            return;
        }

        HideMainMenu();
        // A normal start uses the test stage in demo builds and Stage1 in the full build.
        StartNewGameFromMainMenu(BuildVariant.IsDemo ? StageId.TestStage : StageId.Stage1, selectedShip);
    }

    private void UpdateDebugStageSelectInput()
    {
        if (!IsDebugFeaturesActive)
        {
            mainMenuMode = MainMenuMode.Main;
            isDebugStageSelectFlow = false;
            UpdateMainMenuText();
            return;
        }

        // The list has one row per stage plus a final BACK row. With debug off there are zero
        // stages, so only BACK exists.
        int stageOptionCount = GetDebugStageOptionCount();
        int itemCount = stageOptionCount + 1;

        if (IsBackKeyPressed())
        {
            AudioManager.Instance.PlayCancelSe();
            mainMenuMode = MainMenuMode.ShipSelect;
            UpdateMainMenuText();
            return;
        }

        if (IsUpKeyPressed())
        {
            selectedDebugStageIndex = (selectedDebugStageIndex + itemCount - 1) % itemCount;
            AudioManager.Instance.PlayCursorMoveSe();
            UpdateMainMenuText();
        }
        else if (IsDownKeyPressed())
        {
            selectedDebugStageIndex = (selectedDebugStageIndex + 1) % itemCount;
            AudioManager.Instance.PlayCursorMoveSe();
            UpdateMainMenuText();
        }

        if (!IsEnterKeyPressed())
        {
            return;
        }

        if (selectedDebugStageIndex >= stageOptionCount)
        {
            AudioManager.Instance.PlayCancelSe();
            mainMenuMode = MainMenuMode.ShipSelect;
            UpdateMainMenuText();
            return;
        }

        AudioManager.Instance.PlayConfirmSe();
        // The stage and its start wave come from the two parallel arrays at the same index, and
        // full boost is requested for this start.
        StageId stageId = GetDebugStageOption(selectedDebugStageIndex);
        int debugStartWave = GetDebugStageStartWave(selectedDebugStageIndex);
        HideMainMenu();
        StartNewGameFromMainMenu(stageId, selectedShip, true, debugStartWave);
    }

    private string CreateDebugStageSelectText()
    {
        string bodyText =
            "<size=48>DEBUG STAGE SELECT</size>\n" +
            "<size=24>SHIP: " + ShipData.Get(selectedShip).DisplayName + "</size>\n\n";

        int stageOptionCount = GetDebugStageOptionCount();
        for (int i = 0; i < stageOptionCount; i++)
        {
            string cursor = i == selectedDebugStageIndex ? "> " : "  ";
            bodyText += cursor + GetStageSelectLabel(GetDebugStageOption(i), GetDebugStageStartWave(i)) + "\n";
        }

        string backCursor = selectedDebugStageIndex == stageOptionCount ? "> " : "  ";
        bodyText += "\n" + backCursor + "BACK\n";

        bodyText += "\n<size=20>UP / DOWN : SELECT    ENTER : START    ESC : BACK</size>";
        return bodyText;
    }

    private int GetDebugStageOptionCount()
    {
        return IsDebugFeaturesActive ? debugStageOptions.Length : 0;
    }

    private StageId GetDebugStageOption(int index)
    {
        return debugStageOptions[index];
    }

    private int GetDebugStageStartWave(int index)
    {
        return debugStageStartWaves[index];
    }

    private string GetStageSelectLabel(StageId stageId, int debugStartWave)
    {
        // Only start wave 6 adds the Boss Test suffix; any other wave shows the plain stage name.
        string suffix = debugStartWave == 6 ? " Boss Test" : "";

        switch (stageId)
        {
            case StageId.TestStage: return "TestStage" + suffix;
            case StageId.Stage2: return "Stage2" + suffix;
            case StageId.Stage3: return "Stage3" + suffix;
            case StageId.Stage4: return "Stage4" + suffix;
            case StageId.Stage5: return "Stage5" + suffix;
            default: return "Stage1" + suffix;
        }
    }

    private void SetGameplayUIVisible(bool visible)
    {
        if (gameplayUiRoot != null)
        {
            gameplayUiRoot.SetActive(visible);
        }

        // The decoration is refreshed because its visibility depends on the current state as well
        // as its parent root.
        UpdateRightDecoration();
    }

    private void SetDefenseWallVisible(bool visible)
    {
        if (defenseWall != null)
        {
            defenseWall.gameObject.SetActive(visible);
        }
    }

    private void ClearGameplayWorldObjectsForMenu()
    {
        // Every tracked gameplay object type is destroyed, so no enemy, projectile, boss part or
        // effect survives onto the menu or demo-complete screen.
        DestroyObjectsOfTypeForMenu<Enemy>();
        DestroyObjectsOfTypeForMenu<Bullet>();
        DestroyObjectsOfTypeForMenu<Boss>();
        DestroyObjectsOfTypeForMenu<BossProjectile>();
        DestroyObjectsOfTypeForMenu<BossMissile>();
        DestroyObjectsOfTypeForMenu<BossLaneBlocker>();
        DestroyObjectsOfTypeForMenu<ExplosionEffect>();
    }

    private void DestroyObjectsOfTypeForMenu<T>() where T : UnityEngine.Object
    {
        // Only active objects are found. For components the whole GameObject is destroyed, not
        // just the component.
        T[] items = FindObjectsByType<T>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
        foreach (T item in items)
        {
            UnityEngine.Object target = item;
            if (target != null)
            {
                Component component = target as Component;
                Destroy(component != null ? component.gameObject : target);
            }
        }
    }

    private void SetPlayerVisualVisible(bool visible)
    {
        PlayerController player = FindFirstObjectByType<PlayerController>();
        if (player == null)
        {
            return;
        }

        // Includes inactive children, so every sprite renderer on the player is switched together.
        SpriteRenderer[] renderers = player.GetComponentsInChildren<SpriteRenderer>(true);
        for (int i = 0; i < renderers.Length; i++)
        {
            renderers[i].enabled = visible;
        }
    }

    private void QuitGame()
    {
        Debug.Log("Quit Game");
        Application.Quit();
    }

    private void UpdateComboTimer()
    {
        // The combo drains only while it is running, the run is alive and the timer is not paused
        // for a boss.
        if (isGameOver || isComboTimerPaused || currentCombo == 0)
        {
            return;
        }

        comboTimer -= Time.deltaTime;

        if (comboTimer <= 0f)
        {
            ResetCombo();
        }
    }

    private void UpdateComboBreakMessage()
    {
        if (comboBreakTimer <= 0f || isGameOver)
        {
            return;
        }

        comboBreakTimer -= Time.deltaTime;

        // The message is hidden only if it still reads COMBO BREAK, so a newer message such as
        // GAME OVER or a phase banner stays.
        if (comboBreakTimer <= 0f && centerMessageText != null && centerMessageText.text == "COMBO BREAK")
        {
            HideCenterMessage();
        }
    }

    private void UpdateBossPhaseCenterMessage()
    {
        if (bossPhaseCenterTimer <= 0f || centerMessageText == null)
        {
            return;
        }

        bossPhaseCenterTimer -= Time.deltaTime;

        // Hides the center text only while it still shows a PHASE message, so a COMBO BREAK that
        // replaced it keeps its own timer.
        if (bossPhaseCenterTimer <= 0f && centerMessageText.text.StartsWith("PHASE"))
        {
            HideCenterMessage();
        }
    }

    public void UpdateBoostTimer()
    {
        if (isGameOver || !isBoostActive)
        {
            return;
        }

        // Counts down with scaled time, so a pause also pauses the boost. When it runs out, the
        // gauge is emptied and the ready sound re-armed.
        boostTimer -= Time.deltaTime;
        if (boostTimer <= 0f)
        {
            isBoostActive = false;
            boostTimer = 0f;
            boostGauge = 0;
            hasPlayedBoostReadySe = false;
            SetPlayerBoostActive(false);
            UpdateBoostUI();
        }
    }

    private void SetPlayerBoostActive(bool active)
    {
        // Looks up the player each time, so it does nothing when no player exists.
        PlayerController player = FindFirstObjectByType<PlayerController>();
        if (player != null)
        {
            player.SetBoostActive(active);
        }
    }

    // Result画面からはタイトルへ戻る。最終ステージをクリアした場合はエンディングへ進む。
    public void RestartGame()
    {
        if (isRestarting)
        {
            return;
        }

        isRestarting = true;
        Time.timeScale = 1f;
        // Only a Stage5 clear result goes to the ending scene. Every other exit, game over
        // included, reloads GameScene at the title.
        if (isResult && !isGameOverResult && CurrentStage == StageId.Stage5)
        {
            SceneManager.LoadScene(EndingSceneName);
            return;
        }

        PrepareMainMenu();
        SceneManager.LoadScene(GameSceneName);
    }

    private bool IsEnterKeyPressed()
    {
        // Keyboard.current is null when no keyboard is connected, which these helpers treat as not
        // pressed. wasPressedThisFrame is true only on the frame the key goes down, so holding a
        // key does not repeat.
        return Keyboard.current != null && (Keyboard.current.enterKey.wasPressedThisFrame || Keyboard.current.numpadEnterKey.wasPressedThisFrame);
    }

    private bool IsSpaceKeyPressed()
    {
        return Keyboard.current != null && Keyboard.current.spaceKey.wasPressedThisFrame;
    }

    private bool IsUpKeyPressed()
    {
        return Keyboard.current != null && Keyboard.current.upArrowKey.wasPressedThisFrame;
    }

    private bool IsDownKeyPressed()
    {
        return Keyboard.current != null && Keyboard.current.downArrowKey.wasPressedThisFrame;
    }
    private bool IsLeftKeyPressed()
    {
        return Keyboard.current != null && Keyboard.current.leftArrowKey.wasPressedThisFrame;
    }

    private bool IsRightKeyPressed()
    {
        return Keyboard.current != null && Keyboard.current.rightArrowKey.wasPressedThisFrame;
    }

    private bool IsBackKeyPressed()
    {
        // Escape and Backspace both count as back in menus; pause uses IsEscapeKeyPressed so that
        // Backspace cannot open it.
        return Keyboard.current != null && (Keyboard.current.escapeKey.wasPressedThisFrame || Keyboard.current.backspaceKey.wasPressedThisFrame);
    }

    private bool IsEscapeKeyPressed()
    {
        return Keyboard.current != null && Keyboard.current.escapeKey.wasPressedThisFrame;
    }

    private bool IsBackspaceKeyPressed()
    {
        return Keyboard.current != null && Keyboard.current.backspaceKey.wasPressedThisFrame;
    }

    private bool IsDeleteKeyPressed()
    {
        return Keyboard.current != null && Keyboard.current.deleteKey.wasPressedThisFrame;
    }

    private bool IsFunctionKeyPressed(int number)
    {
        return false;
    }
}
