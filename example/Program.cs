// The start, the host's part: builds scene 0 (what its scene file would hold), runs frames of 1/60 s and plays
// typed lines until the input ends or the game quits.
using System;
using System.Globalization;
using System.Linq;
using Firebase.Database;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

// Starts a new game, then hands each console line to Game.Do and prints the screen text it
// returns, until input ends or Application.quitting fires. New clears the engine and the database,
// registers Build as the scene builder, loads scene 0 and runs one frame, so the new scripts have
// had Awake and Start before any input. Do applies one input, runs at least one frame of 1/60 s
// and then reads the screen back from the live objects, so what it shows is the state after those
// frames.
bool quit = false;
// The handler only sets a flag, and the flag is checked before the next read, so the line that
// quits still has its screen printed.
Application.quitting += () => quit = true;
Game.New();
string line;
while (!quit && (line = Console.ReadLine()) != null)
{
    Console.Write(Game.Do(line));
}

public static class Game
{
    /// <summary>
    /// Looked up on each use because every scene load replaces the menu; it is null while the
    /// menu's object is inactive.
    /// </summary>
    public static MenuController Menu => Object.FindObjectOfType<MenuController>();

    // A new game: empty database, no prefs, scene 0 loaded and started.
    public static void New()
    {
        Host.Reset();
        // This makes 'wait 0.4' parse, and the 0.00 formats print with a dot, whatever the
        // machine's culture.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        FirebaseDatabase.DefaultInstance.RootReference.SetRawJsonValueAsync("{}");
        // LoadScene calls the builder, so the builder must be set first.
        SceneManager.builder = Build;
        SceneManager.LoadScene(0);
        Host.Frame();
    }

    // One typed line: its input, then a frame or the seconds of frames. Returns the screen.
    public static string Do(string line)
    {
        // The added space makes Split always give two parts: 'wait' gives 'wait' and '', and
        // 'press Space' gives 'press' and 'Space'; any further spaces stay in the rest.
        string[] words = (line.Trim() + " ").Split(' ', 2);
        string rest = words[1].Trim();
        bool isKey = Enum.TryParse(rest, out KeyCode key) && Enum.IsDefined(key);
        float seconds = 0f;
        switch (words[0])
        {
            case "press" when isKey: Input.held.Add(key); Input.down.Add(key); break;
            case "release" when isKey: Input.held.Remove(key); Input.up.Add(key); break;
            case "click" when typeof(MenuController).GetMethod(rest) != null: Menu.gameObject.SendMessage(rest); break;
            case "type": Menu.namePlayer.text = rest; break;
            case "wait" when float.TryParse(rest, out seconds): break;
            default: return "lines: press KEY, release KEY, wait SECONDS, click METHOD, type TEXT\n";
        }
        // At least one frame always runs. For 'wait 1', each frame subtracts 1/60 and the loop
        // stops when 0.001 or less is left, which is after 60 frames, so float rounding can't add
        // a 61st; 'wait 0.4' runs 24 frames.
        do
        {
            Host.Frame();
        }
        while ((seconds -= Host.frameLength) > 1e-3f);
        Dino dino = Object.FindObjectOfType<Dino>();
        // Height is y + 3 because the dino rests at y = −3, with its 2-tall box's bottom on the
        // ground's top at −4; Max hides small negatives. Every image that has a sprite also prints
        // the music button's highlighted sprite.
        string screen = $"> {line}\n  shown:" + string.Concat(Object.FindObjectsOfType<Image>().Select(image => " " + image.gameObject.name
                + (image.sprite == null ? "" : $" ({image.sprite.name}, highlighted {Menu.buttonMusic.spriteState.highlightedSprite.name})")))
            + string.Concat(Object.FindObjectsOfType<TextMeshProUGUI>().Select(text => $"\n  {text.gameObject.name}: {text.text}"))
            + $"\n  dino: height {Math.Max(0f, dino.transform.position.y + 3f):0.00}, {(dino.colliderA.enabled ? "tall" : "low")} box, "
            + string.Join(" ", dino.characterAnimator.bools.Where(b => b.Value).Select(b => b.Key)) + "\n  obstacles:"
            + string.Concat(Object.FindObjectsOfType<Cactus>().Select(c => $" {c.gameObject.name} at ({c.transform.position.x:0.0}, {c.transform.position.y:0.00})"))
            + string.Concat(AudioSource.played.Select(sound => "\n  sound: " + sound)) + "\n";
        // The list is static, so clearing it here leaves each screen with only the sounds of its
        // own line.
        AudioSource.played.Clear();
        return screen;
    }

