/*
 * Serializable explosion parameters; duration also sets how long a dead tank waits before being
 * destroyed.
 */
using UnityEngine;

[System.Serializable]
public class ExplosionSettingsModel
{
    public float force;
    public float upMultiplier;
    public float radius;
    public float duration;
}
