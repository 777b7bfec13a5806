/*
 * Per-level spawn data set in the editor: enemy spawn points, enemy type numbers, four player
 * spawn slots and powerup spawn points.
 */
using System.Collections.Generic;
using UnityEngine;

public class LevelSettings : MonoBehaviour
{
    public List<Transform> enemySpawnLocations = new List<Transform>();
    public List<int> enemyTypes = new List<int>();

    public Transform[] playerSpawnLocations = new Transform[4];
    public Transform[] powerupSpawnLocations = new Transform[0];


}
