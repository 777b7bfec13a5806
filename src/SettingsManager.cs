/*
 * Holds the game's private settings in a reactive property that starts from the serialized default
 * model.
 */
using UniRx;
using UnityEngine;

public class SettingsManager : Singleton<SettingsManager>
{
    [SerializeField] private PrivateSettingsModel defaultPrivateSettings;
    public ReactiveProperty<PrivateSettingsModel> PrivateSettings { get; private set; }

    protected override void Initialization() =>
        PrivateSettings = new ReactiveProperty<PrivateSettingsModel>(defaultPrivateSettings);
}
