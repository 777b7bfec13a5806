/*
 * Carries the random seed and level number from the server to clients. One frame after spawning,
 * the server picks a seed from the clock and applies it to its own Random directly, since it hooks
 * no change event. It also copies LevelManager's level into CurrentLevel. Clients reseed Random
 * and write the level back into LevelManager as the values change.
 */
using System;
using Unity.Netcode;
using UniRx;
using UnityEngine;
using Random = UnityEngine.Random;

public class NetworkLevelData : NetworkBehaviour
{
  public NetworkVariable<int> Seed = new(0, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);
  public NetworkVariable<int> CurrentLevel = new(0, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);

  public override void OnNetworkSpawn()
  {
    if (IsServer)
    {
      // Range(0, 1) emits a single value, so the seed is set once, one frame after spawn.
      Observable.DelayFrame(Observable.Range(0, 1), 1).Subscribe(x =>
      {
        int seed = (int) DateTime.Now.Ticks;
        Seed.Value = seed;
        OnSeedChanged(0, seed);
      }).AddTo(this);
      Singleton<LevelManager>.Instance.CurrentLevel.Subscribe(x => CurrentLevel.Value = x).AddTo(this);
    }
    else if (IsClient)
    {
      Seed.OnValueChanged += OnSeedChanged;
      CurrentLevel.OnValueChanged += OnLevelChanged;
    }
    base.OnNetworkSpawn();
  }

  public override void OnNetworkDespawn()
  {
    // Matches the subscription condition, so a host, which is both server and client, has nothing
    // to remove.
    if(!IsServer&&IsClient)
    {
      Seed.OnValueChanged -= OnSeedChanged;
      CurrentLevel.OnValueChanged -= OnLevelChanged;
    }
    base.OnNetworkDespawn();
  }

  private void OnSeedChanged(int previous, int current)
  {
    Random.InitState(current);
    Debug.Log(string.Format("New seed: {0}", current));
  }

  private void OnLevelChanged(int previous, int current)
  {
    Singleton<LevelManager>.Instance.CurrentLevel.Value = current;
    Debug.Log(string.Format("New level: {0}", current));
  }
}
