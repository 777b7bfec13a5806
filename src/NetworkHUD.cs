/*
 * Forwards network UI button presses to the multiplayer manager singleton: hosting or joining with
 * the typed port and address, singleplayer, starting the game, loading the next level and
 * disconnecting. It also switches to the network connect scene by name.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;
using UniRx;
using Unity.Netcode;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.SmartFormat.Extensions;

public class NetworkHUD : MonoBehaviour
{
    [SerializeField]
    private TMP_InputField portInput;

    [SerializeField]
    private TMP_InputField addressInput;

    private PersistentVariablesSource _localizationSource;

    public long clientCount = 0;

    private void Awake()
    {
        _localizationSource = LocalizationSettings.StringDatabase.SmartFormatter.GetSourceExtension
            <PersistentVariablesSource>();
    }

    void Start()
    {
        // The subscription is made only when at least one input field is assigned, and AddTo(this)
        // ends it when this object is destroyed.
        if (portInput != null || addressInput != null)
            Singleton<MultiplayerManager>.Instance.ConnectedPlayerCount.Subscribe(x =>
            {
                
            }).AddTo(this);
    }
    public void NavigateToMultiplayer()
    {
        SceneManager.LoadScene("NetworkConnectScene");
    }
    public void StartGame(){
        Singleton<MultiplayerManager>.Instance.StartGame();
    }
    public void LoadNextLevel(){
        Singleton<MultiplayerManager>.Instance.LoadNextLevel();
    }
    public void StartNetworkHost()
    {
        // int.Parse throws on an empty or non-numeric port, so StartHost is not reached in that
        // case.
        Singleton<MultiplayerManager>.Instance.StartHost(int.Parse(portInput.text));
    }

    public void StartSinglePlayer()
    {
        Singleton<MultiplayerManager>.Instance.StartSingleplayer();
    }

    public void StartNetworkClient()
    {
        // The address is passed as typed, and the port must parse as an integer before StartClient
        // is called.
        Singleton<MultiplayerManager>.Instance.StartClient(addressInput.text, int.Parse(portInput.text));
    }

    public void Disconnect()
    {
        Singleton<MultiplayerManager>.Instance.Disconnect();
    }
}
