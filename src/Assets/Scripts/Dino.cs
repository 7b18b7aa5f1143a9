/*
 * Controls the player: jump and duck input, gravity tuning, ground contact, scoring and death.
 * Scoring raises the shared Data score, and that score is later checked against the Firebase
 * "players" leaderboard. A cactus hit freezes the body and stops every BackgroundScroll, the
 * CactusSpawner and all Cactus objects. It then awaits the leaderboard check to pick the
 * high-score or game-over panel. The Animator's DinoIdle flag blocks jump and duck input until it
 * is cleared.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Firebase.Database;
using UnityEngine;

public class Dino : MonoBehaviour
{
    public Animator characterAnimator;
    private Rigidbody2D rb;

    /// <summary>
    /// The down arrow swaps from A to B and its release swaps back; Start disables B so only A is
    /// active at first.
    /// </summary>
    public BoxCollider2D colliderA;
    public BoxCollider2D colliderB;

    public float jumpForce = 8f;
    public float fallMultiplier = 2.5f;
    public float lowJumpMultiplier = 2f;
    private bool isGrounded;
    private bool isDownRun = false;

    public GameObject UIGameOver;
    public GameObject UIHighScore;
    public GameObject UIPanel;
    public AudioSource musicPoint;
    public AudioSource musicJump;
    public AudioSource musicDeath;

    /// <summary>
    /// Set while a delayed score increase is pending so overlapping HitBox triggers add just one
    /// point.
    /// </summary>
    private bool isScoreIncreased = false;

    private DatabaseReference dbReference;
    private Data data;

    void Start()
    {
        rb = GetComponent<Rigidbody2D>();
        data = FindObjectOfType<Data>();
        dbReference = Firebase.Database.FirebaseDatabase.DefaultInstance.RootReference;
        colliderB.enabled = false;
    }

    void Update()
    {
        // The non-short-circuit | reads both keys, so either one triggers a jump.
        if (Input.GetKeyDown(KeyCode.Space) | Input.GetKeyDown(KeyCode.UpArrow))
        {
            if (isGrounded && !characterAnimator.GetBool("DinoIdle"))
            {
                Jump();
            }
        }

        if (Input.GetKeyDown(KeyCode.DownArrow) && !characterAnimator.GetBool("DinoIdle"))
        {
            isDownRun = true;
            characterAnimator.SetBool("DinoDownRun", true);
            characterAnimator.SetBool("DinoRun", false);
            colliderA.enabled = false;
            colliderB.enabled = true;
        }

        if (Input.GetKeyUp(KeyCode.DownArrow))
        {
            isDownRun = false;
            characterAnimator.SetBool("DinoRun", true);
            characterAnimator.SetBool("DinoDownRun", false);
            colliderA.enabled = true;
            colliderB.enabled = false;
        }

        // Runs every frame after input so the jump check above sees the velocity before extra
        // gravity is added.
        ApplyFallMultiplier();
    }

    void Jump()
    {
        rb.velocity = new Vector2(rb.velocity.x, jumpForce);
        isGrounded = false;
        musicJump.Play();
    }

    /// <summary>
    /// Adds gravity on top of the physics step: when falling it adds (fallMultiplier - 1) times
    /// gravity, so with 2.5 the extra is 1.5 times gravity. When rising with neither jump key held
    /// it adds (lowJumpMultiplier - 1) times gravity, which cuts a tapped jump short.
    /// </summary>
    void ApplyFallMultiplier()
    {
        if (rb.velocity.y < 0)
        {
            rb.velocity += Vector2.up * Physics2D.gravity.y * (fallMultiplier - 1) * Time.deltaTime;
        }
        else if (rb.velocity.y > 0 && !Input.GetKey(KeyCode.Space) && !Input.GetKey(KeyCode.UpArrow))
        {
            rb.velocity += Vector2.up * Physics2D.gravity.y * (lowJumpMultiplier - 1) * Time.deltaTime;
        }
    }

    /// <summary>
    /// With Firebase's ascending order, index 0 holds the lowest of the top ten, so the run
    /// qualifies if the board has fewer than ten entries or the score ties or beats that lowest
    /// entry.
    /// </summary>
    public async Task<bool> CheckAndDisplayUI()
    {
        List<long> topScores = await TopPlayerHighScore();

        if (topScores.Count < 10 || (topScores.Count > 0 && data.score >= topScores[0]))
        {
            return true;
        }
        return false;
    }

    public async Task<List<long>> TopPlayerHighScore()
    {
        List<long> topScores = new List<long>();
        // LimitToLast(10) on a score ordering returns the ten highest scores in ascending order.
        DataSnapshot snapshot = await dbReference.Child("players").OrderByChild("score").LimitToLast(10).GetValueAsync();

        foreach (DataSnapshot post in snapshot.Children)
        {
            long highScore = Convert.ToInt64(post.Child("score").Value);
            topScores.Add(highScore);
        }

        return topScores;
    }

    /// <summary>
    /// async void because Unity calls this handler; the awaited leaderboard query lets the frame
    /// continue while the death state is already frozen.
    /// </summary>
    private async void OnCollisionEnter2D(Collision2D collision)
    {
        if (collision.gameObject.CompareTag("Ground"))
        {
            isGrounded = true;
            // Landing restores the ducking animation if the down arrow is still held, otherwise
            // the run animation.
            if (isDownRun)
            {
                characterAnimator.SetBool("DinoDownRun", true);
            }
            else
            {
                characterAnimator.SetBool("DinoRun", true);
            }
            characterAnimator.SetBool("DinoJump", false);
        }

        if (collision.gameObject.CompareTag("Cactus"))
        {
            musicDeath.Play();
            rb.constraints = RigidbodyConstraints2D.FreezeAll;
            characterAnimator.SetBool("DinoDownRun", false);
            characterAnimator.SetBool("DinoRun", false);
            characterAnimator.SetBool("DinoJump", false);
            characterAnimator.SetBool("DinoHit", true);

            BackgroundScroll[] backgrounds = FindObjectsOfType<BackgroundScroll>();
            foreach (BackgroundScroll background in backgrounds)
            {
                background.isScrolling = false;
            }

            CactusSpawner cactusSpawner = FindObjectOfType<CactusSpawner>();
            // Stops spawning at the spawner's next loop check; cacti already present stay in place
            // with speed 0.
            cactusSpawner.isSpawning = false;
            Cactus[] cacti = FindObjectsOfType<Cactus>();
            foreach (Cactus cactus in cacti)
            {
                cactus.speed = 0f;
            }

            bool isHighScore = false;
            try
            {
                isHighScore = await CheckAndDisplayUI();
            }
            catch
            {
                // An unreadable leaderboard ends the run on the game-over panel.
            }

            if (isHighScore)
            {
                UIHighScore.SetActive(true);
            }
            else
            {
                UIGameOver.SetActive(true);
            }

            UIPanel.SetActive(true);
        }
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.gameObject.CompareTag("HitBox") && !isScoreIncreased)
        {
            isScoreIncreased = true;
            // The point is added half a second later; the flag is cleared only then.
            StartCoroutine(IncreaseScoreWithDelay());
        }
    }

    IEnumerator IncreaseScoreWithDelay()
    {
        yield return new WaitForSeconds(0.5f);
        data.score++;
        musicPoint.Play();
        isScoreIncreased = false;
    }

    /// <summary>
    /// Leaving the ground switches to the jump animation, whether the player jumped or walked off.
    /// </summary>
    void OnCollisionExit2D(Collision2D collision)
    {
        if (collision.gameObject.CompareTag("Ground"))
        {
            isGrounded = false;
            characterAnimator.SetBool("DinoDownRun", false);
            characterAnimator.SetBool("DinoRun", false);
            characterAnimator.SetBool("DinoJump", true);
        }
    }
}
