/*
 * Plays each game feature end to end through SceneTest. A fact sets input axes, presses keys or
 * uses named UI controls, advances the engine with Wait or Engine.Frame, then checks scene
 * objects, UI texts, counts of live components and captured console output. Most facts begin with
 * Play, which zeroes chance spawning so that Spawn alone decides which spheres exist. Some facts
 * lower fields such as maxNumSpheres, comboTime or a pool's maxSize to reach an edge case within
 * seconds.
 */
using System.Linq;
using MoreMountains.Feedbacks;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>One test a job, played as a player would.</summary>
public class JobTests : SceneTest
{
    [Fact]
    public void StartShowsTheSavedHighScoreInTheMainMenuWhileSpheresSpawn()
    {
        // The score is saved before the rebuild because the base constructor already built a scene
        // from the old prefs; the expected text groups 12345 as 12.345.
        PlayerPrefs.SetInt("HighScore", 12345);
        PlayerPrefs.Save();
        scene = GameScene.Build();
        Assert.Equal("12.345", Game.highScoreTextsUI[0].text);
        Assert.Equal("12.345", Game.highScoreTextsWorld[0].text);
        Assert.True(scene.mainMenu.activeInHierarchy);
        Assert.False(scene.overlay.activeInHierarchy);
        Wait(10);
        Assert.NotEqual(0, Count<SphereScript>());
    }

    [Fact]
    public void NewGameStartsFromAFreshState()
    {
        Wait(10);
        Assert.NotEqual(0, Count<SphereScript>());
        (scene.player.fireRate, scene.player.transform.position, scene.player.playerRb.velocity) = (99, Vector3.one, Vector3.one);
        // Play must reset the fire rate, position and velocity set just above, to 5, zero and
        // zero, and remove every sphere spawned in the menu.
        Assert.True(scene.Use("play"));
        Assert.Equal("0", Game.scoreText.text);
        Assert.True(scene.overlay.activeInHierarchy);
        Assert.False(scene.mainMenu.activeInHierarchy);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Assert.Equal(0, Count<SphereScript>());
        Assert.Equal(Vector3.zero, scene.player.transform.position);
        Assert.Equal(Vector3.zero, scene.player.playerRb.velocity);
        Assert.Equal(5, scene.player.fireRate);
        Wait(1);
        // One second into a game, the timer must read 29 within 0.01.
        Assert.InRange(Timer, 28.99f, 29.01f);
    }

    [Fact]
    public void SettingsFreezeOnlyAGameAndChangeHowTheMouseTurns()
    {
        // Settings opened from the menu leave time running, as the Time.time check below shows.
        Assert.True(scene.Use("settings"));
        float time = Time.time;
        Wait(1);
        Assert.True(Time.time > time + 0.9f);
        Assert.True(scene.Use("back"));
        Assert.True(scene.mainMenu.activeInHierarchy);

        Play();
        // In a game, Escape opens the settings and stops the timer; a second Escape resumes it, so
        // one more second lowers it by more than 0.9.
        Press(KeyCode.Escape);
        Assert.True(scene.settingsMenu.activeInHierarchy);
        float frozen = Timer;
        Wait(1);
        Assert.Equal(frozen, Timer);
        Press(KeyCode.Escape);
        Wait(1);
        Assert.True(Timer < frozen - 0.9f);

        float turned = Turn();
        Press(KeyCode.Escape);
        // With sensitivity 50 and the X axis inverted, the player is expected to turn half as far
        // the other way, to two decimals.
        Assert.True(scene.Use("sensitivity", 50));
        Assert.True(scene.Use("invertx", 1));
        Press(KeyCode.Escape);
        Assert.Equal(-turned / 2, Turn(), 2);
    }

    /// <summary>Degrees the player turns about its up axis with Mouse X held at 1 for 0.2 s.</summary>
    float Turn()
    {
        // Heading in degrees about the up axis, from forward's x and z: forward along +z gives 0,
        // along +x gives 90.
        float Heading() => System.MathF.Atan2(scene.player.transform.forward.x, scene.player.transform.forward.z) / Mathf.Deg2Rad;
        float before = Heading();
        Input.SetAxis("Mouse X", 1);
        Wait(0.2f);
        Input.SetAxis("Mouse X", 0);
        return Heading() - before;
    }

