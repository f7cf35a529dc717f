/*
 * Gives each test a fresh game scene and the steps a player takes in it. The constructor points
 * PlayerPrefs at a new temporary file, seeds Random with 1 and builds the scene; Dispose deletes
 * that file. PlayerPrefs.path, Random and Console.Out are shared static state, so the assembly
 * runs its tests one at a time.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test plays a fresh scene from the start's builder, with PlayerPrefs in a file of its own.</summary>
public abstract class SceneTest : System.IDisposable
{
    protected GameScene scene;

    protected SceneTest()
    {
        // The path stays set when a test rebuilds the scene, so the rebuilt scene reads what that
        // test saved.
        PlayerPrefs.path = Path.Combine(Path.GetTempPath(), System.Guid.NewGuid() + ".txt");
        Random.InitState(1);
        scene = GameScene.Build();
    }

    public void Dispose() => File.Delete(PlayerPrefs.path);

    protected MyGameManager Game => scene.game;
    protected SphereManager Spheres => scene.sphereManager;
    protected float Timer => float.Parse(Game.timerText.text);

    protected static void Wait(float seconds) => Engine.Run(seconds);

    protected static void Press(KeyCode key)
    {
        Input.PressKey(key);
        Engine.Frame();
    }

    /// <summary>A new game in which no sphere spawns by chance.</summary>
    protected void Play()
    {
        (Spheres.startSpawnChancePerSecond, Spheres.spawnRateIncreasePerSecond) = (0, 0);
        Assert.True(scene.Use("play"));
        Engine.Frame();
    }

    /// <summary>One sphere of the type, spawned by the SphereManager in one frame, then placed at rest.</summary>
    protected SphereScript Spawn(string type, Vector3 position)
    {
        var before = Object.FindObjectsOfType<SphereScript>();
        var prefabs = Spheres.SpherePrefabs;
        (Spheres.SpherePrefabs, Spheres.randomSpawning, Spheres.spawnChancePerSecond) = (new List<GameObject> { scene.spherePrefabs[type] }, false, 1000);
        // A prefab list holding only this type, random choice turned off and a chance of 1000 a
        // second make this frame spawn the sphere; the old list comes back afterwards with the
        // chance at 0.
        Engine.Frame();
        (Spheres.SpherePrefabs, Spheres.randomSpawning, Spheres.spawnChancePerSecond) = (prefabs, true, 0);
        // Single fails unless exactly one sphere is new.
        var sphere = Object.FindObjectsOfType<SphereScript>().Except(before).Single();
        sphere.transform.position = position;
        sphere.GetComponent<Rigidbody>().velocity = Vector3.zero;
        return sphere;
    }

    protected static int Count<T>() where T : Component => Object.FindObjectsOfType<T>().Length;

    protected static string Output(System.Action action)
    {
        var output = new StringWriter();
        var console = System.Console.Out;
        System.Console.SetOut(output);
        try
        {
            action();
        }
        finally
        {
            // Restored in finally so that a failing assertion inside the action does not leave
            // later output captured.
            System.Console.SetOut(console);
        }
        return output.ToString();
    }
}
