/*
 * Plain data holder for an audio object, a target time and a timer.
 */
using UnityEngine;

public class DestroyAudioSource
{
    public GameObject oAudio = null;
    public float fTargetTime;
    public int iTimer;
}
