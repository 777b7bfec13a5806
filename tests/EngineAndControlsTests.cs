/*
 * Checks how selector and sequence nodes choose their result and which children they reach, and
 * how node data is looked up and cleared along the parent chain. Leaf returns a fixed state and
 * counts its evaluations, so a test can tell whether a composite stopped before a later child.
 */
using System;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using Object = UnityEngine.Object;

namespace EngineAndControlsTests;

public class TankLifeTests : GameTest
{
    [Fact]
    public void EachCopyOfAPrefabKeepsItsOwnLives()
    {
        // Damaging copy a from 3 lives to 2 leaves copy b and the prefab's BaseLives at 3, so no
        // copy shares its lives with another copy or with the prefab.
        Tank a = Object.Instantiate(Game.PlayerPrefab).GetComponent<Tank>();
        Tank b = Object.Instantiate(Game.PlayerPrefab).GetComponent<Tank>();
        a.Damage(1);
        Assert.Equal(2, a.ActualLives.Value);
        Assert.Equal(3, b.ActualLives.Value);
        Assert.Equal(3, Game.PlayerPrefab.GetComponent<Tank>().BaseLives.Value);
    }

    [Fact]
    public void DamageDownToZeroKillsAndTheExplosionPushesTheLooseParts()
    {
        var settings = ScriptableObject.CreateInstance<PrivateSettingsModel>();
        // Radius 0 applies the full force whatever the distance.
        settings.explosionSettings = new ExplosionSettingsModel { force = 10f, upMultiplier = 1f, radius = 0f, duration = 1f };
        // These settings replace the stored private settings, so the explosion that follows uses
        // force 10 and an up multiplier of 1.
        SettingsManager.Instance.PrivateSettings.Value = settings;
        Tank tank = Object.Instantiate(Game.PlayerPrefab, new Vector3(3f, 0f, 2f), Quaternion.identity).GetComponent<Tank>();
        Collider[] parts = tank.GetComponentsInChildren<Collider>().Where(c => c.gameObject != tank.gameObject).ToArray();
        Assert.Equal(2, parts.Length);

        // Lives go from 3 to 1 and the tank is still Active, then to -1 and Dead; the further
        // Damage(1) leaves -1, so a dead tank takes no more damage.
        tank.Damage(2);
        Assert.Equal(Tank.TankState.Active, tank.State.Value);
        tank.Damage(2);
        Assert.Equal(Tank.TankState.Dead, tank.State.Value);
        Assert.False(tank.GetComponent<Collider>().enabled);
        Assert.All(parts, p => Assert.False(p.isTrigger));
        tank.Damage(1);
        Assert.Equal(-1, tank.ActualLives.Value);

        Engine.Step(2);
        Assert.Null(tank.GetComponent<Rigidbody>());
        // Every part sits straight above the tank, so it is pushed straight up.
        Assert.All(parts, p => Assert.True((p.GetComponent<Rigidbody>().velocity - Vector3.up * 10f).magnitude < 1e-3f));
    }
}

public class PowerupTests : GameTest
{
    /// <summary>
    /// Builds an active HUD whose PowerupHUD has the slot prefab, which is where the tests later
    /// find the PowerUpSlot holding the picked-up icon.
    /// </summary>
    private static GameObject Hud()
    {
        GameObject hud = Game.SceneObject("HUD", Vector3.zero);
        hud.AddComponent<PowerupHUD>().Set("powerUpSlotPrefab", Game.PowerUpSlotPrefab);
        hud.SetActive(true);
        return hud;
    }

    /// <summary>
    /// Makes a trigger sphere of the default radius 0.5 with a model child, lasting 3 seconds and
    /// adding 5 to speed.
    /// </summary>
    private static SpeedUp SpeedUp(Vector3 position, Sprite icon)
    {
        var go = new GameObject("SpeedUp");
        go.transform.position = position;
        go.AddComponent<SphereCollider>().isTrigger = true;
        GameObject model = Game.Child(go, "model", Vector3.zero);
        return go.AddComponent<SpeedUp>().Set("duration", 3f).Set("speedIncrement", 5f).Set("model", model.transform).Set("icon", icon);
    }

