/*
 * Serializable settings for one drone rotor: base spin, pitch and volume, with variation amounts.
 */
using UnityEngine;

[System.Serializable]
public class WQuatadexDronePropeller
{
    public Transform rotor;

    public float baseRotSpeed;
    public float rotSpeedVariation;
    public AudioSource sound;

    public float basePitch;
    public float pitchVariation;

    public float baseVolume = 1f;
}
