/*
 * Reloads the intro through TitleController once when reloadNow is set, then clears the flag. It
 * also switches off the listed root objects on request.
 */
using UnityEngine;

public class SceneReloader : MonoBehaviour {
    public bool reloadNow;
    private TitleController tc;
    public GameObject[] allRootGOs;

    private void Start() {
        tc = FindObjectOfType<TitleController>();
    }

    private void Update() {
        if (reloadNow && tc != null) {
            tc.ReloadIntroScene();
            reloadNow = false;
        }
    }

    public void DisableEverythingInIntro() {
        Debug.Log("disable everything, length " + allRootGOs.Length);
        for (int i = 0; i < allRootGOs.Length; i++) {
            allRootGOs[i].SetActive(false);
        }
    }
}