    [Fact]
    public void HoldingVerticalThrustsThePlayerForward()
    {
        Play();
        Input.SetAxis("Vertical", 1);
        // One second of thrust must carry the player past z = 1, with more than 5 units a second
        // of speed along its facing.
        Wait(1);
        Assert.True(scene.player.transform.position.z > 1);
        Assert.True(Vector3.Dot(scene.player.playerRb.velocity, scene.player.transform.forward) > 5);
    }

    [Fact]
    public void BulletsComeAtTheFireRateDestroySpheresAndBounceOffWalls()
    {
        Play();
        scene.player.transform.rotation = Quaternion.AngleAxis(35, new Vector3(1, 2, 0));
        Wait(0.5f);
        Input.SetAxis("Fire1", 1);
        // Half a second of Fire1 at the fire rate of 5 that a new game sets gives about 2.5 shots,
        // so 2 or 3 bullets are expected; all must be gone three seconds later.
        Wait(0.5f);
        Input.SetAxis("Fire1", 0);
        Assert.InRange(Count<BulletScript>(), 2, 3);
        Wait(3);
        Assert.Equal(0, Count<BulletScript>());

        Input.SetAxis("Fire1", 1);
        // Fire1 held for a single frame must give exactly one bullet, as Single requires.
        Engine.Frame();
        Input.SetAxis("Fire1", 0);
        var bullet = Object.FindObjectsOfType<BulletScript>().Single();
        int fewestBounces = bullet.bounces;
        for (int frame = 0; frame < 250 && bullet.gameObject.activeInHierarchy; frame++)
        {
            // The smallest bounce count seen over up to 250 frames must be 0, so the bullet, even
            // one taken again from the pool, starts its flight with no bounces; it must also be
            // inactive by the end.
            fewestBounces = System.Math.Min(fewestBounces, bullet.bounces);
            Engine.Frame();
        }
        Assert.False(bullet.gameObject.activeInHierarchy);
        Assert.Equal(0, fewestBounces);

        // Facing +z aims the next bullet at the sphere spawned ten units ahead.
        scene.player.transform.rotation = Quaternion.identity;
        (int count, float volume) = (Spheres.numSpheres, Spheres.totalSphereVolume);
        var sphere = Spawn("NormalPoints", new Vector3(0, 0, 10));
        Assert.Equal(count + 1, Spheres.numSpheres);
        Input.SetAxis("Fire1", 1);
        Engine.Frame();
        Input.SetAxis("Fire1", 0);
        Wait(0.2f);
        // The hit sphere goes inactive, numSpheres and totalSphereVolume return to their values
        // from before it spawned (the volume to three decimals), and carriers appear.
        Assert.False(sphere.gameObject.activeInHierarchy);
        Assert.Equal(count, Spheres.numSpheres);
        Assert.Equal(volume, Spheres.totalSphereVolume, 3);
        Assert.NotEqual(0, Count<CollectionSphere>());

        scene.pooler.poolDictionary["bullet"].Clear();
        // With the bullet queue emptied and the pool capped at one, half a second of Fire1 may
        // leave at most one bullet.
        scene.pooler.pools.Single(p => p.tag == "bullet").maxSize = 1;
        Input.SetAxis("Fire1", 1);
        Wait(0.5f);
        Assert.InRange(Count<BulletScript>(), 0, 1);
    }

