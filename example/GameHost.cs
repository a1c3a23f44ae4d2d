// The host's part of the start: the platform, the scenes the scripts load, the frames.
using NDream.AirConsole;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class GameHost
{
    public static AirConsole platform;

    /// <summary>Fresh engine and platform, scenes registered, the title screen loaded and ready.</summary>
    public static void Start(System.Action hooks = null)
    {
        EngineHost.Reset();
        Build.mixer = new UnityEngine.Audio.AudioMixer { name = "Master" };
        hooks?.Invoke();
        SceneManager.RegisterScene("TitleScreen", 0, TitleScenes.TitleScreen);
        SceneManager.RegisterScene("Intro", 1, TitleScenes.Intro);
        SceneManager.RegisterScene("LevelOverview", 2, OverviewScene.Build);
        SceneManager.RegisterScene("_TestLevel", 4, LevelScene.Build);
        SceneManager.RegisterScene("LevelEvaluation", 5, ResultsScene.Build);
        SceneManager.RegisterScene("VehicleAssembly", 3, GarageScene.Build);
        SceneManager.RegisterScene("Arena2", 6, ArenaScene.Build);
        SceneManager.RegisterScene("ArenaEndScreen", 7, ArenaEndScene.Build);
        var go = new GameObject("AirConsole");
        platform = go.AddComponent<AirConsole>();
        Object.DontDestroyOnLoad(go);
        SceneManager.LoadNow("TitleScreen");
        EngineHost.Frame();
        platform.HostReady();
    }
}
