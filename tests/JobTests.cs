/*
 * Drives the game through the Play helpers: each test starts a new game with a fresh home folder
 * (or reaches the shop with InShop), sends commands with Do, and checks the printed screens, the
 * log and the scene objects. Because the engine's scene and the QTE event are static, xUnit runs
 * these tests one at a time, and it makes a new instance for each test. The constructor subscribes
 * to QTESystem.OnQTECompleted, so `completed` holds the last QTE result of that test only, and
 * Dispose unsubscribes the handler again.
 */
using System.Linq;
using DentedPixel;
using MaskShop;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Play;

/// <summary>One test a job of the game, through the example's scene and commands.</summary>
public class JobTests : System.IDisposable
{
    /// <summary>
    /// Nullable, so a test can assert that no QTE has finished yet (see
    /// TimingBarPressInPerfectZoneIsPerfect) before it checks the result.
    /// </summary>
    QTEResult? completed;

    public JobTests() => QTESystem.OnQTECompleted += OnQTECompleted;
    /// <summary>
    /// Without this, the static event would keep every earlier test's instance as a listener.
    /// </summary>
    public void Dispose() => QTESystem.OnQTECompleted -= OnQTECompleted;
    void OnQTECompleted(QTEResult result) => completed = result;

    [Fact]
    public void SplashScreensThenTitleScreen()
    {
        var game = NewGame();
        Assert.Contains("[StudioSplash]", game.Screen());
        game.Do("wait 3.5");
        Assert.Contains("[GGJSplash]", game.Screen());
        Assert.DoesNotContain("[StudioSplash]", game.Screen());
        Assert.False(GameManager.Instance.hasSeenIntro);

        game.Do("wait 3.5");
        // The logo's height and the prompt's alpha are sampled here and again 0.2 s later. The
        // logo must have risen and the alpha dropped, which shows that both animations run.
        var logo = Find<RectTransform>("Logo").anchoredPosition.y;
        var blink = Find<CanvasGroup>("PressAnyKey").alpha;
        game.Do("wait 0.2");
        Assert.Contains("[TitleScreen]", game.Screen());
        Assert.Contains("PressAnyKeyText: Press any key", game.Screen());
        Assert.True(GameManager.Instance.hasSeenIntro);
        Assert.True(Find<RectTransform>("Logo").anchoredPosition.y > logo);
        Assert.True(Find<CanvasGroup>("PressAnyKey").alpha < blink);
    }

    [Fact]
    public void AnyPressOnTitleFadesToMainMenu()
    {
        var game = NewGame();
        // A press during the first 8 s, before the title takes input, must not open the menu.
        game.Do("press space", "wait 8");
        Assert.Contains("[TitleScreen]", game.Screen());
        Assert.DoesNotContain("[MainMenu]", game.Screen());

        game.Do("press click", "wait 0.4");
        Assert.Contains("[TransitionPanel]", game.Screen());
        game.Do("wait 1.5");
        Assert.Contains("[MainMenu]", game.Screen());
        Assert.DoesNotContain("[TitleScreen]", game.Screen());
        Assert.Contains("camera: MenuCamera", game.Screen());
    }

    [Fact]
    public void StartPlaysIntroThenGameplay()
    {
        var game = NewGame();
        game.Do("wait 8", "press south", "wait 2", "start", "wait 1");
        Assert.Contains("playing IntroDirector", game.Screen());
        Assert.False(GameManager.Instance.gameStarted);

        game.Do("wait 3");
        Assert.True(GameManager.Instance.gameStarted);
        Assert.Contains("[HUD]", game.Screen());
        Assert.DoesNotContain("[MainMenu]", game.Screen());
        Assert.Contains("camera: GameCamera", game.Screen());

        // A scene without the title timeline still reaches gameplay.
        game = NewGame();
        // Clears the UI's title-timeline field, so the start path runs with it null.
        Engine.Set(game.UI, "mainScreenDirector", null);
        game.Do("wait 8", "press south", "wait 2", "start", "wait 4");
        Assert.True(GameManager.Instance.gameStarted);
    }

