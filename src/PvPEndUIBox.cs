/*
 * References for one player's row on the PvP results screen.
 */
using UnityEngine;
using UnityEngine.UI;

public class PvPEndUIBox : MonoBehaviour
{
    public Image crownIcon;
    public Image targetIcon;
    public Text rankText;
    public Text nameText;
    public Text scoreText;
}
