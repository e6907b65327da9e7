// Stand-in for the engine's player and the game's scene (no engine here): it builds the scene and
// blank placeholder assets, runs the frames, takes the player's commands from standard input and
// prints what is on the screen.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;

public static class Player
{
    const string Commands = "commands: w, a, s, d, esc, = (a key pressed and let go); mouse DX DY; button O|U|Y|A|SYSTEM|START;"
        + " stick X Y; menu; click NAME; wait SECONDS\n";

    public static void Main(string[] args)
    {
        Console.Write(Load(args));
        string line;
        while (!Application.quit && (line = Console.ReadLine()) != null)
        {
            Console.Write(Run(line));
        }
        Engine.Reset();
    }

    // Options: --ouya, --controller NAME, --set FIELD=VALUE (a public field of GameBrain).
    public static string Load(params string[] args)
    {
        Engine.Reset();
        OuyaSDK.ouya = args.Contains("--ouya");
        int i = Array.IndexOf(args, "--controller");
        OuyaInput.controller = i >= 0 ? Enum.Parse<OuyaControllerType>(args[i + 1]) : OuyaControllerType.None;

        GameObject rocket = Prefab("Rocket", "Rocket");
        rocket.AddComponent<Rocket>();
        Child(rocket, "Smoke").AddComponent<ParticleSystem>();
        GameObject missile = Prefab("Missile", "Missile", 5);
        missile.AddComponent<Missile>();
        Child(missile, "Smoke").AddComponent<ParticleSystem>();
        GameObject city = Prefab("City", "City", 15);
        city.AddComponent<City>();
        Mesh(Child(city, "CityMesh"));
        GameObject launcher = Prefab("Launcher", "Launcher", 15);
        launcher.AddComponent<Launcher>();
        Mesh(Child(launcher, "LauncherMesh"));
        Mesh(Prefab("CityMeshDestroyed"));
        Mesh(Prefab("LauncherMeshDestroyed"));
        foreach (string explosion in new[] { "RocketExplosion", "CityExplosion", "LauncherExplosion", "MissileExplosion" })
        {
            Prefab(explosion, "Explosion");
        }
        // Silent clips; music lasts as a track would, so that a wave's music starts once, as GameBrain expects.
        foreach (string clip in ("Sound/AirRaidSiren Sound/Rocket Sound/NearExplosionA Sound/NearExplosionB Sound/Explode1 Sound/Explode2"
            + " Sound/Explode3 Sound/Explode4 Sound/Explode5 Music/DST-DFear Music/DST-BlazeOn Music/DST-BossRide Music/DST-CreepAlong"
            + " Music/DST-DarkFuture Music/DST-Darko(Boss) Music/DST-DarkSeid").Split(' '))
        {
            Resources.assets[clip] = new AudioClip { name = clip, length = clip.StartsWith("Music") ? 120 : 4 };
        }
        Resources.assets["charlie_dotted"] = new Font();
        Resources.assets["MenuBackground"] = new Texture2D();
        // Assets are not scene objects.
        Engine.scene.Clear();

        new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        GameObject crosshair = new GameObject("Crosshair");
        foreach (string arm in new[] { "Top", "Right", "Bottom", "Left" })
        {
            Child(crosshair, arm).AddComponent<LineRenderer>();
        }
        GameObject pauseMenu = new GameObject("PauseMenu");
        Child(pauseMenu, "Resume").AddComponent<MenuHandler>();
        Child(pauseMenu, "Exit").AddComponent<MenuHandler>();
        new GameObject("Sun").transform.position = new Vector3(0, 1000, 1000);
        GameBrain brain = new GameObject("GameBrain").AddComponent<GameBrain>();
        for (i = 0; i < args.Length - 1; i++)
        {
            if (args[i] == "--set")
            {
                string[] set = args[i + 1].Split('=');
                FieldInfo field = typeof(GameBrain).GetField(set[0]);
                field.SetValue(brain, field.FieldType.IsEnum ? Enum.Parse(field.FieldType, set[1]) : Convert.ChangeType(set[1], field.FieldType, CultureInfo.InvariantCulture));
            }
        }
        Engine.Frame();
        return Print();
    }

