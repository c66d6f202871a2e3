/*
 * Shows a logo over a black screen when the scene named SplashSceneName loads, then switches to
 * the scene named TitleSceneName. A static handler on SceneManager.sceneLoaded creates the manager
 * object when that scene has none. Its Start sets up a camera, loads the logo and builds a canvas
 * in code. It then runs a coroutine that fades the logo in, holds it and fades it out before
 * loading the next scene. The fade only changes the CanvasGroup made in CreateSplashUI, so the UI
 * must exist before the coroutine starts.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

[DisallowMultipleComponent]
public class SplashManager : MonoBehaviour
{
    private const string SplashSceneName = "SplashScene";
    private const string TitleSceneName = "GameScene";
    private const string DefaultLogoResourcePath = "dalvalio";

    [Header("Splash")]
    [SerializeField] private Sprite logoSprite;
    /// <summary>
    /// Inspector values override these defaults; a display time below 0 counts as 0, and fade times
    /// below 0.01 s count as 0.01 s.
    /// </summary>
    [SerializeField] private Vector2 logoSize = new Vector2(640f, 220f);
    [SerializeField] private float fadeInTime = 0.6f;
    [SerializeField] private float displayTime = 2.0f;
    [SerializeField] private float fadeOutTime = 0.6f;

    private CanvasGroup logoCanvasGroup;

    /// <summary>
    /// Runs early in each play session and detaches the handler, so a handler left from an earlier
    /// editor session with domain reload disabled is not called twice.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    private static void ResetStaticEvents()
    {
        SceneManager.sceneLoaded -= CreateSplashManagerAfterSceneLoad;
    }

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSplashScreen)]
    private static void RegisterSceneLoadedEvent()
    {
        // Removing before adding keeps at most one subscription, even if this method runs more
        // than once.
        SceneManager.sceneLoaded -= CreateSplashManagerAfterSceneLoad;
        SceneManager.sceneLoaded += CreateSplashManagerAfterSceneLoad;
    }

    private static void CreateSplashManagerAfterSceneLoad(Scene scene, LoadSceneMode mode)
    {
        if (scene.name != SplashSceneName)
        {
            return;
        }

        // An instance already placed in the scene is used instead, so no second manager is
        // created.
        if (FindFirstObjectByType<SplashManager>() != null)
        {
            return;
        }

        GameObject managerObject = new GameObject("SplashManager");
        managerObject.AddComponent<SplashManager>();
    }

    private void Start()
    {
        PrepareCamera();
        // LoadLogoIfNeeded must run before CreateSplashUI, which puts the sprite on the image.
        LoadLogoIfNeeded();
        CreateSplashUI();
        StartCoroutine(PlaySplashSequence());
    }

    private void LoadLogoIfNeeded()
    {
        if (logoSprite != null)
        {
            return;
        }

        // Resources.Load returns null when no Sprite exists at that path; the splash then runs
        // with an invisible logo.
        logoSprite = Resources.Load<Sprite>(DefaultLogoResourcePath);

        if (logoSprite == null)
        {
            Debug.LogWarning("SplashManager: Logo Sprite is missing. Assign Logo Sprite in Inspector or place it at Resources/dalvalio.");
        }
    }

    private void PrepareCamera()
    {
        Camera mainCamera = Camera.main;

        if (mainCamera == null)
        {
            GameObject cameraObject = new GameObject("Main Camera");
            // The MainCamera tag makes the new camera the one Camera.main returns from then on.
            cameraObject.tag = "MainCamera";
            mainCamera = cameraObject.AddComponent<Camera>();
            mainCamera.orthographic = true;
            mainCamera.orthographicSize = 5f;
            cameraObject.transform.position = new Vector3(0f, 0f, -10f);
        }

        mainCamera.clearFlags = CameraClearFlags.SolidColor;
        mainCamera.backgroundColor = Color.black;

        // Adds a listener only when the scene has none, since Unity warns when it finds zero or
        // several.
        if (FindFirstObjectByType<AudioListener>() == null)
        {
            mainCamera.gameObject.AddComponent<AudioListener>();
        }
    }

    private void CreateSplashUI()
    {
        GameObject canvasObject = new GameObject("SplashCanvas");
        canvasObject.transform.SetParent(transform, false);

        Canvas canvas = canvasObject.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        // Overlay canvases draw in sortingOrder, so 300 puts the splash above overlay canvases
        // with lower values.
        canvas.sortingOrder = 300;

        CanvasScaler scaler = canvasObject.AddComponent<CanvasScaler>();
        HyakkiUIUtility.ConfigureCanvasScaler(scaler);

        canvasObject.AddComponent<GraphicRaycaster>();

        Image blackBackground = CreateImage(canvasObject.transform, "BlackBackground", Vector2.zero, new Vector2(1280f, 720f));
        blackBackground.color = Color.black;

        GameObject logoGroup = new GameObject("LogoGroup");
        logoGroup.transform.SetParent(canvasObject.transform, false);

        logoCanvasGroup = logoGroup.AddComponent<CanvasGroup>();
        // Starts fully transparent so the logo stays hidden until the first fade frame.
        logoCanvasGroup.alpha = 0f;

        RectTransform logoGroupRect = logoGroup.AddComponent<RectTransform>();
        logoGroupRect.anchorMin = new Vector2(0.5f, 0.5f);
        logoGroupRect.anchorMax = new Vector2(0.5f, 0.5f);
        logoGroupRect.pivot = new Vector2(0.5f, 0.5f);
        logoGroupRect.anchoredPosition = Vector2.zero;
        logoGroupRect.sizeDelta = logoSize;

        Image logoImage = CreateImage(logoGroup.transform, "LogoSprite", Vector2.zero, logoSize);
        logoImage.sprite = logoSprite;
        // An Image with no sprite draws a solid rectangle, so it is made fully transparent when
        // the logo failed to load.
        logoImage.color = logoSprite != null ? Color.white : Color.clear;
        logoImage.preserveAspect = true;
    }

    private Image CreateImage(Transform parent, string objectName, Vector2 anchoredPosition, Vector2 size)
    {
        GameObject imageObject = new GameObject(objectName);
        imageObject.transform.SetParent(parent, false);

        Image image = imageObject.AddComponent<Image>();
        image.raycastTarget = false;

        RectTransform rect = image.rectTransform;
        rect.anchorMin = new Vector2(0.5f, 0.5f);
        rect.anchorMax = new Vector2(0.5f, 0.5f);
        rect.pivot = new Vector2(0.5f, 0.5f);
        rect.anchoredPosition = anchoredPosition;
        rect.sizeDelta = size;

        return image;
    }

    private IEnumerator PlaySplashSequence()
    {
        yield return FadeLogo(0f, 1f, fadeInTime);
        yield return new WaitForSeconds(Mathf.Max(0f, displayTime));
        yield return FadeLogo(1f, 0f, fadeOutTime);

        // LoadSceneMode.Single unloads the splash scene, and this manager and its canvas with it.
        SceneManager.LoadScene(TitleSceneName, LoadSceneMode.Single);
    }

    private IEnumerator FadeLogo(float fromAlpha, float toAlpha, float duration)
    {
        float timer = 0f;
        // The 0.01 floor avoids dividing by zero, so a duration of 0 fades in about one frame.
        // Time.deltaTime is scaled, so the fade stalls while Time.timeScale is 0. Example: fading
        // in over 0.6 s, alpha reaches 0.5 once the timer reaches 0.3.
        float safeDuration = Mathf.Max(0.01f, duration);

        while (timer < safeDuration)
        {
            timer += Time.deltaTime;
            logoCanvasGroup.alpha = Mathf.Lerp(fromAlpha, toAlpha, Mathf.Clamp01(timer / safeDuration));
            yield return null;
        }

        logoCanvasGroup.alpha = toAlpha;
    }
}
