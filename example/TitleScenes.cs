// The title screen and the intro that loads on top of it.
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;

public static class TitleScenes
{
    public static void TitleScreen()
    {
        GameObject root = Build.Obj("Title");
        Build.Add<TitleController>(root);
        Build.Add<AudioListener>(Build.Obj("Main Camera", root.transform, new Vector3(0, 10, -10), "MainCamera"));
        GameObject logo = Build.Obj("Logo", root.transform);
        Build.Add<Image>(logo);
        // The reloader's allRootGOs holds only the Title root; the reloader, global logic, fade
        // canvas, scene controller and music objects are separate roots outside it.
        Build.Add<SceneReloader>(Build.Obj("SceneReloader"), r => r.allRootGOs = new[] { root });
        Build.Add<GlobalGameLogic>(Build.Obj("GlobalGameLogic"));
        GameObject fade = Build.Obj("WhiteScreenCanvas");
        Build.Child<Image>(fade.transform, "WhiteScreen");
        // The Canvas is added to the fade object inside this lambda and handed to the controller;
        // its WhiteScreen image child was built just before.
        Build.Add<SceneController>(Build.Obj("SceneController"), s => s.whiteScreenCanvas = Build.Add<Canvas>(fade));
        GameObject menuMusic = Build.Obj("MenuMusicController");
        menuMusic.AddComponent<AudioSource>().clip = new AudioClip { name = "MenuMusic" };
        Build.Add<MenuMusicController>(menuMusic);
    }

    public static void Intro()
    {
        GameObject intro = Build.Obj("Intro");
        // IntroWait gets a PlayableDirector and an AudioSource on its own Intro object, and the
        // source holds a placeholder clip.
        Build.Add<IntroWait>(intro, w =>
        {
            w.playDir = intro.AddComponent<PlayableDirector>();
            w.audioSrc = intro.AddComponent<AudioSource>();
            w.audioSrc.clip = new AudioClip { name = "IntroSound" };
        });
    }
}
