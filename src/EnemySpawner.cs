/*
 * Spawns enemies on a fixed timer while the game is running. Each spawn picks a random X inside
 * the play area's inner edges and the next type from a repeating list, then creates the enemy near
 * the top of the main camera's view. Spawning pauses at game over and stops for good if no main
 * camera is found.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class EnemySpawner : MonoBehaviour
{
    private const string GameSceneName = "GameScene";
    private const bool UseLegacyContinuousSpawner = false;

    [SerializeField]
    private float spawnInterval = 2f;

    private readonly EnemyType[] testSpawnOrder =
    {
        EnemyType.Basic,
        EnemyType.Fast,
        EnemyType.Tank,
        EnemyType.Split
    };

    private Camera mainCamera;
    private float spawnTimer;
    private int nextEnemyTypeIndex;

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    private static void ResetStatics()
    {
        // Removes the scene-load handler at subsystem registration, so a stale subscription does
        // not carry over into a fresh play session.
        SceneManager.sceneLoaded -= CreateSpawnerAfterSceneLoad;
    }

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void RegisterSceneLoadedEvent()
    {
    }

    private static void CreateSpawnerAfterSceneLoad(Scene scene, LoadSceneMode mode)
    {
        // Acts only for the game scene, and only when no spawner exists yet, so at most one
        // spawner is created this way.
        if (scene.name != GameSceneName)
        {
            return;
        }

        if (FindFirstObjectByType<EnemySpawner>() != null)
        {
            return;
        }

        GameObject spawnerObject = new GameObject("EnemySpawner");
        spawnerObject.AddComponent<EnemySpawner>();
    }

    private void Start()
    {
        mainCamera = Camera.main;
        if (mainCamera == null)
        {
            Debug.LogError("EnemySpawner: MainCamera タグの付いた Camera が必要です。");
            // Disabling the component stops Update, so spawning never runs without a camera.
            enabled = false;
            return;
        }

        // One enemy appears at once, before the first interval has passed.
        SpawnEnemy();
    }

    private void Update()
    {
        if (GameManager.Instance != null && GameManager.Instance.IsGameOver)
        {
            return;
        }

        spawnTimer += Time.deltaTime;

        if (spawnTimer >= spawnInterval)
        {
            // Subtracting keeps the remainder, so spawns stay on schedule: with a 2-second
            // interval, a timer of 2.03 leaves 0.03. At most one enemy spawns per frame.
            spawnTimer -= spawnInterval;
            SpawnEnemy();
        }
    }

    private void SpawnEnemy()
    {
        float laneViewportX = Random.Range(PlayAreaUtility.GetInnerLeftViewportX(), PlayAreaUtility.GetInnerRightViewportX());
        EnemyType enemyType = GetNextEnemyType();

        Enemy.Create(mainCamera, laneViewportX, enemyType);
    }

    private EnemyType GetNextEnemyType()
    {
        EnemyType type = testSpawnOrder[nextEnemyTypeIndex];
        // The index wraps modulo the list length, cycling Basic, Fast, Tank, Split.
        nextEnemyTypeIndex = (nextEnemyTypeIndex + 1) % testSpawnOrder.Length;
        return type;
    }
}
