// Starts the game on the engine stand-in, presses Single Player and plays for a number of seconds
// (the first argument, 60 by default) with keyboard and mouse, printing what the game logs.
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;

public static class Program
{
    public static void Main(string[] args)
    {
        int seconds = args.Length > 0 ? int.Parse(args[0]) : 60;
        Game.Start();

        string scene = null;
        int sceneFrames = 0;
        for (int frame = 0; frame < seconds * 50; frame++)
        {
            Tank player = MultiplayerManager.Instance.CurrentPlayer;
            Tank enemy = player == null ? null : LevelManager.Instance.livingEnemies.Where(x => x != null && x.State.Value == Tank.TankState.Active)
                .OrderBy(x => Vector3.Distance(x.transform.position, player.transform.position)).FirstOrDefault();
            // Drives toward the nearest enemy until it is 6 units away, aims at it and fires twice a second.
            Vector3 offset = enemy == null ? Vector3.zero : enemy.transform.position - player.transform.position;
            Key key = offset.magnitude < 6f ? Key.None : Mathf.Abs(offset.x) > Mathf.Abs(offset.z) ? (offset.x > 0f ? Key.D : Key.A) : (offset.z > 0f ? Key.W : Key.S);
            foreach (Key move in new[] { Key.W, Key.A, Key.S, Key.D }) Keyboard.current[move].isPressed = move == key;
            if (enemy != null) Mouse.current.position.value = Camera.main.WorldToScreenPoint(enemy.transform.position);
            Mouse.current.leftButton.isPressed = enemy != null && frame % 25 == 0;
            sceneFrames = Engine.SceneName == scene ? sceneFrames + 1 : 0;
            scene = Engine.SceneName;
            if (sceneFrames == 50) PressButton(scene);
            Engine.Step();
            if (frame % 250 == 249) Status(frame + 1);
        }
    }

    // A second into the menu, Single Player; on the score scene, Continue; on the end scenes, Menu.
    private static void PressButton(string scene)
    {
        if (scene == "MenuScene")
            Object.FindObjectOfType<NetworkHUD>().StartSinglePlayer();
        else if (scene == LevelManager.Instance.ScoreLevel)
            Object.FindObjectOfType<NetworkHUD>().LoadNextLevel();
        else if (Object.FindObjectOfType<GameOverSceneHUD>() is GameOverSceneHUD end)
            end.ToMenu();
    }

    private static void Status(int frame)
    {
        Tank player = MultiplayerManager.Instance.CurrentPlayer;
        string enemies = string.Join(", ", LevelManager.Instance.livingEnemies.Where(x => x != null).Select(x => $"{x.name} {x.State.Value} at {x.transform.position}"));
        Debug.Log($"[{frame / 50} s] scene {Engine.SceneName}; player {(player == null ? "none" : player.transform.position.ToString())}; score {MultiplayerManager.Instance.PlayerScore}; enemies: {enemies}");
    }
}