    [Fact]
    public void CarriersBringPointsTimeAndUpgradesToThePlayer()
    {
        Play();
        // Destroying a points sphere turns it into carriers; the sum of their carryValue is read
        // before they arrive.
        Spawn("NormalPoints", new Vector3(0, 0, 8)).DestroySphere();
        float points = Object.FindObjectsOfType<CollectionSphere>().Sum(c => c.carryValue);
        Wait(2);
        Assert.Equal(0, Count<CollectionSphere>());
        // The score may fall up to 5 short of the carried sum: a sum of 123.9 allows 118 to 123.
        Assert.InRange(Game.score, (int)points - 5, (int)points);

        Spawn("Time", new Vector3(0, 0, 8));
        float before = Timer;
        Object.FindObjectsOfType<SphereScript>().Single().DestroySphere();
        float time = Object.FindObjectsOfType<CollectionSphere>().Sum(c => c.carryValue);
        Wait(2);
        // The timer must equal its value before the hit, minus the 2 s waited, plus the carried
        // time, within 0.05.
        Assert.InRange(Timer, before - 2 + time - 0.05f, before - 2 + time + 0.05f);

        Spawn("Power", new Vector3(0, 0, 8)).DestroySphere();
        Wait(2);
        // A power carrier pauses the game and shows every panel, with three different non-empty
        // power-up names among them.
        Assert.Equal(0, Time.timeScale);
        Assert.All(scene.panels, panel => Assert.True(panel.gameObject.activeInHierarchy));
        Assert.Equal(3, scene.panels.Select(panel => panel.nameUI.text).Where(name => name != "").Distinct().Count());
    }

    [Fact]
    public void ABombDestroysTheSpheresNearItAfterADelay()
    {
        Play();
        var bomb = Spawn("Bomb", new Vector3(0, 0, 8));
        var near = Spawn("NormalPoints", new Vector3(3, 0, 8));
        var far = Spawn("NormalPoints", new Vector3(-8, 0, 8));
        // The sphere 3 units from the bomb is still there right after the hit and gone half a
        // second later; the one 8 units away on -x stays but is pushed further along -x.
        bomb.DestroySphere();
        Assert.True(near.gameObject.activeInHierarchy);
        Wait(0.5f);
        Assert.False(near.gameObject.activeInHierarchy);
        Assert.True(far.gameObject.activeInHierarchy);
        Assert.True(far.GetComponent<Rigidbody>().velocity.x < 0);
        Assert.False(bomb.gameObject.activeInHierarchy);
    }

    [Fact]
    public void ASphereGrowsAndSplitsOnlyWhenThereIsRoom()
    {
        Play();
        var sphere = Spawn("NormalPoints", new Vector3(0, 5, 8));
        float scale = sphere.transform.localScale.x;
        Wait(1);
        // Left alone for a second, the sphere must grow past 105% of its spawn scale.
        Assert.True(sphere.transform.localScale.x > scale * 1.05f);
        // With the sphere count at its limit, a sphere at 2.1 times its initial scale must neither
        // split nor keep growing for a second.
        Spheres.maxNumSpheres = Spheres.numSpheres;
        sphere.transform.localScale = sphere.initialScale * 2.1f;
        Wait(1);
        Assert.Equal(1, Count<SphereScript>());
        Assert.Equal(2.1f, sphere.transform.localScale.x, 3);
        Spheres.maxNumSpheres = 2000;
        Wait(2);
        // Once there is room, it splits within two seconds into two counted spheres, and the old
        // one drops below scale 1.2.
        Assert.Equal(2, Count<SphereScript>());
        Assert.Equal(2, Spheres.numSpheres);
        Assert.True(sphere.transform.localScale.x < 1.2f);
    }

    [Fact]
    public void AFullBoxClearsTheMenuAndEndsAGame()
    {
        Wait(10);
        Assert.NotEqual(0, Count<SphereScript>());
        // In the menu, a full volume clears every sphere in one frame and resets the volume to 0.
        Spheres.totalSphereVolume = Spheres.maxSphereVolume;
        Engine.Frame();
        Assert.Equal(0, Count<SphereScript>());
        Assert.Equal(0, Spheres.totalSphereVolume);

        Play();
        Spheres.maxNumSpheres = 0;
        // With no room for spheres in a game, the warning feedback plays at once; the game ends
        // between 9.5 and 10.5 s later.
        Assert.Contains("limitedSpaceWarningFeedback: play", Output(Engine.Frame));
        Wait(9.5f);
        Assert.True(scene.overlay.activeInHierarchy);
        Wait(1);
        Assert.True(scene.mainMenu.activeInHierarchy);
    }

