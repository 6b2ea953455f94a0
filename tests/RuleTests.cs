/*
 * Checks game rules with xUnit facts that drive a running game through text commands and read UI
 * objects found by name. The shared helper starts a timing event and waits until the slider's
 * distance from the perfect zone's center passes a test. It then presses space and returns the
 * result text. Other facts cover reaction grading, XP awards, a prefab without OgreBehavior,
 * request completion and LeanPool retrieval.
 */
using System;
using DentedPixel;
using MaskShop;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Play;

/// <summary>The rules and error paths that the jobs rest on.</summary>
public class RuleTests
{
    /// <summary>Starts a timing bar and presses once the bar's distance to the zone's center fits.</summary>
    static string PressTimingBarWhere(Game game, Func<float, bool> distanceFits)
    {
        game.Do("qte timing");
        var bar = Find<Slider>("TimingBar");
        var zone = Find<Image>("PerfectZone").rectTransform;
        // The zone's center is the midpoint of its horizontal anchors, the value the slider's
        // position is measured against.
        float center = (zone.anchorMin.x + zone.anchorMax.x) / 2f;
        FramesUntil(() => distanceFits(Math.Abs(bar.value - center)));
        game.Do("press space");
        string result = Find<TextMeshProUGUI>("Result").text;
        game.Do("wait 1.5");
        return result;
    }

    [Fact]
    public void TimingBarGradesByDistanceAndDifficulty()
    {
        var game = NewGame();
        // Good is expected for distances from 0.06 to 0.115 and Fail above 0.135, so the exact
        // cut-offs between grades are not tested.
        Assert.Equal("Good!", PressTimingBarWhere(game, d => d > 0.06f && d < 0.115f));
        Assert.Equal("Fail...", PressTimingBarWhere(game, d => d > 0.135f));

        game.Do("qte timing 2");
        var zone = Find<Image>("PerfectZone").rectTransform;
        // At difficulty 2 the zone is expected to be 0.1 / 1.5 wide, about 0.067, to three
        // decimals.
        Assert.Equal(0.1f / 1.5f, zone.anchorMax.x - zone.anchorMin.x, 3);
        var bar = Find<Slider>("TimingBar");
        float before = bar.value;
        Engine.Frame();
        // Each frame moves the bar by three times Engine.Step.
        Assert.Equal(3f * Engine.Step, bar.value - before, 3);
        FramesUntil(() => bar.value > zone.anchorMin.x + 0.002f && bar.value < zone.anchorMax.x - 0.002f);
        game.Do("press space");
        Assert.Equal("PERFECT!", Find<TextMeshProUGUI>("Result").text);
    }

    [Fact]
    public void ReactionGradesOnlyPressesAfterTheSignal()
    {
        var game = NewGame();
        game.Do("qte reaction", "press space", "qte timing");
        // The early press sets no result, and the timing event requested during the reaction does
        // not show.
        Assert.Equal("", Find<TextMeshProUGUI>("Result").text);
        Assert.DoesNotContain("timing bar", game.Screen());

        FramesUntil(() => game.Screen().Contains("¡NOW!"));
        game.Do("press space");
        Assert.StartsWith("PERFECT! (0.02s)", Find<TextMeshProUGUI>("Result").text);

        game.Do("wait 1.5", "qte reaction");
        FramesUntil(() => game.Screen().Contains("¡NOW!"));
        // A click 0.2 seconds after the signal grades as Good, so a click counts as a press.
        game.Do("wait 0.2", "press click");
        Assert.StartsWith("Good!", Find<TextMeshProUGUI>("Result").text);
    }

    [Fact]
    public void BonusesMultiplyTheRankXPAndEachLevelCostsMore()
    {
        var game = NewGame();
        Assert.Contains("Awarded 86 XP for D rank mask", game.Do("award D perfect"));
        game.Do("menu Reset Progression");
        // The reset clears the 86 XP from the D award, so the level check below sees only the 420.
        Assert.Contains("Awarded 420 XP for A rank mask", game.Do("award A all"));
        // 420 - 100 (level 1) - 150 (level 2) leaves 170, short of level 3's 225.
        Assert.Equal(3, game.Progression.GetCurrentLevel());
        Assert.Equal(170, game.Progression.GetCurrentXP());
    }

    [Fact]
    public void PrefabWithoutOgreBehaviorIsRefused()
    {
        var game = NewGame(Engine.Prefab("Rock"));
        var log = game.Do("wait 8", "press space", "wait 2", "start", "wait 3.6");
        Assert.Contains("[error] OgreSpawner: Spawned prefab does not have OgreBehavior component!", log);
        Assert.False(game.Spawner.HasActiveOgre());
        // No clone of the refused prefab stays in the scene.
        Assert.Null(GameObject.Find("Rock(Clone)"));
    }

    [Fact]
    public void OnlyTheShownRequestsCompletionHidesIt()
    {
        var game = InShop();
        game.Do("wait 2.3");
        // A new MaskRequest is completed instead of the shown one, so the panel stays and the ogre
        // keeps waiting.
        OgreEvents.RaiseRequestCompleted(new MaskRequest());
        game.Do("wait 0.5");
        Assert.Contains("[RequestPanel]", game.Screen());
        Assert.True(game.Spawner.GetCurrentOgre().GetComponent<OgreBehavior>().IsWaitingForCompletion());

        // A null request only logs a warning and leaves the shown panel in place.
        Assert.Contains("[warning] RequestDisplayUI: Received null request!", Output(() => game.RequestDisplay.DisplayRequest(null)));
        Assert.Contains("[RequestPanel]", game.Screen());
    }

    [Fact]
    public void LeanPoolWithoutOldestQueueRunsDry()
    {
        NewGame();
        var pool = new LeanPool();
        pool.init(new[] { new GameObject("A"), new GameObject("B") }, false);
        // After init with false, retrieve on the two-object pool returns null.
        Assert.Null(pool.retrieve());
    }
}
