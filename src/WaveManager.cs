/*
 * Runs the enemy waves for the game scene: it adds itself and a GameManager after that scene
 * loads, picks the stage from static request fields, builds that stage's wave data and then drives
 * everything from Update. In stage mode the flags move in a fixed order: wave, clear pause, next
 * wave or boss warning, an extra final-boss message on Stage5, boss, then a stage-clear screen
 * that waits for Enter. Endless mode runs its own loop of numbered waves, boss waves and a
 * cooldown wave after each boss. Each wave's enemies are spawned by a coroutine in up to three
 * timed groups. The boss reports its death through OnBossDefeated. GameManager holds the shared
 * game state, center messages and combo timer.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using UnityEngine.Events;

public class WaveManager : MonoBehaviour
{
    /// <summary>
    /// Used both to pick which loaded scene gets managers and to reload the scene when the next
    /// stage starts.
    /// </summary>
    private const string GameSceneName = "GameScene";
    /// <summary>
    /// In stage mode the next wave starts after this many seconds even if enemies remain, but never
    /// past the final wave.
    /// </summary>
    private const float NormalWaveInterval = 15f;
    private const float WaveClearDisplayTime = 1f;
    private const float WarningDisplayTime = 1f;
    private const float StageClearDisplayTime = 1f;
    private const float StageStartDisplayTime = 1f;
    private const float FinalBossDisplayTime = 1f;
    /// <summary>
    /// The topmost enemy of each spawn group is raised to this Y, in the same units as
    /// EnemySpawnData.ViewportY, so groups enter from above.
    /// </summary>
    private const float DefaultFormationSpawnTopViewportY = 1.18f;
    /// <summary>
    /// Static, so it survives the scene reload and is read by the next WaveManager's Start.
    /// </summary>
    private static bool hasRequestedStage = false;

    /// <summary>
    /// Start overwrites this with the clamped requestedDebugStartWave, so the inspector value is
    /// not what decides the first wave.
    /// </summary>
    [SerializeField] private int debugStartWave = 1;
    [SerializeField] private bool enableDebugFeatures = true;
    [SerializeField] private float waveUITextSize = 22f;
    [SerializeField] private Vector2 waveUIPosition = new Vector2(-16f, -42f);
    [SerializeField] private Vector2 waveUISize = new Vector2(240f, 190f);
    [SerializeField] private float formationSpawnTopViewportY = DefaultFormationSpawnTopViewportY;
    /// <summary>
    /// The spawn coroutine orders the two bounds itself, so a min larger than max still gives a
    /// valid range.
    /// </summary>
    [SerializeField] private float waveGroupIntervalMin = 0.8f;
    [SerializeField] private float waveGroupIntervalMax = 1.2f;

    public static bool HasRequestedStage => hasRequestedStage;

    private Camera mainCamera;
    private StageData currentStageData;
    private TextMeshProUGUI waveText;
    private int currentWave;
    private float waveTimer;
    private float clearTimer;
    private float warningTimer;
    private float stageClearTimer;
    private float stageStartMessageTimer;
    private float finalBossTimer;
    /// <summary>
    /// Update checks these flags in priority order: stage clear, boss warning, final boss message,
    /// clear pause, then normal play.
    /// </summary>
    private bool isWaitingForClear;
    private bool isWaitingForBossWarning;
    private bool isWaitingForFinalBossMessage;
    private bool isBossActive;
    private bool isStageClear;
    private bool isWaitingForResult;
    private bool isMainMenuWaiting;
    private bool isSpawningWaveGroups;
    /// <summary>
    /// Kept so that starting a new wave can stop the previous wave's group spawning.
    /// </summary>
    private Coroutine waveSpawnCoroutine;
    private bool isEndlessMode;
    private bool isEndlessCooldownWave;
    private bool shouldStartEndlessCooldown;
    private int endlessWaveNumber;
    /// <summary>
    /// -1 means no formation has been used yet. After each endless wave it holds the id of the
    /// formation just spawned and is fed back into the next CreateWave call.
    /// </summary>
    private int previousEndlessFormationId = -1;
    /// <summary>
    /// Starts as TestStage, which never enters the boss bag, so the first endless boss has no
    /// repeat restriction.
    /// </summary>
    private StageId lastEndlessBossStageId = StageId.TestStage;
    private StageId endlessBossStageId = StageId.Stage1;
    /// <summary>
    /// A bag of boss stages: each pick removes one, and it is refilled with Stage1 to Stage5 once
    /// empty.
    /// </summary>
    private readonly System.Collections.Generic.List<StageId> remainingEndlessBosses = new System.Collections.Generic.List<StageId>();
    private static int requestedDebugStartWave = 1;
    private static StageId requestedStage = StageId.Stage1;

    /// <summary>
    /// Runs before any scene loads each play session, so static requests and the event subscription
    /// from an earlier session don't carry over when statics are not reloaded.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    private static void ResetStatics()
    {
        requestedDebugStartWave = 1;
        requestedStage = StageId.Stage1;
        hasRequestedStage = false;
        SceneManager.sceneLoaded -= CreateWaveManagerAfterSceneLoad;
    }

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void RegisterSceneLoadedEvent()
    {
        // Removing first keeps the handler from being subscribed twice.
        SceneManager.sceneLoaded -= CreateWaveManagerAfterSceneLoad;
        SceneManager.sceneLoaded += CreateWaveManagerAfterSceneLoad;
    }

    /// <summary>
    /// Only for GameScene: adds a GameManager if none exists, then a WaveManager unless one is
    /// already in the scene.
    /// </summary>
    private static void CreateWaveManagerAfterSceneLoad(Scene scene, LoadSceneMode mode)
    {
        if (scene.name != GameSceneName)
        {
            return;
        }

        if (FindFirstObjectByType<GameManager>() == null)
        {
            GameObject gameManagerObject = new GameObject("GameManager");
            gameManagerObject.AddComponent<GameManager>();
        }

        if (FindFirstObjectByType<WaveManager>() != null)
        {
            return;
        }

        GameObject waveManagerObject = new GameObject("WaveManager");
        waveManagerObject.AddComponent<WaveManager>();
    }

    public static void RequestStageStart(StageId stageId)
    {
        RequestStageStart(stageId, 1);
    }

    /// <summary>
    /// The wave is clamped to 1..6; 6 makes Start skip straight to the boss warning. Example: a
    /// request of 9 is stored as 6.
    /// </summary>
    public static void RequestStageStart(StageId stageId, int debugStartWave)
    {
        requestedStage = stageId;
        hasRequestedStage = true;
        requestedDebugStartWave = Mathf.Clamp(debugStartWave, 1, 6);
    }

    /// <summary>
    /// Order matters: GameManager must exist and a camera must be found before any stage or UI
    /// setup, since spawning needs the camera.
    /// </summary>
    private void Start()
    {
        if (GameManager.Instance == null)
        {
            GameObject gameManagerObject = new GameObject("GameManager");
            gameManagerObject.AddComponent<GameManager>();
        }

        mainCamera = Camera.main;

        if (mainCamera == null)
        {
            Debug.LogError("WaveManager: MainCamera タグの付いた Camera が必要です。");
            enabled = false;
            return;
        }

        // On the main menu the manager stays idle; isMainMenuWaiting also blocks Update for the
        // rest of this scene.
        if (GameManager.Instance != null && GameManager.Instance.IsMainMenu)
        {
            isMainMenuWaiting = true;
            return;
        }

        StageId selectedStage = GameManager.Instance != null
            ? GameManager.Instance.CurrentStage
            : requestedStage;

        // A static request overrides GameManager's stage. hasRequestedStage is not cleared here,
        // so once set every later load uses requestedStage.
        if (hasRequestedStage)
        {
            selectedStage = requestedStage;
        }

        if (GameManager.Instance != null)
        {
            GameManager.Instance.CurrentStage = selectedStage;
        }

        currentStageData = StageDataFactory.Create(selectedStage);
        AudioManager.Instance.PlayStageBgm(selectedStage);
        debugStartWave = Mathf.Clamp(requestedDebugStartWave, 1, 6);
        CreateWaveUI();

        isEndlessMode = selectedStage == StageId.Endless;

        if (isEndlessMode)
        {
            endlessWaveNumber = 0;
            previousEndlessFormationId = -1;
            lastEndlessBossStageId = StageId.TestStage;
            remainingEndlessBosses.Clear();
            shouldStartEndlessCooldown = false;
            isEndlessCooldownWave = false;
            // StartEndlessWave shows its own wave message; the stage name shown right after
            // replaces it and reuses the same one-second timer.
            StartEndlessWave(1, false);
            ShowStageStartMessage();
            return;
        }

        // Wave 6 is passed through as the boss; any other request is clamped to 1..FinalWave.
        // Example: with FinalWave 5, a request of 4 starts wave 4 and 6 goes straight to the
        // warning with no stage start message.
        int startWave = GetPlayableWave(debugStartWave);

        if (startWave == 6)
        {
            currentWave = 6;
            UpdateWaveUI();
            StartBossWarning();
        }
        else
        {
            StartWave(startWave);
            // Must follow StartWave, because StartWave hides the center message and zeroes the
            // message timer.
            ShowStageStartMessage();
        }
    }

    private void Update()
    {
        HandleDebugShortcuts();

        // These checks stop all wave progress, timers included, while GameManager is in a menu,
        // game over, result or demo-complete state.
        if (isMainMenuWaiting || (GameManager.Instance != null && GameManager.Instance.IsMainMenu))
        {
            return;
        }

        if (GameManager.Instance != null && GameManager.Instance.IsGameOver)
        {
            return;
        }

        if (GameManager.Instance != null && GameManager.Instance.IsResult)
        {
            return;
        }

        if (GameManager.Instance != null && GameManager.Instance.IsDemoComplete)
        {
            return;
        }

        UpdateStageStartMessage();

        if (isEndlessMode)
        {
            UpdateEndlessMode();
            return;
        }

        // While the stage is cleared, only Enter does anything: it applies the clear result to the
        // score, then shows the final result or loads the next stage.
        if (isStageClear)
        {
            if (IsEnterKeyPressed())
            {
                if (GameManager.Instance != null)
                {
                    GameManager.Instance.ApplyStageClearResultToScore();
                }

                if (ShouldShowResultAfterStageClear())
                {
                    if (GameManager.Instance != null)
                    {
                        GameManager.Instance.ShowResult();
                    }
                }
                else
                {
                    StartNextStageAfterClear();
                }
            }

            return;
        }

        if (isWaitingForBossWarning)
        {
            warningTimer -= Time.deltaTime;

            if (warningTimer <= 0f)
            {
                // Only Stage5 inserts the FINAL BOSS message between the warning and the boss.
                if (currentStageData != null && currentStageData.StageId == StageId.Stage5)
                {
                    StartFinalBossMessage();
                }
                else
                {
                    SpawnBoss();
                }
            }

            return;
        }

        if (isWaitingForFinalBossMessage)
        {
            finalBossTimer -= Time.deltaTime;

            if (finalBossTimer <= 0f)
            {
                SpawnBoss();
            }

            return;
        }

        if (isWaitingForClear)
        {
            clearTimer -= Time.deltaTime;

            if (clearTimer <= 0f)
            {
                // After the clear pause the final wave leads to the boss warning; any earlier wave
                // leads to the next wave.
                if (currentWave >= GetFinalWave())
                {
                    StartBossWarning();
                }
                else
                {
                    StartWave(currentWave + 1);
                }
            }

            return;
        }

        // Example: 15 s into wave 2 of 5 with enemies still alive, wave 3 starts and the old
        // enemies stay. On the final wave this no longer fires, so it must be cleared.
        waveTimer += Time.deltaTime;

        if (waveTimer >= NormalWaveInterval && currentWave < GetFinalWave())
        {
            StartWave(currentWave + 1);
            return;
        }

        // isSpawningWaveGroups keeps the gap between spawn groups from counting as a clear;
        // currentWave > 0 keeps the boss-only start from counting.
        if (!isBossActive && !isSpawningWaveGroups && currentWave > 0 && CountAliveEnemies() == 0)
        {
            HandleWaveCleared();
        }
    }

    /// <summary>
    /// Unlike stage mode there is no timed wave advance, and the warning leads straight to the
    /// boss.
    /// </summary>
    private void UpdateEndlessMode()
    {
        if (isWaitingForBossWarning)
        {
            warningTimer -= Time.deltaTime;
            if (warningTimer <= 0f)
            {
                SpawnBoss();
            }
            return;
        }

        if (isWaitingForClear)
        {
            clearTimer -= Time.deltaTime;
            if (clearTimer <= 0f)
            {
                // After a boss kill the same wave number is replayed as a cooldown wave before
                // counting up. Example: boss at wave N, then cooldown N, then wave N+1.
                if (shouldStartEndlessCooldown)
                {
                    shouldStartEndlessCooldown = false;
                    StartEndlessWave(endlessWaveNumber, true);
                }
                else
                {
                    StartEndlessWave(endlessWaveNumber + 1, false);
                }
            }
            return;
        }

        if (!isBossActive && !isSpawningWaveGroups && currentWave > 0 && CountAliveEnemies() == 0)
        {
            HandleEndlessWaveCleared();
        }
    }

    private void StartEndlessWave(int waveNumber, bool isCooldown)
    {
        isWaitingForClear = false;
        isWaitingForBossWarning = false;
        isWaitingForFinalBossMessage = false;
        isBossActive = false;
        isStageClear = false;
        clearTimer = 0f;
        warningTimer = 0f;
        waveTimer = 0f;
        // Numbers below 1 are raised to 1; the number reached is reported to GameManager before
        // any spawning.
        endlessWaveNumber = Mathf.Max(1, waveNumber);
        currentWave = endlessWaveNumber;
        isEndlessCooldownWave = isCooldown;

        if (GameManager.Instance != null)
        {
            GameManager.Instance.SetEndlessReachedWave(endlessWaveNumber);
            GameManager.Instance.SetComboTimerPaused(false);
            GameManager.Instance.HideCenterMessage();
        }

        UpdateWaveUI();

        // Cooldown waves never become boss waves, even on a boss number.
        if (!isCooldown && EndlessModeData.IsBossWave(endlessWaveNumber))
        {
            endlessBossStageId = PickEndlessBossStage();
            StartBossWarning();
            // Called again because the first UpdateWaveUI ran before the warning flag was set and
            // showed a plain wave label.
            UpdateWaveUI();
            return;
        }

        EndlessWaveInfo waveInfo = EndlessModeData.CreateWave(endlessWaveNumber, isCooldown, previousEndlessFormationId);
        previousEndlessFormationId = EndlessModeData.GetFormationIdByName(waveInfo.FormationName);
        AudioManager.Instance.PlayWaveStartSe();
        SpawnWaveData(waveInfo.WaveData);

        if (GameManager.Instance != null)
        {
            string messageText = isCooldown ? "COOLTIME" : string.Format("ENDLESS\nWAVE {0}", endlessWaveNumber);
            GameManager.Instance.ShowCenterMessage(messageText);
            // Reuses the stage start timer, so UpdateStageStartMessage hides this message after
            // one second.
            stageStartMessageTimer = StageStartDisplayTime;
        }
    }

    private void HandleEndlessWaveCleared()
    {
        isWaitingForClear = true;
        clearTimer = WaveClearDisplayTime;

        if (GameManager.Instance != null)
        {
            GameManager.Instance.SetComboTimerPaused(true);
            GameManager.Instance.ShowCenterMessage(isEndlessCooldownWave ? "COOLTIME CLEAR" : "WAVE CLEAR");
        }

        // Resetting here means the next message and label come from whatever StartEndlessWave sets
        // next.
        isEndlessCooldownWave = false;
    }

    /// <summary>
    /// Picks picked stages are removed from the bag, so within one bag none repeats. A repeat of
    /// the last boss is only possible right after a refill, when the bag holds five.
    /// </summary>
    private StageId PickEndlessBossStage()
    {
        if (remainingEndlessBosses.Count == 0)
        {
            remainingEndlessBosses.Add(StageId.Stage1);
            remainingEndlessBosses.Add(StageId.Stage2);
            remainingEndlessBosses.Add(StageId.Stage3);
            remainingEndlessBosses.Add(StageId.Stage4);
            remainingEndlessBosses.Add(StageId.Stage5);
        }

        int selectedIndex = UnityEngine.Random.Range(0, remainingEndlessBosses.Count);
        StageId selected = remainingEndlessBosses[selectedIndex];

        if (selected == lastEndlessBossStageId && remainingEndlessBosses.Count > 1)
        {
            // 余っている中から同じボスを避けて再抽選する。5体目は前回ボスなので許容する。
            selectedIndex = (selectedIndex + UnityEngine.Random.Range(1, remainingEndlessBosses.Count)) % remainingEndlessBosses.Count;
            selected = remainingEndlessBosses[selectedIndex];
        }

        remainingEndlessBosses.RemoveAt(selectedIndex);
        lastEndlessBossStageId = selected;
        return selected;
    }


    /// <summary>
    /// Resets every timer and wait flag so a wave can start from any state, including from the
    /// stage start or a clear pause.
    /// </summary>
    private void StartWave(int waveNumber)
    {
        isWaitingForClear = false;
        isWaitingForBossWarning = false;
        isWaitingForFinalBossMessage = false;
        isBossActive = false;
        isWaitingForResult = false;
        clearTimer = 0f;
        warningTimer = 0f;
        stageClearTimer = 0f;
        stageStartMessageTimer = 0f;
        finalBossTimer = 0f;
        waveTimer = 0f;
        currentWave = waveNumber;
        if (GameManager.Instance != null)
        {
            GameManager.Instance.SetComboTimerPaused(false);
            GameManager.Instance.HideCenterMessage();
        }
        UpdateWaveUI();
        AudioManager.Instance.PlayWaveStartSe();
        SpawnWave(currentWave);
    }

    private void ShowStageStartMessage()
    {
        // TestStage shows no stage name and plays no start sound.
        if (GameManager.Instance != null && GameManager.Instance.CurrentStage != StageId.TestStage)
        {
            GameManager.Instance.ShowCenterMessage(GameManager.Instance.GetCurrentStageName());
            AudioManager.Instance.PlayStageStartSe();
            stageStartMessageTimer = StageStartDisplayTime;
        }
    }

    private void UpdateStageStartMessage()
    {
        if (stageStartMessageTimer <= 0f)
        {
            return;
        }

        // The message is hidden only on the frame the timer crosses zero; after that the method
        // returns early.
        stageStartMessageTimer -= Time.deltaTime;

        if (stageStartMessageTimer <= 0f && GameManager.Instance != null)
        {
            GameManager.Instance.HideCenterMessage();
        }
    }

    private void SpawnWave(int waveNumber)
    {
        if (currentStageData == null || currentStageData.Waves == null)
        {
            return;
        }

        // Wave numbers are 1-based. A number outside the array spawns nothing, so the wave counts
        // as cleared once no enemies remain.
        int index = waveNumber - 1;

        if (index < 0 || index >= currentStageData.Waves.Length)
        {
            return;
        }

        WaveData waveData = currentStageData.Waves[index];
        SpawnWaveData(waveData);
    }

    private void SpawnWaveData(WaveData waveData)
    {
        if (waveData == null || waveData.Enemies == null)
        {
            return;
        }

        if (waveSpawnCoroutine != null)
        {
            // A wave started early by the 15 s timer would otherwise leave the old coroutine
            // spawning its remaining groups.
            StopCoroutine(waveSpawnCoroutine);
        }

        waveSpawnCoroutine = StartCoroutine(SpawnWaveDataInGroups(waveData));
    }

    /// <summary>
    /// Splits the enemy array into consecutive groups with a random delay between them but none
    /// after the last. Example: 10 enemies give 3 groups of ceil(10/3)=4, spawned as 4, 4 and 2; 7
    /// enemies give 2 groups of 4 and 3.
    /// </summary>
    private System.Collections.IEnumerator SpawnWaveDataInGroups(WaveData waveData)
    {
        isSpawningWaveGroups = true;

        int totalEnemyCount = waveData.Enemies.Length;
        int groupCount = GetWaveSpawnGroupCount(totalEnemyCount);
        int groupSize = Mathf.CeilToInt(totalEnemyCount / (float)groupCount);

        for (int groupIndex = 0; groupIndex < groupCount; groupIndex++)
        {
            if (ShouldStopWaveGroupSpawning())
            {
                break;
            }

            int startIndex = groupIndex * groupSize;
            int endIndex = Mathf.Min(startIndex + groupSize, totalEnemyCount);

            // Covers an empty enemy array, where groupSize is 0, and groups past the end when
            // rounding up uses fewer groups.
            if (startIndex >= endIndex)
            {
                break;
            }

            SpawnWaveGroup(waveData.Enemies, startIndex, endIndex);

            if (groupIndex < groupCount - 1)
            {
                float minInterval = Mathf.Min(waveGroupIntervalMin, waveGroupIntervalMax);
                float maxInterval = Mathf.Max(waveGroupIntervalMin, waveGroupIntervalMax);
                float interval = UnityEngine.Random.Range(minInterval, maxInterval);
                yield return new WaitForSeconds(interval);
            }
        }

        // Only reached when the loop ends; a stopped coroutine leaves the flag for the next
        // coroutine to set again.
        isSpawningWaveGroups = false;
        waveSpawnCoroutine = null;
    }

    private bool ShouldStopWaveGroupSpawning()
    {
        // Spawning halts at the next group once the game is over or in result or menu state.
        return GameManager.Instance != null
            && (GameManager.Instance.IsGameOver || GameManager.Instance.IsResult || GameManager.Instance.IsMainMenu);
    }

    /// <summary>
    /// Fewer than 7 enemies spawn at once; 7 to 9 in two groups; 10 or more in three.
    /// </summary>
    private int GetWaveSpawnGroupCount(int enemyCount)
    {
        if (enemyCount >= 10)
        {
            return 3;
        }

        if (enemyCount >= 7)
        {
            return 2;
        }

        return 1;
    }

    private void SpawnWaveGroup(EnemySpawnData[] enemies, int startIndex, int endIndex)
    {
        // One offset per group, so the group keeps its relative shape while being moved up.
        float spawnYOffset = CalculateFormationSpawnYOffset(enemies, startIndex, endIndex);

        for (int i = startIndex; i < endIndex; i++)
        {
            EnemySpawnData spawnData = enemies[i];
            Enemy.Create(mainCamera, GetLaneX(spawnData.LaneNumber), spawnData.ViewportY + spawnYOffset, spawnData.EnemyType);
        }
    }

    private float CalculateFormationSpawnYOffset(WaveData waveData)
    {
        if (waveData == null || waveData.Enemies == null || waveData.Enemies.Length == 0)
        {
            return 0f;
        }

        return CalculateFormationSpawnYOffset(waveData.Enemies, 0, waveData.Enemies.Length);
    }

    /// <summary>
    /// Offset = max(0, top - highest Y in the range). Example: top 1.18 and highest 0.92 give 0.26,
    /// so rows at 0.92 and 0.72 spawn at 1.18 and 0.98. A group already above the top gets 0.
    /// </summary>
    private float CalculateFormationSpawnYOffset(EnemySpawnData[] enemies, int startIndex, int endIndex)
    {
        if (enemies == null || startIndex >= endIndex)
        {
            return 0f;
        }

        float highestConfiguredY = enemies[startIndex].ViewportY;

        for (int i = startIndex; i < endIndex; i++)
        {
            highestConfiguredY = Mathf.Max(highestConfiguredY, enemies[i].ViewportY);
        }

        return Mathf.Max(0f, formationSpawnTopViewportY - highestConfiguredY);
    }

    private void SpawnWave1()
    {
        float[] lanes =
        {
            LaneX(0),
            LaneX(1),
            LaneX(2),
            LaneX(3),
            LaneX(4)
        };

        foreach (float laneX in lanes)
        {
            Enemy.Create(mainCamera, laneX, 0.92f, EnemyType.Basic);
        }
    }

    private void SpawnWave2()
    {
        Enemy.Create(mainCamera, LaneX(0), 0.92f, EnemyType.Fast);
        Enemy.Create(mainCamera, LaneX(4), 0.92f, EnemyType.Fast);

        Enemy.Create(mainCamera, LaneX(1), 0.82f, EnemyType.Fast);
        Enemy.Create(mainCamera, LaneX(3), 0.82f, EnemyType.Fast);

        Enemy.Create(mainCamera, LaneX(0), 0.72f, EnemyType.Fast);
        Enemy.Create(mainCamera, LaneX(4), 0.72f, EnemyType.Fast);
    }

    private void SpawnWave3()
    {
        Enemy.Create(mainCamera, LaneX(0), 0.92f, EnemyType.Basic);
        Enemy.Create(mainCamera, LaneX(1), 0.92f, EnemyType.Tank);
        Enemy.Create(mainCamera, LaneX(2), 0.92f, EnemyType.Basic);
        Enemy.Create(mainCamera, LaneX(3), 0.92f, EnemyType.Tank);
        Enemy.Create(mainCamera, LaneX(4), 0.92f, EnemyType.Basic);
        Enemy.Create(mainCamera, LaneX(2), 0.78f, EnemyType.Tank);
    }

    private void SpawnWave4()
    {
        Enemy.Create(mainCamera, LaneX(0), 0.92f, EnemyType.Basic);
        Enemy.Create(mainCamera, LaneX(4), 0.92f, EnemyType.Basic);

        Enemy.Create(mainCamera, Enemy.SpecialLaneX(7), 0.84f, EnemyType.Split);
        Enemy.Create(mainCamera, Enemy.SpecialLaneX(8), 0.84f, EnemyType.Split);

        Enemy.Create(mainCamera, LaneX(0), 0.76f, EnemyType.Basic);
        Enemy.Create(mainCamera, LaneX(4), 0.76f, EnemyType.Basic);
    }

    private void SpawnWave5()
    {
        Enemy.Create(mainCamera, LaneX(0), 0.92f, EnemyType.Basic);
        Enemy.Create(mainCamera, LaneX(1), 0.92f, EnemyType.Tank);
        Enemy.Create(mainCamera, LaneX(2), 0.92f, EnemyType.Basic);
        Enemy.Create(mainCamera, LaneX(3), 0.92f, EnemyType.Tank);
        Enemy.Create(mainCamera, LaneX(4), 0.92f, EnemyType.Basic);

        Enemy.Create(mainCamera, Enemy.SpecialLaneX(6), 0.82f, EnemyType.Fast);
        Enemy.Create(mainCamera, Enemy.SpecialLaneX(7), 0.82f, EnemyType.Split);
        Enemy.Create(mainCamera, Enemy.SpecialLaneX(8), 0.82f, EnemyType.Split);
        Enemy.Create(mainCamera, Enemy.SpecialLaneX(9), 0.82f, EnemyType.Fast);
    }

    private float LaneX(int laneIndex)
    {
        return LaneUtility.GetNormalLaneX(laneIndex);
    }

    /// <summary>
    /// Lane numbers from 6 up map to the enemy's special lanes; lower numbers map through the
    /// normal lanes.
    /// </summary>
    private float GetLaneX(int laneNumber)
    {
        if (laneNumber >= 6)
        {
            return Enemy.SpecialLaneX(laneNumber);
        }

        return LaneUtility.GetNormalLaneXByNumber(laneNumber);
    }

    private void HandleWaveCleared()
    {
        isWaitingForClear = true;
        clearTimer = WaveClearDisplayTime;

        if (GameManager.Instance != null)
        {
            GameManager.Instance.SetComboTimerPaused(true);
            GameManager.Instance.ShowCenterMessage("WAVE CLEAR");
        }
    }

    /// <summary>
    /// Any Enemy component counts, so a wave is only clear when the scene has none left.
    /// </summary>
    private int CountAliveEnemies()
    {
        Enemy[] enemies = FindObjectsByType<Enemy>(FindObjectsSortMode.None);
        return enemies.Length;
    }

    /// <summary>
    /// Clears the clear-pause flag so Update goes straight to the warning countdown; the combo
    /// timer stays paused until the boss appears.
    /// </summary>
    private void StartBossWarning()
    {
        isWaitingForClear = false;
        isWaitingForBossWarning = true;
        isWaitingForFinalBossMessage = false;
        warningTimer = WarningDisplayTime;

        if (GameManager.Instance != null)
        {
            GameManager.Instance.SetComboTimerPaused(true);
            GameManager.Instance.ShowCenterMessage("WARNING");
            AudioManager.Instance.PlayWarningSe();
        }
    }

    private void StartFinalBossMessage()
    {
        isWaitingForBossWarning = false;
        isWaitingForFinalBossMessage = true;
        finalBossTimer = FinalBossDisplayTime;

        if (GameManager.Instance != null)
        {
            GameManager.Instance.SetComboTimerPaused(true);
            GameManager.Instance.ShowCenterMessage("FINAL BOSS");
        }
    }

    private void SpawnBoss()
    {
        isWaitingForBossWarning = false;
        isWaitingForFinalBossMessage = false;
        isBossActive = true;
        if (GameManager.Instance != null)
        {
            GameManager.Instance.SetComboTimerPaused(false);
            GameManager.Instance.HideCenterMessage();
        }
        // Endless mode uses the stage drawn from the bag; stage mode uses the current stage's own
        // boss.
        StageId bossStageId = isEndlessMode ? endlessBossStageId : GetBossStageIdForCurrentStage();
        Boss.Create(mainCamera, bossStageId);
    }

    private StageId GetBossStageIdForCurrentStage()
    {
        // Without stage data Stage2's boss is used; the demo build maps TestStage to Stage1's
        // boss.
        StageId stageId = currentStageData != null
            ? currentStageData.StageId
            : StageId.Stage2;

        if (BuildVariant.IsDemo && stageId == StageId.TestStage)
        {
            return StageId.Stage1;
        }

        return stageId;
    }

    /// <summary>
    /// Ignored once the stage is already cleared. Endless mode only starts a clear pause that leads
    /// to a cooldown wave; the demo TestStage ends the demo; any other stage marks the clear, with
    /// Stage5 flagged as final, and shows the stage result.
    /// </summary>
    public void OnBossDefeated()
    {
        if (isStageClear)
        {
            return;
        }

        if (isEndlessMode)
        {
            isBossActive = false;
            isWaitingForClear = true;
            shouldStartEndlessCooldown = true;
            clearTimer = WaveClearDisplayTime;

            if (GameManager.Instance != null)
            {
                GameManager.Instance.SetComboTimerPaused(true);
                GameManager.Instance.ShowCenterMessage("BOSS CLEAR");
            }
            return;
        }

        if (BuildVariant.IsDemo && currentStageData != null && currentStageData.StageId == StageId.TestStage)
        {
            isBossActive = false;
            isStageClear = true;
            isWaitingForResult = false;
            stageClearTimer = 0f;

            if (GameManager.Instance != null)
            {
                GameManager.Instance.SetComboTimerPaused(true);
                GameManager.Instance.ShowDemoComplete();
            }
            return;
        }

        isBossActive = false;
        isStageClear = true;
        isWaitingForResult = false;
        stageClearTimer = 0f;

        if (GameManager.Instance != null)
        {
            GameManager.Instance.MarkStageClear(currentStageData != null && currentStageData.StageId == StageId.Stage5);
            GameManager.Instance.SetComboTimerPaused(true);
            GameManager.Instance.CalculateStageClearResult();
            GameManager.Instance.HideCenterMessage();
            GameManager.Instance.ShowStageResult();
        }
    }

    private bool ShouldShowResultAfterStageClear()
    {
        // Stage5, TestStage or missing data end in the result screen; other stages go on to the
        // next stage on Enter.
        return currentStageData == null
            || currentStageData.StageId == StageId.Stage5
            || currentStageData.StageId == StageId.TestStage;
    }

    private void StartNextStageAfterClear()
    {
        if (GameManager.Instance != null)
        {
            GameManager.Instance.PrepareNextStageProgress();
        }

        // The static request is what the new WaveManager's Start reads after the reload; timeScale
        // is reset in case a pause left it at 0.
        RequestStageStart(GetNextStageId(currentStageData.StageId), 1);
        Time.timeScale = 1f;
        SceneManager.LoadScene(GameSceneName);
    }

    private StageId GetNextStageId(StageId clearedStage)
    {
        switch (clearedStage)
        {
            case StageId.Stage1:
                return StageId.Stage2;

            case StageId.Stage2:
                return StageId.Stage3;

            case StageId.Stage3:
                return StageId.Stage4;

            case StageId.Stage4:
                return StageId.Stage5;

            // Any stage without a successor here, such as Stage5 or Endless, maps to Stage1.
            default:
                return StageId.Stage1;
        }
    }

    private int GetPlayableWave(int requestedWave)
    {
        // 6 stands for the boss and is kept as is even when FinalWave is lower.
        if (requestedWave == 6)
        {
            return 6;
        }

        return Mathf.Clamp(requestedWave, 1, GetFinalWave());
    }

    private int GetFinalWave()
    {
        // Without stage data five waves are assumed.
        if (currentStageData == null)
        {
            return 5;
        }

        return currentStageData.FinalWave;
    }

    private void CreateWaveUI()
    {
        // The canvas is a child of this object, so it goes away with it on scene reload; sort
        // order 101 draws it over lower-ordered canvases.
        GameObject canvasObject = new GameObject("WaveUICanvas");
        canvasObject.transform.SetParent(transform);

        Canvas canvas = canvasObject.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.sortingOrder = 101;

        HyakkiUIUtility.ConfigureCanvasScaler(canvasObject.AddComponent<CanvasScaler>());

        canvasObject.AddComponent<GraphicRaycaster>();

        GameObject textObject = new GameObject("WaveText");
        textObject.transform.SetParent(canvasObject.transform, false);
        waveText = textObject.AddComponent<TextMeshProUGUI>();
        HyakkiUIUtility.ApplyFont(waveText);
        waveText.fontSize = waveUITextSize;
        waveText.color = Color.white;
        waveText.alignment = TextAlignmentOptions.TopRight;
        waveText.textWrappingMode = TextWrappingModes.NoWrap;
        waveText.overflowMode = TextOverflowModes.Overflow;
        waveText.lineSpacing = 12f;

        RectTransform rect = waveText.rectTransform;
        rect.anchorMin = new Vector2(0.5f, 1f);
        rect.anchorMax = new Vector2(0.5f, 1f);
        // Anchored at the top centre with a top-right pivot, so the position sets where the text's
        // right edge sits from the screen centre.
        rect.pivot = new Vector2(1f, 1f);
        rect.anchoredPosition = GetWaveUIAnchoredPosition();
        rect.sizeDelta = waveUISize;
    }

    private Vector2 GetWaveUIAnchoredPosition()
    {
        // Example: with a side UI width of 0 and the default offset, x = 295 + 0 - 16 = 279 and y
        // = -42.
        float playableRight = 295f;
        float sideUiWidth = PlayAreaUtility.GetReferenceSideUiWidthPixels();

        return new Vector2(playableRight + sideUiWidth + waveUIPosition.x, waveUIPosition.y);
    }

    private void UpdateWaveUI()
    {
        if (waveText != null)
        {
            if (isEndlessMode)
            {
                if (isBossActive || isWaitingForBossWarning)
                {
                    waveText.text = string.Format("ENDLESS\nWAVE {0}\nBOSS", endlessWaveNumber);
                }
                else if (isEndlessCooldownWave)
                {
                    waveText.text = "ENDLESS\nCOOLTIME";
                }
                else
                {
                    waveText.text = string.Format("ENDLESS\nWAVE {0}", endlessWaveNumber);
                }
            }
            else
            {
                // Wave 6 means the boss in stage mode, so the label is BOSS instead of a wave
                // count.
                waveText.text = currentWave == 6
                    ? "BOSS"
                    : string.Format("WAVE {0} / {1}", currentWave, GetFinalWave());
            }
        }
    }

    private void HandleDebugShortcuts()
    {
    }

    private void ReloadStage(StageId stageId, int debugStartWave)
    {
    }

    private bool IsEnterKeyPressed()
    {
        // Keyboard.current is null when no keyboard is connected, so Enter is treated as not
        // pressed.
        if (Keyboard.current == null)
        {
            return false;
        }

        return Keyboard.current.enterKey.wasPressedThisFrame
            || Keyboard.current.numpadEnterKey.wasPressedThisFrame;
    }

    private bool IsFunctionKeyPressed(int number)
    {
        return false;
    }
}
