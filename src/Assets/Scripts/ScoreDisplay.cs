/*
 * Each frame, writes the shared score to three labels; the in-game label pads it to six digits, so
 * 42 shows as "000042".
 */
using UnityEngine;
using TMPro;

public class ScoreDisplay : MonoBehaviour
{
    public TextMeshProUGUI textScore;
    public TextMeshProUGUI textYourScoreGameOver;
    public TextMeshProUGUI textYourScoreHighScore;
    private Data data;

    void Start()
    {
        data = FindObjectOfType<Data>();
    }

    void Update()
    {
        textScore.text = "Score: " + data.score.ToString("000000");
        textYourScoreGameOver.text = "Your score: " + data.score.ToString();
        textYourScoreHighScore.text = "Your score: " + data.score.ToString();
    }
}
