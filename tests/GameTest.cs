using Unity.Netcode;
using UnityEngine;
using Xunit;

// Engine state is static: tests run one at a time, each on a freshly started game.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class GameTest
{
    protected GameTest() => Game.Start();

    /// <summary>Single player up to the spawned player (after the level load wait) and enemies.</summary>
    protected static Tank StartSinglePlayer(bool withEnemies = true)
    {
        Object.FindObjectOfType<NetworkHUD>().StartSinglePlayer();
        Engine.RunSeconds(withEnemies ? 5.8f : 2.6f);
        return MultiplayerManager.Instance.CurrentPlayer;
    }

    /// <summary>A network-spawned copy of a prefab, as the game spawns it, awake and started.</summary>
    protected static T Spawn<T>(GameObject prefab, Vector3 position, ulong owner = 0) where T : Component
    {
        GameObject obj = Object.Instantiate(prefab, position, Quaternion.identity);
        obj.GetComponent<NetworkObject>()?.SpawnAsPlayerObject(owner, true);
        Engine.Step();
        return obj.GetComponent<T>();
    }

    protected static GameObject Wall(Vector3 position, Vector3 size)
    {
        GameObject wall = Object.Instantiate(Game.WallPrefab, position, Quaternion.identity);
        wall.transform.localScale = new Vector3(size.x / 2f, size.y / 2f, size.z / 2f);
        return wall;
    }
}
