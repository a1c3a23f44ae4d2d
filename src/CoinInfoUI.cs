/*
 * Holds references to one player's coin icon, name and count texts.
 */
using UnityEngine;
using UnityEngine.UI;

public class CoinInfoUI : MonoBehaviour
{
    public Image coinIcon;
    public Text playerName;
    public Text coinCount;
}
