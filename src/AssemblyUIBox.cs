/*
 * Controls one player's panel on the assembly screen, dimming it when the player is ready. Start
 * makes readyBox transparent with a near-instant cross-fade and then activates its object.
 * PlayerIsReady fades readyBox in or out and fades the other child images and texts to 0.5 or 1
 * alpha over 0.3 seconds.
 */
using UnityEngine;
using UnityEngine.UI;

public class AssemblyUIBox : MonoBehaviour
{
    public Image speedImage;
    public Image hpImage;
    public Image firerateImage;
    public Image firepowerImage;
    public Image backgroundImage;    // quad child!
    public Sprite[] colorSprites;
    public Image readyBox;      // quad child!

    public Image[] allImages;
    public Text[] allTexts;

    private float readyAlpha = 0.5f;
    private float notReadyAlpha = 1f;
    private float fadeDuration = 0.3f;

    private void Start()
    {
        readyBox.CrossFadeAlpha(0f, 0.01f, true);
        readyBox.gameObject.SetActive(true);
    }

    public void PlayerIsReady(bool isReady)
    {
        float newAlpha;

        if (isReady)
        {
            newAlpha = readyAlpha;
            readyBox.CrossFadeAlpha(1f, fadeDuration, true);
        }
        else
        {
            newAlpha = notReadyAlpha;
            readyBox.CrossFadeAlpha(0f, fadeDuration, true);
        }

        // The child lists are collected on the first call only if none were assigned in the
        // inspector.
        if (allImages.Length == 0)
        {
            allImages = transform.GetComponentsInChildren<Image>();
            allTexts = transform.GetComponentsInChildren<Text>();
        }

        for (int i = 0; i < allImages.Length; i++)
        {
            // Images named Ready are skipped so the ready box keeps the alpha set above.
            if(allImages[i].name != "Ready")
                allImages[i].CrossFadeAlpha(newAlpha, fadeDuration, true);
        }

        for (int i = 0; i < allTexts.Length; i++)
        {
            allTexts[i].CrossFadeAlpha(newAlpha, fadeDuration, true);
        }
    }
}