    [Fact]
    public void SpeedUpPickedUpByAPlayerAppliesOnceAndWearsOffAfterItsDuration()
    {
        GameObject hud = Hud();
        var icon = new Sprite();
        SpeedUp speedUp = SpeedUp(new Vector3(5f, 0f, 0f), icon);
        Tank tank = Object.Instantiate(Game.PlayerPrefab).GetComponent<Tank>();
        Engine.Step();
        Assert.Equal(10f, tank.ActualSpeed.Value);

        tank.transform.position = new Vector3(5f, 0f, 0f);
        // With the tank now on the pickup, the step gives a speed of 10 + 5 = 15, hides the model
        // child and puts the icon in the HUD slot.
        Engine.Step();
        Assert.Equal(15f, tank.ActualSpeed.Value);
        Assert.False(speedUp.transform.GetChild(0).gameObject.activeSelf);
        Assert.Same(icon, hud.GetComponentInChildren<PowerUpSlot>().iconImage.sprite);

        tank.transform.position = Vector3.zero;
        // Leaving and entering again does not stack the bonus: the speed stays 15, not 20.
        Engine.Step();
        tank.transform.position = new Vector3(5f, 0f, 0f);
        Engine.Step();
        Assert.Equal(15f, tank.ActualSpeed.Value);

        // The bonus was picked up two steps plus 2.7 seconds ago, still under its 3 seconds; 0.4
        // seconds more takes it past that, so the speed returns to 10 and the pickup object is
        // destroyed.
        Engine.RunSeconds(2.7f);
        Assert.Equal(15f, tank.ActualSpeed.Value);
        Engine.RunSeconds(0.4f);
        Assert.Equal(10f, tank.ActualSpeed.Value);
        Assert.True(speedUp == null);
    }

    [Fact]
    public void TurnSpeedReflectionAndShotDelayPowerupsLastTheirDuration()
    {
        Hud();
        Tank tank = Object.Instantiate(Game.PlayerPrefab).GetComponent<Tank>();
        // Powerups made here have no collider; Pickup is called directly, so no trigger contact is
        // needed.
        Powerup Make<T>() where T : Powerup
        {
            var go = new GameObject(typeof(T).Name);
            return go.AddComponent<T>().Set("duration", 1f).Set("model", Game.Child(go, "model", Vector3.zero).transform);
        }
        Powerup[] powerups = { Make<TurnSpeedUp>().Set("turnSpeedIncrease", 30f), Make<ReflectionUp>(), Make<ShotDelayDown>() };
        Engine.Step();
        foreach (Powerup powerup in powerups) powerup.Pickup(tank);
        // While the effects last, turn speed is 50 + 30 = 80 and reflections are 2 + 1 = 3;
        // ShotDelayDown is only checked for being destroyed at the end.
        Assert.Equal((80f, 3), (tank.RotateSpeed.Value, tank.MaxReflections.Value));
        Engine.RunSeconds(1.1f);
        Assert.Equal((50f, 2), (tank.RotateSpeed.Value, tank.MaxReflections.Value));
        Assert.All(powerups, powerup => Assert.True(powerup == null));
    }

    [Fact]
    public void ShopSellsItsPowerupOnlyWhenTheScoreCoversTheCost()
    {
        Hud();
        SpeedUp speedUp = SpeedUp(new Vector3(20f, 0f, 0f), null);
        var shop = new GameObject("Shop");
        shop.AddComponent<BoxCollider>().isTrigger = true;
        ShopItem item = shop.AddComponent<ShopItem>().Set("cost", 3).Set("powerup", speedUp);
        GameObject player = Object.Instantiate(Game.PlayerPrefab);
        Tank tank = player.GetComponent<Tank>();
        Player buyer = player.GetComponent<Player>();
        buyer.Score.Value = 3;
        // No step has run yet, so no trigger message has reached the shop, and the sale fails even
        // though a score of 3 covers the cost of 3.
        Assert.False(item.AttemptBuy());
        Engine.Step();

        // Buying spends all 3 points and applies the speed-up to the buyer's tank, 10 + 5 = 15; at
        // score 0 the next attempt fails and the score does not go negative.
        Assert.True(item.AttemptBuy());
        Assert.Equal(0, buyer.Score.Value);
        Assert.Equal(15f, tank.ActualSpeed.Value);
        Assert.False(item.AttemptBuy());
        Assert.Equal(0, buyer.Score.Value);

        // Out of the trigger nothing is sold.
        buyer.Score.Value = 3;
        player.transform.position = new Vector3(10f, 0f, 0f);
        Engine.Step();
        Assert.False(item.AttemptBuy());
        Assert.Equal(3, buyer.Score.Value);
    }
}

