/*
 * Runs a boss enemy whose hit points, attack timers and spawns change with the stage it is created
 * for. Create builds a root object and a child that holds the SpriteRenderer and trigger
 * BoxCollider2D, then Initialize reads the stage data, places the boss, shows the HP bar and
 * starts an opening volley. Each frame Update moves the boss side to side and then runs one timer
 * path: Stage2, Stage4, or the shared missile and summon timers, with extra Stage5 timers on top.
 * TakeDamage lowers HP and can move the boss to a new phase, which resets its timers and fires a
 * phase opening attack. At zero HP, Die clears the field and plays explosions, then tells
 * WaveManager and destroys the boss.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Because of this attribute, Unity also adds a SpriteRenderer to the root object when Create calls
/// AddComponent&lt;Boss&gt;. The renderer this class tints and measures is the one on the child
/// visual object.
/// </summary>
[RequireComponent(typeof(SpriteRenderer))]
public class Boss : MonoBehaviour
{
    /// <summary>
    /// With these two values the defeat loop adds 0.18 each pass and runs while the sum is below
    /// 2.5, so it runs 14 times (13 × 0.18 = 2.34, 14 × 0.18 = 2.52) and ends after about 2.5 s.
    /// </summary>
    private const float DefeatExplosionDuration = 2.5f;
    private const float DefeatExplosionInterval = 0.18f;
    /// <summary>
    /// Maximum HP for each stage. Stage4 and any stage not named in ApplyBossStageData use
    /// FinalBossMaxHp.
    /// </summary>
    private const float FinalBossMaxHp = 320f;
    private const float Stage1BossMaxHp = 200f;
    private const float Stage2BossMaxHp = 240f;
    private const float Stage3BossMaxHp = 280f;
    private const float Stage5BossMaxHp = 450f;
    /// <summary>
    /// Pixel speeds and sizes in this class become world units through GetWorldUnitsPerPixel, so
    /// they scale with screen height.
    /// </summary>
    private const float BossMoveSpeedPixels = 60f;
    private const int ScoreValue = 5000;
    /// <summary>
    /// These values go to BossMissile or Enemy.CreateBossMinion as defense damage. The -1 sentinel
    /// is the minion value for every stage except Stage1.
    /// </summary>
    private const int FinalBossMissileDefenseDamage = 15;
    private const int Stage1BossMissileDefenseDamage = 10;
    private const int UseEnemyDefaultDefenseDamage = -1;
    /// <summary>
    /// Missile and summon intervals in seconds for phases 1 to 3 on the general path, which covers
    /// Stage1 and the default stage.
    /// </summary>
    private const float Phase1MissileInterval = 8f;
    private const float Phase2MissileInterval = 6f;
    private const float Phase3MissileInterval = 4f;
    private const float Phase1SummonInterval = 10f;
    private const float Phase2SummonInterval = 8f;
    private const float Phase3SummonInterval = 6f;
    /// <summary>
    /// When a summon comes due on the same frame a missile volley fired, the summon waits this
    /// long.
    /// </summary>
    private const float SummonDelayAfterMissile = 1f;
    private const float Stage2ThreeWayInterval = 4.5f;
    private const float Stage2SnipeInterval = 8f;
    private const float Stage2SnipeDelay = 1f;
    private const float Stage2DefenseTankRedeployInterval = 15f;
    private const float Stage2ProjectileSpeedPixels = 180f;
    private const float Stage2ThreeWayAngleDegrees = 16f;
    private const float Stage2SnipeSpeedPixels = 400f;
    private const float Stage2DefenseTankReinforceHpRate = 0.5f;
    private const float Stage3Phase1MissileInterval = 7f;
    private const float Stage3Phase2MissileInterval = 6f;
    private const float Stage3Phase3MissileInterval = 5f;
    private const float Stage3Phase1SummonInterval = 10f;
    private const float Stage3Phase2SummonInterval = 8f;
    private const float Stage3Phase3SummonInterval = 6f;
    private const float Stage4RouteSummonInterval = 8f;
    private const float Stage4RouteLaneBlockInterval = 4.5f;
    private const float Stage4RouteLaneBlockSpeedPixels = 175f;
    private const float Stage5MissileInterval = 6f;
    private const float Stage5SummonInterval = 8f;
    private const float Stage5SnipeInterval = 8f;
    private const float Stage5SnipeSpeedPixels = 220f;
    private const float Stage5LaneBlockInterval = 9f;
    private const float Stage5MajorBarrageCooldown = 2.5f;
    private const int Stage5VerticalLineBulletCount = 7;
    private const float Stage5VerticalLineSpacingPixels = 34f;
    private const float Stage5VerticalLineSpeedPixels = 145f;
    private const float Stage5HoleBarrageInterval = 7f;
    private const int Stage5HorizontalBarrageBulletCount = 21;
    private const float Stage5HorizontalBarrageHoleWidthPixels = 200f;
    private const float Stage5HoleBarrageSpeedPixels = 170f;
    /// <summary>
    /// The opening and phase-change code caps timers with these values, so the first attacks come
    /// within a few seconds.
    /// </summary>
    private const float OpeningMissileTimer = 1f;
    private const float BossOpeningMissileDelay = 2.5f;
    // Stage1 BOSS小惑星弾発射位置がBOSS出現位置から離れ過ぎないように、
    // Viewport Yではこれ以上下へ下がらせない。
    private const float Stage1MissileMinimumLaunchViewportY = 0.78f;
    private const float OpeningSummonTimer = 2f;
    private const float OpeningSpecialAttackTimer = 2f;
    /// <summary>
    /// Upper limit on BossMissile objects counted anywhere in the scene. A volley fires only into
    /// the free slots.
    /// </summary>
    private const int MaxActiveBossMissiles = 4;
    /// <summary>
    /// Stage3 volleys with more missiles than target lanes send the extra missiles this many
    /// seconds later.
    /// </summary>
    private const float SameLaneMissileDelay = 0.4f;

    /// <summary>
    /// One white 1x1 sprite, created on first use and shared by every Boss. It is tinted through
    /// renderer.color.
    /// </summary>
    static Sprite whiteSquareSprite;

    [Header("Boss Visual Size")]
    [SerializeField] float bossVisualScaleX = 1f;
    [SerializeField] float bossVisualScaleY = 2f;
    /// <summary>
    /// This multiplies the play-area width spanned by the Stage5 hole barrage. Values below 1 are
    /// treated as 1.
    /// </summary>
    [SerializeField] float stage5HorizontalBarrageWidthMultiplier = 1.5f;

    /// <summary>
    /// Any sprite left null here is filled from Resources by LoadBossSpritesIfNeeded.
    /// </summary>
    [SerializeField] Sprite stage1BossSprite;
    [SerializeField] Sprite stage2BossSprite;
    [SerializeField] Sprite stage3BossSprite;
    [SerializeField] Sprite stage4BossSprite;
    [SerializeField] Sprite stage5BossSprite;

    Camera mainCamera;
    StageId stageId;
    float maxHp;
    float currentHp;
    /// <summary>
    /// Starts at 1. It runs 1–3 on phased stages and 1–5 for Stage5, and stays 1 where
    /// usePhaseSystem is false.
    /// </summary>
    int currentPhase;
    int missileDefenseDamage;
    int bossMinionDefenseDamage;
    bool usePhaseSystem;
    /// <summary>
    /// ApplyBossStageData sets at most one of these mode flags to true, and Update picks its timer
    /// path from them.
    /// </summary>
    bool useStage2Attacks;
    bool useStage3DefenseBoss;
    bool useStage4RouteBoss;
    bool useStage5FinalBoss;
    /// <summary>
    /// Countdown timers in seconds, lowered by Time.deltaTime. laneBlockTimer, snipeTimer and
    /// summonTimer are each used by more than one stage mode.
    /// </summary>
    float missileTimer;
    float summonTimer;
    float delayedSummonTimer;
    float threeWayTimer;
    float snipeTimer;
    float snipeDelayTimer;
    float tankSummonTimer;
    float laneBlockTimer;
    float holeBarrageTimer;
    float stage5MajorBarrageCooldownTimer;
    /// <summary>
    /// The player position captured when a snipe is queued. The shot fired after Stage2SnipeDelay
    /// aims at this point, not at the player's position at the moment of firing.
    /// </summary>
    Vector3 pendingSnipeTarget;
    /// <summary>
    /// Index into the five safe-zone positions used by the hole barrage. It advances by one per
    /// barrage and wraps modulo 5.
    /// </summary>
    int stage5HoleBarragePatternIndex;
    bool isDead;
    bool isSummonDelayed;
    bool hasPendingSnipe;
    /// <summary>
    /// hasStage2HpReinforcedTanks makes the half-HP reinforcement happen once.
    /// hasStage2PendingHpReinforcement marks that it must wait until the current tanks are gone.
    /// </summary>
    bool hasStage2HpReinforcedTanks;
    bool hasStage2PendingHpReinforcement;
    /// <summary>
    /// Horizontal direction, +1 or -1. MoveHorizontally flips it when the boss reaches an edge.
    /// </summary>
    int moveDirection = 1;
    SpriteRenderer spriteRenderer;
    BoxCollider2D bossCollider;
    bool usesCustomSprite;

    /// <summary>
    /// Uses StageId.TestStage, which the stage switches handle in their default branches.
    /// </summary>
    public static Boss Create(Camera cameraToUse)
    {
        return Create(cameraToUse, StageId.TestStage);
    }

    /// <summary>
    /// The visual child and its collider are built before the Boss component is added, because
    /// Initialize needs both and runs inside this call.
    /// </summary>
    public static Boss Create(Camera cameraToUse, StageId bossStageId)
    {
        GameObject bossObject = new GameObject("Boss_AirCarrierFortress");
        SpriteRenderer renderer = CreateVisualRenderer(bossObject.transform);
        BoxCollider2D collider = renderer.GetComponent<BoxCollider2D>();

        Boss boss = bossObject.AddComponent<Boss>();
        boss.Initialize(cameraToUse, renderer, collider, bossStageId);

        return boss;
    }

    static SpriteRenderer CreateVisualRenderer(Transform parent)
    {
        // The renderer and collider sit on a child so the child's visual scale can be set apart
        // from the root body scale made in Initialize.
        GameObject visualObject = new GameObject("BossVisual");
        visualObject.transform.SetParent(parent, false);

        SpriteRenderer renderer = visualObject.AddComponent<SpriteRenderer>();
        // A white 1x1 sprite at 1 pixel per unit is a 1×1 world-unit square, tinted purple until
        // ApplyBossSprite runs.
        renderer.sprite = GetWhiteSquareSprite();
        renderer.color = new Color(0.45f, 0.05f, 0.45f, 1f);
        renderer.sortingOrder = 0;

        // The collider is added after the sprite is assigned, so Unity sizes it to the sprite.
        // SyncColliderToVisualBounds later sets its size again. As a trigger it reports overlaps
        // and does not push objects.
        BoxCollider2D collider = visualObject.AddComponent<BoxCollider2D>();
        collider.isTrigger = true;
        return renderer;
    }

    void Initialize(Camera cameraToUse, SpriteRenderer renderer, BoxCollider2D collider, StageId bossStageId)
    {
        mainCamera = cameraToUse;
        spriteRenderer = renderer;
        bossCollider = collider;
        stageId = bossStageId;
        // Stage data must be applied first, because currentPhase is set before the interval
        // getters run and those getters read the mode flags it sets.
        ApplyBossStageData();
        ApplyBossSprite();
        currentHp = maxHp;
        currentPhase = 1;
        missileTimer = GetCurrentMissileInterval();
        summonTimer = GetCurrentSummonInterval();
        delayedSummonTimer = 0f;
        isSummonDelayed = false;
        // Every stage timer gets a value here, whether or not this stage uses it.
        // StartOpeningAction then shortens them.
        threeWayTimer = Stage2ThreeWayInterval;
        snipeTimer = Stage2SnipeInterval;
        snipeDelayTimer = 0f;
        tankSummonTimer = Stage2DefenseTankRedeployInterval;
        // Stage4 starts its lane-block timer at 4.5 s and all other stages at 9 s.
        // ShortenOpeningTimers caps the non-Stage4 value at 2 s.
        laneBlockTimer = useStage4RouteBoss ? Stage4RouteLaneBlockInterval : Stage5LaneBlockInterval;
        holeBarrageTimer = Stage5HoleBarrageInterval;
        stage5MajorBarrageCooldownTimer = 0f;
        stage5HoleBarragePatternIndex = 0;
        hasPendingSnipe = false;
        hasStage2HpReinforcedTanks = false;
        hasStage2PendingHpReinforcement = false;

        // Example: orthographicSize 5 on a 1000-pixel-tall screen gives 0.01 world units per
        // pixel. The root becomes 2.2 × 0.8 units, and the default child scale (1, 2) makes the
        // square visual 2.2 × 1.6 units.
        float worldUnitsPerPixel = GetWorldUnitsPerPixel(cameraToUse);
        // The body width is the smaller of 220 pixels and 65% of the play-area width, so a
        // 400-pixel-wide area gives min(220, 260) = 220 pixels.
        float bodyWidthPixels = Mathf.Min(220f, PlayAreaUtility.GetPlayAreaWidthPixels() * 0.65f);
        transform.localScale = new Vector3(
            bodyWidthPixels * worldUnitsPerPixel,
            80f * worldUnitsPerPixel,
            1f);
        ApplyBossVisualScale();

        float depthFromCamera = Mathf.Abs(transform.position.z - cameraToUse.transform.position.z);
        // Every stage places the boss centre at viewport Y 0.78, horizontally centred on the play
        // area. The depth is the distance along z from the camera, for example 10 for a camera at
        // z = -10.
        Vector3 bottomCenter = cameraToUse.ViewportToWorldPoint(
            new Vector3(PlayAreaUtility.PlayAreaCenterX, Stage1MissileMinimumLaunchViewportY, depthFromCamera));
        transform.position = new Vector3(bottomCenter.x, bottomCenter.y, 0f);

        if (GameManager.Instance != null)
        {
            // CeilToInt keeps a fractional HP above zero showing as at least 1.
            GameManager.Instance.ShowBossHpBar(Mathf.CeilToInt(currentHp), Mathf.CeilToInt(maxHp));
            GameManager.Instance.ShowBossPhase(currentPhase, false);
        }

        // Runs last, because the opening action reads the flags and timers set above and may spawn
        // enemies at once.
        StartOpeningAction();
    }

    void ApplyBossStageData()
    {
        // Each case sets every mode flag, so no value carries over from a previous call.
        switch (stageId)
        {
        case StageId.Stage1:
            maxHp = Stage1BossMaxHp;
            missileDefenseDamage = Stage1BossMissileDefenseDamage;
            bossMinionDefenseDamage = Stage1BossMissileDefenseDamage;
            usePhaseSystem = false;
            useStage2Attacks = false;
            useStage3DefenseBoss = false;
            useStage4RouteBoss = false;
            useStage5FinalBoss = false;
            break;
        case StageId.Stage2:
            // StageId.Stage2に現在設定されているBOSSをStage2用の独立勢力として扱う。
            maxHp = Stage2BossMaxHp;
            // Stage2 uses no BossMissiles and no phases. Update sends it to
            // UpdateStage2AttackTimers before the missile timer runs.
            missileDefenseDamage = 0;
            bossMinionDefenseDamage = UseEnemyDefaultDefenseDamage;
            usePhaseSystem = false;
            useStage2Attacks = true;
            useStage3DefenseBoss = false;
            useStage4RouteBoss = false;
            useStage5FinalBoss = false;
            break;
        case StageId.Stage3:
            maxHp = Stage3BossMaxHp;
            missileDefenseDamage = FinalBossMissileDefenseDamage;
            bossMinionDefenseDamage = UseEnemyDefaultDefenseDamage;
            usePhaseSystem = true;
            useStage2Attacks = false;
            useStage3DefenseBoss = true;
            useStage4RouteBoss = false;
            useStage5FinalBoss = false;
            break;
        case StageId.Stage4:
            // StageId.Stage4に現在設定されているBOSSをStage4用の独立勢力として扱う。
            maxHp = FinalBossMaxHp;
            // Stage4 uses phases only for its summon count and phase opening. Its missile timer is
            // never counted down.
            missileDefenseDamage = 0;
            bossMinionDefenseDamage = UseEnemyDefaultDefenseDamage;
            usePhaseSystem = true;
            useStage2Attacks = false;
            useStage3DefenseBoss = false;
            useStage4RouteBoss = true;
            useStage5FinalBoss = false;
            break;
        case StageId.Stage5:
            maxHp = Stage5BossMaxHp;
            missileDefenseDamage = FinalBossMissileDefenseDamage;
            bossMinionDefenseDamage = UseEnemyDefaultDefenseDamage;
            usePhaseSystem = true;
            useStage2Attacks = false;
            useStage3DefenseBoss = false;
            useStage4RouteBoss = false;
            useStage5FinalBoss = true;
            break;
        default:
            maxHp = FinalBossMaxHp;
            missileDefenseDamage = FinalBossMissileDefenseDamage;
            bossMinionDefenseDamage = UseEnemyDefaultDefenseDamage;
            usePhaseSystem = true;
            useStage2Attacks = false;
            useStage3DefenseBoss = false;
            useStage4RouteBoss = false;
            useStage5FinalBoss = false;
            break;
        }
    }

    void ApplyBossSprite()
    {
        // Stage sprites are resolved first so a stage with no sprite falls back to the shared
        // white square.
        LoadBossSpritesIfNeeded();

        Sprite selectedSprite = GetBossSpriteForStage(stageId);
        if (spriteRenderer != null)
        {
            spriteRenderer.sprite = selectedSprite != null ? selectedSprite : GetWhiteSquareSprite();
            // A real sprite is drawn untinted. The fallback square keeps the purple tint.
            // UpdateHitColor reads usesCustomSprite to choose which tint to darken.
            usesCustomSprite = selectedSprite != null;
            spriteRenderer.color = selectedSprite != null
                ? Color.white
                : new Color(0.45f, 0.05f, 0.45f, 1f);
        }
    }

    void ApplyBossVisualScale()
    {
        if (spriteRenderer == null)
        {
            return;
        }

        // The 0.1 floor keeps a zero or negative inspector value from collapsing or mirroring the
        // visual.
        float scaleX = Mathf.Max(0.1f, bossVisualScaleX);
        float scaleY = Mathf.Max(0.1f, bossVisualScaleY);
        spriteRenderer.transform.localScale = new Vector3(scaleX, scaleY, 1f);
        // Changing the child's scale changes the visual size, so the collider is refitted right
        // after.
        SyncColliderToVisualBounds();
    }

    void SyncColliderToVisualBounds()
    {
        if (spriteRenderer == null || bossCollider == null)
        {
            return;
        }

        // When the collider and renderer share a transform, the sprite's local bounds already sit
        // in collider space. Example: the white square gives offset (0, 0) and size (1, 1), and
        // the transform scale applies to both.
        if (bossCollider.transform == spriteRenderer.transform && spriteRenderer.sprite != null)
        {
            bossCollider.offset = spriteRenderer.sprite.bounds.center;
            bossCollider.size = spriteRenderer.sprite.bounds.size;
            return;
        }

        // In other cases the renderer's world bounds are converted into the collider's local
        // space. Abs keeps the size positive when the transform is mirrored.
        Bounds visualBoundsInColliderSpace = spriteRenderer.bounds;
        Vector3 visualCenterLocal = bossCollider.transform.InverseTransformPoint(visualBoundsInColliderSpace.center);
        Vector3 visualMinLocal = bossCollider.transform.InverseTransformPoint(visualBoundsInColliderSpace.min);
        Vector3 visualMaxLocal = bossCollider.transform.InverseTransformPoint(visualBoundsInColliderSpace.max);
        bossCollider.offset = new Vector2(visualCenterLocal.x, visualCenterLocal.y);
        bossCollider.size = new Vector2(
            Mathf.Abs(visualMaxLocal.x - visualMinLocal.x),
            Mathf.Abs(visualMaxLocal.y - visualMinLocal.y));
    }

    void LoadBossSpritesIfNeeded()
    {
        stage1BossSprite = LoadSpriteIfMissing(stage1BossSprite, "BOOS_1");
        stage2BossSprite = LoadSpriteIfMissing(stage2BossSprite, "BOOS_2");
        stage3BossSprite = LoadSpriteIfMissing(stage3BossSprite, "BOOS_3.1");
        stage4BossSprite = LoadSpriteIfMissing(stage4BossSprite, "BOOS_4");
        // Several names are tried in order for Stage5, and the first one found is used.
        stage5BossSprite = LoadSpriteIfMissing(stage5BossSprite, "BOOS_5(1)", "BOOS_5 (1)", "BOOS_5_1", "BOOS_5");
    }

    Sprite GetBossSpriteForStage(StageId bossStageId)
    {
        switch (bossStageId)
        {
        case StageId.Stage1:
            return stage1BossSprite;
        case StageId.Stage2:
            return stage2BossSprite;
        case StageId.Stage3:
            return stage3BossSprite;
        case StageId.Stage4:
            return stage4BossSprite;
        case StageId.Stage5:
            return stage5BossSprite;
        default:
            // Stages without their own sprite use Stage5's sprite, or Stage1's when Stage5's is
            // missing.
            return stage5BossSprite != null ? stage5BossSprite : stage1BossSprite;
        }
    }

    Sprite LoadSpriteIfMissing(Sprite currentSprite, params string[] spriteNames)
    {
        // A sprite assigned in the inspector takes priority over Resources.
        if (currentSprite != null)
        {
            return currentSprite;
        }

        for (int i = 0; i < spriteNames.Length; i++)
        {
            Sprite loadedSprite = Resources.Load<Sprite>(spriteNames[i]);
            if (loadedSprite != null)
            {
                return loadedSprite;
            }
        }

        // Returns null after logging, and ApplyBossSprite then uses the generated square.
        Debug.LogWarning("Boss: Sprite not found. Searched Resources paths: " + string.Join(", ", spriteNames) + ". Falling back to generated boss square.");
        return null;
    }

    void Update()
    {
        // Movement runs every frame before any attack logic, so Stage2 and Stage4 also move even
        // though they return early below.
        MoveHorizontally();
        if (useStage2Attacks)
        {
            UpdateStage2AttackTimers();
            return;
        }
        if (useStage4RouteBoss)
        {
            UpdateStage4RouteBossTimers();
            return;
        }

        // The missile timer runs before the summon timer so UpdateSummonTimer knows whether a
        // volley fired this frame.
        bool firedMissileThisFrame = UpdateMissileTimer();
        UpdateSummonTimer(firedMissileThisFrame);
        if (useStage5FinalBoss)
        {
            // Stage5 keeps the shared missile and summon timers and adds snipes and barrages from
            // UpdateStage5ExtraAttackTimers.
            UpdateStage5ExtraAttackTimers();
        }
    }

    void MoveHorizontally()
    {
        if (mainCamera == null || bossCollider == null || isDead)
        {
            return;
        }

        // The boss centre is kept between the play-area edges minus half the visual width.
        // Example: with play-area x from -2 to 2 and half-width 1.1, the centre moves between -0.9
        // and 0.9.
        Bounds playAreaBounds = PlayAreaUtility.GetWorldBounds(mainCamera);
        float visualHalfWidth = GetBossVisualHalfWidth();
        float minX = playAreaBounds.min.x + visualHalfWidth;
        float maxX = playAreaBounds.max.x - visualHalfWidth;

        // If the visual is as wide as the play area or wider, there is no valid range and the boss
        // does not move.
        if (minX >= maxX)
        {
            return;
        }

        // At 0.01 world units per pixel, 60 px/s becomes 0.6 units per second.
        float moveSpeedWorldUnits = BossMoveSpeedPixels * GetWorldUnitsPerPixel(mainCamera);
        Vector3 position = transform.position;
        position.x += moveDirection * moveSpeedWorldUnits * Time.deltaTime;

        // The position is clamped to the edge and the direction reverses, so the boss bounces back
        // and forth.
        if (position.x <= minX)
        {
            position.x = minX;
            moveDirection = 1;
        }
        else if (position.x >= maxX)
        {
            position.x = maxX;
            moveDirection = -1;
        }

        transform.position = position;
    }

    // 左右端が画面から自然に出ないよう、ビジュアルサイズからX方向の半分を使う。
    float GetBossVisualHalfWidth()
    {
        // Renderer bounds are in world space, so they include both the root body scale and the
        // child visual scale.
        if (spriteRenderer != null)
        {
            return spriteRenderer.bounds.extents.x;
        }

        if (bossCollider != null)
        {
            return bossCollider.bounds.extents.x;
        }

        return 0f;
    }

    Bounds GetVisualBounds()
    {
        if (spriteRenderer != null)
        {
            return spriteRenderer.bounds;
        }

        if (bossCollider != null)
        {
            return bossCollider.bounds;
        }

        // If neither component exists, a 1-unit box at the boss position still lets explosions
        // spawn.
        return new Bounds(transform.position, Vector3.one);
    }

    void StartOpeningAction()
    {
        // Timers are capped first. The branches below may then set their own values, such as the
        // 2.5 s missile delay that replaces the 1 s cap.
        ShortenOpeningTimers();

        if (stageId == StageId.Stage2)
        {
            // Stage2 opens with three defense tanks and a snipe aimed at the player, which fires
            // after Stage2SnipeDelay.
            DeployStage2DefenseTanks();
            RecordStage2SnipeTarget();
        }
        else if (stageId == StageId.Stage1)
        {
            SummonMinions();
            missileTimer = BossOpeningMissileDelay;
        }
        else if (stageId == StageId.Stage3)
        {
            CreateRandomStage3FastMinion();
            missileTimer = BossOpeningMissileDelay;
        }
        else if (stageId == StageId.Stage4)
        {
            // Stage4 keeps its full 4.5 s lane-block delay, because ShortenOpeningTimers does not
            // cap it. Its summon timer was capped to 2 s.
            laneBlockTimer = Stage4RouteLaneBlockInterval;
            CreateRandomStage4Minion(EnemyType.Basic);
            CreateRandomStage4Minion(EnemyType.Basic);
        }
        else if (stageId == StageId.Stage5)
        {
            CreateRandomStage5Minion(EnemyType.Fast);
            missileTimer = BossOpeningMissileDelay;
        }
        else
        {
            SummonMinions();
            missileTimer = BossOpeningMissileDelay;
        }
    }

    void ShortenOpeningTimers()
    {
        // Mathf.Min only ever shortens a timer. A timer that is already lower keeps its value.
        missileTimer = Mathf.Min(missileTimer, OpeningMissileTimer);
        summonTimer = Mathf.Min(summonTimer, OpeningSummonTimer);
        threeWayTimer = Mathf.Min(threeWayTimer, OpeningSpecialAttackTimer);
        snipeTimer = Mathf.Min(snipeTimer, OpeningSpecialAttackTimer);
        tankSummonTimer = Mathf.Min(tankSummonTimer, OpeningSpecialAttackTimer);
        if (!useStage4RouteBoss)
        {
            laneBlockTimer = Mathf.Min(laneBlockTimer, OpeningSpecialAttackTimer);
        }
        // The hole barrage is capped with the summon opening value (2 s), not the special-attack
        // value.
        holeBarrageTimer = Mathf.Min(holeBarrageTimer, OpeningSummonTimer);
    }

    public void TakeDamage(float damage)
    {
        // Hits are ignored after death, during game over, and for zero or negative damage.
        if (isDead || damage <= 0f || (GameManager.Instance != null && GameManager.Instance.IsGameOver))
        {
            return;
        }

        // HP is clamped at 0 so the bar and the phase rate never go negative.
        currentHp = Mathf.Max(0f, currentHp - damage);
        UpdateHitColor();
        // The phase and the Stage2 reinforcement are checked on every hit, including a killing
        // hit, before the death check.
        UpdatePhase();
        TryReinforceStage2DefenseTanksByHp();

        if (GameManager.Instance != null)
        {
            GameManager.Instance.RefreshComboTimer();
            GameManager.Instance.UpdateBossHpBar(Mathf.CeilToInt(currentHp));
        }

        if (currentHp <= 0f)
        {
            Die();
        }
    }

    void Die()
    {
        // Guard so Die runs only once.
        if (isDead)
        {
            return;
        }

        isDead = true;
        AudioManager.Instance.PlayBossExplosionSe();

        if (GameManager.Instance != null)
        {
            GameManager.Instance.HideBossHpBar();
        }

        // Boss missiles, boss projectiles, lane blockers and every Enemy are removed before the
        // explosion sequence. isDead also stops the movement and timer methods.
        RemoveExistingMissiles();
        RemoveExistingBossProjectiles();
        RemoveExistingLaneBlockers();
        RemoveExistingMinions();
        StartCoroutine(PlayDefeatSequence());
    }

    IEnumerator PlayDefeatSequence()
    {
        float timer = 0f;

        // One explosion every 0.18 s, 14 in all (see DefeatExplosionInterval). WaitForSeconds uses
        // scaled time, so pausing time also pauses the sequence.
        while (timer < DefeatExplosionDuration)
        {
            SpawnDefeatExplosion();
            timer += DefeatExplosionInterval;
            yield return new WaitForSeconds(DefeatExplosionInterval);
        }

        // WaveManager is told only after the explosions finish, and the boss object is then
        // destroyed.
        WaveManager waveManager = FindFirstObjectByType<WaveManager>();
        if (waveManager != null)
        {
            waveManager.OnBossDefeated();
        }

        Destroy(gameObject);
    }

    void SpawnDefeatExplosion()
    {
        Bounds bounds = GetVisualBounds();
        // Each explosion appears at a random point inside the visual bounds, at the boss depth.
        float x = Random.Range(bounds.min.x, bounds.max.x);
        float y = Random.Range(bounds.min.y, bounds.max.y);
        ExplosionEffect.Create(new Vector3(x, y, transform.position.z));
    }

    bool UpdateMissileTimer()
    {
        if (isDead || mainCamera == null || (GameManager.Instance != null && GameManager.Instance.IsGameOver))
        {
            return false;
        }

        // When the timer runs out it is reset to the full interval, not added to, so any overshoot
        // is dropped. The reset happens even if the missile cap blocked the volley.
        missileTimer -= Time.deltaTime;
        if (missileTimer > 0f)
        {
            return false;
        }

        bool firedMissileThisFrame = FireMissiles(false);
        missileTimer = GetCurrentMissileInterval();
        return firedMissileThisFrame;
    }

    // Phaseに応じた数の小惑星弾を、同時存在数の上限を超えない範囲で発射する。
    bool FireMissiles(bool resetTimerAfterFire)
    {
        // Example: with 3 missiles active and Stage3 phase 3 asking for 4, only one slot is free,
        // so one missile fires. resetTimerAfterFire is true for phase openings, so the regular
        // countdown starts again from that volley.
        int activeMissileCount = CountActiveBossMissiles();
        if (activeMissileCount >= MaxActiveBossMissiles)
        {
            if (resetTimerAfterFire)
            {
                ResetMissileTimer();
            }
            return false;
        }

        int requestedFireCount = GetCurrentMissileCount();
        int remainingSlots = MaxActiveBossMissiles - activeMissileCount;
        int fireCount = Mathf.Min(requestedFireCount, remainingSlots);

        if (useStage3DefenseBoss)
        {
            FireStage3NearBossMissiles(fireCount);
        }
        else
        {
            for (int i = 0; i < fireCount; i++)
            {
                FireMissile();
            }
        }

        if (resetTimerAfterFire)
        {
            ResetMissileTimer();
        }

        return fireCount > 0;
    }

    void FireMissile()
    {
        // Random.Range with ints excludes the upper bound, so the lane passed is 6, 7, 8 or 9.
        int specialLane = Random.Range(6, 10);
        BossMissile.CreateFromBoss(mainCamera, GetMissileLaunchPosition(), specialLane, missileDefenseDamage);
    }

    // Stage3 BOSS「要塞」の同時発射用。すべての発射位置はBOSS中心付近だが、最終X座標だけ左右へ分散する。
    void FireStage3NearBossMissiles(int fireCount)
    {
        // The three lanes are shuffled, so the first three missiles hit distinct lanes in random
        // order.
        int[] nearbyLaneNumbers = GetNearbyNormalLaneNumbers();
        ShuffleLaneNumbers(nearbyLaneNumbers);

        for (int i = 0; i < fireCount; i++)
        {
            // Index i % 3 reuses a lane for the fourth missile. Example: shuffled lanes [3, 1, 2]
            // with 4 missiles sends missile four to lane 3, 0.4 s later.
            float targetViewportX = LaneUtility.GetNormalLaneXByNumber(nearbyLaneNumbers[i % nearbyLaneNumbers.Length]);
            if (i >= nearbyLaneNumbers.Length)
            {
                StartCoroutine(FireStage3DelayedMissile(targetViewportX, SameLaneMissileDelay));
            }
            else
            {
                BossMissile.CreateFromBossToViewportX(mainCamera, GetMissileLaunchPosition(), targetViewportX, missileDefenseDamage);
            }
        }
    }

    // 同じレーンに複数発を落とす場合、先行発射後に少し遅らせて未発射分を狙う。
    IEnumerator FireStage3DelayedMissile(float targetViewportX, float delaySeconds)
    {
        // After the wait, the death, game-over and missile-cap checks are repeated, because any of
        // them may have changed during the delay.
        yield return new WaitForSeconds(delaySeconds);

        if (isDead || mainCamera == null || (GameManager.Instance != null && GameManager.Instance.IsGameOver))
        {
            yield break;
        }

        if (CountActiveBossMissiles() >= MaxActiveBossMissiles)
        {
            yield break;
        }

        BossMissile.CreateFromBossToViewportX(mainCamera, GetMissileLaunchPosition(), targetViewportX, missileDefenseDamage);
    }

    // BOSSに最も近い通常レーンを起点に、左右へ1レーンずつ広げた3レーンを対象にする。
    int[] GetNearbyNormalLaneNumbers()
    {
        // Nearest lane 1 or 2 gives lanes 1–3, nearest lane 4 or 5 gives lanes 3–5, and lane 3
        // gives lanes 2–4. The result is always three lanes inside 1–5.
        int nearestLaneNumber = GetNearestNormalLaneNumberToBoss();

        if (nearestLaneNumber <= 2)
        {
            return new int[] { 1, 2, 3 };
        }

        if (nearestLaneNumber >= 4)
        {
            return new int[] { 3, 4, 5 };
        }

        return new int[] { 2, 3, 4 };
    }

    int GetNearestNormalLaneNumberToBoss()
    {
        int bestLaneNumber = 3;
        float bestDistance = float.MaxValue;
        // Each normal lane's viewport X is turned into a world X at the boss depth so it can be
        // compared with the boss position.
        float depth = Mathf.Abs(transform.position.z - mainCamera.transform.position.z);

        for (int laneNumber = 1; laneNumber <= 5; laneNumber++)
        {
            float laneX = LaneUtility.GetNormalLaneXByNumber(laneNumber);
            float laneWorldX = mainCamera.ViewportToWorldPoint(new Vector3(laneX, 0f, depth)).x;
            float distance = Mathf.Abs(laneWorldX - transform.position.x);
            // The comparison is strict, so a tie keeps the lower lane number.
            if (distance < bestDistance)
            {
                bestDistance = distance;
                bestLaneNumber = laneNumber;
            }
        }

        return bestLaneNumber;
    }

    void ShuffleLaneNumbers(int[] laneNumbers)
    {
        for (int i = 0; i < laneNumbers.Length; i++)
        {
            // Fisher–Yates shuffle. The int Random.Range excludes its maximum, so swapIndex runs
            // from i to Length-1.
            int swapIndex = Random.Range(i, laneNumbers.Length);
            int temporary = laneNumbers[i];
            laneNumbers[i] = laneNumbers[swapIndex];
            laneNumbers[swapIndex] = temporary;
        }
    }

    // ミサイルやBOSS弾の発射口は下端付近。ただしStage1の小惑星弾は、
    // Viewport Yで一定の高さより下からは発射しない。
    Vector3 GetMissileLaunchPosition()
    {
        Vector3 launchPosition;
        if (bossCollider != null)
        {
            // Launches from the bottom edge of the collider at the boss's current X position.
            launchPosition = new Vector3(transform.position.x, bossCollider.bounds.min.y, transform.position.z);
        }
        else
        {
            launchPosition = transform.position;
        }

        if (stageId == StageId.Stage1 && mainCamera != null)
        {
            float depth = Mathf.Abs(launchPosition.z - mainCamera.transform.position.z);
            float minimumLaunchY = mainCamera.ViewportToWorldPoint(
                new Vector3(0.5f, Stage1MissileMinimumLaunchViewportY, depth)).y;
            // For Stage1 the boss centre starts at viewport Y 0.78 and the collider bottom lies
            // below it, so the launch point is raised to the 0.78 line.
            if (launchPosition.y < minimumLaunchY)
            {
                launchPosition.y = minimumLaunchY;
            }
        }

        return launchPosition;
    }

    void ResetMissileTimer()
    {
        missileTimer = GetCurrentMissileInterval();
    }

    int CountActiveBossMissiles()
    {
        // Counts every active BossMissile in the scene, whichever boss launched it.
        return Object.FindObjectsByType<BossMissile>(FindObjectsSortMode.None).Length;
    }

    void UpdatePhase()
    {
        // Stage1 and Stage2 have phases turned off and stay in phase 1.
        if (!usePhaseSystem)
        {
            return;
        }

        // One big hit can skip phases, for example 1 straight to 3. Only the new phase's opening
        // runs.
        int nextPhase = GetPhaseFromHp();
        if (nextPhase == currentPhase)
        {
            return;
        }

        currentPhase = nextPhase;

        // Both timers restart at the new phase's intervals, and any delayed summon is cancelled so
        // it cannot overlap with the opening summon.
        missileTimer = GetCurrentMissileInterval();
        summonTimer = GetCurrentSummonInterval();
        isSummonDelayed = false;
        delayedSummonTimer = 0f;

        if (GameManager.Instance != null)
        {
            GameManager.Instance.ShowBossPhase(currentPhase, true);
        }

        TriggerPhaseOpeningAction();
    }

    void TriggerPhaseOpeningAction()
    {
        ShortenOpeningTimers();

        // Stage3, Stage5 and the default stage use FireMissiles(true), which restarts the missile
        // countdown from this volley. The default branch is only reached by the default stage,
        // because Stage1 never changes phase.
        if (useStage3DefenseBoss)
        {
            FireMissiles(true);
            SummonStage3FastMinions();
        }
        else if (useStage4RouteBoss)
        {
            // Stage4 fires the vertical columns directly, without the Stage5 major-barrage
            // cooldown.
            FireStage5VerticalLineAttack();
            SummonStage4RouteMinions();
        }
        else if (useStage5FinalBoss)
        {
            FireMissiles(true);
            SummonStage5Minions();
            if (currentPhase >= 2)
            {
                RecordStage2SnipeTarget();
            }
            if (currentPhase == 4)
            {
                // At the phase 4 opening, a vertical attack starts the 2.5 s cooldown.
                // laneBlockTimer was capped to 2 s, so the first timed attempt fails and is
                // retried every 0.25 s until the cooldown ends.
                TryFireStage5VerticalLineAttack();
            }
            if (currentPhase >= 5)
            {
                TryFireStage5HoleBarrage();
            }
        }
        else
        {
            FireMissiles(true);
            SummonMinions();
        }
    }

    int GetPhaseFromHp()
    {
        // A maxHp of zero gives a rate of 0, which maps to the last phase.
        float hpRate = maxHp > 0f ? currentHp / maxHp : 0f;

        if (useStage5FinalBoss)
        {
            // Stage5 has five 20% bands, and a value exactly on a boundary goes to the later
            // phase. Example: 270 of 450 HP is 0.6, which is not above 0.6, so the phase is 3.
            if (hpRate > 0.8f)
            {
                return 1;
            }
            if (hpRate > 0.6f)
            {
                return 2;
            }
            if (hpRate > 0.4f)
            {
                return 3;
            }
            if (hpRate > 0.2f)
            {
                return 4;
            }
            return 5;
        }

        // Other stages: above 70% is phase 1, above 30% is phase 2, otherwise phase 3. Example:
        // 196 of 280 HP is exactly 0.7, so the phase is 2.
        if (hpRate > 0.7f)
        {
            return 1;
        }

        if (hpRate > 0.3f)
        {
            return 2;
        }

        return 3;
    }

    void UpdateSummonTimer(bool firedMissileThisFrame)
    {
        if (isDead || mainCamera == null || (GameManager.Instance != null && GameManager.Instance.IsGameOver))
        {
            return;
        }

        // While a summon is delayed, every frame with a volley restarts the 1 s wait, so the
        // summon comes 1 s after the last volley.
        if (isSummonDelayed)
        {
            if (firedMissileThisFrame)
            {
                // ミサイル発射フレーム後は、小惑星弾と潜水艦雑魚が同時に増えないように再度少し待つ。
                delayedSummonTimer = SummonDelayAfterMissile;
                return;
            }

            delayedSummonTimer -= Time.deltaTime;
            if (delayedSummonTimer <= 0f)
            {
                isSummonDelayed = false;
                SummonMinions();
                // After a summon, the timer restarts at the full interval. Time past zero is not
                // carried over.
                summonTimer = GetCurrentSummonInterval();
            }
            return;
        }

        summonTimer -= Time.deltaTime;
        if (summonTimer > 0f)
        {
            return;
        }

        // If a summon comes due on a volley frame, it is deferred instead of firing together with
        // the missiles.
        if (firedMissileThisFrame)
        {
            isSummonDelayed = true;
            delayedSummonTimer = SummonDelayAfterMissile;
            return;
        }

        SummonMinions();
        summonTimer = GetCurrentSummonInterval();
    }

    float GetCurrentSummonInterval()
    {
        // Stage4 and Stage5 use a fixed 8 s summon interval in every phase.
        if (useStage4RouteBoss)
        {
            return Stage4RouteSummonInterval;
        }

        if (useStage5FinalBoss)
        {
            return Stage5SummonInterval;
        }

        if (useStage3DefenseBoss)
        {
            switch (currentPhase)
            {
            case 2:
                return Stage3Phase2SummonInterval;
            case 3:
                return Stage3Phase3SummonInterval;
            default:
                return Stage3Phase1SummonInterval;
            }
        }

        switch (currentPhase)
        {
        case 2:
            return Phase2SummonInterval;
        case 3:
            return Phase3SummonInterval;
        default:
            return Phase1SummonInterval;
        }
    }

    float GetCurrentMissileInterval()
    {
        // Stage5 uses a fixed 6 s interval in every phase. Stage4 uses the general table below,
        // but its Update path never reads missileTimer.
        if (useStage5FinalBoss)
        {
            return Stage5MissileInterval;
        }

        if (useStage3DefenseBoss)
        {
            switch (currentPhase)
            {
            case 2:
                return Stage3Phase2MissileInterval;
            case 3:
                return Stage3Phase3MissileInterval;
            default:
                return Stage3Phase1MissileInterval;
            }
        }

        switch (currentPhase)
        {
        case 2:
            return Phase2MissileInterval;
        case 3:
            return Phase3MissileInterval;
        default:
            return Phase1MissileInterval;
        }
    }

    int GetCurrentMissileCount()
    {
        // Stage5 fires 1, 1, 2, 2, 1 missiles for phases 1 to 5. FireMissiles still limits each
        // volley to the free slots.
        if (useStage5FinalBoss)
        {
            switch (currentPhase)
            {
            case 3:
            case 4:
                return 2;
            case 5:
                return 1;
            default:
                return 1;
            }
        }

        if (useStage3DefenseBoss)
        {
            switch (currentPhase)
            {
            case 2:
                return 3;
            case 3:
                return 4;
            default:
                return 2;
            }
        }

        switch (currentPhase)
        {
        case 2:
            return 2;
        case 3:
            return 3;
        default:
            return 1;
        }
    }

    void SummonMinions()
    {
        if (useStage4RouteBoss)
        {
            SummonStage4RouteMinions();
            return;
        }

        if (useStage5FinalBoss)
        {
            SummonStage5Minions();
            return;
        }

        if (useStage3DefenseBoss)
        {
            SummonStage3FastMinions();
            return;
        }

        // General path: phase 1 summons 2 Basic minions, phase 2 summons 2 Basic and 1 Fast, and
        // phase 3 summons 3 Basic and 2 Fast.
        switch (currentPhase)
        {
        case 2:
            CreateRandomBossMinion(EnemyType.Basic);
            CreateRandomBossMinion(EnemyType.Basic);
            CreateRandomBossMinion(EnemyType.Fast);
            break;
        case 3:
            CreateRandomBossMinion(EnemyType.Basic);
            CreateRandomBossMinion(EnemyType.Basic);
            CreateRandomBossMinion(EnemyType.Basic);
            CreateRandomBossMinion(EnemyType.Fast);
            CreateRandomBossMinion(EnemyType.Fast);
            break;
        default:
            CreateRandomBossMinion(EnemyType.Basic);
            CreateRandomBossMinion(EnemyType.Basic);
            break;
        }
    }

    void CreateRandomBossMinion(EnemyType enemyType)
    {
        // Index 0–4 goes to the index-based lane getter. Spawn Y is random between viewport 0.86
        // and 0.96.
        float laneX = LaneUtility.GetNormalLaneX(Random.Range(0, 5));
        float spawnViewportY = Random.Range(0.86f, 0.96f);
        Enemy.CreateBossMinion(mainCamera, laneX, spawnViewportY, enemyType, bossMinionDefenseDamage);
    }

    void SummonStage3FastMinions()
    {
        // One Fast minion per phase number, so 1, 2 or 3.
        int summonCount = currentPhase;
        for (int i = 0; i < summonCount; i++)
        {
            CreateRandomStage3FastMinion();
        }
    }

    void CreateRandomStage3FastMinion()
    {
        // Lane number 1–9: numbers 1–5 map to normal lanes by number, and 6–9 are passed as they
        // are to GetSpecialLaneX.
        int laneNumber = Random.Range(1, 10);
        float laneX = laneNumber <= 5 ? LaneUtility.GetNormalLaneXByNumber(laneNumber) : LaneUtility.GetSpecialLaneX(laneNumber);
        float spawnViewportY = Random.Range(0.86f, 0.96f);
        Enemy.CreateBossMinion(mainCamera, laneX, spawnViewportY, EnemyType.Fast, bossMinionDefenseDamage);
    }

    void SummonStage4RouteMinions()
    {
        // Stage4ルート塞ぎ型：普通潜水艦のみを召喚する。
        CreateRandomStage4Minion(EnemyType.Basic);
        // One Basic minion per summon, and two from phase 3 on.
        if (currentPhase >= 3)
        {
            CreateRandomStage4Minion(EnemyType.Basic);
        }
    }

    void CreateRandomStage4Minion(EnemyType enemyType)
    {
        int laneNumber = Random.Range(1, 10);
        float laneX = laneNumber <= 5 ? LaneUtility.GetNormalLaneXByNumber(laneNumber) : LaneUtility.GetSpecialLaneX(laneNumber);
        float spawnViewportY = Random.Range(0.86f, 0.96f);
        Enemy.CreateBossMinion(mainCamera, laneX, spawnViewportY, enemyType, bossMinionDefenseDamage);
    }

    void SummonStage5Minions()
    {
        // Stage5 phases 1 to 5 summon 1 Fast, 2 Fast, 1 Split, 1 Split, then 2 Fast and 2 Split.
        switch (currentPhase)
        {
        case 2:
            CreateRandomStage5Minion(EnemyType.Fast);
            CreateRandomStage5Minion(EnemyType.Fast);
            break;
        case 3:
        case 4:
            CreateRandomStage5Minion(EnemyType.Split);
            break;
        case 5:
            CreateRandomStage5Minion(EnemyType.Fast);
            CreateRandomStage5Minion(EnemyType.Fast);
            CreateRandomStage5Minion(EnemyType.Split);
            CreateRandomStage5Minion(EnemyType.Split);
            break;
        default:
            CreateRandomStage5Minion(EnemyType.Fast);
            break;
        }
    }

    void CreateRandomStage5Minion(EnemyType enemyType)
    {
        int laneNumber = Random.Range(1, 10);
        float laneX = laneNumber <= 5 ? LaneUtility.GetNormalLaneXByNumber(laneNumber) : LaneUtility.GetSpecialLaneX(laneNumber);
        float spawnViewportY = Random.Range(0.86f, 0.96f);
        Enemy.CreateBossMinion(mainCamera, laneX, spawnViewportY, enemyType, bossMinionDefenseDamage);
    }

    void UpdateStage2AttackTimers()
    {
        if (isDead || mainCamera == null || (GameManager.Instance != null && GameManager.Instance.IsGameOver))
        {
            return;
        }

        threeWayTimer -= Time.deltaTime;
        // Adding the interval back keeps any overshoot, so the three-way fires every 4.5 s on
        // average. The first shot comes 2 s in, from the opening cap.
        if (threeWayTimer <= 0f)
        {
            threeWayTimer += Stage2ThreeWayInterval;
            FireStage2ThreeWay();
        }

        UpdateStage2SnipeTimer();
        UpdateStage2DefenseTankTimer();
    }

    void UpdateStage4RouteBossTimers()
    {
        if (isDead || mainCamera == null || (GameManager.Instance != null && GameManager.Instance.IsGameOver))
        {
            return;
        }

        // Stage4 runs its own two timers with += so overshoot carries over. Lane blocks use the
        // vertical columns at Stage4's 175 px/s speed.
        laneBlockTimer -= Time.deltaTime;
        if (laneBlockTimer <= 0f)
        {
            laneBlockTimer += Stage4RouteLaneBlockInterval;
            FireStage5VerticalLineAttack();
        }

        summonTimer -= Time.deltaTime;
        if (summonTimer <= 0f)
        {
            summonTimer += Stage4RouteSummonInterval;
            SummonStage4RouteMinions();
        }
    }

    void FireStage2ThreeWay()
    {
        Vector3 origin = GetProjectileOrigin();
        float speed = Stage2ProjectileSpeedPixels * GetWorldUnitsPerPixel(mainCamera);
        Color bulletColor = new Color(1f, 0.35f, 0.8f, 1f);

        // Three bullets at -16°, 0° and +16° from straight down, all at 180 px/s.
        BossProjectile.Create(mainCamera, origin, GetDownAngleDirection(-Stage2ThreeWayAngleDegrees) * speed, bulletColor);
        BossProjectile.Create(mainCamera, origin, Vector2.down * speed, bulletColor);
        BossProjectile.Create(mainCamera, origin, GetDownAngleDirection(Stage2ThreeWayAngleDegrees) * speed, bulletColor);
    }

    Vector2 GetDownAngleDirection(float angleDegrees)
    {
        float angleRadians = angleDegrees * Mathf.Deg2Rad;
        // A positive angle tilts toward +X. Example: 16° gives (0.276, -0.961), which is already
        // unit length.
        return new Vector2(Mathf.Sin(angleRadians), -Mathf.Cos(angleRadians)).normalized;
    }

    void UpdateStage2SnipeTimer()
    {
        // While a snipe is queued, only the 1 s delay counts down and the main snipe timer is
        // paused.
        if (hasPendingSnipe)
        {
            snipeDelayTimer -= Time.deltaTime;
            if (snipeDelayTimer <= 0f)
            {
                hasPendingSnipe = false;
                FireStage2Snipe();
            }
            return;
        }

        snipeTimer -= Time.deltaTime;
        if (snipeTimer <= 0f)
        {
            // RecordStage2SnipeTarget sets snipeTimer again right after this. Because the timer is
            // paused during the delay, snipes come every 9 s (8 s plus the 1 s delay).
            snipeTimer += useStage5FinalBoss ? Stage5SnipeInterval : Stage2SnipeInterval;
            RecordStage2SnipeTarget();
        }
    }

    void RecordStage2SnipeTarget()
    {
        PlayerController player = FindFirstObjectByType<PlayerController>();
        // With no PlayerController, the target is one unit below the origin, so the shot goes
        // straight down.
        pendingSnipeTarget = player != null ? player.transform.position : GetProjectileOrigin() + Vector3.down;
        snipeDelayTimer = Stage2SnipeDelay;
        snipeTimer = useStage5FinalBoss ? Stage5SnipeInterval : Stage2SnipeInterval;
        hasPendingSnipe = true;
    }

    void FireStage2Snipe()
    {
        Vector3 origin = GetProjectileOrigin();
        // The aim runs from the boss's current origin, which may have moved during the delay, to
        // the stored target.
        Vector2 direction = new Vector2(pendingSnipeTarget.x - origin.x, pendingSnipeTarget.y - origin.y);
        // A near-zero vector cannot be normalized into a usable direction, so the shot falls back
        // to straight down.
        if (direction.sqrMagnitude <= 0.001f)
        {
            direction = Vector2.down;
        }

        float speed = (useStage5FinalBoss ? Stage5SnipeSpeedPixels : Stage2SnipeSpeedPixels) * GetWorldUnitsPerPixel(mainCamera);
        BossProjectile.CreateSnipe(mainCamera, origin, direction.normalized * speed, new Color(1f, 0.95f, 0.25f, 1f));
    }

    void UpdateStage2DefenseTankTimer()
    {
        // While any tank is alive, the redeploy countdown is held at the full 15 s, so it starts
        // only after the last tank is gone.
        if (CountStage2DefenseTanks() > 0)
        {
            tankSummonTimer = Stage2DefenseTankRedeployInterval;
            return;
        }

        // A queued half-HP reinforcement deploys on the first frame with no tanks, without the 15
        // s wait.
        if (hasStage2PendingHpReinforcement)
        {
            hasStage2PendingHpReinforcement = false;
            DeployStage2DefenseTanks();
            return;
        }

        tankSummonTimer -= Time.deltaTime;
        if (tankSummonTimer <= 0f)
        {
            DeployStage2DefenseTanks();
        }
    }

    void DeployStage2DefenseTanks()
    {
        // No tanks are added while any remain, so at most one set of three is deployed at a time.
        if (mainCamera == null || CountStage2DefenseTanks() > 0)
        {
            return;
        }

        // Three stationary tanks on normal lanes 2, 3 and 4, at viewport Y 0.64.
        Enemy.CreateStationaryTank(mainCamera, LaneUtility.GetNormalLaneXByNumber(2), 0.64f);
        Enemy.CreateStationaryTank(mainCamera, LaneUtility.GetNormalLaneXByNumber(3), 0.64f);
        Enemy.CreateStationaryTank(mainCamera, LaneUtility.GetNormalLaneXByNumber(4), 0.64f);
        tankSummonTimer = Stage2DefenseTankRedeployInterval;
    }

    void TryReinforceStage2DefenseTanksByHp()
    {
        if (!useStage2Attacks || hasStage2HpReinforcedTanks || maxHp <= 0f)
        {
            return;
        }

        // Example: Stage2 has 240 HP, so the reinforcement triggers at 120 HP or below, once per
        // boss.
        float hpRate = currentHp / maxHp;
        if (hpRate > Stage2DefenseTankReinforceHpRate)
        {
            return;
        }

        hasStage2HpReinforcedTanks = true;
        if (CountStage2DefenseTanks() == 0)
        {
            DeployStage2DefenseTanks();
        }
        else
        {
            hasStage2PendingHpReinforcement = true;
        }
    }

    int CountStage2DefenseTanks()
    {
        int count = 0;
        // Scans every Enemy in the scene and counts names with the Stage2DefenseTank prefix.
        // During Stage2 this runs every frame.
        Enemy[] enemies = Object.FindObjectsByType<Enemy>(FindObjectsSortMode.None);
        foreach (Enemy enemy in enemies)
        {
            if (enemy != null && enemy.name.StartsWith("Stage2DefenseTank"))
            {
                count++;
            }
        }
        return count;
    }

    void UpdateStage5ExtraAttackTimers()
    {
        if (isDead || mainCamera == null || (GameManager.Instance != null && GameManager.Instance.IsGameOver))
        {
            return;
        }

        // The shared cooldown ticks first, so an attack due this frame sees the updated value.
        UpdateStage5MajorBarrageCooldown();

        // Stage5 reuses the Stage2 snipe timer from phase 2 on, at its own 8 s interval and 220
        // px/s speed.
        if (currentPhase >= 2)
        {
            UpdateStage2SnipeTimer();
        }

        if (currentPhase == 4)
        {
            // laneBlockTimer counts down only in phase 4, and stays frozen in the other phases.
            laneBlockTimer -= Time.deltaTime;
            if (laneBlockTimer <= 0f)
            {
                laneBlockTimer += Stage5LaneBlockInterval;
                if (!TryFireStage5VerticalLineAttack())
                {
                    // If the cooldown blocks the attack, it is retried within 0.25 s instead of
                    // waiting the full 9 s.
                    laneBlockTimer = Mathf.Min(laneBlockTimer, 0.25f);
                }
            }
        }

        if (currentPhase >= 5)
        {
            holeBarrageTimer -= Time.deltaTime;
            if (holeBarrageTimer <= 0f)
            {
                holeBarrageTimer += Stage5HoleBarrageInterval;
                if (!TryFireStage5HoleBarrage())
                {
                    // Same retry as the lane block. A blocked hole barrage tries again within 0.25
                    // s.
                    holeBarrageTimer = Mathf.Min(holeBarrageTimer, 0.25f);
                }
            }
        }
    }

    void UpdateStage5MajorBarrageCooldown()
    {
        if (stage5MajorBarrageCooldownTimer > 0f)
        {
            stage5MajorBarrageCooldownTimer -= Time.deltaTime;
        }
    }

    bool CanFireStage5MajorBarrage()
    {
        // The vertical lines and the hole barrage share this cooldown, so two major Stage5 attacks
        // are always at least 2.5 s apart.
        return stage5MajorBarrageCooldownTimer <= 0f;
    }

    void StartStage5MajorBarrageCooldown()
    {
        stage5MajorBarrageCooldownTimer = Stage5MajorBarrageCooldown;
    }

    bool TryFireStage5VerticalLineAttack()
    {
        if (!CanFireStage5MajorBarrage())
        {
            return false;
        }

        FireStage5VerticalLineAttack();
        StartStage5MajorBarrageCooldown();
        return true;
    }

    bool TryFireStage5HoleBarrage()
    {
        if (!CanFireStage5MajorBarrage())
        {
            return false;
        }

        FireStage5HoleBarrage();
        StartStage5MajorBarrageCooldown();
        return true;
    }

    void FireStage5VerticalLineAttack()
    {
        // There is an even chance of columns on normal lanes 1, 3 and 5 (21 bullets) or on lanes 2
        // and 4 (14 bullets).
        if (Random.value < 0.5f)
        {
            FireStage5VerticalBulletColumn(1);
            FireStage5VerticalBulletColumn(3);
            FireStage5VerticalBulletColumn(5);
            return;
        }

        FireStage5VerticalBulletColumn(2);
        FireStage5VerticalBulletColumn(4);
    }

    void FireStage5VerticalBulletColumn(int normalLaneNumber)
    {
        float laneX = LaneUtility.GetNormalLaneXByNumber(normalLaneNumber);
        float depth = Mathf.Abs(transform.position.z - mainCamera.transform.position.z);
        float worldUnitsPerPixel = GetWorldUnitsPerPixel(mainCamera);
        float speed = (useStage4RouteBoss ? Stage4RouteLaneBlockSpeedPixels : Stage5VerticalLineSpeedPixels) * worldUnitsPerPixel;
        float spacing = Stage5VerticalLineSpacingPixels * worldUnitsPerPixel;
        Color bulletColor = new Color(1f, 0.25f, 0.1f, 1f);
        // The column starts at viewport Y 1.04, just above the top edge.
        Vector3 topWorld = mainCamera.ViewportToWorldPoint(new Vector3(laneX, 1.04f, depth));

        for (int i = 0; i < Stage5VerticalLineBulletCount; i++)
        {
            // Seven bullets stacked 34 px apart make a 204 px column. All have the same speed, so
            // the column keeps its shape.
            Vector3 position = new Vector3(topWorld.x, topWorld.y - spacing * i, 0f);
            BossProjectile.Create(mainCamera, position, Vector2.down * speed, bulletColor, true);
        }
    }

    void FireStage5HoleBarrage()
    {
        Bounds playAreaBounds = PlayAreaUtility.GetWorldBounds(mainCamera);
        float safeCenterX = GetNextStage5HorizontalBarrageSafeX(playAreaBounds);
        float speed = Stage5HoleBarrageSpeedPixels * GetWorldUnitsPerPixel(mainCamera);
        // The hole is 200 px wide, so bullets within 100 px of the safe centre are skipped.
        float holeHalfWidth = Stage5HorizontalBarrageHoleWidthPixels * GetWorldUnitsPerPixel(mainCamera) * 0.5f;
        // Bullets start 24 px above the top of the play area.
        float startY = playAreaBounds.max.y + 24f * GetWorldUnitsPerPixel(mainCamera);
        // ステージ5中盤の横一列弾幕(21発)だけ、画面端回りを薄め過ぎないようX範囲を広げる。
        float columnSpacingWidth = playAreaBounds.size.x * Mathf.Max(1f, stage5HorizontalBarrageWidthMultiplier);
        // Example: a 4-unit play area times 1.5 gives 6 units from center-3 to center+3, with
        // bullets 0.3 apart. A centred hole 1 unit wide on each side skips the 7 bullets from -0.9
        // to +0.9 and fires 14. Bullets near the ends start outside the play area.
        float barrageMinX = playAreaBounds.center.x - columnSpacingWidth * 0.5f;
        float columnSpacing = columnSpacingWidth / (Stage5HorizontalBarrageBulletCount - 1);
        Color bulletColor = new Color(1f, 0.15f, 0.15f, 1f);

        for (int i = 0; i < Stage5HorizontalBarrageBulletCount; i++)
        {
            float x = barrageMinX + columnSpacing * i;
            if (Mathf.Abs(x - safeCenterX) <= holeHalfWidth)
            {
                continue;
            }

            Vector3 position = new Vector3(x, startY, 0f);
            BossProjectile.Create(mainCamera, position, Vector2.down * speed, bulletColor, true);
        }
    }

    float GetNextStage5HorizontalBarrageSafeX(Bounds playAreaBounds)
    {
        // 安全地帯の中心を左→中央→右→中央→左と順番に変え、同じX座標の弾だけ残る運ゲーを避ける。
        float[] safeCenterRates = { 0.2f, 0.5f, 0.8f, 0.5f, 0.2f };
        // Example: play-area x from -2 to 2 at rate 0.2 gives a safe centre of -1.2.
        float safeCenterRate = safeCenterRates[stage5HoleBarragePatternIndex];
        stage5HoleBarragePatternIndex = (stage5HoleBarragePatternIndex + 1) % safeCenterRates.Length;
        return Mathf.Lerp(playAreaBounds.min.x, playAreaBounds.max.x, safeCenterRate);
    }

    Vector3 GetProjectileOrigin()
    {
        // Same bottom-edge origin as GetMissileLaunchPosition, without the Stage1 height clamp.
        float originY;
        if (bossCollider != null)
        {
            originY = bossCollider.bounds.min.y;
        }
        else
        {
            originY = transform.position.y;
        }

        return new Vector3(transform.position.x, originY, transform.position.z);
    }

    void RemoveExistingMissiles()
    {
        BossMissile[] missiles = Object.FindObjectsByType<BossMissile>(FindObjectsSortMode.None);
        foreach (BossMissile missile in missiles)
        {
            // Boss missiles are removed through RemoveWithoutDamage, not Destroy.
            missile.RemoveWithoutDamage();
        }
    }

    void RemoveExistingBossProjectiles()
    {
        BossProjectile[] projectiles = Object.FindObjectsByType<BossProjectile>(FindObjectsSortMode.None);
        foreach (BossProjectile projectile in projectiles)
        {
            Destroy(projectile.gameObject);
        }
    }

    void RemoveExistingLaneBlockers()
    {
        BossLaneBlocker[] laneBlockers = Object.FindObjectsByType<BossLaneBlocker>(FindObjectsSortMode.None);
        foreach (BossLaneBlocker laneBlocker in laneBlockers)
        {
            Destroy(laneBlocker.gameObject);
        }
    }

    // BOSS撃破直後に、場に残っている敵をすべて取り除く。
    void RemoveExistingMinions()
    {
        // The Stage2 defense tanks are Enemy objects, so they are removed here too.
        Enemy[] minions = Object.FindObjectsByType<Enemy>(FindObjectsSortMode.None);
        foreach (Enemy minion in minions)
        {
            Destroy(minion.gameObject);
        }
    }

    void UpdateHitColor()
    {
        if (spriteRenderer == null)
        {
            return;
        }

        // Brightness runs from 1 at full HP down to 0.55 at zero. Example: half HP gives 0.775.
        float hpRate = maxHp > 0f ? currentHp / maxHp : 0f;
        float brightness = Mathf.Lerp(0.55f, 1f, hpRate);
        if (usesCustomSprite)
        {
            // A custom sprite is darkened with a grey tint. The fallback square keeps its purple
            // hue, scaled by the same brightness.
            spriteRenderer.color = new Color(brightness, brightness, brightness, 1f);
        }
        else
        {
            spriteRenderer.color = new Color(0.45f * brightness, 0.05f * brightness, 0.45f * brightness, 1f);
        }
    }

    static float GetWorldUnitsPerPixel(Camera cameraToUse)
    {
        if (cameraToUse != null && cameraToUse.orthographic && Screen.height > 0)
        {
            // Orthographic size × 2 ÷ screen height, for example 5 × 2 ÷ 1000 = 0.01. For a
            // perspective camera, a null camera or zero height it returns 1, and pixel constants
            // are then used as world units.
            return cameraToUse.orthographicSize * 2f / Screen.height;
        }
        return 1f;
    }

    static Sprite GetWhiteSquareSprite()
    {
        // The Unity null check also rebuilds the sprite if the cached one was destroyed.
        if (whiteSquareSprite == null)
        {
            Texture2D texture = new Texture2D(1, 1);
            texture.name = "BossWhiteSquareTexture";
            texture.SetPixel(0, 0, Color.white);
            texture.Apply();

            // Centre pivot at 1 pixel per unit makes the sprite one world unit square.
            whiteSquareSprite = Sprite.Create(
                texture,
                new Rect(0f, 0f, 1f, 1f),
                new Vector2(0.5f, 0.5f),
                1f);
            whiteSquareSprite.name = "BossWhiteSquareSprite";
        }

        return whiteSquareSprite;
    }
}
