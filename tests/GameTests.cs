/*
 * Drives the game end to end through Player: Load starts it with command-line style options (--set
 * overrides, --controller, --ouya) and returns the printed screen, and Run feeds one command such
 * as a key, "wait N", "mouse dx dy", "esc", "button X" or "click name" and returns the next
 * screen. Tests search those screens for label, sound, crosshair and button lines, and read game
 * objects by tag to check positions, population and ammo. Parallel runs are disabled because the
 * engine classes keep static state (the scene, input, screen, pause flags) that every test reuses,
 * so each test starts its game with Player.Load.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// What the game does, played through the player's own calls.
public class GameTests
{
    /// <summary>
    /// Only the screen after the last command is returned; with no commands the result is null.
    /// </summary>
    static string Run(params string[] commands)
    {
        string screen = null;
        foreach (string command in commands)
        {
            screen = Player.Run(command);
        }
        return screen;
    }

    // Starts a game and plays into wave 1.
    static string Play(params string[] args)
    {
        // Three fire presses go from the title through the mission screen and the controls screen
        // to wave 1's Get Ready, and 3.1 seconds on the crosshair is shown but the music has not
        // begun, as the wave-start test checks.
        Player.Load(args);
        return Run("d", "d", "d", "wait 3.1");
    }

    static GameObject[] Tagged(string tag) => GameObject.FindGameObjectsWithTag(tag);

    // Turns the view with the mouse until the point is under the crosshair.
    static string AimAt(Vector3 p)
    {
        // The point is taken as a direction from the world origin, so the camera is assumed to
        // stand there. Yaw is brought into 0 to 360 and the camera's pitch angle x into -180 to
        // 180, and each mouse unit turns 5 degrees. Example: p = (0, 0, 1) with the camera at yaw
        // 90 and pitch 0 gives "mouse -18 0".
        Vector3 camera = Camera.main.transform.localEulerAngles;
        float yaw = (MathF.Atan2(p.x, p.z) * 180 / MathF.PI + 360) % 360;
        float pitch = MathF.Atan2(p.y, MathF.Sqrt(p.x * p.x + p.z * p.z)) * 180 / MathF.PI;
        return Player.Run(FormattableString.Invariant($"mouse {(yaw - camera.y) / 5} {(pitch + (camera.x + 180) % 360 - 180) / 5}"));
    }

    [Fact]
    public void AttractModeCyclesTitleInstructionsAndCredits()
    {
        string title = Player.Load();
        Assert.Contains("Press  Fire  to  Start!", title);
        Assert.Contains("Copyright 2013", title);
        Assert.Contains("white: 50", title);
        // The attract screens cycle on a timer: instructions after 7 seconds, credits 12 seconds
        // later, and the title again after 6 more.
        string instructions = Run("wait 7");
        Assert.Contains("Mission Directive", instructions);
        Assert.Contains("\nrocket ", instructions);
        Assert.Contains("\nmissile ", instructions);
        Assert.Contains("CREDITS", Run("wait 12"));
        Assert.Contains("S.D.I.  3D", Run("wait 6"));
    }

    [Fact]
    public void FireStartsAGameWithInstructionsForTheController()
    {
        Player.Load();
        string game = Run("d");
        Assert.Contains("Mission Directive", game);
        Assert.Contains("sound Music/DST-DFear", game);
        Assert.Contains("W, A, S, and D keys", Run("d"));
        string wave = Run("d");
        Assert.Contains("Wave  1.   Get  Ready!", wave);
        Assert.Contains("sound Sound/AirRaidSiren", wave);

        Player.Load("--controller", "PS3");
        // With a PS3 controller its Y button advances the screens like fire, and the controls page
        // names that pad's buttons.
        Assert.Contains("SQUARE, TRIANGLE, CIRCLE, and X buttons", Run("button Y", "button Y"));
    }

    [Fact]
    public void WaveStartShowsTheCrosshairAndStartsTheMusicAfterTheSiren()
    {
        string play = Play();
        Assert.Contains("crosshair 400,300", play);
        Assert.DoesNotContain("Music/", play);
        Assert.Contains("sound Music/DST-BlazeOn", Run("wait 1"));
    }

    [Fact]
    public void EnemyMissilesSpawnEachIntervalWhileFewerThanOwedAreInFlight()
    {
        // No missile exists right at the wave start; the first comes 3 seconds later, starting
        // about 500 high straight above a city or launcher, and falls about 20 units a second.
        Play("--set", "missileCountBase=2");
        Assert.Empty(Tagged("Missile"));
        Run("wait 3");
        GameObject missile = Assert.Single(Tagged("Missile"));
        Vector3 start = missile.transform.position;
        Assert.InRange(start.y, 495, 500);
        Assert.Contains(Tagged("City").Concat(Tagged("Launcher")), t => Vector3.Distance(t.transform.position, new Vector3(start.x, 0, start.z)) < 5);
        Run("wait 1");
        Assert.InRange(Vector3.Distance(start, missile.transform.position), 19, 21);
        // After 9 more seconds a second missile has spawned, reaching the owed count of 2.
        Run("wait 9");
        Assert.Equal(2, Tagged("Missile").Length);
    }

    [Fact]
    public void HitsCostTenAndDestroyAtZeroWithNumbersBlinkingRedAtTenOrLess()
    {
        // At speed 200 and interval 0, missiles hit fast. With population 10 one hit empties a
        // city, and the XOR checks show the number is red in exactly one of two screens half a
        // second apart, so it blinks.
        string first = Play("--set", "cityPopulation=10", "--set", "missileBaseSpeed=200", "--set", "missileIntervalBase=0");
        string second = Run("wait 0.5");
        Assert.Equal(12, Tagged("Warning").Length);
        Assert.True(first.Contains("red: 10") != second.Contains("red: 10"));
        Assert.True(first.Contains("white: 10") != second.Contains("white: 10"));

        Run("wait 6");
        City[] cities = Tagged("City").Select(c => c.GetComponent<City>()).ToArray();
        Assert.Contains(cities, c => c.isDestroyed());
        // Each hit costs a city or launcher 10, so with 10 to start cities read 10 or 0 and
        // launcher ammo stays a multiple of 10.
        Assert.All(cities, c => Assert.Equal(c.isDestroyed() ? 0 : 10, c.getPopulation()));
        Assert.All(Tagged("Launcher"), l => Assert.Equal(0, l.GetComponent<Launcher>().getAmmo() % 10));
        foreach (City city in cities.Where(c => c.isDestroyed()))
        {
            Assert.NotNull(GameBrain.instance.findChildGameObject(city.gameObject, "CityMeshDestroyed"));
            Assert.Null(GameBrain.instance.findChildGameObject(city.gameObject, "CityMesh"));
        }
        // One Warning object stands for each city still alive.
        Assert.Equal(cities.Count(c => !c.isDestroyed()), Tagged("Warning").Length);
    }

    [Fact]
    public void MouseAndStickTurnTheViewWithinThePitchLimits()
    {
        Play();
        float yaw = Camera.main.transform.localEulerAngles.y;
        // The mouse turns 5 degrees a unit: up 3 gives pitch 345, that is 15 degrees up, and left
        // 2 gives yaw -10.
        Assert.Contains("crosshair 400,300", Run("mouse -2 3"));
        Assert.Equal(345, Camera.main.transform.localEulerAngles.x, 3);
        Assert.Equal(yaw - 10, Camera.main.transform.localEulerAngles.y, 3);
        Run("mouse 0 30");
        // Pitch clamps at 270, straight up, and at 10, ten degrees below level; full right on the
        // stick then turns yaw back 5 degrees.
        Assert.Equal(270, Camera.main.transform.localEulerAngles.x, 3);
        Run("mouse 0 -40");
        Assert.Equal(10, Camera.main.transform.localEulerAngles.x, 3);
        Run("stick 1 0");
        Assert.Equal(yaw - 5, Camera.main.transform.localEulerAngles.y, 3);
    }

    [Fact]
    public void FiringSendsARocketAtTheMissileUnderTheCrosshairAndAnEmptyLauncherDoesNotFire()
    {
        // Speed 0 keeps the missile still so it can be aimed at, and one round of ammo lets the
        // second fire press fail.
        Play("--set", "missileBaseSpeed=0", "--set", "launcherAmmo=1", "--set", "missileCountBase=1");
        Run("wait 3");
        AimAt(Assert.Single(Tagged("Missile")).transform.position);
        Assert.Contains("sound Sound/Rocket", Run("w"));
        Assert.Single(Tagged("Rocket"));
        Assert.Equal(0, Tagged("Launcher")[0].GetComponent<Launcher>().getAmmo());
        Assert.DoesNotContain("sound Sound/Rocket", Run("w"));
        // Within 4 seconds the rocket reaches the missile and both are removed.
        Run("wait 4");
        Assert.Empty(Tagged("Missile"));
        Assert.Empty(Tagged("Rocket"));
    }

    [Fact]
    public void ClearingAWaveScoresTheBonusAndFireStartsTheNextWithTheNextTrack()
    {
        Play("--set", "missileBaseSpeed=0", "--set", "missileCountBase=1");
        Run("wait 3");
        AimAt(Tagged("Missile")[0].transform.position);
        Run("w");
        // 25 for the missile, 250 for the wave, 12 cities of 50, 49 + 3 * 50 rounds at 3 each.
        Assert.Contains("Wave  1  Complete! /  /  / Score:  1472", Run("wait 6"));
        Assert.Contains("Wave  2.   Get  Ready!", Run("d"));
        Assert.Contains("sound Music/DST-BossRide", Run("wait 4.5"));
        // The next wave refills each launcher to 50 rounds.
        Assert.Equal(50, Tagged("Launcher")[0].GetComponent<Launcher>().getAmmo());
    }

    [Fact]
    public void LosingEveryCityEndsTheGameAndReturnsToAttractMode()
    {
        // With population 10, fast missiles and 30 of them, cities fall quickly; the loop waits at
        // most 60 seconds for GAME OVER.
        Play("--set", "cityPopulation=10", "--set", "missileBaseSpeed=1000", "--set", "missileIntervalBase=0", "--set", "missileCountBase=30");
        string screen = "";
        for (int i = 0; i < 60 && !screen.Contains("GAME  OVER"); i++)
        {
            screen = Run("wait 1");
        }
        Assert.Contains("GAME  OVER /  / Final Score:  0", screen);
        Assert.Empty(Tagged("Missile"));
        // Six seconds after game over the title returns and every city is rebuilt.
        Assert.Contains("S.D.I.  3D", Run("wait 6"));
        Assert.DoesNotContain(Tagged("City"), c => c.GetComponent<City>().isDestroyed());
    }

    [Fact]
    public void PauseStopsTimeAndShowsTheMenuWhoseButtonsResumeAndExit()
    {
        Play("--set", "missileIntervalBase=0");
        // Pausing shows only the menu buttons, frees the cursor and pauses sound, and 5 seconds of
        // waiting leave the missile where it was.
        string paused = Run("esc");
        Vector3 position = Tagged("Missile")[0].transform.position;
        Assert.Contains("button Resume\nbutton Exit", paused);
        Assert.DoesNotContain("label", paused);
        Assert.True(Screen.showCursor && AudioListener.pause);
        Run("wait 5");
        Assert.Equal(position, Tagged("Missile")[0].transform.position);
        Assert.DoesNotContain("button", Run("esc"));
        // The controller's START button also opens the menu, and clicking Resume closes it; a
        // second click finds no menu.
        Run("button START", "click resume");
        Assert.DoesNotContain("button", Run("click resume"));
        Assert.NotEqual(position, Tagged("Missile")[0].transform.position);

        // A real process shows that Exit ends the player with code 0 before it reads the unknown
        // command xyz, whose handling would print "commands:".
        Process game = Process.Start(new ProcessStartInfo("dotnet", typeof(Player).Assembly.Location) { RedirectStandardInput = true, RedirectStandardOutput = true });
        game.StandardInput.Write("esc\nclick exit\nxyz\n");
        game.StandardInput.Close();
        string output = game.StandardOutput.ReadToEnd();
        game.WaitForExit();
        Assert.Equal(0, game.ExitCode);
        Assert.DoesNotContain("commands:", output);
    }

    [Fact]
    public void OnOuyaTheGuiIsScaledAndCentredAndTheMenuButtonPauses()
    {
        // On Ouya the title label starts at x 160, showing the GUI scaled and centred; the menu
        // button toggles pause and the cursor stays hidden.
        Assert.Contains("label 160,0 yellow: S.D.I.  3D", Player.Load("--ouya"));
        Assert.Contains("button Resume", Run("menu"));
        Assert.False(Screen.showCursor);
        Assert.DoesNotContain("button Resume", Run("menu"));
    }

    [Fact]
    public void CrosshairAndLauncherLinesTakeTheControllersColours()
    {
        // Each controller has its own four crosshair colours, and a launcher's line ends in its
        // colour; the PS3 line starts at a quarter of pink.
        Assert.Contains("crosshair 400,300 yellow red green blue", Play());
        Assert.Equal(Color.yellow, Tagged("Launcher")[0].GetComponent<LineRenderer>().endColor);

        Color pink = new Color(1.0f, 0.4117f, 0.7058f, 1.0f);
        Assert.Contains("crosshair 400,300 green red blue RGBA(1, 0.412, 0.706, 1)", Play("--controller", "PS3"));
        LineRenderer line = Tagged("Launcher")[3].GetComponent<LineRenderer>();
        Assert.Equal((pink / 4, pink), (line.startColor, line.endColor));
    }

    [Fact]
    public void EqualsKeySavesTheScreenshot()
    {
        // The file is deleted first so its existence proves this run wrote it.
        File.Delete("SDI3D-shot.png");
        Player.Load();
        Run("=");
        Assert.True(File.Exists("SDI3D-shot.png"));
    }

    [Fact]
    public void CitiesInDangerAreMarkedWithATickTowardsThem()
    {
        Play();
        // Looking along +z, a city hit four times (50 down to 10) is marked with a red tick at the
        // edge towards it. 794 and 294 fit a one-character label sized by CalcSize at size 12, 6
        // wide and 12 high: 800 - 6 and 300 - 6.
        AimAt(new Vector3(0, 0, 1));
        City city = Tagged("City")[0].GetComponent<City>();
        for (int i = 0; i < 4; i++)
        {
            city.hit();
        }
        Assert.Contains("label 794,294 red: >", Run("wait 0.1"));
        // Turning 180 degrees (36 mouse units) moves the tick to the left edge; a fifth hit
        // destroys the city and removes the tick.
        Assert.Contains("label 0,294 red: <", Run("mouse 36 0"));
        city.hit();
        Assert.DoesNotContain("red: <", Run("wait 0.1"));
    }

    // The rules that play rests on.
    [Fact]
    public void LaunchersHoldTheWavesMissileCountWhenItExceedsTheirAmmo()
    {
        Play("--set", "missileCountBase=60");
        // A wave of 60 missiles raises each launcher's ammo to 60.
        Assert.All(Tagged("Launcher"), l => Assert.Equal(60, l.GetComponent<Launcher>().getAmmo()));
    }

    [Fact]
    public void PopulationAndAmmoNeverReadBelowZeroOnceDestroyed()
    {
        Play("--set", "cityPopulation=15", "--set", "launcherAmmo=15");
        City city = Tagged("City")[0].GetComponent<City>();
        Launcher launcher = Tagged("Launcher")[0].GetComponent<Launcher>();
        // Two hits of 10 against 15 would give -5; the reading stops at 0 and the object counts as
        // destroyed.
        for (int i = 0; i < 2; i++)
        {
            city.hit();
            launcher.hit();
        }
        Assert.True(city.isDestroyed() && launcher.isDestroyed());
        Assert.Equal((0, 0), (city.getPopulation(), launcher.getAmmo()));
    }
}