    // Scene 0. The dino comes before the menu, so a Space that starts the run doesn't jump too.
    static void Build(int buildIndex)
    {
        GameObject dinoObject = Make("Dino", null, -6f, -3f);
        dinoObject.AddComponent<Rigidbody2D>();
        Dino dino = dinoObject.AddComponent<Dino>();
        MenuController menu = Make("Menu").AddComponent<MenuController>();
        // One Animator serves both scripts, so a bool that either script sets is the one the other
        // script and the screen read.
        menu.characterAnimator = dino.characterAnimator = dinoObject.AddComponent<Animator>();
        dino.characterAnimator.SetBool("DinoIdle", true);
        dino.colliderA = Box(dinoObject, 1f, 2f, 0f);
        // The low box is 1 tall and centred 0.5 down, so its bottom stays 1 below the object, like
        // the tall box's, and ducking keeps the dino on the ground.
        dino.colliderB = Box(dinoObject, 1f, 1f, -0.5f);
        menu.musicPoint = dino.musicPoint = Make("musicPoint").AddComponent<AudioSource>();
        menu.musicJump = dino.musicJump = Make("musicJump").AddComponent<AudioSource>();
        menu.musicDeath = dino.musicDeath = Make("musicDeath").AddComponent<AudioSource>();
        menu.musicBG = Make("MusicBG").AddComponent<AudioSource>();
        menu.musicBG.gameObject.AddComponent<MusicBackground>();
        Box(Make("Ground", null, 0f, -4.5f, "Ground"), 100f, 1f, 0f);
        for (int i = 0; i < 2; i++)
        {
            GameObject background = Make("Background" + i, null, 20f * i, 0f);
            background.AddComponent<SpriteRenderer>().bounds.size = new Vector3(20f, 10f);
            background.AddComponent<BackgroundScroll>();
        }
        Make("Data").AddComponent<Data>();
        GameObject prefabs = Make("Prefabs");
        // The inactive holder keeps the templates out of FindObjectsOfType, so they never run or
        // collide; Instantiate copies them without a parent, so the copies are active.
        prefabs.SetActive(false);
        Make("CactusSpawner").AddComponent<CactusSpawner>().cactusPrefabs = new[]
        {
            Obstacle(prefabs, "CactusSmall", 0.6f, 1.4f), Obstacle(prefabs, "CactusBig", 1f, 1.9f),
            Obstacle(prefabs, "CactusGroup", 2f, 1.4f), Obstacle(prefabs, "Bird", 1f, 0.6f)
        };

        ScoreDisplay score = Make("ScoreDisplay").AddComponent<ScoreDisplay>();
        foreach (string name in new[] { "UIPanel", "UIImageStart", "UIGameOver", "UIHighScore", "UIRank", "UIPause" })
        {
            GameObject panel = Make(name);
            panel.SetActive(name is "UIPanel" or "UIImageStart");
            panel.AddComponent<Image>();
            // MenuController needs a public field for each name, because a null from GetField
            // makes SetValue throw; for Dino, the ?. skips names it lacks.
            typeof(MenuController).GetField(name).SetValue(menu, panel);
            typeof(Dino).GetField(name)?.SetValue(dino, panel);
        }
        score.textScore = Text("Score", null);
        score.textYourScoreGameOver = Text("YourScore", menu.UIGameOver);
        score.textYourScoreHighScore = Text("YourScore", menu.UIHighScore);
        menu.namePlayer = Text("Name", menu.UIHighScore);
        menu.UIWarningInput = Text("UIWarningInput", menu.UIHighScore, "A name needs 2 or more characters").gameObject;
        menu.UIWarningInput.SetActive(false);
        for (int i = 1; i <= 10; i++)
        {
            typeof(MenuController).GetField("namePlayerTop" + i).SetValue(menu, Text("Top" + i, menu.UIRank, "..."));
        }
        menu.imageMusic = Make("ButtonMusic").AddComponent<Image>();
        menu.buttonMusic = menu.imageMusic.gameObject.AddComponent<Button>();
        foreach (string name in new[] { "music", "unmusic", "musicHighlighted", "unmusicHighlighted" })
        {
            // Each sprite is named after its field without the Sprite suffix, and that is the name
            // the screen prints.
            typeof(MenuController).GetField(name + "Sprite").SetValue(menu, new Sprite { name = name });
        }
    }

    static GameObject Make(string name, GameObject parent = null, float x = 0f, float y = 0f, string tag = "Untagged")
    {
        GameObject g = new GameObject(name) { tag = tag };
        g.transform.parent = parent?.transform;
        g.transform.localPosition = new Vector3(x, y);
        return g;
    }

    static BoxCollider2D Box(GameObject g, float width, float height, float offsetY)
    {
        BoxCollider2D box = g.AddComponent<BoxCollider2D>();
        box.size = new Vector2(width, height);
        box.offset = new Vector2(0f, offsetY);
        return box;
    }

    // A prefab: tagged Cactus, with a solid box and a tall thin HitBox trigger just behind it, so passing scores.
    static GameObject Obstacle(GameObject holder, string name, float width, float height)
    {
        GameObject g = Make(name, holder, 0f, 0f, "Cactus");
        g.AddComponent<Cactus>().speed = 6f;
        Box(g, width, height, 0f);
        // The 0.2-wide, 20-tall trigger sits width/2 + 0.5 to the right of the centre, which is 1
        // for CactusBig, so a dino at any jump height crosses it.
        Box(Make("HitBox", g, width / 2 + 0.5f, 0f, "HitBox"), 0.2f, 20f, 0f).isTrigger = true;
        return g;
    }

    static TextMeshProUGUI Text(string name, GameObject parent, string text = "")
    {
        TextMeshProUGUI component = Make(name, parent).AddComponent<TextMeshProUGUI>();
        component.text = text;
        return component;
    }
}
