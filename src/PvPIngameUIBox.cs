/*
 * References for one player's in-match PvP panel, including countdown overlay, crown and
 * background sprites indexed by color.
 */
using UnityEngine;
using UnityEngine.UI;

public class PvPIngameUIBox : MonoBehaviour
{
    public Image profilePic;
    public Image lifebar;
    public Text playerName;
    public Text scoreText;
    public Image countdownOverlay;
    public Text countdownText;
    public Image backgroundImage;
    public Image crownImage;
    public Sprite[] backgroundsByColorIndex;
}
