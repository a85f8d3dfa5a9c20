using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// The engine stand-in is one process-wide scene.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each job played in the example's scene, as a user would, through the game's scripts.</summary>
public class GameTests
{
    public GameTests()
    {
        Host.Start();
        Run("0.5");
    }

    /// <summary>
    /// Each line must be accepted. A false return from Host.Run fails the test right away, before
    /// any later line is played.
    /// </summary>
    private static void Run(params string[] lines) => Array.ForEach(lines, l => Assert.True(Host.Run(l)));

    /// <summary>
    /// Swaps Console.Out for a StringWriter while the lines play, so that the scripts' printed
    /// messages, such as sounds and hits, can be matched as text.
    /// </summary>
    private static string Output(params string[] lines)
    {
        TextWriter console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        Run(lines);
        Console.SetOut(console);
        return output.ToString();
    }

    /// <summary>
    /// Reads a non-public instance field by exact name. If the field is missing, GetField returns
    /// null and the call throws, so a renamed field shows up as an error rather than a wrong value.
    /// </summary>
    private static T Get<T>(object o, string field) => (T)o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);

    // A zombie made as a spawner makes it, facing along the yaw.
    private static Enemy Zombie(float x, float z, float yaw = 180)
    {
        Enemy zombie = Object.Instantiate(Host.zombie, new Vector3(x, 0.9f, z), Quaternion.Euler(0, yaw, 0));
        zombie.player = Host.player;
        return zombie;
    }

    private static Vector3 Position => Host.player.transform.position;
    private static string Weapon => Host.hand.transform.Cast<Transform>().Single().gameObject.name;
    /// <summary>
    /// Filters out projectiles with keepAlive set, so that only those actually thrown are counted.
    /// </summary>
    private static Projectile[] Thrown => Object.FindObjectsOfType<Projectile>().Where(p => !p.keepAlive).ToArray();

    [Fact]
    public void MoveLookAndJump()
    {
        Run("1 Vertical=1");
        // One second with Vertical held moves the player about 5 units along z, so the walking
        // speed is about 5 per second.
        Assert.Equal(5, Position.z, 1);
        Run("0.5 Mouse X=1", "1 Vertical=1, Horizontal=1");
        Assert.Equal(5, Vector3.Distance(Position, new Vector3(0, 1, 5)), 1);
        Assert.True(Position.x > 3);
        Run("1 Mouse Y=10");
        // Ten units of Mouse Y turns the camera until its forward vector points straight up, to
        // three decimals.
        Assert.Equal(1, Get<GameObject>(Host.player, "_cameraObject").transform.forward.y, 3);
        Run("0.3 Jump");
        float rising = Host.player.GetComponent<Rigidbody>().velocity.y;
        Assert.True(Position.y > 1.5f);
        // A second Jump in mid-air must not add lift. The upward velocity only falls, because each
        // step subtracts gravity times the frame time.
        Run("0.05 Jump");
        Assert.True(Host.player.GetComponent<Rigidbody>().velocity.y < rising);
        Run("2 Escape");
        Assert.Equal(1, Position.y, 2);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
    }

    [Fact]
    public void MeleeHitsOnlyInReachAndOncePerSwing()
    {
        Enemy zombie = Zombie(0, 4.8f);
        Assert.Contains("sound: whoosh", Output("0.8 Fire1"));
        Assert.Equal(100, Get<float>(zombie, "_health"));
        zombie.transform.position = new Vector3(0, 0.9f, 2.5f);
        Assert.Contains("Hit an enemy", Output("0.26 Fire1"));
        // The zombie at z 4.8 is out of reach, while the one at 2.5 is hit and knocked back along
        // z at about 20.
        Assert.Equal(20, zombie.GetComponent<Rigidbody>().velocity.z, 1);
        Run("0.3 Fire1", "0.2");
        // Two swings leave 50 of the 100 health, and the animator records exactly two Melee
        // triggers.
        Assert.Equal(50, Get<float>(zombie, "_health"));
        Assert.Equal(2, Get<Animator>(Host.player, "_animator").triggers.Count(t => t == "Melee"));
    }

    [Fact]
    public void ChangeWeaponTakesHalfASecondAndLocksASecond()
    {
        Run("0.4 Change2");
        Assert.Equal("Bat", Weapon);
        // The Change2 begun at 0 lands by 0.5 s, and this Change1 falls inside the one-second
        // lock. The Slingshot therefore stays in hand, and only one Reload trigger is fired.
        Run("0.2 Change1");
        Assert.Equal("Slingshot", Weapon);
        Run("1");
        Assert.Equal("Slingshot", Weapon);
        Assert.Equal(new[] { "Reload" }, Get<Animator>(Host.player, "_animator").triggers);
        Host.Set(Host.player, "_slot1Prefab", null);
        Assert.Contains("No prefab for slot 1", Output("1 Change1"));
        Assert.Empty(Host.hand.transform);
    }

    [Fact]
    public void ThrowsDamagePushAndDestroyOrStick()
    {
        Enemy first = Zombie(0, 5), second = Zombie(0, 5.5f);
        Host.Set(Host.player, "_ammo2", 2);
        Run("1.1 Change2", "0.4 Fire1");
        // The rock takes 40 from the first zombie and is destroyed. With the spear as ammo, the
        // second throw sticks, parents itself to the zombie and keeps its offset. With both rounds
        // of ammo spent, Fire1 makes no sound.
        Assert.Equal(60, Get<float>(first, "_health"));
        Assert.Empty(Thrown);
        Object.Destroy(first.gameObject);
        Host.Set(Host.player, "_ammo2Prefab", Host.spear);
        Run("0.5", "0.4 Fire1");
        Assert.Equal(60, Get<float>(second, "_health"));
        Projectile spear = Assert.Single(Thrown);
        Assert.Equal(second.transform, spear.transform.parent);
        Vector3 offset = spear.transform.position - second.transform.position;
        Run("0.5");
        Assert.Equal(0, Vector3.Distance(offset, spear.transform.position - second.transform.position), 3);
        Assert.DoesNotContain("whoosh", Output("0.1 Fire1"));
    }

    [Fact]
    public void ThrownProjectileRestingOnTheGroundDoesNoDamageAndDespawns()
    {
        Run("1.1 Change2, Mouse X=-1", "0.1 Fire1", "2.5");
        Projectile rock = Assert.Single(Thrown);
        // A zombie put where the rock lies after 2.5 s takes no damage, and the rock is gone one
        // second later.
        Enemy zombie = Zombie(rock.transform.position.x, rock.transform.position.z);
        Run("0.5");
        Assert.Equal(100, Get<float>(zombie, "_health"));
        Run("1");
        Assert.Empty(Thrown);
    }

    [Fact]
    public void ZombiesSpawnOnTimeAndWalkToThePlayer()
    {
        // With the constructor's half second, no zombie exists at 9.9 s and one exists at 10.1 s.
        // A second one appears between 13.9 and 14.1 s.
        Run("9.4");
        Assert.Empty(Object.FindObjectsOfType<Enemy>());
        Run("0.2");
        Enemy zombie = Assert.Single(Object.FindObjectsOfType<Enemy>());
        Assert.Equal(Host.player, zombie.player);
        Run("3.8");
        Assert.Single(Object.FindObjectsOfType<Enemy>());
        Assert.True(zombie.transform.position.x < 9 && zombie.transform.position.y < 1);
        Assert.Contains("start", Get<Animator>(zombie, "_anim").triggers);
        Run("0.2");
        Assert.Equal(2, Object.FindObjectsOfType<Enemy>().Length);
        Assert.Contains("moaning", Output("7"));
    }

    [Fact]
    public void ZombieTurnsAtMostTurnSpeed()
    {
        Enemy zombie = Zombie(0, 3, 0);
        Run("1");
        // A zombie facing away from the player turns about 1 radian in one second and stays level.
        Assert.Equal(1, MathF.Acos(Vector3.Dot(zombie.transform.forward, Vector3.forward)), 1);
        Assert.Equal(0, zombie.transform.forward.y, 3);
    }

    [Fact]
    public void KillsCountOnceAndStartEachEffectOnce()
    {
        Enemy[] zombies = Enumerable.Range(0, 12).Select(i => Zombie(30 + 2 * i, 30)).ToArray();
        Run("0.1");
        zombies[0].TakeDamage(100);
        // The second TakeDamage on a dead zombie must not count again. The body is removed between
        // 2.0 and 2.2 s after death.
        zombies[0].TakeDamage(100);
        Assert.Equal("kills: 1", Host.killText.text);
        Assert.True(Get<Animator>(zombies[0], "_anim").GetBool("die"));
        Run("1.9");
        Assert.True(zombies[0]);
        Run("0.2");
        Assert.False(zombies[0]);
        Array.ForEach(zombies[1..5], z => z.TakeDamage(100));
        Run("2.5");
        Assert.True(Host.lights.activeSelf);
        // Five kills leave the lights on. The sixth turns them off within 2.1 s, and they come
        // back on by 2.4 s.
        zombies[5].TakeDamage(100);
        Run("2.1");
        Assert.False(Host.lights.activeSelf);
        Run("0.3");
        Assert.True(Host.lights.activeSelf);
        Run("21");
        Array.ForEach(zombies[6..10], z => z.TakeDamage(100));
        Enemy walker = Zombie(-30, 30);
        zombies[10].TakeDamage(100);
        Assert.Equal("kills: 11", Host.killText.text);
        // Ten seconds after the eleventh kill the lights are off again. The zombie already walking
        // keeps speed 1, while the newly spawned one walks and animates at 2.
        Run("10");
        Assert.False(Host.lights.activeSelf);
        Assert.Equal(1, Get<float>(walker, "_walkSpeed"));
        Enemy spawned = Object.FindObjectsOfType<Enemy>().Last();
        Assert.Equal(2, Get<float>(spawned, "_walkSpeed"));
        Assert.Equal(2, Get<Animator>(spawned, "_anim").speed);
    }

    [Fact]
    public void PickupsReplaceTheEquippedSlotOnlyAndComeBackOnceTaken()
    {
        Host.Set(Object.FindObjectsOfType<PickupSpawner>()[0], "_chancePerSecond", 1f);
        Pickup pickup = Assert.Single(Object.FindObjectsOfType<Pickup>());
        (pickup.pickupType, pickup.pickupPrefab) = (PickupType.Weapon, Host.axe);
        Run("2");
        // A chance of 1 per second does not stack a second pickup. Walking onto the pickup puts
        // the axe in the equipped slot, slot 2 keeps the Slingshot, and the pickup comes back as
        // spear ammo.
        Assert.Single(Object.FindObjectsOfType<Pickup>());
        Run("1.5 Vertical=1", "1");
        Assert.Equal("Axe", Weapon);
        Assert.Equal("Slingshot", Get<GameObject>(Host.player, "_slot2Prefab").name);
        pickup = Assert.Single(Object.FindObjectsOfType<Pickup>());
        (pickup.pickupType, pickup.pickupPrefab) = (PickupType.Ammo, Host.spear);
        Run("1.1 Change2", "1.1 Vertical=-1", "0.1 Fire1");
        Assert.Equal("Spear", Assert.Single(Thrown).gameObject.name);
    }

    [Fact]
    public void ZombieKillsThePlayerAndSpaceRestarts()
    {
        Player player = Host.player;
        Run("0.1 Space");
        Assert.Same(player, Host.player);
        Zombie(0, 1.5f);
        Assert.Contains("dead", Output("0.5"));
        Assert.True(Host.gameOverText.gameObject.activeSelf);
        Vector3 fallen = Position;
        // A dead player ignores movement, look and jump input and lies on its side. Space only
        // restarts after death, giving a new player, a kill count of zero, no enemies and a reset
        // clock.
        Run("1 Vertical=1, Mouse X=1, Jump");
        Assert.Equal(fallen, Position);
        Assert.Equal(0, player.transform.up.y, 3);
        Run("0.1 Space");
        Assert.NotSame(player, Host.player);
        Assert.False(Host.gameOverText.gameObject.activeSelf);
        Assert.Equal("kills: 0", Host.killText.text);
        Assert.Empty(Object.FindObjectsOfType<Enemy>());
        Assert.True(Time.timeSinceLevelLoad < 0.1f);
    }
}
