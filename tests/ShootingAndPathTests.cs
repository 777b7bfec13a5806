/*
 * Tests shooting, bullet paths, powerups, patrols and enemy AI in a bare level arena. Tanks and
 * walls are placed by hand, and the engine is stepped until an outcome shows. ArenaTest loads the
 * first level and starts a host. It then offers helpers that spawn tanks, fire along a direction,
 * record each shot's tower direction and measure a point's distance from a polyline. Checks rest
 * on what can be observed: lives, scores, destroyed objects, positions and recorded shots.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Pathfinding;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace ShootingAndPathTests;

public abstract class ArenaTest : GameTest
{
    /// <summary>The level arena (borders and path graph, no random walls) on a started host.</summary>
    protected ArenaTest()
    {
        // Steps once after loading the first level so its scene objects exist before the host
        // starts on port 7777.
        SceneManager.LoadScene(Game.Levels[0]);
        Engine.Step();
        MultiplayerManager.Instance.StartHost(7777);
    }

    protected static Tank Player(Vector3 at) => Spawn<Tank>(Game.PlayerPrefab, at);

    protected static Tank Enemy(int type, Vector3 at, bool ai = true)
    {
        Tank tank = Spawn<Tank>(Game.EnemyPrefabs[type], at);
        // With ai false the AITree is disabled, so the tank only moves or fires when the test
        // tells it to.
        tank.GetComponent<AITree>().enabled = ai;
        return tank;
    }

    protected static Bullet Fire(Tank tank, Vector3 direction)
    {
        // Aims the tower at a point one direction-length away, then shoots. It returns the first
        // Bullet FindObjectOfType finds, so the result is only meaningful with one bullet in
        // flight.
        tank.TowerLookAt(tank.transform.position + direction);
        tank.TowerShoot();
        return Object.FindObjectOfType<Bullet>();
    }

    protected static List<Vector3> Shots(Tank tank)
    {
        var shots = new List<Vector3>();
        // Records the tower's forward direction at every TankShot emission, for the rest of the
        // test.
        tank.TankShot.Subscribe(_ => shots.Add(tank.TowerForward));
        return shots;
    }

    protected static float DistanceToLine(Vector3[] points, Vector3 p)
    {
        float best = float.MaxValue;
        // Projects p onto each segment, clamped to the segment's ends, and keeps the least
        // distance. Example: for segment (0,0,0) to (2,0,0) and p (1,0,1), t = 0.5, the nearest
        // point is (1,0,0) and the distance is 1. The 1e-6 floor avoids dividing by zero for
        // repeated points.
        for (int i = 0; i < points.Length - 1; i++)
        {
            Vector3 a = points[i], ab = points[i + 1] - a;
            float t = Mathf.Clamp01(Vector3.Dot(p - a, ab) / Mathf.Max(ab.sqrMagnitude, 1e-6f));
            best = Mathf.Min(best, (a + ab * t - p).magnitude);
        }
        return best;
    }

    /// <summary>
    /// Drops the height so positions compare on the ground plane only.
    /// </summary>
    protected static Vector3 Flat(Vector3 v) => new Vector3(v.x, 0f, v.z);
}

public class BulletHitTests : ArenaTest
{
    [Fact]
    public void ABouncedHitScoresReflectionsPlusOneAndTheKilledTankGoesAfterTheExplosion()
    {
        Tank player = Player(new Vector3(0f, 0f, -8f));
        Tank enemy = Enemy(1, new Vector3(7f, 0f, 7f), ai: false);
        enemy.BaseLives.Value = 2;
        Player score = player.GetComponent<Player>();

        // Off the east border at (11, 3), then back up the line x + z = 14 through the enemy.
        Bullet bounced = Fire(player, new Vector3(1f, 0f, 1f));
        Engine.RunSeconds(4f);
        // After 4 s the bounced bullet is gone. The enemy has lost one life and the score is 2,
        // which is one reflection plus one.
        Assert.True(bounced == null);
        Assert.Equal(1, enemy.ActualLives.Value);
        Assert.Equal(2, score.Score.Value);

        // A direct shot with no bounce adds 1 to the score.
        Fire(player, enemy.transform.position - player.transform.position);
        while (enemy.State.Value == Tank.TankState.Active && Time.time < 20f) Engine.Step();
        Assert.Equal(3, score.Score.Value);
        float duration = SettingsManager.Instance.PrivateSettings.Value.explosionSettings.duration;
        // The dying tank must still exist 0.1 s before the explosion duration ends and be gone 0.1
        // s after.
        Engine.RunSeconds(duration - 0.1f);
        Assert.False(enemy == null);
        Engine.RunSeconds(0.2f);
        Assert.True(enemy == null);
    }

    [Fact]
    public void ABulletNeverHurtsItsOwnTank()
    {
        // Both tanks share z = -8 and stand 10 apart, so each returning shot passes only through
        // its own tank.
        Tank player = Player(new Vector3(-5f, 0f, -8f));
        Tank enemy = Enemy(1, new Vector3(5f, 0f, -8f), ai: false);

        // Each shot goes straight into the south border and comes back through its own tank.
        Fire(player, Vector3.back);
        Fire(enemy, Vector3.back);
        Engine.RunSeconds(1.5f);

        Assert.Equal(3, player.ActualLives.Value);
        Assert.Equal(Tank.TankState.Active, enemy.State.Value);
    }
}

public class EnemyShootingTests : ArenaTest
{
    [Fact]
    public void ALineOfSightEnemyFiresOnlyAtAPlayerInSight()
    {
        Tank player = Player(new Vector3(-6f, 0f, 0f));
        // A wall at x = -2 hides the player at x = -6 from the enemy at x = 2. Once the wall is
        // destroyed, the enemy must fire within a second, pointing straight left.
        GameObject wall = Wall(new Vector3(-2f, 0f, 0f), new Vector3(1f, 2f, 6f));
        Tank enemy = Enemy(2, new Vector3(2f, 0f, 0f));
        List<Vector3> shots = Shots(enemy);

        Engine.RunSeconds(3f);
        Assert.Empty(shots);

        Object.Destroy(wall);
        Engine.RunSeconds(1f);
        Assert.NotEmpty(shots);
        Assert.True(Vector3.Angle(shots[0], Vector3.left) < 1f);
    }
}

public class TrainingTargetTests : GameTest
{
    [Fact]
    public void ATargetFallsOnlyToABulletWithItsExactBounceCount()
    {
        SceneManager.LoadScene("TutorialScene");
        Engine.Step(2);
        TrainingTarget target = Object.FindObjectOfType<TrainingTarget>();
        // The target needs one reflection. The tank is placed 6 units back in z and 0.6 lower,
        // with its tower aimed at the target.
        target.Set("minReflections", 1);
        Tank tank = Object.Instantiate(Game.PlayerPrefab, target.transform.position + new Vector3(0f, -0.6f, -6f), Quaternion.identity).GetComponent<Tank>();
        tank.TowerLookAt(target.transform.position);

        // The counts 0 and 2 run first, while the target still stands, and must leave both target
        // and bullet alive after 1.5 s. Only a count of 1 destroys both.
        foreach (int reflections in new[] { 0, 2, 1 })
        {
            Bullet bullet = MultiplayerManager.Instance.SpawnBullet(tank).Set("numReflections", reflections);
            Engine.RunSeconds(1.5f);
            Assert.Equal(reflections == 1, target == null);
            Assert.Equal(reflections == 1, bullet == null);
        }
    }
}

public class BulletPathTests : ArenaTest
{
    [Theory]
    [InlineData(1, 30f)]
    [InlineData(2, 18f)]
    public void ABulletFliesTheCalculatedTrajectoryAndEndsWhereItDoes(int maxReflections, float maxDistance)
    {
        Tank player = Player(new Vector3(0f, 0f, -8f));
        player.MaxReflections.Value = maxReflections;
        player.MaxShotDistance.Value = maxDistance;
        player.TowerLookAt(player.transform.position + new Vector3(1f, 0f, 1f));
        // Heading (1, 0, 1) from z = -8 reaches the east border at x = 11 when z = 3. The bounce
        // flips x, giving heading (-1, 0, 1), so the rest of the path keeps x + z = 11 + 3 = 14.
        Vector3[] points = new Trajectory().CalculateTrajectory(player.MuzzlePosition, player.TowerForward, maxDistance, maxReflections);
        Assert.Equal(3, points.Length);
        Assert.True((points[1] - new Vector3(11f, 0.6f, 3f)).magnitude < 1e-3f);
        Assert.Equal(14f, points[2].x + points[2].z, 3);

        Bullet bullet = Fire(player, new Vector3(1f, 0f, 1f));
        var flown = new List<Vector3>();
        // Records the bullet each step until it is destroyed, capped at 500 steps. Every recorded
        // position must lie on the computed path, pass within 0.12 of the bounce and end within
        // 0.12 of the path's end.
        for (int i = 0; i < 500 && bullet != null; i++)
        {
            Engine.Step();
            if (bullet != null) flown.Add(bullet.transform.position);
        }
        Assert.True(bullet == null);
        Assert.All(flown, p => Assert.True(DistanceToLine(points, p) < 1e-3f));
        Assert.True(flown.Min(p => (p - points[1]).magnitude) < 0.12f);
        Assert.True((flown.Last() - points[2]).magnitude < 0.12f);
    }
}

public class PowerupTests : ArenaTest
{
    [Fact]
    public void ShotChangeFiresItsBulletTypeUntilItEndsThenTheTanksOwn()
    {
        Tank player = Player(new Vector3(0f, 0f, -8f));
        player.MaxShotDistance.Value = 1f;
        player.SelectedBulletType.Value = 1;
        var pickup = new GameObject("ShotChange");
        pickup.transform.position = player.transform.position;
        pickup.AddComponent<SphereCollider>().isTrigger = true;
        // A trigger sphere at the player's position acts as the pickup. For 1 second it swaps the
        // tank's bullet type 1 for type 0. At 0.5 s plain Bullets fire; by 1.1 s the pickup is
        // gone and HeavyBullet returns.
        pickup.AddComponent<ShotChange>().Set("duration", 1f).Set("bulletTypeIndex", 0).Set("model", Game.Child(pickup, "Model", Vector3.zero).transform);

        Engine.RunSeconds(0.5f);
        Assert.Equal("Bullet(Clone)", Fire(player, Vector3.forward).name);
        Engine.RunSeconds(0.6f);
        Assert.True(pickup == null);
        Assert.Equal("HeavyBullet(Clone)", Fire(player, Vector3.forward).name);
    }
}

public class PatrolTests : ArenaTest
{
    /// <summary>
    /// Reads the AI tree's private patrol field through reflection.
    /// </summary>
    private static AITaskTankPatrol Patrol(Tank tank) =>
        (AITaskTankPatrol)tank.GetComponent<AITree>().GetType().GetField("patrol", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(tank.GetComponent<AITree>());

    [Fact]
    public void AMovingEnemyWaitsForAPlayerThenReachesItsWaypointRoundAWall()
    {
        Tank enemy = Enemy(1, new Vector3(-6f, 0f, 0f));
        AITaskTankPatrol patrol = Patrol(enemy);
        Vector3 start = enemy.transform.position, offset = patrol.Waypoints[0] - start;
        // Regenerates waypoints until the first one is at least 3 units away along x or z, leaving
        // room for a wall in between.
        while (Mathf.Max(Mathf.Abs(offset.x), Mathf.Abs(offset.z)) < 3f)
        {
            patrol.GenerateWaypoints(10);
            offset = patrol.Waypoints[0] - start;
        }
        // A wall 7 long across the middle of the straight line to the waypoint.
        bool alongZ = Mathf.Abs(offset.x) >= Mathf.Abs(offset.z);
        // The wall crosses the main axis of travel: if the offset is mostly along x, the wall runs
        // 7 along z. The rescan makes pathfinding see it. InWall adds a 0.4 margin around the
        // wall's footprint.
        Vector3 size = alongZ ? new Vector3(1f, 2f, 7f) : new Vector3(7f, 2f, 1f), middle = start + offset / 2f;
        Wall(middle, size);
        AstarPath.active.Scan();
        bool InWall(Vector3 p) => Mathf.Abs(p.x - middle.x) < size.x / 2f + 0.4f && Mathf.Abs(p.z - middle.z) < size.z / 2f + 0.4f;

        Engine.RunSeconds(2f);
        // With no player present, the enemy must not move for 2 s.
        Assert.Equal(start, enemy.transform.position);

        Player(new Vector3(8f, 0f, 8f));
        var route = new List<Vector3>();
        Vector3[] path = null;
        // After a player appears, steps until the patrol moves to waypoint 1, capped at 1500
        // steps. It records the first planned path and each position; neither may enter the wall
        // area.
        for (int i = 0; i < 1500 && patrol.CurrentWaypointIndex == 0; i++)
        {
            Engine.Step();
            path ??= patrol.Path?.ToArray();
            route.Add(enemy.transform.position);
        }
        Assert.Equal(1, patrol.CurrentWaypointIndex);
        Assert.True((Flat(enemy.transform.position) - Flat(patrol.Waypoints[0])).magnitude < 0.01f);
        Assert.DoesNotContain(path, InWall);
        Assert.DoesNotContain(route, InWall);
    }

    [Fact]
    public void APatrolWithoutAPathWaitsInPlace()
    {
        Tank enemy = Enemy(1, new Vector3(-6f, 0f, 0f), ai: false);
        // The path function always reports failure. Evaluate must keep returning Running and the
        // tank must stay where it is.
        var patrol = new AITaskTankPatrol(enemy, (start, end, onComplete) => onComplete(false, null), 1f, 10f, 5f, 3, 5f, null);
        Assert.Equal(AINodeState.Running, patrol.Evaluate());
        Engine.Step();
        Assert.Equal(new Vector3(-6f, 0f, 0f), enemy.transform.position);
    }
}

public class StandardEnemyTests : ArenaTest
{
    // The same ground at any height.
    [Theory]
    [InlineData(0f)]
    [InlineData(3f)]
    public void AStandardEnemyBouncesAShotRoundAWallAtAPlayerInRangeAndPatrolsOnceItIsGone(float y)
    {
        // The wall at x = 2 blocks the straight line; the one along z = -3 bounces a shot down onto the player.
        Wall(new Vector3(2f, y, -9f), new Vector3(1f, 2f, 4f));
        Wall(new Vector3(0f, y, -3f), new Vector3(12f, 2f, 1f));
        // Moves the path graph to height y before rescanning, so the graph lies on the raised
        // walls' level.
        AstarPath.active.center.y = y;
        AstarPath.active.Scan();
        Tank enemy = Enemy(0, new Vector3(6f, y, -8f));
        Tank player = Player(new Vector3(0f, y, -8f));
        List<Vector3> shots = Shots(enemy);

        while (player.ActualLives.Value == 3 && Time.time < 10f) Engine.Step();
        // The player loses exactly one life. The first shot is more than 5° off straight left, the
        // direct line that the wall at x = 2 blocks.
        Assert.Equal(2, player.ActualLives.Value);
        Assert.True(Vector3.Angle(shots[0], Vector3.left) > 5f);

        // Beyond the forget radius but inside the activate radius.
        player.transform.position = new Vector3(-9f, y, 9f);
        // After the player moves away, the enemy must fire no more shots in 4 s but travel more
        // than 0.5 units.
        int fired = shots.Count;
        Vector3 from = enemy.transform.position;
        Engine.RunSeconds(4f);
        Assert.Equal(fired, shots.Count);
        Assert.True((enemy.transform.position - from).magnitude > 0.5f);
    }
}
