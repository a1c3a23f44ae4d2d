/*
 * Marks a GameObject with its decoCategoryName category.
 */
using UnityEngine;

public class DecoElement : MonoBehaviour 
{
	public decoCategoryName categoryName;
}