    [Fact]
    public void OneOgreAtATimeSpawnsWhileGameplayRuns()
    {
        var game = NewGame();
        game.Do("wait 12");
        Assert.Empty(Object.FindObjectsOfType<OgreBehavior>());

        // Do returns everything printed, so the spawn message can be checked in the log.
        Assert.Contains("New ogre spawned at (-3.00, 0.00, 0.00)", game.Do("press space", "wait 2", "start", "wait 3.6"));
        var ogre = game.Spawner.GetCurrentOgre();
        Assert.Contains("There is already an active ogre!", game.Do("menu Force Spawn Ogre"));
        Assert.Single(Object.FindObjectsOfType<OgreBehavior>());

        // After removal, the old ogre compares equal to null, as a destroyed Object does. One new
        // ogre must have replaced it within 0.1 s.
        game.Do("menu Remove Current Ogre", "wait 0.1");
        Assert.True(ogre == null);
        Assert.Single(Object.FindObjectsOfType<OgreBehavior>());
        Assert.True(game.Spawner.HasActiveOgre());
    }

    [Fact]
    public void OgreWalksInAsksWaitsAndLeavesOnDelivery()
    {
        var game = InShop();
        var ogre = game.Spawner.GetCurrentOgre().GetComponent<OgreBehavior>();
        // InShop stops 3.6 s after start. After 1.45 s more the ogre has arrived but has not asked
        // yet. After 0.5 s more it stands at the shop's x, to 2 decimals, and waits.
        game.Do("wait 1.45");
        Assert.True(ogre.HasArrived());
        Assert.False(ogre.HasGeneratedRequest());
        game.Do("wait 0.5");
        Assert.Equal(game.ShopPosition.position.x, ogre.transform.position.x, 2);
        Assert.True(ogre.IsWaitingForCompletion());

        game.Do("wait 5", "deliver", "wait 0.1");
        Assert.False(ogre.IsWaitingForCompletion());
        // The spawner moves on at once, but the old ogre is still in the scene until about a
        // second later.
        Assert.NotEqual(ogre.gameObject, game.Spawner.GetCurrentOgre());
        Assert.True(ogre != null);
        game.Do("wait 1");
        Assert.True(ogre == null);

        // A listener may hand the mask over while the request is being raised.
        var next = game.Spawner.GetCurrentOgre().GetComponent<OgreBehavior>();
        // Completes the request from inside the event that announces it. This checks that re-entry
        // still records the request and moves the spawner on.
        System.Action<MaskRequest> deliverAtOnce = _ => next.CompleteRequest();
        OgreEvents.OnMaskRequested += deliverAtOnce;
        game.Do("wait 2");
        OgreEvents.OnMaskRequested -= deliverAtOnce;
        Assert.True(next.HasGeneratedRequest());
        Assert.NotEqual(next.gameObject, game.Spawner.GetCurrentOgre());
    }

    [Fact]
    public void RequestsAskForOneToFourNamedOptions()
    {
        var game = NewGame();
        // 200 generated requests. Each option that is set must be named in the text, and the
        // distinct option counts, sorted, must be exactly 1 to 4.
        var counts = Enumerable.Range(0, 200).Select(_ =>
        {
            var request = game.Generator.GenerateRequest();
            foreach (var option in new[] { request.mood, request.palette, request.texture, request.gimmick }.Where(o => o != null))
                Assert.Contains(option.ParameterName, request.requestText);
            return request.GetRequestedParametersCount();
        }).Distinct().OrderBy(n => n);
        Assert.Equal(new[] { 1, 2, 3, 4 }, counts);
    }

    [Fact]
    public void RequestIsTypedSkippableAndHiddenWhenCompleted()
    {
        var game = InShop();
        game.Do("wait 2.3");
        var request = game.RequestDisplay.GetCurrentRequest().requestText;
        Assert.Contains("[RequestPanel]", game.Screen());
        Assert.Contains(Find<TextMeshProUGUI>("OgreName").text, new[] { "Grok", "Throg", "Urzog", "Gorak", "Molog", "Borgak", "Kragok", "Durgol", "Shagrok", "Zogmar" });
        Assert.True(game.RequestDisplay.IsTyping());
        Assert.DoesNotContain("Continue: [continue]", game.Screen());

        // Space skips the typewriter: the full text appears at once and the continue prompt shows.
        game.Do("press space");
        Assert.Equal(request, Find<TextMeshProUGUI>("RequestText").text);
        Assert.Contains("Continue: [continue]", game.Screen());

        game.Do("deliver", "wait 0.3");
        Assert.DoesNotContain("[RequestPanel]", game.Screen());

        // The click finishes typing, so the whole test message can be checked at both ends.
        game.Do("menu Test Typewriter", "wait 0.3", "press click");
        Assert.StartsWith("Necesito una máscara que exprese furia", Find<TextMeshProUGUI>("RequestText").text);
        Assert.EndsWith("tenga cuernos.", Find<TextMeshProUGUI>("RequestText").text);

        // A message shown while the last request's panel still fades out stays.
        game.Do("wait 2", "deliver", "menu Test Typewriter", "wait 0.5");
        Assert.Contains("[RequestPanel]", game.Screen());
    }

