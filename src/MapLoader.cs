using System.Linq;
using Pathfinding;
using UnityEngine;

/// <summary>
/// Builds the loaded level's walls from UnityEngine.Random, which NetworkLevelData seeds alike on
/// every peer, so every peer gets the same map.
/// </summary>
public class MapLoader : MonoBehaviour
{
    [SerializeField] private GameObject wallPrefab;
    [SerializeField] private int wallCount = 12;
    [SerializeField] private int gridWidth = 9;
    [SerializeField] private int gridDepth = 9;
    [SerializeField] private float cellSize = 2f;

    /// <summary>
    /// Places wall blocks on random free cells of a grid centred on the origin, none on or next to
    /// a spawn point, in the loaded scene so that the next load removes them; then rescans the
    /// path graph so that patrols go round them.
    /// </summary>
    public void GenerateLevel()
    {
        LevelSettings settings = FindObjectOfType<LevelSettings>();
        Vector3[] spawns = settings == null ? new Vector3[0] : settings.playerSpawnLocations.Concat(settings.enemySpawnLocations)
            .Where(x => x != null).Select(x => x.position).ToArray();
        int reflect = LayerMask.NameToLayer("Reflect");

        for (int placed = 0, tries = 0; placed < wallCount && tries < wallCount * 10; tries++)
        {
            Vector3 cell = new Vector3((Random.Range(0, gridWidth) - (gridWidth - 1) * 0.5f) * cellSize, 0f, (Random.Range(0, gridDepth) - (gridDepth - 1) * 0.5f) * cellSize);
            if (spawns.Any(x => Mathf.Abs(x.x - cell.x) < cellSize * 1.5f && Mathf.Abs(x.z - cell.z) < cellSize * 1.5f)
                || Physics.CheckSphere(cell + Vector3.up * 0.5f, cellSize * 0.4f, 1 << reflect))
                continue;

            GameObject wall = Instantiate(wallPrefab, cell, Quaternion.identity);
            wall.layer = reflect;
            wall.tag = "Reflect";
            placed++;
        }

        if (AstarPath.active != null)
            AstarPath.active.Scan();
    }
}
