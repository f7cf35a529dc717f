/*
 * Checks the object pool, the value bar and time bonuses directly, calling their methods with
 * chosen numbers in a fresh scene.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The rules the jobs rest on.</summary>
public class RuleTests : SceneTest
{
    [Fact]
    public void ThePoolWarnsOfUnknownTagsCapsActiveObjectsAndReusesReturnedOnesAfterADelay()
    {
        (Spheres.spawnChancePerSecond, Spheres.spawnRateIncreasePerSecond) = (0, 0);
        var pooler = scene.pooler;
        var bombPool = pooler.pools.Single(p => p.tag == "Bomb");
        (bombPool.initialSize, bombPool.maxSize) = (0, 50);
        // With chance spawning off and the bomb pool capped at 50, exactly 50 takes succeed and
        // the 51st gives null; an unknown tag gives null and logs its name.
        Engine.Frame();
        GameObject Take() => pooler.SpawnFromPool("Bomb", Vector3.zero, Quaternion.identity);
        Assert.Contains("nothing", Output(() => Assert.Null(pooler.SpawnFromPool("nothing", Vector3.zero, Quaternion.identity))));
        var bombs = Enumerable.Range(0, 50).Select(_ => Take()).ToList();
        Assert.Null(Take());
        pooler.ReturnToPool("Bomb", bombs[0]);
        // A bomb returned twice is inactive but stays unavailable until delayBeforeAvailable has
        // passed; then it comes back once, as the same object.
        pooler.ReturnToPool("Bomb", bombs[0]);
        Assert.False(bombs[0].activeSelf);
        Assert.Null(Take());
        Wait(pooler.delayBeforeAvailable + 0.1f);
        Assert.Same(bombs[0], Take());
        Assert.Null(Take());
    }

    [Fact]
    public void AValueBarFillsInsideItsRangeAndIsFullOrEmptyOutsideIt()
    {
        var bar = Game.comboBar;
        (bar.MinValue, bar.MaxValue, bar.MinRect, bar.MaxRect) = (0, 100, 0, 500);
        // The range 0 to 100 maps onto 0 to 500: 25 fills 125, so offsetMax.x is 125 - 500 = -375;
        // -10 clamps to -500.
        bar.SetValuebar(25);
        Assert.Equal(-375, bar.Filler.offsetMax.x, 3);
        bar.SetValuebar(100);
        Assert.Equal(0, bar.Filler.offsetMax.x, 3);
        bar.SetValuebar(25);
        bar.SetValuebar(-10);
        Assert.Equal(-500, bar.Filler.offsetMax.x, 3);
        (bar.MinValue, bar.MaxValue) = (10, 10);
        bar.SetValuebar(10.00005f);
        Assert.InRange(bar.Filler.offsetMax.x, -300, -200);
    }

    [Fact]
    public void TimeBonusesShrinkAboveTheStartTime()
    {
        Play();
        Game.ChangeTime(30);
        Assert.InRange(Timer, 59.97f, 59.99f);
        Game.ChangeTime(10);
        // Just after Play the timer stands near 29.98, so adding 30 gives 59.98; above the start
        // time, 10 more are scaled by exp(-59.98 / 60), about 0.368, which adds about 3.68.
        float expected = 59.98f + 10 * Mathf.Exp(-59.98f / 60);
        Assert.InRange(Timer, expected - 0.01f, expected + 0.01f);
    }
}