    [Fact]
    public void TimingBarPressInPerfectZoneIsPerfect()
    {
        var game = NewGame();
        game.Do("qte timing");
        var bar = Find<Slider>("TimingBar");
        var zone = Find<Image>("PerfectZone").rectTransform;
        float start = bar.value;
        game.Do("wait 0.1");
        Assert.True(bar.value > start);
        // Steps single frames until the bar is inside the perfect zone, with 0.01 kept from either
        // edge, so the press lands in it. FramesUntil fails after 600 frames.
        FramesUntil(() => bar.value > zone.anchorMin.x + 0.01f && bar.value < zone.anchorMax.x - 0.01f);
        game.Do("press space");
        Assert.Contains("Result: PERFECT!", game.Screen());

        // The result must arrive after more than 1.4 s but within 1.5 s of the press.
        game.Do("wait 1.4");
        Assert.Null(completed);
        game.Do("wait 0.1");
        Assert.Equal(QTEResult.Perfect, completed);
        Assert.DoesNotContain("timing bar", game.Screen());

        // A listener may chain the next QTE from the completion.
        System.Action<QTEResult> chain = _ => game.QTE.StartQTE(QTEType.ReactionTime);
        QTESystem.OnQTECompleted += chain;
        game.Do("qte timing", "press space", "wait 1.5");
        QTESystem.OnQTECompleted -= chain;
        Assert.Contains("Instruction: Prepare!", game.Screen());
    }

    [Fact]
    public void ReactionWithoutPressIsVerySlow()
    {
        var game = NewGame();
        game.Do("qte reaction");
        Assert.Contains("Instruction: Prepare!", game.Screen());
        // The cue may not show by 1.45 s. The test then steps frames until it appears, and
        // Time.time must lie between 1.5 and 3.55.
        game.Do("wait 1.45");
        Assert.DoesNotContain("¡NOW!", game.Screen());
        FramesUntil(() => game.Screen().Contains("ReactionText: ¡NOW!"));
        Assert.InRange(Time.time, 1.5f, 3.55f);

        // With no press, 0.55 s after the cue the result is "Very slow!", and it is reported as
        // Bad once the QTE ends.
        game.Do("wait 0.55");
        Assert.Contains("Result: Very slow!", game.Screen());
        game.Do("wait 1.5");
        Assert.Equal(QTEResult.Bad, completed);
    }

    [Fact]
    public void AwardsLevelUpUnlockAndAreSaved()
    {
        var game = NewGame();
        Assert.Equal("Round", Find<TextMeshProUGUI>("MoldList").text);
        var log = game.Do("award S all perfect");
        Assert.Contains("Awarded 690 XP for S rank mask", log);
        Assert.Contains("LEVEL UP! Now level 4", log);
        Assert.Contains("Unlocked decoration 'Bones'!", log);
        Assert.Equal("Round, Horned, Tusked", Find<TextMeshProUGUI>("MoldList").text);
        Assert.Equal("Feathers, War paint, Bones", Find<TextMeshProUGUI>("DecorationList").text);

        Game second = null;
        // HOME is unchanged, so this second Game reads the saved values: level 4 with 215 XP left
        // over from the 690 awarded.
        Assert.Contains("Loaded - Level 4, XP 215", Output(() => second = new Game()));
        Assert.Equal("Round, Horned, Tusked", Find<TextMeshProUGUI>("MoldList").text);
        second.Do("menu Reset Progression");
        // After the reset, a third Game in the same home starts from level 1 and 0 XP.
        Assert.Contains("Loaded - Level 1, XP 0", Output(() => new Game()));
    }

    [Fact]
    public void LeanPoolHandsOutRoundRobinAndReusesTheOldest()
    {
        NewGame();
        var pool = new LeanPool();
        var items = pool.init(Engine.Prefab("Spark"), 3);
        Assert.All(items, item => Assert.False(item.activeSelf));

        // Three items come out in order. A fourth retrieve returns items[0] while all three are
        // still active.
        Assert.Equal(items, new[] { pool.retrieve(), pool.retrieve(), pool.retrieve() });
        Assert.All(items, item => Assert.True(item.activeInHierarchy));
        Assert.Same(items[0], pool.retrieve());

        // giveup deactivates items[1], and the next two retrieves return items[1] and then
        // items[2].
        pool.giveup(items[1]);
        Assert.False(items[1].activeSelf);
        Assert.Same(items[1], pool.retrieve());
        Assert.Same(items[2], pool.retrieve());
    }
}