    [Fact]
    public void PointsPastTheThresholdsRaiseTheComboUntilItLapses()
    {
        Play();
        Game.comboTime = 1;
        void Points(int points)
        {
            Game.pointReciever.AddValue(points);
            Engine.Frame();
        }
        // Worked through: the two 600s score at x1, giving 1200 and raising the multiplier to 2;
        // 100 at x2 makes 1400; 900 at x2 makes 3200.
        Points(600);
        Points(600);
        Assert.Equal(2, Game.comboMultiplier);
        Assert.Equal("Combo", Game.comboBar.text.text);
        Points(100);
        Assert.Equal(1400, Game.score);
        Points(900);
        Assert.Equal("Combo X2", Game.comboBar.text.text);
        Assert.Equal(3200, Game.score);
        // With comboTime 1, waiting 1.1 s lets the combo lapse once: the sound and the lost
        // feedback play, the multiplier drops to 1 and the bar hides; three more seconds must not
        // report a second lapse.
        string lapse = Output(() => Wait(Game.comboTime + 0.1f));
        Assert.Contains("[sound] Combo x3", lapse);
        Assert.Contains("comboLostFeedback: play", lapse);
        Assert.Equal(1, Game.comboMultiplier);
        Assert.False(Game.comboBar.gameObject.activeInHierarchy);
        Assert.DoesNotContain("comboLostFeedback", Output(() => Wait(3)));
    }

    [Fact]
    public void WhenTheTimeRunsOutTheScoreBecomesTheSavedHighScore()
    {
        Play();
        Game.pointReciever.AddValue(500);
        Spawn("NormalPoints", new Vector3(5, 5, 5));
        // A bullet fired just before the 30 seconds run out is still live when the game ends, and
        // the end must clear it along with the spheres.
        Wait(29.5f);
        Input.SetAxis("Fire1", 1);
        Engine.Frame();
        Input.SetAxis("Fire1", 0);
        Assert.Equal(1, Count<BulletScript>());
        Wait(1);
        Assert.True(scene.mainMenu.activeInHierarchy);
        // The 500 points become the high score, and the rebuilt scene reads them back from the
        // same PlayerPrefs file.
        Assert.Equal("500", Game.highScoreTextsUI[0].text);
        Assert.Equal(0, Count<SphereScript>() + Count<BulletScript>());
        scene = GameScene.Build();
        Assert.Equal(500, Game.highScore);
    }

    [Fact]
    public void PickingAPanelAppliesItsPowerUpAndShowsItsIcon()
    {
        Play();
        var powerUps = scene.upgradeManager.powerUps;
        void Pick(string name)
        {
            // One upgrade point pauses the game; panel 2 is then made to offer the named power-up,
            // and the test clicks it.
            Game.upgradeReciever.AddValue(1);
            Engine.Frame();
            Assert.Equal(0, Time.timeScale);
            scene.panels[1].SetPowerUpUI(powerUps.Single(p => p.powerUpName == name));
            Assert.True(scene.Use("panel2"));
        }
        var quickfire = powerUps.Single(p => p.powerUpName == "Quickfire");
        Pick("Quickfire");
        // Quickfire adds initialValue times (upgradeValue - 1) to the fire rate: were these 5 and
        // 1.2, the rate would become 6.
        Assert.Equal(quickfire.initialValue + quickfire.initialValue * (quickfire.upgradeValue - 1), scene.player.fireRate, 3);
        // The power-up's icon is the powerup bar's child at the power-up's list index; the icon's
        // child 1 holds the count, hidden after one pick and showing 2 after the second.
        Transform icon = scene.upgradeManager.powerupBar.transform.GetChild(powerUps.IndexOf(quickfire));
        Assert.True(icon.gameObject.activeSelf);
        Assert.False(icon.GetChild(1).gameObject.activeSelf);
        Assert.DoesNotContain(scene.panels, panel => panel.gameObject.activeSelf);
        Assert.Equal(1, Time.timeScale);
        Pick("Quickfire");
        Assert.True(icon.GetChild(1).gameObject.activeSelf);
        Assert.Equal("2", icon.GetChild(1).GetComponent<TextMeshProUGUI>().text);

        int others = powerUps.Where(p => p.powerUpName != "Mystery Gamble").Sum(p => p.numApplied);
        Pick("Mystery Gamble");
        // Mystery Gamble is expected to apply two other power-ups, counted through numApplied.
        Assert.Equal(others + 2, powerUps.Where(p => p.powerUpName != "Mystery Gamble").Sum(p => p.numApplied));
    }
}
