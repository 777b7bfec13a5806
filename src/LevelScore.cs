/*
 * Shows the local player's score in the first child panel and hides the other panels once at
 * start.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LevelScore : MonoBehaviour
{
    private List<TextMeshProUGUI> scoreLabels;
    private List<GameObject> scorePanels;

    // Start is called before the first frame update
    void Start()
    {
        scorePanels = new List<GameObject>();

        foreach (Transform child in this.transform)
        {
            scorePanels.Add(child.gameObject);
        }
        // Labels are collected from all descendants in hierarchy order, so index 0 is the first
        // text found under this object.
        scoreLabels = new List<TextMeshProUGUI>(GetComponentsInChildren<TextMeshProUGUI>());
        scoreLabels[0].text = Singleton<MultiplayerManager>.Instance.PlayerScore.ToString();

        // Needs at least four child panels; only panel 0 stays active.
        for (int i = 0; i < 4; i++)
        {
            scorePanels[i].SetActive(i == 0);
        }
    }

    private void Show()
    {
    }
}