    static GameObject Prefab(string path, string tag = "Untagged", float radius = 0)
    {
        GameObject o = new GameObject(path) { tag = tag };
        if (radius > 0)
        {
            o.AddComponent<SphereCollider>().radius = radius;
        }
        Resources.assets[path] = o;
        return o;
    }

    static GameObject Child(GameObject parent, string name)
    {
        GameObject child = new GameObject(name);
        child.transform.parent = parent.transform;
        return child;
    }

    /// <summary>
    /// Every mesh gets the same fixed 10-unit bounds, and the city's whole mesh and its destroyed
    /// mesh match, so City's top of city is 10 units above its position both before and after it
    /// explodes.
    /// </summary>
    static void Mesh(GameObject o) => o.AddComponent<MeshRenderer>().bounds.size = new Vector3(10, 10, 10);

    // Runs one command, then prints the screen; an unknown one prints the list of commands.
    public static string Run(string command)
    {
        string[] words = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        int frames = 1;
        try
        {
            switch (words.FirstOrDefault())
            {
                case "w": case "a": case "s": case "d": case "=":
                    Input.down.Add(words[0]);
                    frames = 3;
                    break;
                case "esc":
                    Input.down.Add("escape");
                    frames = 3;
                    break;
                case "mouse":
                    Input.mouseX = Number(words[1]);
                    Input.mouseY = Number(words[2]);
                    break;
                case "button":
                    OuyaInput.buttons.Add(Enum.Parse<OuyaButton>(words[1], true));
                    frames = 3;
                    break;
                case "stick":
                    OuyaInput.stick = new Vector2(Number(words[1]), Number(words[2]));
                    break;
                case "menu":
                    foreach (OuyaSDK.IMenuButtonUpListener listener in OuyaSDK.menuButtonUpListeners.ToArray())
                    {
                        listener.OuyaMenuButtonUp();
                    }
                    break;
                case "click":
                    UICamera.Click(words[1]);
                    break;
                case "wait":
                    // Each frame is a fixed 1/32 s of game time, so "wait 0.5" runs 16 frames,
                    // while "wait 0.01" rounds to 0 and runs no frame before the screen is
                    // printed.
                    frames = (int)MathF.Round(Number(words[1]) * 32);
                    break;
                default:
                    return Commands;
            }
        }
        catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException)
        {
            return Commands;
        }
        // Held input is let go after the first frame.
        for (int i = 0; i < frames && !Application.quit; i++)
        {
            Engine.Frame();
            OuyaInput.buttons.Clear();
            OuyaInput.stick = Vector2.zero;
        }
        return Application.quit ? "" : Print();
    }

    static float Number(string word) => float.Parse(word, CultureInfo.InvariantCulture);

    // Positions are in pixels from the top left of the screen.
    static string Print()
    {
        StringBuilder screen = new StringBuilder();
        foreach (string label in Engine.labels)
        {
            screen.AppendLine(label);
        }
        foreach (GameObject g in Engine.scene.Where(g => g.activeInHierarchy))
        {
            Vector3 p = Camera.main.WorldToScreenPoint(g.transform.position);
            string at = string.Format(CultureInfo.InvariantCulture, "{0:0},{1:0}", p.x, Screen.height - p.y);
            bool inView = p.z > 0 && p.x >= 0 && p.x <= Screen.width && p.y >= 0 && p.y <= Screen.height;
            if (inView && (g.GetComponent<Missile>() != null || g.GetComponent<Rocket>() != null))
            {
                screen.AppendLine((g.GetComponent<Missile>() != null ? "missile " : "rocket ") + at);
            }
            if (g.name == "Crosshair")
            {
                screen.AppendLine("crosshair " + at + " " + string.Join(" ", g.GetComponentsInChildren<LineRenderer>().Select(l => l.startColor)));
            }
            if (g.GetComponent<MenuHandler>() != null)
            {
                screen.AppendLine("button " + g.name);
            }
        }
        foreach (string clip in Engine.clips)
        {
            screen.AppendLine("sound " + clip);
        }
        Engine.clips.Clear();
        return screen.AppendLine().ToString();
    }
}
