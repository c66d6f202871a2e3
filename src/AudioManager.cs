/*
 * Plays the game's background music and sound effects from one persistent singleton component.
 * Awake claims the singleton slot and loads saved volume percents from PlayerPrefs. It then sets
 * up two AudioSources, the first for BGM and a second for SE, and checks the explosion clip names.
 * The public Play methods route to PlayBgm, which applies volume and loop on every call and does
 * not restart a clip that is already playing, or to PlaySe, which plays one-shots scaled by
 * seVolume times a per-clip factor. The volume setters clamp to 0–100, save to PlayerPrefs and
 * update the live BGM source. PlayBgm, PlaySe and StopBgm call SetupAudioSource first, so they
 * work even before Awake has created the sources.
 */
using UnityEngine;
using UnityEngine.Serialization;

[DisallowMultipleComponent]
public class AudioManager : MonoBehaviour
{
    /// <summary>
    /// These PlayerPrefs keys are shared by the setters and LoadVolumeSettings, so a renamed key
    /// would no longer read previously saved values.
    /// </summary>
    private const string BgmVolumePrefsKey = "BGMVolume";
    private const string SeVolumePrefsKey = "SEVolume";
    /// <summary>
    /// Used when no saved value exists or the saved value is rejected; 35 and 85 percent match the
    /// serialized defaults 0.35 and 0.85.
    /// </summary>
    private const int DefaultBgmVolumePercent = 35;
    private const int DefaultSeVolumePercent = 85;
    /// <summary>
    /// A saved 0 is below this limit and is reset to the default on load, so a volume set to 0
    /// through the setters comes back at the default on the next launch.
    /// </summary>
    private const int MinimumAudibleVolumePercent = 1;

    [Header("Volume")]
    [SerializeField, Range(0f, 1f)] private float bgmVolume = 0.35f;
    [SerializeField, Range(0f, 1f)] private float seVolume = 0.85f;
    /// <summary>
    /// Minimum seconds between shot sounds, compared against unscaled time so changes to
    /// Time.timeScale do not affect it.
    /// </summary>
    [SerializeField] private float shotSeMinInterval = 0.04f;

    [Header("SE Volume Scale")]
    [SerializeField, Range(0f, 4f)] private float cursorMoveSeVolumeScale = 2.0f;
    [SerializeField, Range(0f, 4f)] private float confirmSeVolumeScale = 2.0f;
    [SerializeField, Range(0f, 4f)] private float cancelSeVolumeScale = 2.0f;
    [SerializeField, Range(0f, 4f)] private float shotStandardSeVolumeScale = 2.0f;
    [SerializeField, Range(0f, 4f)] private float shotPierceSeVolumeScale = 3.0f;
    [SerializeField, Range(0f, 4f)] private float shotSpreadSeVolumeScale = 3.0f;
    [SerializeField, Range(0f, 4f)] private float boostPierceLaserSeVolumeScale = 2.0f;
    [SerializeField, Range(0f, 4f)] private float enemyExplosionSmallSeVolumeScale = 1.6f;
    [SerializeField, Range(0f, 4f)] private float enemyExplosionMediumSeVolumeScale = 1.6f;
    [SerializeField, Range(0f, 4f)] private float bossExplosionSeVolumeScale = 2.0f;
    [SerializeField, Range(0f, 4f)] private float playerHitSeVolumeScale = 2.0f;
    [SerializeField, Range(0f, 4f)] private float playerDeadSeVolumeScale = 2.0f;
    [SerializeField, Range(0f, 4f)] private float waveStartSeVolumeScale = 2.0f;
    [SerializeField, Range(0f, 4f)] private float stageStartSeVolumeScale = 2.0f;
    [SerializeField, Range(0f, 4f)] private float warningSeVolumeScale = 2.0f;
    [SerializeField, Range(0f, 4f)] private float newRecordSeVolumeScale = 2.2f;
    [SerializeField, Range(0f, 4f)] private float boostReadySeVolumeScale = 2.2f;
    [SerializeField, Range(0f, 4f)] private float boostStartSeVolumeScale = 2.2f;

