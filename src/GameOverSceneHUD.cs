/*
 * Returns from the game-over screen to the menu scene, first resetting the level counter and
 * player count and disconnecting.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class GameOverSceneHUD : MonoBehaviour
{
    [SerializeField]
    private GameObject menuButton;

    [SerializeField]
    private string menuScene;

    void Start()
    {
    }

    public void ToMenu()
    {
        // Any exception from the reset or disconnect is swallowed, so the menu scene still loads.
        try{
            Singleton<LevelManager>.Instance.CurrentLevel.Value = 0;
            Singleton<MultiplayerManager>.Instance.ConnectedPlayerCount.Value = 0;
            Singleton<MultiplayerManager>.Instance.Disconnect();
        } catch(Exception){

        }

        SceneManager.LoadScene(menuScene);

    }
}
