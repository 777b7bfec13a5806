using System.Collections.Generic;
using UniRx;
using UnityEngine;

/// <summary>
/// Level state on the managers object: the tanks alive in the current level, the level index and
/// the scenes the level flow moves between.
/// </summary>
public class LevelManager : Singleton<LevelManager>
{
    public List<Tank> livingPlayers = new List<Tank>();
    public List<Tank> livingEnemies = new List<Tank>();

    public IntReactiveProperty CurrentLevel = new IntReactiveProperty();
    public ReactiveProperty<LevelSettings> CurrentLevelSettings { get; } = new ReactiveProperty<LevelSettings>();

    /// <summary>
    /// Level scenes; past the end of the list the levels repeat until MaxLevel is reached.
    /// </summary>
    public string[] LevelNames = { "Level1" };
    public int MaxLevel = 3;
    public string GameWinLevel = "GameWinScene";
    public string GameOverLevel = "GameOverScene";
    public string ScoreLevel = "ScoreScene";

    public void LoadCurrentLevelSettings()
    {
        CurrentLevelSettings.Value = FindObjectOfType<LevelSettings>();
    }

    public void ClearCurrentLevel()
    {
        livingPlayers.Clear();
        livingEnemies.Clear();
    }
}
