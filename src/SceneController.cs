/*
 * Keeps one persistent SceneController that changes scenes behind a white fade. LoadSceneWithDelay
 * fades in, marks the Loading state on AirConsole and starts an asynchronous load with activation
 * held back and time frozen. After the fade, the scene is either activated at once or shown after
 * an AirConsole ad, in which case AdOver activates it when the ad ends. OnLevelLoad, hooked to
 * sceneLoaded, fades out, clears the loading flag two seconds later, sets up A-B logging on
 * LevelOverview, logs the first gameplay level of a session and can re-enable input.
 */
using System.Collections;
using System.Collections.Generic;
using NDream.AirConsole;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SceneController : MonoBehaviour {
    private static SceneController _instance;

    public GameObject whiteScreenPrefab;
    public Canvas whiteScreenCanvas;
    public AudioMixerGroup masterAudio;
    private AsyncOperation asyncOp;
    /// <summary>
    /// True from the start of a load until two seconds after the new scene has loaded.
    /// LoadSceneWithDelay refuses new loads while it is set.
    /// </summary>
    private bool sceneIsLoading;
    private static Image _whiteScreenImage;
    private bool forceAllowInputInNextScene;

    private static float fadeDuration = 1.5f;


    public bool SceneIsLoading { get { return sceneIsLoading; } }

    /// <summary>
    /// Resolved lazily and cached: it uses the Image under whiteScreenCanvas if one is assigned,
    /// otherwise under a new instance of whiteScreenPrefab. It stays null when no prefab is set, so
    /// every fade call checks it first.
    /// </summary>
    private static Image whiteScreenImage {
        get {
            if (_whiteScreenImage == null) {
                if (instance.whiteScreenPrefab != null) {
                    if (instance.whiteScreenCanvas == null) {
                        var go = Instantiate(instance.whiteScreenPrefab);
                        _whiteScreenImage = go.GetComponentInChildren<Image>();
                    }
                    else {
                        _whiteScreenImage = instance.whiteScreenCanvas.GetComponentInChildren<Image>();
                    }
                }
            }
            return _whiteScreenImage;
        }
    }

    /// <summary>
    /// Finds an existing controller or creates one on a new GameObject, then marks it
    /// DontDestroyOnLoad so it survives scene changes.
    /// </summary>
    public static SceneController instance {
        get {
            if (_instance == null) {
                _instance = FindObjectOfType<SceneController>();
                if (_instance == null) {
                    Debug.Log("didn't find SceneController instance, making new one");
                    var go = new GameObject("SceneController");
                    _instance = go.AddComponent<SceneController>();
                }
                DontDestroyOnLoad(_instance.gameObject);
            }
            return _instance;
        }
    }

    /// <summary>
    /// The subscriptions made here are removed in OnDestroy.
    /// </summary>
    private void Awake() {
        SceneManager.sceneLoaded += OnLevelLoad;
        AirConsole.instance.onAdShow += OnAdShown;
        AirConsole.instance.onAdComplete += AdOver;
    }

    /// <summary>
    /// Requests for the active scene are ignored unless allowSameScene is set, and requests made
    /// during a load are dropped. forceAllowInput is kept until the next scene loads.
    /// </summary>
    public void LoadSceneWithDelay(string sceneName, bool allowAd = false, bool allowSameScene = false, bool forceAllowInput = false) {
        if (SceneManager.GetActiveScene().name != sceneName || allowSameScene) {
            Debug.LogWarning("load scene " + sceneName + ". sceneIsLoading: " + sceneIsLoading + ", force allow input: " + forceAllowInput);
            if (!sceneIsLoading) {
                Debug.LogWarning("start loading scene " + sceneName);
                FadeToWhite();
                MenuMusicController.instance.StartCoroutine(MenuMusicController.instance.FadeOutMenuMusic(sceneName));
                forceAllowInputInNextScene = forceAllowInput;
                AirConsole.instance.SetCustomDeviceState(GameStateManager.NewScene(AirConsole.instance.GetCustomDeviceState(0), "Loading"));
                if (whiteScreenImage != null) {
                    // LevelOverview gets its own loading background. Every other scene uses the
                    // generic fade sprite.
                    if (sceneName == "LevelOverview") {
                        whiteScreenImage.sprite = Resources.Load("LoadingLO-bg", typeof(Sprite)) as Sprite;
                        whiteScreenImage.color = Color.white;
                    }
                    else {
                        whiteScreenImage.sprite = Resources.Load("fadeScreenWithText", typeof(Sprite)) as Sprite;
                        whiteScreenImage.color = Color.white;
                    }
                }
                StartCoroutine(DelaySceneLoading(sceneName, allowAd));
            }
            else {
                Debug.LogWarning("prevented double-loading scene " + sceneName);
            }
        }
        else {
            Debug.LogWarning("scenecontroller was told to load scene " + sceneName + " but active scene is already " + SceneManager.GetActiveScene().name);
        }
    }

    public static void FadeToWhite() {
        if (whiteScreenImage != null) {
            Debug.Log("_________________FADING IN _____________________. WhiteScreenImage: " + whiteScreenImage.name + ", is child of " + whiteScreenImage.transform.parent.name);
            whiteScreenImage.CrossFadeAlpha(1f, fadeDuration, true);
        }
    }

    public static void FadeWhiteOut(bool delay) {
        if (delay) {
            instance.StartCoroutine(instance.WaitAndFade());
        }
        else if (whiteScreenImage != null)
            whiteScreenImage.CrossFadeAlpha(0f, fadeDuration, true);
    }

    private IEnumerator WaitAndFade() {
        yield return new WaitForSeconds(0.5f);
        if (whiteScreenImage != null)
            whiteScreenImage.CrossFadeAlpha(0f, fadeDuration, true);
    }

    /// <summary>
    /// Time.timeScale is 0 here, so the wait must use real time; a scaled WaitForSeconds would not
    /// complete. Activation stays off so the new scene does not appear before the fade is done.
    /// </summary>
    private IEnumerator DelaySceneLoading(string sceneName, bool allowAd) {
        Debug.LogWarning("started level loading coroutine for " + sceneName);
        sceneIsLoading = true;
        Time.timeScale = 0;
        asyncOp = SceneManager.LoadSceneAsync(sceneName);
        asyncOp.allowSceneActivation = false;

        yield return new WaitForSecondsRealtime(fadeDuration);
        // Leaving the title screen switches off its intro root objects through SceneReloader
        // before the new scene is shown.
        if (SceneManager.GetActiveScene().name == "TitleScreen") {
            FindObjectOfType<SceneReloader>().DisableEverythingInIntro();
        }
        if (allowAd == false) {
            asyncOp.allowSceneActivation = true;
            Time.timeScale = 1;
        }
        else {
            AirConsole.instance.ShowAd();
        }
    }

    /// <summary>
    /// Sets the mixer's master volume to -80 dB while an ad plays. AdOver sets it back to 0 dB.
    /// </summary>
    private void OnAdShown() {
        if (masterAudio != null) {
            masterAudio.audioMixer.SetFloat("masterVolume", -80);
        }
    }

    /// <summary>
    /// Runs whether or not the ad was actually shown, and resumes the held scene load with normal
    /// time.
    /// </summary>
    private void AdOver(bool wasShown) {
        if (masterAudio != null) {
            masterAudio.audioMixer.SetFloat("masterVolume", 0);
        }
        asyncOp.allowSceneActivation = true;
        Time.timeScale = 1;
    }

    private void OnLevelLoad(Scene scene, LoadSceneMode mode) {
        // Ambient light is reset to the same grey on every scene load.
        RenderSettings.ambientLight = new Color(0.6698113f, 0.6698113f, 0.6698113f);

        StartCoroutine(AllowLoadingNewScene());
        // The title and intro scenes keep the white screen. Other scenes fade it out after a
        // half-second delay.
        if (scene.name != "TitleScreen" && scene.name != "Intro" && whiteScreenImage != null) {
            FadeWhiteOut(true);
        }
        if (scene.name == "LevelOverview" && AirConsole.instance.IsAirConsoleUnityPluginReady()) {
            GlobalGameLogic.SetUpABTesting();
            if (AirConsole.instance.GetPremiumDeviceIds().Count > 0) {
                Debug.LogWarning("Heroes in this session, A-B logging is disabled");
                GlobalGameLogic.abTestLoggingEnabled = false;
            }
            else {
                Debug.LogWarning("No Heroes in this session, A-B logging is enabled");
                GlobalGameLogic.abTestLoggingEnabled = true;
            }
        }

        // Only gameplay levels count, since menu, evaluation, assembly, title and intro scenes are
        // excluded, and the global flag limits the event to once per session.
        if (scene.name != "LevelOverview" && scene.name != "LevelEvaluation" && scene.name != "VehicleAssembly" && scene.name != "TitleScreen" && scene.name != "Intro" && !GlobalGameLogic.loggedFirstLevelStartInSession) {
            string sceneLoadingText = "loaded first level of session: " + scene.name;
            Debug.LogWarning("_______Analytics Call: " + sceneLoadingText);
            Analytics.CustomEvent("first_level_of_session", new Dictionary<string, object>
    {
      { "name", scene.name },
    });
            GlobalGameLogic.loggedFirstLevelStartInSession = true;
        }

        // The flag applies to one load only and is reset right after use.
        if (forceAllowInputInNextScene) {
            StartCoroutine(ForceAllowInput());
        }
        forceAllowInputInNextScene = false;
    }

    /// <summary>
    /// One second after the load, it re-enables input on the first GameLogic found in the new
    /// scene.
    /// </summary>
    private IEnumerator ForceAllowInput() {
        yield return new WaitForSeconds(1);
        FindObjectOfType<GameLogic>().allowInput = true;
    }

    private IEnumerator AllowLoadingNewScene() {
        yield return new WaitForSeconds(2f);
        sceneIsLoading = false;
    }

    private void OnDestroy() {
        SceneManager.sceneLoaded -= OnLevelLoad;
        if (AirConsole.instance != null) {
            AirConsole.instance.onAdShow -= OnAdShown;
            AirConsole.instance.onAdComplete -= AdOver;
        }
    }
}