    private static AudioManager instance;
    /// <summary>
    /// Starts far in the past so the first PlayShotSe call always passes the interval check.
    /// </summary>
    private float lastShotSeTime = -999f;

    [Header("BGM Clips")]
    [SerializeField, FormerlySerializedAs("mainMenuBgm")] private AudioClip titleBgm;
    [SerializeField] private AudioClip stage1Bgm;
    [SerializeField] private AudioClip stage2Bgm;
    [SerializeField] private AudioClip stage3Bgm;
    [SerializeField] private AudioClip stage4Bgm;
    [SerializeField, FormerlySerializedAs("stage5Bgm")] private AudioClip bossBgm;
    [SerializeField] private AudioClip endingBgm;

    [Header("SE Clips")]
    [SerializeField] private AudioClip cursorMoveSe;
    [SerializeField] private AudioClip confirmSe;
    [SerializeField] private AudioClip cancelSe;
    [SerializeField] private AudioClip shotStandardSe;
    [SerializeField] private AudioClip shotPierceSe;
    [SerializeField] private AudioClip shotSpreadSe;
    [SerializeField] private AudioClip boostPierceLaserSe;
    [SerializeField] private AudioClip enemyExplosionSmallSe;
    [SerializeField] private AudioClip enemyExplosionMediumSe;
    [SerializeField] private AudioClip bossExplosionSe;
    [SerializeField] private AudioClip playerHitSe;
    [SerializeField] private AudioClip playerDeadSe;
    [SerializeField] private AudioClip waveStartSe;
    [SerializeField] private AudioClip stageStartSe;
    [SerializeField] private AudioClip warningSe;
    [SerializeField] private AudioClip newRecordSe;
    [SerializeField] private AudioClip boostReadySe;
    [SerializeField] private AudioClip boostStartSe;

    private AudioSource bgmSource;
    private AudioSource seSource;
    /// <summary>
    /// Clip most recently started by PlayBgm, used to avoid restarting the same track; StopBgm
    /// clears it.
    /// </summary>
    private AudioClip currentClip;

    public static AudioManager Instance
    {
        get
        {
            // Lazy lookup covers reads of Instance that happen before any Awake has run.
            if (instance == null)
                instance = FindFirstObjectByType<AudioManager>();

            if (instance == null)
            {
                // The fallback object has no clips assigned, so SE calls do nothing and BGM calls
                // only warn. AddComponent runs its Awake immediately, which registers it and loads
                // the saved volumes.
                GameObject audioManagerObject = new GameObject("AudioManager");
                instance = audioManagerObject.AddComponent<AudioManager>();
                Debug.LogWarning("AudioManager: Created automatically. Add AudioManager to the scene and assign BGM/SE clips in the Inspector.");
            }

            return instance;
        }
    }

    /// <summary>Current BGM volume as percent (0-100), scaled from bgmVolume.</summary>
    public int BgmVolumePercent => Mathf.RoundToInt(bgmVolume * 100f);

    /// <summary>Current SE volume as percent (0-100), scaled from seVolume.</summary>
    public int SeVolumePercent => Mathf.RoundToInt(seVolume * 100f);

    private void Awake()
    {
        // A second AudioManager, for example one placed in a later scene, destroys its whole
        // GameObject and leaves the first instance and its music untouched.
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }

        instance = this;
        DontDestroyOnLoad(gameObject);

        // Volumes are loaded first so the BGM source is created at the saved volume.
        LoadVolumeSettings();
        SetupAudioSource();
        ValidateEnemyExplosionAssignments();

