/*
 * Plays the example game through Game.Do, as typed lines would, and checks the screens it returns
 * and the objects and database it leaves behind. xUnit builds a new GameTests for each test, so
 * the constructor starts every test with a fresh game. Tests run one at a time because the game,
 * the engine and the database keep static state. Helpers run lines, store players, drop obstacle
 * copies in by hand and set up a hit by a bird.
 */
using System.Linq;
using Firebase.Database;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests
{
    public GameTests() => Game.New();

    /// <summary>
    /// Runs every line in order and returns only the last line's screen.
    /// </summary>
    static string Play(params string[] lines) => lines.Select(Game.Do).ToArray().Last();

    static void See(string expected, params string[] lines) => Assert.Contains(expected, Play(lines));

    static string Obstacles(string screen) => screen.Split('\n').First(line => line.StartsWith("  obstacles"));

    static DatabaseReference Players => FirebaseDatabase.DefaultInstance.RootReference.Child("players");

    static void Store(params int[] scores)
    {
        foreach (int score in scores)
        {
            // Each player is keyed p plus its score, so storing the same score twice leaves one
            // entry.
            Players.Child("p" + score).SetRawJsonValueAsync(JsonUtility.ToJson(new Player("p" + score, score)));
        }
    }

    /// <summary>
    /// The indexes follow Build: 0 is CactusSmall, 1 CactusBig, 2 CactusGroup and 3 Bird.
    /// </summary>
    static void Spawn(int prefab, float x, float y) =>
        Object.Instantiate(Object.FindObjectOfType<CactusSpawner>().cactusPrefabs[prefab], new Vector3(x, y), Quaternion.identity);

    static string HitByBird(int score = 0)
    {
        Play("press Space");
        Object.FindObjectOfType<Data>().score = score;
        // The bird's box at y −2.5, 0.6 tall, spans −2.8 to −2.2, which is inside the standing
        // dino's −4 to −2; the score is set before the hit so that the hit judges this score.
        Spawn(3, -2f, -2.5f);
        return Play("wait 1");
    }

    [Fact]
    public void SpaceStartsTheRunAndAnObstacleComesEveryFourSeconds()
    {
        Assert.Matches(@"(?s)shown: ButtonMusic .+box, DinoRun\n  obstacles: \w+ at \(20.0, ", Play("press Space"));
        // The first obstacle has gone from 20 to −4.3, which is 24.3 in 4.05 s, or 6 per second,
        // while the next one shows up near 20.
        Assert.Matches(@"obstacles: \w+ at \(-4.3, .+\) \w+ at \(19\.\d, ", Play("wait 4.05"));
        Assert.All(Object.FindObjectsOfType<Cactus>(), c => Assert.True(c.gameObject.name == "Bird"
            ? c.transform.position.y is >= -3f and < 1f : c.transform.position.y == -3.05f));
        Assert.InRange(GameObject.Find("Background0").transform.position.x, -1f, 0f);
    }

    [Fact]
    public void JumpOnlyFromTheGroundOfARunAndHigherWhenHeld()
    {
        Assert.DoesNotContain("sound", Game.Do("press UpArrow"));
        See("sound: musicJump (volume 1)", "release UpArrow", "press Space", "release Space", "press UpArrow");
        Assert.Matches("height 1.+DinoJump", Play("release UpArrow", "wait 0.4"));
        See("height 0.00, tall box, DinoRun", "wait 1");
        See("height 2.", "press UpArrow", "wait 0.4");
        Assert.DoesNotContain("sound", Play("press Space"));
    }

    [Fact]
    public void DuckingTakesTheLowBoxSoABirdAtHeadHeightPassesOver()
    {
        Play("press Space");
        See("low box, DinoDownRun\n", "press DownArrow");
        Spawn(3, -2f, -2.5f);
        // Ducked, the low box spans y −4 to −3 and stays below the bird's bottom at −2.8, so there
        // is no hit.
        Assert.DoesNotContain("DinoHit", Play("wait 1.5"));
        See("tall box, DinoRun\n", "release DownArrow");
    }

    [Fact]
    public void JumpingOverACactusScoresHalfASecondLater()
    {
        CactusSpawner spawner = Object.FindObjectOfType<CactusSpawner>();
        spawner.cactusPrefabs = new[] { spawner.cactusPrefabs[1] };
        See("Score: 000000", "press Space", "wait 3.8", "release Space", "press Space", "wait 0.8");
        // The text object is named Score and its text begins with 'Score: ', hence the doubled
        // word.
        Assert.Matches(@"(?s)Score: Score: 000001.+sound: musicPoint \(volume 1\)", Play("release Space", "wait 0.4"));
        Assert.Matches(@"obstacles: CactusBig at \([^)]+\)\n", Play("wait 1"));
        See("YourScore: Your score: 1", "wait 3");
    }

    [Theory]
    [InlineData(false, 0, "UIHighScore")]
    [InlineData(true, 2, "UIGameOver")]
    [InlineData(true, 3, "UIHighScore")]
    public void AHitStopsEverythingAndShowsTheHighScorePanelWhenTheScoreMakesTheTopTen(bool full, int score, string panel)
    {
        if (full)
        {
            // With these eleven scores the top ten runs from 12 down to 3: a 2 misses and gets
            // game over, while a 3 ties the tenth and gets the high-score panel; on an empty board
            // even 0 makes it.
            Store(1, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12);
        }
        string screen = HitByBird(score);
        Assert.Matches(@"(?s)shown: UIPanel " + panel + @" ButtonMusic .+box, DinoHit\n.+sound: musicDeath \(volume 1\)", screen);
        float x = GameObject.Find("Background0").transform.position.x;
        // After the hit, obstacles and background stay where they are for four more seconds.
        Assert.Equal(Obstacles(screen), Obstacles(Play("wait 4")));
        Assert.Equal(x, GameObject.Find("Background0").transform.position.x);
    }

    [Fact]
    public void AHitShowsGameOverWhenTheLeaderboardCannotBeRead()
    {
        // A score stored as text is what leaves the leaderboard unreadable here, so the hit falls
        // back to game over.
        Players.Child("p").SetRawJsonValueAsync("{\"score\":\"high\"}");
        Assert.Contains("shown: UIPanel UIGameOver ButtonMusic", HitByBird());
    }

    [Fact]
    public void AHighScoreIsSavedWithANameOfTwoOrMoreCharacters()
    {
        HitByBird(7);
        // A one-letter name shows the warning and stores nothing.
        See("UIWarningInput: ", "type A", "click CreatePlayer");
        Assert.Empty(Players.GetValueAsync().Result.Children);
        See("shown: UIPanel UIGameOver ButtonMusic", "type Ann", "click CreatePlayer");
        DataSnapshot player = Assert.Single(Players.GetValueAsync().Result.Children);
        Assert.Equal("Ann", player.Child("name").Value);
        Assert.Equal(7L, player.Child("score").Value);
    }

    [Fact]
    public void TheLeaderboardListsTheBestTenBestFirstAndClosesToTheGameOverPanel()
    {
        Store(1, 12, 3, 4, 5, 6, 7, 8, 9, 10, 11);
        HitByBird();
        // Although the scores were stored out of order, the board lists p12 first down to p3
        // tenth; p1, the eleventh best, is left out.
        Assert.Matches(@"(?s)shown: UIPanel UIRank ButtonMusic .+Top1: p12 - 12\n  Top2: p11 - 11\n.+Top10: p3 - 3\n", Play("click ShowRank"));
        See("shown: UIPanel UIGameOver ButtonMusic", "click HiddenRank");
    }

    [Fact]
    public void PauseStopsTimeAndTheLeaderboardClosesToItsPanel()
    {
        Store(5, 9);
        Play("press Space");
        // The small cactus at x −7 has its HitBox at −7 + 0.3 + 0.5 = −6.2, already over the
        // dino's box from −6.5 to −5.5, yet the point is expected only after ResumeGame and 0.6 s.
        Spawn(0, -7f, -3.05f);
        string screen = Play("click PauseGame");
        Assert.Contains("shown: UIPanel UIPause ButtonMusic", screen);
        See("Top1: p9 - 9\n  Top2: p5 - 5\n  Top3: ...\n", "click ShowRank");
        See("shown: UIPanel UIPause ButtonMusic", "click HiddenRank");
        string paused = Play("wait 5");
        Assert.Equal(Obstacles(screen), Obstacles(paused));
        Assert.Contains("Score: 000000", paused);
        screen = Play("click ResumeGame", "wait 0.6");
        Assert.Matches(@"shown: ButtonMusic .+\n  Score: Score: 000001", screen);
        Assert.NotEqual(Obstacles(screen), Obstacles(Play("wait 0.1")));
    }

    static void AssertMusic(string screen, string sprite, float volume)
    {
        MenuController menu = Game.Menu;
        Assert.Contains($"ButtonMusic ({sprite}, highlighted {sprite}Highlighted)", screen);
        Assert.All(new[] { menu.musicPoint, menu.musicJump, menu.musicDeath, menu.musicBG }, sound => Assert.Equal(volume, sound.volume));
    }

    [Fact]
    public void MusicTurnsOffAndOnAndTheChoiceHoldsAfterPlayAgain()
    {
        AssertMusic(Play("click ToggleMusic"), "unmusic", 0f);
        // After ResetScene, the new scene's sprite and volumes still show music off.
        AssertMusic(Play("click ResetScene"), "unmusic", 0f);
        AssertMusic(Play("click ToggleMusic"), "music", 1f);
    }

    [Fact]
    public void PlayAgainBuildsTheSceneAnewAndKeepsOneBackgroundMusic()
    {
        GameObject music = GameObject.Find("MusicBG");
        Play("press Space");
        Object.FindObjectOfType<Data>().score = 5;
        Assert.Contains("shown: UIPanel UIImageStart ButtonMusic (music, highlighted musicHighlighted)\n  Score: Score: 000000\n",
            Play("click PauseGame", "click ResetScene"));
        Assert.Equal(1f, Time.timeScale);
        // Although Build makes a new MusicBG on each load, only the original object's
        // MusicBackground remains active.
        Assert.Same(music, Assert.Single(Object.FindObjectsOfType<MusicBackground>()).gameObject);
    }

    [Fact]
    public void CloseGameQuits()
    {
        bool quit = false;
        Application.quitting += () => quit = true;
        Play("click CloseGame");
        Assert.True(quit);
    }
}
