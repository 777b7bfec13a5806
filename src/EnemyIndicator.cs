/*
 * Points at distant enemies using a fixed pool of 50 indicator objects created once under the
 * canvas. Each frame every indicator is parked, then the indicator sharing an enemy's list index
 * is moved to that enemy's clamped screen position.
 */
using System.Collections.Generic;
using UnityEngine;

public class EnemyIndicator : MonoBehaviour
{
    public GameObject canves;
    public GameObject indicatorPrefab;

    public List<GameObject> indicatorPrefabs = new List<GameObject>();
    List<GameObject> enemyObjects = new List<GameObject>();

    private GameObject player;
    private void Start()
    {
        // The pool size is fixed at 50, and indicator i always serves the enemy at index i of the
        // living enemy list.
        for (int i = 0; i < 50; i++)
        {
            indicatorPrefabs.Add(Instantiate(indicatorPrefab, canves.transform.position + new Vector3(0, 10, 0), Quaternion.identity, canves.transform));
        }
    }

    void Update()
    {
        if (Singleton<MultiplayerManager>.Instance.CurrentPlayer)
        {
            // Re-read every frame so the reference follows whichever tank is currently registered
            // as the local player.
            player = Singleton<MultiplayerManager>.Instance.CurrentPlayer.gameObject;
        }
        else
        {
            Debug.Log("No player locally found");
            return;
        }
        // Every indicator starts the frame at (-15, -15), so one whose enemy slot is null or past
        // the list end stays parked there.
        for (int i = 0; i < indicatorPrefabs.Count; i++)
        {
            indicatorPrefabs[i].transform.position = new Vector3(-15f, -15f, 0f);
        }
        for (int i = 0; i < Singleton<LevelManager>.Instance.livingEnemies.Count; i++)
        {
            if (Singleton<LevelManager>.Instance.livingEnemies[i] != null && player != null)
            {
                // Enemies within 30 world units get no edge indicator; setting the local position
                // to the full screen size moves it relative to the canvas.
                if (Vector3.Distance(player.transform.position, Singleton<LevelManager>.Instance.livingEnemies[i].gameObject.transform.position) < 30)
                {
                    indicatorPrefabs[i].transform.localPosition = new Vector3(Screen.width, Screen.height, 0f);
                }
                else
                {
                    Vector3 position = Singleton<LevelManager>.Instance.livingEnemies[i].gameObject.transform.position;
                    // Example: on a 1920 by 1080 screen, an enemy projected to (2500, 500) is
                    // clamped to (1910, 500), 10 pixels inside the right edge.
                    position = Camera.main.WorldToScreenPoint(position);
                    indicatorPrefabs[i].transform.position = new Vector3(Mathf.Clamp(position.x, 10, Screen.width - 10), Mathf.Clamp(position.y, 10, Screen.height - 10), 0);
                }
            }
        }
    }
}
