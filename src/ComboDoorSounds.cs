/*
 * Plays the door's combo-open clip for the given index through the door's audio source.
 */
using UnityEngine;

public class ComboDoorSounds : MonoBehaviour
{
	public Int_ComboDoor door;

	private void PlayOpenSound(int sfxIndex)
	{
		door.audioSrc.PlayOneShot(door.sfx.ComboDoorOpen(sfxIndex));
	}
}
