/*
 * Drives the game's UI flow and settings. StartGame, or Space before the start, starts every
 * background scrolling, begins spawning and switches the animator from idle to run. Pause and
 * resume work through Time.timeScale. The rank panel reads the top ten entries under "players" in
 * Firebase and lists them highest first. CreatePlayer stores the entered name with the shared Data
 * score under a new GUID key. The music toggle is saved in PlayerPrefs and sets the volume of all
 * four audio sources to 1 or 0. isGamePaused decides whether the rank panel returns to the pause
 * panel or the game-over panel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;
using UnityEngine.UI;
using Firebase.Database;
using Firebase.Extensions;
using System.Threading.Tasks;
using UnityEngine.EventSystems;

public class MenuController : MonoBehaviour
{
    private Data data;
    private Boolean isMusicEnabled = true;
    private Boolean isGameStarted = false;
    /// <summary>
    /// Chooses which panel ShowRank hides and HiddenRank shows again.
    /// </summary>
    private Boolean isGamePaused = false;

    public Animator characterAnimator;
    public GameObject UIImageStart;
    public GameObject UIGameOver;
    public GameObject UIRank;
    public GameObject UIPause;
    public GameObject UIHighScore;
    public GameObject UIPanel;
    public GameObject UIWarningInput;
    public Image imageMusic;
    public Button buttonMusic;
    public Sprite musicSprite, unmusicSprite;
    public Sprite musicHighlightedSprite, unmusicHighlightedSprite;
    public AudioSource musicPoint;
    public AudioSource musicJump;
    public AudioSource musicDeath;
    public AudioSource musicBG;
    public TextMeshProUGUI namePlayer;
    public TextMeshProUGUI namePlayerTop1;
    public TextMeshProUGUI namePlayerTop2;
    public TextMeshProUGUI namePlayerTop3;
    public TextMeshProUGUI namePlayerTop4;
    public TextMeshProUGUI namePlayerTop5;
    public TextMeshProUGUI namePlayerTop6;
    public TextMeshProUGUI namePlayerTop7;
    public TextMeshProUGUI namePlayerTop8;
    public TextMeshProUGUI namePlayerTop9;
    public TextMeshProUGUI namePlayerTop10;
    private CactusSpawner cactusSpawner;
    private DatabaseReference dbReference;

    /// <summary>
    /// Runs before Start, so the saved music preference sets the sprites and volumes before the
    /// first frame; a missing key reads as 1, meaning enabled.
    /// </summary>
    void Awake()
    {
        isMusicEnabled = PlayerPrefs.GetInt("IsMusicEnabled", 1) == 1;
        CheckToggleMusic();
    }

    void Start()
    {
        cactusSpawner = FindObjectOfType<CactusSpawner>();
        data = FindObjectOfType<Data>();
        dbReference = Firebase.Database.FirebaseDatabase.DefaultInstance.RootReference;
        // Replaces the inspector value with the AudioSource on the object named "MusicBG".
        musicBG = GameObject.Find("MusicBG").GetComponent<AudioSource>();
    }

    void Update()
    {
        // isGameStarted stops Space from starting the run again once it is under way.
        if (Input.GetKeyDown(KeyCode.Space) & !isGameStarted)
        {
            StartGame();
        }
    }

    public void StartGame()
    {
        BackgroundScroll[] backgrounds = FindObjectsOfType<BackgroundScroll>();
        foreach (BackgroundScroll background in backgrounds)
        {
            background.isScrolling = true;
        }
        // The coroutine runs on the spawner, so it stops if that object is destroyed, for example
        // on a scene reload.
        cactusSpawner.StartCoroutine(cactusSpawner.SpawnCactus());

        characterAnimator.SetBool("DinoIdle", false);
        characterAnimator.SetBool("DinoRun", true);
        UIImageStart.SetActive(false);
        UIPanel.SetActive(false);
        isGameStarted = true;
    }

    /// <summary>
    /// Not awaited by ShowRank, so the panel appears at once and the labels fill in when the query
    /// returns.
    /// </summary>
    public async void ShowScore()
    {
        List<(string name, int score)> topPlayers = await TopPlayerHighScore();
        int numberPlayers = topPlayers.Count;

        for (int i = 0; i < topPlayers.Count; i++)
        {
            switch (i)
            {
                case 0: namePlayerTop1.text = string.Format("{0} - {1}", topPlayers[i].name, topPlayers[i].score); break;
                case 1: namePlayerTop2.text = string.Format("{0} - {1}", topPlayers[i].name, topPlayers[i].score); break;
                case 2: namePlayerTop3.text = string.Format("{0} - {1}", topPlayers[i].name, topPlayers[i].score); break;
                case 3: namePlayerTop4.text = string.Format("{0} - {1}", topPlayers[i].name, topPlayers[i].score); break;
                case 4: namePlayerTop5.text = string.Format("{0} - {1}", topPlayers[i].name, topPlayers[i].score); break;
                case 5: namePlayerTop6.text = string.Format("{0} - {1}", topPlayers[i].name, topPlayers[i].score); break;
                case 6: namePlayerTop7.text = string.Format("{0} - {1}", topPlayers[i].name, topPlayers[i].score); break;
                case 7: namePlayerTop8.text = string.Format("{0} - {1}", topPlayers[i].name, topPlayers[i].score); break;
                case 8: namePlayerTop9.text = string.Format("{0} - {1}", topPlayers[i].name, topPlayers[i].score); break;
                case 9: namePlayerTop10.text = string.Format("{0} - {1}", topPlayers[i].name, topPlayers[i].score); break;
            }
        }

        // With 3 players, indices 3 to 9 run, so slots 4 to 10 show "...".
        if (numberPlayers < 10)
        {
            for (int i = numberPlayers; i < 10; i++)
            {
                switch (i)
                {
                    case 0: namePlayerTop1.text = "..."; break;
                    case 1: namePlayerTop2.text = "..."; break;
                    case 2: namePlayerTop3.text = "..."; break;
                    case 3: namePlayerTop4.text = "..."; break;
                    case 4: namePlayerTop5.text = "..."; break;
                    case 5: namePlayerTop6.text = "..."; break;
                    case 6: namePlayerTop7.text = "..."; break;
                    case 7: namePlayerTop8.text = "..."; break;
                    case 8: namePlayerTop9.text = "..."; break;
                    case 9: namePlayerTop10.text = "..."; break;
                }
            }
        }
    }

    public async Task<List<(string name, int score)>> TopPlayerHighScore()
    {
        var topPlayers = new List<(string name, int score)>();
        // Firebase returns the ten highest scores in ascending order.
        var snapshot = await dbReference.Child("players").OrderByChild("score").LimitToLast(10).GetValueAsync();

        foreach (var post in snapshot.Children)
        {
            string name = post.Child("name").Value.ToString();
            int score = Convert.ToInt32(post.Child("score").Value);
            // Inserting at the front reverses that order: scores arriving as 3, 7, 9 end up as 9,
            // 7, 3, so index 0 is the top player.
            topPlayers.Insert(0, (name, score));
        }

        return topPlayers;
    }

    public void CreatePlayer()
    {
        // Empty or one-character names show the warning panel and nothing is saved.
        if (namePlayer.text.Length <= 1)
        {
            UIWarningInput.SetActive(true);
            return;
        }

        string uniqueId = Guid.NewGuid().ToString();
        string json = JsonUtility.ToJson(new Player(namePlayer.text, data.score));
        // The write is started but not awaited, so the panels switch before it finishes.
        dbReference.Child("players").Child(uniqueId).SetRawJsonValueAsync(json);
        UIGameOver.SetActive(true);
        UIHighScore.SetActive(false);
        UIWarningInput.SetActive(false);
    }

    /// <summary>
    /// A paused game hides the pause panel; otherwise it hides the game-over panel.
    /// </summary>
    public void ShowRank()
    {
        ShowScore();
        UIRank.SetActive(true);
        if (isGamePaused)
        {
            UIPause.SetActive(false);
        }
        else
        {
            UIGameOver.SetActive(false);
        }
        UIPanel.SetActive(true);
    }

    public void HiddenRank()
    {
        UIRank.SetActive(false);
        if (isGamePaused)
        {
            UIPause.SetActive(true);
        }
        else
        {
            UIGameOver.SetActive(true);
        }
        UIPanel.SetActive(true);
    }

    public void PauseGame()
    {
        UIPause.SetActive(true);
        UIPanel.SetActive(true);
        // A time scale of 0 makes Time.deltaTime 0 and holds WaitForSeconds, which freezes
        // scrolling, cacti, spawning and delayed scoring; Update still runs.
        Time.timeScale = 0f;
        isGamePaused = true;
    }

    public void ResumeGame()
    {
        UIPause.SetActive(false);
        UIPanel.SetActive(false);
        Time.timeScale = 1f;
        isGamePaused = false;
    }

    public void CloseGame()
    {
        Application.Quit();
    }

    public void ToggleMusic()
    {
        isMusicEnabled = !isMusicEnabled;
        CheckToggleMusic();
        // Clears the UI selection so the button does not stay the selected object after a click.
        EventSystem.current.SetSelectedGameObject(null);
        PlayerPrefs.SetInt("IsMusicEnabled", isMusicEnabled ? 1 : 0);
        PlayerPrefs.Save();
    }

    public void CheckToggleMusic()
    {
        imageMusic.sprite = isMusicEnabled ? musicSprite : unmusicSprite;
        // spriteState is a struct, so it is copied, changed and assigned back for the new
        // highlight sprite to apply.
        var spriteState = buttonMusic.spriteState;
        spriteState.highlightedSprite = isMusicEnabled ? musicHighlightedSprite : unmusicHighlightedSprite;
        buttonMusic.spriteState = spriteState;

        musicPoint.volume = isMusicEnabled ? 1f : 0f;
        musicJump.volume = isMusicEnabled ? 1f : 0f;
        musicDeath.volume = isMusicEnabled ? 1f : 0f;
        musicBG.volume = isMusicEnabled ? 1f : 0f;
    }

    /// <summary>
    /// Time.timeScale is global and survives the reload, so it is reset to 1 to undo a pause.
    /// </summary>
    public void ResetScene()
    {
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
        Time.timeScale = 1f;
    }
}
