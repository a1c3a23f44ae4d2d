using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// Persistent menu music that fades in on menu scenes and is muted elsewhere, driven through the
/// exposed mixer parameter "menuVolume" in dB.
/// </summary>
public class MenuMusicController : MonoBehaviour
{
    public AudioMixerGroup menuMixerGroup;

    private AudioSource menuMusicAudioSrc;

    private static MenuMusicController _instance;

    private string activeSceneName;

    /// <summary>
    /// These values are mixer dB levels. 0 is full volume, -80 is muted, and -25 is the floor fades
    /// start from or stop at.
    /// </summary>
    private float maxVol = 0f;
    private float currentVol;
    private float silentVol = -80f;
    private float minVol = -25f;

    /// <summary>
    /// A change of 0.8 dB per frame means a fade from -25 to 0 takes about 32 frames.
    /// </summary>
    private float fadeStep = 0.8f;

    private WaitForEndOfFrame wff = new WaitForEndOfFrame();

    public static MenuMusicController instance
    {
        get
        {
            // If _instance hasn't been set yet, we grab it from the scene!
            // This will only happen the first time this reference is used.
            if (_instance == null)
            {
                _instance = GameObject.FindObjectOfType<MenuMusicController>();

                if (_instance == null)
                {
                    Debug.Log("didn't find MenuMusicController instance, making new one");
                    _instance = new GameObject("MenuMusicController").AddComponent<MenuMusicController>();
                }

                DontDestroyOnLoad(_instance.gameObject);
            }

            return _instance;
        }
    }

    // Use this for initialization
    void Awake ()
    {
        // A second copy arriving with a scene is destroyed, so only one keeps playing and
        // subscribes to sceneLoaded.
        if (instance != null && instance != this)
        {
            Destroy(this.gameObject);
            return;
        }

        menuMusicAudioSrc = GetComponent<AudioSource>();

        UnityEngine.SceneManagement.SceneManager.sceneLoaded += OnLevelLoad;
    }

    void OnLevelLoad(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode mode)
    {
        Debug.Log("Scene loaded: " + scene.name);
        activeSceneName = scene.name;

        //only have it playing on some screens
        if (scene.name == "LevelOverview" || scene.name == "LevelEvaluation" || scene.name == "ArenaEndScreen")
        {
            // The coroutine is run on the singleton so it keeps going even if this object is the
            // duplicate being destroyed.
            instance.StartCoroutine(FadeInMenuMusic());
        }
        else if (menuMixerGroup != null && scene.name != "VehicleAssembly") //don't reset VA volume, because we might start comign back into it after showing a persistent notification through Instantiate Prefab, which does load the MenuMusicController prefab again
        {
            menuMixerGroup.audioMixer.SetFloat("menuVolume", silentVol);
        }
    }


    private IEnumerator FadeInMenuMusic()
    {
        if (menuMixerGroup != null)
        {
            menuMixerGroup.audioMixer.GetFloat("menuVolume", out currentVol);
            // Starting from -25 rather than -80 skips the long silent part of the fade.
            if (currentVol < minVol) { currentVol = minVol; }

            if (!menuMusicAudioSrc.isPlaying) { menuMusicAudioSrc.Play(); }

            while (currentVol < maxVol) {
                currentVol = Mathf.Min(currentVol + fadeStep, maxVol);
                menuMixerGroup.audioMixer.SetFloat("menuVolume", currentVol);

                yield return wff;
            }
        }
    }

    /// <summary>
    /// Fades out only when leaving LevelOverview for a scene other than VehicleAssembly. Otherwise
    /// the music keeps playing into that scene.
    /// </summary>
    public IEnumerator FadeOutMenuMusic(string newScene)
    {
        //quickly decrease volume to silence
        if (menuMixerGroup != null && activeSceneName == "LevelOverview" && newScene != "VehicleAssembly")
        {
            currentVol = maxVol;
            while (currentVol > minVol) {
                currentVol -= fadeStep;
                menuMixerGroup.audioMixer.SetFloat("menuVolume", currentVol);

                yield return wff;
            }
            // After reaching -25, the volume jumps straight to -80 to finish the fade-out.
            currentVol = silentVol;
            menuMixerGroup.audioMixer.SetFloat("menuVolume", currentVol);
        }
    }
}
