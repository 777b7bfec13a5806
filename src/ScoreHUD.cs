/*
 * Copies the multiplayer manager's player score into the text display every frame.
 */
using TMPro;
using UnityEngine;

public class ScoreHUD : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI scoreDisplay;

    private Player player;

    // Update is called once per frame
    private void Update()
    {
        scoreDisplay.text = Singleton<MultiplayerManager>.Instance.PlayerScore.ToString();
    }

}
