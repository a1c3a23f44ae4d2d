/*
 * Holds the in-game HUD references and drives one fading hint panel plus the game-over canvas.
 * Start enables the hint text, background and outline, then fades all three to zero alpha almost
 * instantly, so they begin invisible but stay enabled for the later LeanTween fades. ShowHint
 * picks a message by hintID, fades the three graphics in over 0.3 seconds and sets a visibility
 * flag. HideHint fades them out and clears the flag, so a call that asks for the state already
 * shown does nothing. ShowGameOverCavas chooses the solo or group game-over text before enabling
 * its canvas, and HideGameOverCanvas only disables it.
 */
using UnityEngine;
using UnityEngine.UI;

public class ActiveCanvas : MonoBehaviour
{
    public Text playerLeftText;     // player count text
    public Canvas pauseCanvas;
    public Canvas gameOverCanvas;
    public Text gameOverHintText;
    public Text coinCount;
    public Text timer;
    public Text hintText;
    public Image hintBG;
    public Image hintBGOutline;
    /// <summary>
    /// True from the moment ShowHint starts a fade-in until HideHint starts a fade-out; both
    /// methods check it, so repeated calls neither restart tweens nor swap the shown text.
    /// </summary>
    private bool hintIsVisible;

    // hints
    private string respawnHint = "Shoot the antenna to revive friends and restore health.";
    private string getHeroHint = "Get AirConsole Hero to unlock more levels!";
    private string assemblyHint = "Visit the garage to unlock, equip and upgrade weapons";
    private string levelBarriersHint = "Complete levels to open doors and bridges to other islands";
    private string tougherEnemiesHint = "You will encounter stronger enemies the further you go. Upgrade your Tank accordingly!";
    private string hiddenCoresHint = "Towers and enemies will sometimes drop cores if you eliminate them";
    private string newPlayersHint = "Playing with new players will let you collect cores you already picked up once again";
    private string moreContentHint = "Dust Squad is still in development - check back soon for updates";
    private string differentWeaponsHint = "If a level gives you trouble, try using a different weapon - each one is good at different things";
    private string theBigGunsHint = "This will be difficult. Make sure to upgrade your Tank before you try.";
    private string deadEnemiesHint = "Dead enemies can get in the way. Shoot them again to clear your path.";
    private string creditsHint = "Thank you for playing! \n-Jane & Joan";
    private string arenaSinglePlayerHint = "At least two players needed for PvP Arena";

    // gameOver text
    private string gameOverTextSolo = "You died. When you play Dust Squad with friends, they can revive you!";
    private string gameOverTextMulti = "You all died.\nTry respawning fallen players sooner.";
 
    // Use this for initialization
    void Start()
    {
        // start by enabling them,
        hintText.enabled = true;
        hintBG.enabled = true;
        hintBGOutline.enabled = true;

        // then disabling their look
        LeanTween.alpha(hintText.rectTransform,   0f, 0.01f);
        LeanTween.alpha(hintBG.rectTransform,     0f, 0.01f); 
        LeanTween.alpha(hintBGOutline.rectTransform, 0f, 0.01f);
}

    public void ShowHint(hintID id)
    {
        // While a hint is visible a new request is dropped completely, so a different hint only
        // appears after HideHint has been called.
        if (!hintIsVisible)
        {
            switch (id)
            {
                case hintID.RESPAWN:
                    hintText.text = respawnHint;
                    break;
                case hintID.GETHERO:
                    hintText.text = getHeroHint;
                    break;
                case hintID.ASSEMBLY:
                    hintText.text = assemblyHint;
                    break;
                case hintID.LEVELBARRIERS:
                    hintText.text = levelBarriersHint;
                    break;
                case hintID.TOUGHERENEMIES:
                    hintText.text = tougherEnemiesHint;
                    break;
                case hintID.HIDDENCORES:
                    hintText.text = hiddenCoresHint;
                    break;
                case hintID.NEWPLAYERS:
                    hintText.text = newPlayersHint;
                    break;
                case hintID.MORECONTENT:
                    hintText.text = moreContentHint;
                    break;
                case hintID.DIFFERENTWEAPONS:
                    hintText.text = differentWeaponsHint;
                    break;
                case hintID.THEBIGGUNS:
                    hintText.text = theBigGunsHint;
                    break;
                case hintID.DEADENEMIES:
                    hintText.text = deadEnemiesHint;
                    break;
                case hintID.CREDITS:
                    hintText.text = creditsHint;
                    break;
                case hintID.ARENASINGLEPLAYER:
                    hintText.text = arenaSinglePlayerHint;
                    break;
                default:
                    // Any hintID without its own case shows a placeholder built from the enum
                    // value's name, so a missing message is visible on screen.
                    hintText.text = "insert hint for " + id;
                    break;
            }

            // The flag is set before the fade begins, so a HideHint during the 0.3-second fade-in
            // immediately starts tweening the alpha back to 0.
            hintIsVisible = true;
            LeanTween.alpha(hintText.rectTransform, 1f, 0.3f);
            LeanTween.alpha(hintBG.rectTransform, 1f, 0.3f);
            LeanTween.alpha(hintBGOutline.rectTransform, 1f, 0.3f);
        }
    }

    public void HideHint()
    {
        // Hiding an already hidden panel is ignored, so it never fades graphics that Start has
        // already made transparent.
        if (hintIsVisible)
        {
            LeanTween.alpha(hintText.rectTransform, 0f, 0.3f);
            LeanTween.alpha(hintBG.rectTransform, 0f, 0.3f);
            LeanTween.alpha(hintBGOutline.rectTransform, 0f, 0.3f);
            hintIsVisible = false;
        }
    }

    public void HideGameOverCanvas()
    {
        gameOverCanvas.enabled = false;
    }

    public void ShowGameOverCavas(bool sp)
    {
        // When sp is true the solo text, which mentions reviving by friends, is shown; otherwise
        // the text for all players dying is used.
        if(sp)
        {
            // single player version
            gameOverHintText.text = gameOverTextSolo;
        }
        else
        {
            // multiplayer version
            gameOverHintText.text = gameOverTextMulti;
        }
        // The text is assigned before the canvas is enabled, so the canvas appears with the
        // message chosen in this call.
        gameOverCanvas.enabled = true;
    }
}