        Debug.Log(
            $"AudioManager initialized. BGM volume={bgmVolume:0.00}, SE volume={seVolume:0.00}");
    }

    /// <summary>
    /// Pushes Inspector edits of bgmVolume to the live source; the SE source stays at 1 because SE
    /// loudness is applied per one-shot in PlaySe.
    /// </summary>
    private void OnValidate()
    {
        if (bgmSource != null)
            bgmSource.volume = bgmVolume;

        if (seSource != null)
            seSource.volume = 1f;
    }

    public void PlayMainMenuBgm()
    {
        Debug.Log("PlayMainMenuBgm called.");
        PlayBgm(titleBgm, true, "BGM_Title");
    }

    public void PlayStageBgm(StageId stageId)
    {
        Debug.Log($"PlayStageBgm called. Stage={stageId}");

        // Stage2 to Stage4 use their own clips and Stage5 uses the boss track. Endless, TestStage
        // and every other value, Stage1 included, use stage1Bgm and differ only in the log label.
        switch (stageId)
        {
            case StageId.Stage2:
                PlayBgm(stage2Bgm, true, "BGM_Stage2");
                break;
            case StageId.Stage3:
                PlayBgm(stage3Bgm, true, "BGM_Stage3");
                break;
            case StageId.Stage4:
                PlayBgm(stage4Bgm, true, "BGM_Stage4");
                break;
            case StageId.Stage5:
                PlayBgm(bossBgm, true, "BGM_Boss");
                break;
            case StageId.Endless:
                PlayBgm(stage1Bgm, true, "Endless(BGM_Stage1)");
                break;
            case StageId.TestStage:
            default:
                PlayBgm(stage1Bgm, true, stageId == StageId.TestStage ? "TestStage(BGM_Stage1)" : "BGM_Stage1");
                break;
        }
    }

    public void PlayEndingBgm()
    {
        Debug.Log("PlayEndingBgm called.");
        // Plays once with loop off; currentClip stays set after it ends, but because isPlaying is
        // then false, a later call restarts it.
        PlayBgm(endingBgm, false, "BGM_Ending");
    }

    public void StopBgm()
    {
        // Ensures bgmSource exists before Stop. Clearing currentClip makes the next PlayBgm with
        // the same clip start it again from the beginning.
        SetupAudioSource();
        bgmSource.Stop();
        currentClip = null;
    }

    public void SetBgmVolumePercent(int volumePercent)
    {
        // Example: 150 is clamped to 100, giving bgmVolume 1.0, and 100 is saved.
        volumePercent = Mathf.Clamp(volumePercent, 0, 100);
        bgmVolume = volumePercent / 100f;
        PlayerPrefs.SetInt(BgmVolumePrefsKey, volumePercent);
        PlayerPrefs.Save();

        // The null check covers calls made before the sources exist; PlayBgm reapplies bgmVolume
        // in any case.
        if (bgmSource != null)
            bgmSource.volume = bgmVolume;
    }

    public void SetSeVolumePercent(int volumePercent)
    {
        volumePercent = Mathf.Clamp(volumePercent, 0, 100);
        seVolume = volumePercent / 100f;
        PlayerPrefs.SetInt(SeVolumePrefsKey, volumePercent);
        PlayerPrefs.Save();

        // The SE source itself stays at 1; the new seVolume takes effect on the next PlaySe
        // through the one-shot volume.
        if (seSource != null)
            seSource.volume = 1f;
    }

    public void PlayCursorMoveSe()
    {
        PlaySe(cursorMoveSe, cursorMoveSeVolumeScale);
    }

    public void PlayConfirmSe()
    {
        PlaySe(confirmSe, confirmSeVolumeScale);
    }

    public void PlayCancelSe()
    {
        PlaySe(cancelSe, cancelSeVolumeScale);
    }

    public void PlayShotSe(ShipType shipType)
    {
        // Example with a 0.04 interval: shots at 1.00 and 1.03 leave the second silent, while 1.05
        // plays. The timestamp is updated before the clip is checked for null, so an unassigned
        // clip still uses up the slot.
        if (Time.unscaledTime - lastShotSeTime < shotSeMinInterval)
            return;

        lastShotSeTime = Time.unscaledTime;

        // PIERCE and SPREAD have their own clips; every other ship type uses the standard shot.
        switch (shipType)
        {
            case ShipType.PIERCE:
                PlaySe(shotPierceSe, shotPierceSeVolumeScale);
                break;
            case ShipType.SPREAD:
                PlaySe(shotSpreadSe, shotSpreadSeVolumeScale);
                break;
            default:
                PlaySe(shotStandardSe, shotStandardSeVolumeScale);
                break;
        }
    }

    public void PlayBoostPierceLaserSe()
    {
        PlaySe(boostPierceLaserSe, boostPierceLaserSeVolumeScale);
    }

    public void PlayEnemyExplosionSe(EnemyType enemyType)
    {
        // The two elite types listed use the medium explosion; every other enemy type uses the
        // small one.
        switch (enemyType)
        {
            case EnemyType.ELITE_SPEED_CROSS:
            case EnemyType.ELITE_FORTRESS:
                PlaySe(enemyExplosionMediumSe, enemyExplosionMediumSeVolumeScale);
                break;
            default:
                PlaySe(enemyExplosionSmallSe, enemyExplosionSmallSeVolumeScale);
                break;
        }
    }

    private void ValidateEnemyExplosionAssignments()
    {
        WarnIfClipLooksSwapped(enemyExplosionSmallSe, "Small", "Medium", "enemyExplosionSmallSe");
        WarnIfClipLooksSwapped(enemyExplosionMediumSe, "Medium", "Small", "enemyExplosionMediumSe");
    }

    /// <summary>
    /// A name-based heuristic that warns only when the clip name contains the other size and not
    /// its own. "ExplosionMedium" in the small field warns, "SmallMedium" does not, unassigned
    /// clips are skipped, and the comparison is case-sensitive.
    /// </summary>
    private void WarnIfClipLooksSwapped(AudioClip clip, string expectedNamePart, string unexpectedNamePart, string fieldName)
    {
        if (clip == null)
            return;

        string clipName = clip.name;

        if (clipName.Contains(unexpectedNamePart) && !clipName.Contains(expectedNamePart))
        {
            Debug.LogWarning(
                $"AudioManager: {fieldName} may be assigned to the wrong clip ({clipName}). Check EnemyExplosionSmall/Medium SE references.");
        }
    }

    public void PlayBossExplosionSe()
    {
        PlaySe(bossExplosionSe, bossExplosionSeVolumeScale);
    }

    public void PlayPlayerHitSe()
    {
        PlaySe(playerHitSe, playerHitSeVolumeScale);
    }

    public void PlayPlayerDeadSe()
    {
        PlaySe(playerDeadSe, playerDeadSeVolumeScale);
    }

    public void PlayWaveStartSe()
    {
        PlaySe(waveStartSe, waveStartSeVolumeScale);
    }

    public void PlayStageStartSe()
    {
        PlaySe(stageStartSe, stageStartSeVolumeScale);
    }

    public void PlayWarningSe()
    {
        PlaySe(warningSe, warningSeVolumeScale);
    }

    public void PlayNewRecordSe()
    {
        PlaySe(newRecordSe, newRecordSeVolumeScale);
    }

    public void PlayBoostReadySe()
    {
        PlaySe(boostReadySe, boostReadySeVolumeScale);
    }

    public void PlayBoostStartSe()
    {
        PlaySe(boostStartSe, boostStartSeVolumeScale);
    }

    private void PlayBgm(AudioClip nextClip, bool loop, string bgmName)
    {
        SetupAudioSource();
        // Volume and loop are applied even when the clip is missing or already playing, so every
        // call refreshes these settings.
        bgmSource.volume = bgmVolume;
        bgmSource.loop = loop;

        Debug.Log(
            $"PlayBGM called. Name={bgmName}, Clip={(nextClip != null ? nextClip.name : "NULL")}, Volume={bgmVolume:0.00}, Loop={loop}");

        if (nextClip == null)
        {
            Debug.LogWarning($"AudioManager: {bgmName} BGM is not assigned.");
            return;
        }

        // The same clip that is still playing keeps its position; a different clip, or the same
        // one after it stopped, starts from the beginning.
        if (currentClip == nextClip && bgmSource.isPlaying)
            return;

        currentClip = nextClip;
        bgmSource.clip = nextClip;
        bgmSource.Play();
    }

    private void PlaySe(AudioClip clip, float individualScale)
    {
        SetupAudioSource();

        if (clip == null)
            return;

        // Keeping the source at 1 makes finalVolume the only loudness factor. Max stops a negative
        // scale; for example, 0.85 × 3.0 gives 2.55.
        seSource.volume = 1f;
        float finalVolume = seVolume * Mathf.Max(0f, individualScale);

        Debug.Log(
            $"PlaySE called. Clip={clip.name}, Volume={finalVolume:0.00}, Base={seVolume:0.00}, Scale={individualScale:0.00}");

        seSource.PlayOneShot(clip, finalVolume);
    }

    private void SetupAudioSource()
    {
        // This fast path runs on every play call once both sources exist.
        if (bgmSource != null && seSource != null)
            return;

        if (bgmSource == null)
        {
            // The first AudioSource on the object becomes the BGM source, and one is added if
            // there is none.
            bgmSource = GetComponent<AudioSource>();
            if (bgmSource == null)
                bgmSource = gameObject.AddComponent<AudioSource>();

            bgmSource.playOnAwake = false;
            bgmSource.loop = true;
            bgmSource.volume = bgmVolume;

            Debug.Log("AudioManager: BGM AudioSource ready.");
        }

        if (seSource == null)
        {
            // The second AudioSource becomes the SE source. If only the BGM source exists,
            // including one just added above, a new source is added so BGM and SE never share a
            // source.
            AudioSource[] sources = GetComponents<AudioSource>();

            if (sources.Length >= 2)
                seSource = sources[1];
            else
                seSource = gameObject.AddComponent<AudioSource>();

            seSource.playOnAwake = false;
            seSource.loop = false;
            seSource.volume = 1f;

            Debug.Log("AudioManager: SE AudioSource ready.");
        }
    }

    private void LoadVolumeSettings()
    {
        // Missing keys return the defaults.
        int savedBgmPercent = PlayerPrefs.GetInt(BgmVolumePrefsKey, DefaultBgmVolumePercent);
        int savedSePercent = PlayerPrefs.GetInt(SeVolumePrefsKey, DefaultSeVolumePercent);

        // Example: a saved 0 is below 1, so it is logged, replaced with 35 and written back.
        if (savedBgmPercent < MinimumAudibleVolumePercent || savedBgmPercent > 100)
        {
            Debug.LogWarning(
                $"AudioManager: Invalid or muted {BgmVolumePrefsKey} PlayerPrefs value ({savedBgmPercent}). Reset to {DefaultBgmVolumePercent}.");
            savedBgmPercent = DefaultBgmVolumePercent;
            PlayerPrefs.SetInt(BgmVolumePrefsKey, savedBgmPercent);
        }

        if (savedSePercent < MinimumAudibleVolumePercent || savedSePercent > 100)
        {
            Debug.LogWarning(
                $"AudioManager: Invalid or muted {SeVolumePrefsKey} PlayerPrefs value ({savedSePercent}). Reset to {DefaultSeVolumePercent}.");
            savedSePercent = DefaultSeVolumePercent;
            PlayerPrefs.SetInt(SeVolumePrefsKey, savedSePercent);
        }

        PlayerPrefs.Save();

        // For example, 35 becomes 0.35; both values are already within 1–100 at this point, so
        // Clamp01 only guards the range.
        bgmVolume = Mathf.Clamp01(savedBgmPercent / 100f);
        seVolume = Mathf.Clamp01(savedSePercent / 100f);
    }
}
