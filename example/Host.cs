// The host's part, which Unity plays in the real game: builds the scene the scripts expect, as a
// scene file would hold it (art and sound are blank placeholders), runs its frames from standard
// input and prints what the screen would show.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class Host
{
    /// <summary>
    /// Each of these names may stand alone in an input item as a one-frame press; any other lone
    /// name makes Run reject the line. "Space" and "Escape" also serve GetKeyDown, which looks up
    /// the KeyCode's name in the same pressed set.
    /// </summary>
    private static readonly string[] _presses = { "Fire1", "Jump", "Change1", "Change2", "Space", "Escape" };
    /// <summary>
    /// Run sets all four axes on every line, so an axis left out of a line goes back to 0 rather
    /// than keeping its last value.
    /// </summary>
    private static readonly string[] _axes = { "Horizontal", "Vertical", "Mouse X", "Mouse Y" };

    // What the status line and the tests read; set anew each time the scene loads.
    public static Player player;
    /// <summary>
    /// Status reads the first child of hand as the held weapon; axe and spear are prefabs handed
    /// only to the pickup spawner.
    /// </summary>
    public static GameObject hand, lights, axe, spear;
    /// <summary>
    /// This is the Enemy on the zombie prefab, which stays out of the running scene, so it is never
    /// counted among the live zombies.
    /// </summary>
    public static Enemy zombie;
    public static Text killText, gameOverText;

    /// <summary>
    /// Reads until standard input ends; a line that fails to parse prints the usage hint and runs
    /// no frames.
    /// </summary>
    public static void Main()
    {
        // Start only queues the load, so the scene is built on the first frame of the first valid
        // line; Status is reached only after at least one frame has run.
        Start();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            Console.WriteLine(Run(line) ? Status() : "? expected: seconds, then Name or Name=value items split by commas");
        }
    }

    /// <summary>Registers the scene as build index 0 and loads it on the next frame.</summary>
    public static void Start()
    {
        Engine.AddScene(0, BuildScene);
        SceneManager.LoadScene(0);
    }

    /// <summary>
    /// Runs one input line, "seconds Fire1, Vertical=1": names alone are pressed on its first frame,
    /// axes are held throughout. False, with nothing run, when it doesn't parse.
    /// </summary>
    public static bool Run(string line)
    {
        // At most two parts come back: the seconds, then the whole item list. An empty line leaves
        // an empty first part, which fails the parse below.
        string[] parts = line.Trim().Split(' ', 2);
        var presses = new List<string>();
        var axes = _axes.ToDictionary(a => a, a => 0f);
        if (!float.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds) || seconds < 0)
        {
            return false;
        }
        // Items are split on commas, then on '=', and each piece is trimmed. For example, " Fire1,
        // Vertical=1" gives ["Fire1"] and ["Vertical","1"]. A trailing comma yields an empty item,
        // which matches neither branch and rejects the line.
        foreach (string[] item in parts.Skip(1).SelectMany(p => p.Split(',')).Select(i => i.Split('=').Select(s => s.Trim()).ToArray()))
        {
            if (item.Length == 1 && _presses.Contains(item[0]))
            {
                presses.Add(item[0]);
            } else if (item.Length == 2 && axes.ContainsKey(item[0]) && float.TryParse(item[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float value))
            {
                axes[item[0]] = value;
            } else
            {
                // Nothing has been pressed or set yet, so a rejected line leaves the input state
                // exactly as it was.
                return false;
            }
        }
        // RunFrame clears the pressed set at the end of each frame, so these presses reach only
        // the first frame of the run.
        presses.ForEach(Input.Press);
        foreach (var axis in axes)
        {
            Input.SetAxis(axis.Key, axis.Value);
        }
        // Seconds become 60 Hz frames, rounded, with at least one frame. For example, 0.5 gives 30
        // frames, while 0 or 0.005 give 1.
        for (int i = 0; i < Math.Max(1, (int)Math.Round(seconds * 60)); i++)
        {
            Engine.RunFrame();
        }
        return true;
    }

    private static string Status()
    {
        // Instantiate copies the original's name, so a held Bat copy still reads "Bat". An empty
        // hand reads "none".
        string weapon = hand.transform.Cast<Transform>().Select(t => t.gameObject.name).FirstOrDefault() ?? "none";
        // FindObjectsOfType searches only the running scene, so the Rock and Spear prefabs
        // themselves never count. Projectiles with keepAlive set are also left out.
        string thrown = Names(Object.FindObjectsOfType<Projectile>().Where(p => !p.keepAlive).Select(p => p.gameObject.name));
        string pickups = Names(Object.FindObjectsOfType<Pickup>().Select(p => p.pickupPrefab.name));
        return string.Format(CultureInfo.InvariantCulture, "t={0:F2} pos={1} facing={2} cursor={3} weapon={4} {5}{6} lights={7} zombies={8} projectiles={9} pickups={10}",
            Time.timeSinceLevelLoad, player.transform.position, player.transform.forward, Cursor.lockState == CursorLockMode.Locked ? "locked" : "free",
            weapon, killText.text, gameOverText.gameObject.activeSelf ? " | " + gameOverText.text + " |" : "", lights.activeSelf ? "on" : "off",
            Object.FindObjectsOfType<Enemy>().Length, thrown, pickups);
    }

    /// <summary>Sets fields by name, [SerializeField] private ones too, as a scene file does: name, value, name, value...</summary>
    public static void Set(object target, params object[] namesAndValues)
    {
        for (int i = 0; i < namesAndValues.Length; i += 2)
        {
            // GetField with NonPublic finds private fields only when they are declared on the
            // target's own type, not on its base classes.
            FieldInfo f = target.GetType().GetField((string)namesAndValues[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            object value = namesAndValues[i + 1];
            // An enum field takes the name of a member as a string, as MakeAmmo passes "Destroy"
            // or "Stick".
            f.SetValue(target, f.FieldType.IsEnum ? Enum.Parse(f.FieldType, (string)value) : value);
        }
    }

    /// <summary>
    /// An empty sequence gives "0". Otherwise it gives the count and the names, as in "2 (Rock,
    /// Spear)".
    /// </summary>
    private static string Names(IEnumerable<string> names) => names.Count() + (names.Any() ? " (" + string.Join(", ", names) + ")" : "");

    private static void BuildScene()
    {
        var terrain = new GameObject("Terrain") { layer = LayerMask.NameToLayer("Terrain") };
        terrain.transform.position = new Vector3(0, -0.5f, 0);
        // The 200 by 1 by 200 box is centred at y = -0.5, so its top face is the ground at y = 0.
        terrain.AddComponent<BoxCollider>().size = new Vector3(200, 1, 200);

        // The same Rock prefab fills both ammo slots. The slingshot is ranged and does no melee
        // damage.
        GameObject bat = MakeWeapon("Bat", true, 50), slingshot = MakeWeapon("Slingshot", false, 0), rock = MakeAmmo("Rock", "Destroy");
        axe = MakeWeapon("Axe", true, 100);
        spear = MakeAmmo("Spear", "Stick");

        GameObject body = new GameObject("Player");
        // With the camera 0.6 above the body, the eye starts at y = 1.6.
        body.transform.position = new Vector3(0, 1, 0);
        body.AddComponent<Rigidbody>();
        body.AddComponent<CapsuleCollider>();
        GameObject cam = Child(body, "Camera", new Vector3(0, 0.6f, 0));
        cam.AddComponent<Camera>();
        // Off the crosshair's line, so the thrown projectile doesn't stand in its own aim.
        hand = Child(cam, "Hand", new Vector3(0.3f, -0.3f, 0.5f));
        GameObject armature = Child(body, "Armature", Vector3.zero);
        armature.AddComponent<Animator>();
        player = body.AddComponent<Player>();
        Set(player, "_cameraObject", cam, "_armature", armature, "_handAttachPoint", hand, "_slot1Prefab", bat, "_slot2Prefab", slingshot,
            "_ammo1Prefab", rock, "_ammo2Prefab", rock, "_whooshClip", new AudioClip { name = "whoosh" });

        // Spawners copy this prefab into the scene, so the zombie count stays 0 until one of them
        // instantiates it.
        GameObject zombieBody = Engine.Prefab("Zombie");
        zombieBody.tag = "Enemy";
        zombie = zombieBody.AddComponent<Enemy>();
        GameObject model = Child(zombieBody, "Model", Vector3.zero);
        model.AddComponent<Animator>();
        Set(zombie, "_model", model, "_moans", new[] { new AudioClip { name = "moan 1" }, new AudioClip { name = "moan 2" } });
        zombieBody.AddComponent<Rigidbody>();
        zombieBody.AddComponent<BoxCollider>().size = new Vector3(0.6f, 1.8f, 0.6f);
        // The wider trigger is the zombie's reach: touching the player with it kills.
        BoxCollider reach = zombieBody.AddComponent<BoxCollider>();
        reach.size = new Vector3(1.2f, 1.8f, 1.2f);
        reach.isTrigger = true;

        GameObject manager = new GameObject("Game Manager");
        killText = new GameObject("Kill Text").AddComponent<Text>();
        killText.text = "kills: 0";
        gameOverText = new GameObject("Game Over Text").AddComponent<Text>();
        gameOverText.text = "GAME OVER, Space to restart";
        lights = new GameObject("Lights");
        Child(lights, "Light", new Vector3(0, 10, 0));
        GameObject spawners = new GameObject("Spawners");
        Vector3[] spots = { new Vector3(12, 3, 0), new Vector3(-10, 3, 8), new Vector3(0, 3, -14) };
        for (int i = 0; i < spots.Length; i++)
        {
            // The spawners are "Enemy Spawner 1" to "3" at the three spots, with _offset 0, 4 and
            // 8.
            Set(Child(spawners, "Enemy Spawner " + (i + 1), spots[i]).AddComponent<EnemySpawner>(), "_enemyToSpawn", zombie, "_player", player, "_offset", 4f * i);
        }
        GameManager gameManager = manager.AddComponent<GameManager>();
        Set(gameManager, "_killText", killText, "_gameOverText", gameOverText, "killsToLightsEffect", 5, "killsToSpeedEffect", 10,
            "lightsContainer", lights, "spawnersContainer", spawners.transform);

        GameObject pickup = Engine.Prefab("Pickup");
        pickup.tag = "Pickup";
        // The trigger is centred 1 up with height 2, so it spans local y from 0 to 2 at the
        // spawner's spot.
        BoxCollider area = pickup.AddComponent<BoxCollider>();
        area.center = new Vector3(0, 1, 0);
        area.size = new Vector3(1, 2, 1);
        area.isTrigger = true;
        Set(pickup.AddComponent<Pickup>(), "_attachPoint", Child(pickup, "Attach Point", new Vector3(0, 1, 0)));
        GameObject pickupSpawner = new GameObject("Pickup Spawner");
        // This is 6 units along +z, the direction the player faces at the start, since its
        // rotation is identity.
        pickupSpawner.transform.position = new Vector3(0, 0, 6);
        Set(pickupSpawner.AddComponent<PickupSpawner>(), "_guaranteeOnInit", true, "_weaponPickups", new[] { axe, slingshot },
            "_ammoPickups", new[] { rock, spear }, "_pickupPrefab", pickup);
    }

    private static GameObject MakeWeapon(string name, bool melee, float damage)
    {
        GameObject weapon = Engine.Prefab(name);
        Weapon script = weapon.AddComponent<Weapon>();
        script.isMelee = melee;
        // Every weapon gets a melee distance of 2; only ranged ones get a spawn point.
        script.meleeDistance = 2;
        script.meleeDamage = damage;
        if (!melee)
        {
            // The spawn point sits 0.3 ahead along the weapon's own z axis.
            Set(script, "_projectileSpawnPoint", Child(weapon, "Spawn Point", new Vector3(0, 0, 0.3f)));
        }
        return weapon;
    }

    private static GameObject MakeAmmo(string name, string collisionBehavior)
    {
        GameObject ammo = Engine.Prefab(name);
        Set(ammo.AddComponent<Projectile>(), "_collisionBehavior", collisionBehavior);
        ammo.AddComponent<Rigidbody>();
        ammo.AddComponent<BoxCollider>().size = new Vector3(0.2f, 0.2f, 0.2f);
        return ammo;
    }

    private static GameObject Child(GameObject parent, string name, Vector3 localPosition)
    {
        // The new object starts at the world origin, and the parent setter keeps that world pose.
        // The line after it then overwrites the local position, so localPosition ends up relative
        // to the parent.
        var child = new GameObject(name);
        child.transform.parent = parent.transform;
        child.transform.localPosition = localPosition;
        return child;
    }
}