public class PlayerControlsTests : GameTest
{
    [Fact]
    public void HoldingWTurnsTheHullToTheSteppedHeadingBeforeDriving()
    {
        Tank tank = StartSinglePlayer(withEnemies: false);
        Keyboard.current[Key.W].isPressed = true;
        // Past 90 degrees off the heading the hull turns the other way round and drives backwards.
        foreach (var (from, to) in new[] { (30f, 0f), (150f, 180f) })
        {
            tank.transform.rotation = Quaternion.Euler(0f, from, 0f);
            Vector3 start = tank.transform.position;
            // Each start is 30 degrees from its target heading, so 20 degrees left after 10 steps
            // means the hull turned 10 degrees, and the unchanged position shows it has not yet
            // driven.
            Engine.Step(10);
            Assert.Equal(20f, Quaternion.Angle(tank.transform.rotation, Quaternion.Euler(0f, to, 0f)), 0.5f);
            Assert.Equal(start, tank.transform.position);
            // Once aligned the tank drives: x stays the same and z grows by more than 4 in 40
            // steps, moving forwards at heading 0 and backwards at heading 180.
            Engine.Step(40);
            Assert.True(Quaternion.Angle(tank.transform.rotation, Quaternion.Euler(0f, to, 0f)) < 0.01f);
            Assert.Equal(start.x, tank.transform.position.x, 3);
            Assert.True(tank.transform.position.z > start.z + 4f);
        }
    }

    [Fact]
    public void TheMouseAimsTheTurretAndAClickFiresOnce()
    {
        Tank tank = StartSinglePlayer(withEnemies: false);
        Vector3 point = tank.transform.position + new Vector3(4f, 0f, 3f);
        point.y = tank.MuzzlePosition.y;
        // The camera leans with the mouse, so the pointer is put back over the point until it settles.
        for (int i = 0; i < 50; i++)
        {
            Mouse.current.position.value = Camera.main.WorldToScreenPoint(point);
            Engine.Step();
        }
        Assert.True(Vector3.Angle(tank.TowerForward, new Vector3(4f, 0f, 3f)) < 1f);

        int shots = 0;
        tank.TankShot.Subscribe(_ => shots++);
        // Holding the button fires one shot on the first step and none in the five steps after it,
        // so a held click does not fire again.
        Mouse.current.leftButton.isPressed = true;
        Engine.Step();
        Assert.Equal(1, shots);
        Bullet bullet = Object.FindObjectOfType<Bullet>();
        Assert.Same(tank, bullet.owner);
        Assert.True(Vector3.Angle(bullet.transform.forward, tank.TowerForward) < 1f);
        Engine.Step(5);
        Assert.Equal(1, shots);

        // Without an aim line the controls still run without an error.
        tank.GetComponent<SimpleTowerControls>().lineRenderer = null;
        var (console, log) = (Console.Out, new System.IO.StringWriter());
        Console.SetOut(log);
        Engine.Step();
        Console.SetOut(console);
        Assert.DoesNotContain("Exception", log.ToString());
    }

    [Fact]
    public void CameraEasesTowardItsTargetAndLeansTowardTheMouse()
    {
        CameraFollow follow = Camera.main.GetComponent<CameraFollow>();
        Vector2 centre = new Vector2(Screen.width / 2, Screen.height / 2);
        Mouse.current.position.value = centre;
        Engine.Step(5);
        Assert.Equal(new Vector3(0f, 15f, -10f), follow.transform.position);

        follow.target = new GameObject("Target");
        follow.target.transform.position = new Vector3(5f, 0f, 5f);
        // A single step moves x only a little toward 5, so the camera eases rather than jumps;
        // after 3 seconds it rests near (5, 0, 5) + (0, 15, -10) = (5, 15, -5).
        Engine.Step();
        Assert.InRange(follow.transform.position.x, 0.001f, 1f);
        Engine.RunSeconds(3f);
        Assert.True((follow.transform.position - new Vector3(5f, 15f, -5f)).magnitude < 0.05f);

        Mouse.current.position.value = centre + new Vector2(200f, 0f);
        Engine.RunSeconds(3f);
        // With the pointer 200 pixels right of centre, the resting x moves by 200 times
        // offsetScaleFactor.
        Assert.Equal(5f + 200f * follow.offsetScaleFactor, follow.transform.position.x, 1);
    }

