/*
 * An asset holding private settings; its explosion settings provide the delay before a dead tank
 * is destroyed.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "SettingsPrivate", menuName = "ScriptableObjects/PrivateSettingsModel", order = 5)]
public class PrivateSettingsModel : ScriptableObject
{
    public ExplosionSettingsModel explosionSettings;
}