    [Fact]
    public void DivideVector2ByDeltaTimeProcessorIsRegisteredAndDividesByDeltaTime()
    {
        Assert.Equal(typeof(DivideVector2ByDeltaTimeProcessor), InputSystem.TryGetProcessor("DivideVector2ByDeltaTime"));
        // Process must return (1, -0.5) divided by the current Time.deltaTime; the context
        // argument is passed as null.
        Assert.Equal(new Vector2(1f, -0.5f) / Time.deltaTime, new DivideVector2ByDeltaTimeProcessor().Process(new Vector2(1f, -0.5f), null));
    }
}

public class AITests : GameTest
{
    [Fact]
    public void FrightenedPatrolsUntilAPlayerIsInRadiusThenGoesToIt()
    {
        var go = new GameObject("Frightened");
        go.AddComponent<AITreeFrightened>().playerLayer = LayerMask.GetMask("Player");
        // A box on the default layer 3 units away is outside the player mask and must not draw the
        // AI.
        new GameObject("NotAPlayer").AddComponent<BoxCollider>().transform.position = new Vector3(3f, 0f, 0f);
        Engine.RunSeconds(1f);
        Vector3 patrolled = go.transform.position;
        Assert.InRange(patrolled.magnitude, 0.5f, 10f);

        var player = new GameObject("Player") { layer = Game.PlayerLayer };
        player.AddComponent<BoxCollider>();
        // The player is 6 units along +x; after 10 steps the gap is 5.6, so the AI has closed 0.4
        // units while facing +x toward the player.
        player.transform.position = patrolled + new Vector3(6f, 0f, 0f);
        Engine.Step(10);
        Assert.Equal(5.6f, Vector3.Distance(go.transform.position, player.transform.position), 2);
        Assert.True(Vector3.Angle(go.transform.forward, Vector3.right) < 0.1f);
        Engine.RunSeconds(3f);
        Assert.InRange(Vector3.Distance(go.transform.position, player.transform.position), 1.95f, 2.001f);
    }

    [Fact]
    public void LineOfSightCheckFindsActivePlayersInTheOpenOnly()
    {
        Tank owner = Object.Instantiate(Game.EnemyPrefabs[2]).GetComponent<Tank>();
        // The owner is a copy of the third enemy prefab, and any target found is read back through
        // GetData under TargetTitle.
        var check = new AITaskTankCheckPlayerInLOS(owner, 10f, 20f, LayerMask.GetMask("Player"), LayerMask.GetMask("Reflect"), null);
        Func<object> target = () => check.GetData(AITaskCheckObjectInRadius.TargetTitle);
        var notATank = new GameObject("NotATank") { layer = Game.PlayerLayer };
        notATank.AddComponent<BoxCollider>().transform.position = new Vector3(0f, 0f, -4f);
        // An object on the player layer that has no Tank, 4 units away, gives Failure.
        Assert.Equal(AINodeState.Failure, check.Evaluate());
        Tank ahead = Object.Instantiate(Game.PlayerPrefab, new Vector3(0f, 0f, 6f), Quaternion.identity).GetComponent<Tank>();
        Assert.Equal(AINodeState.Success, check.Evaluate());
        Assert.Same(ahead.transform, target());

        Wall(new Vector3(0f, 0f, 3f), new Vector3(4f, 2f, 1f));
        // The wall at z 3 stands between the owner and the tank ahead, so the check fails and the
        // stored target is cleared.
        Assert.Equal(AINodeState.Failure, check.Evaluate());
        Assert.Null(target());

        Tank aside = Object.Instantiate(Game.PlayerPrefab, new Vector3(6f, 0f, 0f), Quaternion.identity).GetComponent<Tank>();
        Assert.Equal(AINodeState.Success, check.Evaluate());
        Assert.Same(aside.transform, target());
        // Three points of damage kill a tank with 3 lives, and the dead tank no longer counts as a
        // found player.
        aside.Damage(3);
        Assert.Equal(AINodeState.Failure, check.Evaluate());
        Assert.Null(target());
    }
}
