using UnityEngine;

/// <summary>
/// Every score display is kept in step; per-round scores come from StopGame, and the megadeath
/// counter advances every frame.
/// </summary>
public class MicroorganismScoreManager : MonoBehaviour
{
    [SerializeField]
    private MicroorganismScoreDisplayController[] scoreDisplays;

    private int bestScore = 0;
    private int latestScore = 0;
    private int totalMegadeaths = 0;
    private float megaDeathMultiplier = 0.0f;
    private float megadeathRemainder = 0.0f;

    [SerializeField]
    private int baseMegadeathsPerSecond = 100;

    /// <summary>
    /// megaDeathMultiplier starts at zero, so the counter stays still until a finished round raises
    /// it. Each frame's share is accumulated, so fractional parts carry over between frames.
    /// </summary>
    private void Update()
    {
        // Increment totalMegadeaths based on time
        megadeathRemainder += baseMegadeathsPerSecond * Time.deltaTime * megaDeathMultiplier;
        int wholeMegadeaths = (int)megadeathRemainder;
        totalMegadeaths += wholeMegadeaths;
        megadeathRemainder -= wholeMegadeaths;

        for (int i = 0; i < scoreDisplays.Length; ++i)
        {
            scoreDisplays[i].SetMegadeaths(totalMegadeaths);
        }
    }

    #region Micro Game State Controls
    public void SetTimer(float time)
    {
        for (int i = 0; i < scoreDisplays.Length; ++i)
        {
            scoreDisplays[i].SetTimer(time);
        }
    }

    public void StartGame()
    {
        for (int i = 0; i < scoreDisplays.Length; ++i)
        {
            scoreDisplays[i].DisplayTimerScreen();
        }
    }
    
    public void StopGame(int roundsComplete, float gameTime)
    {
        for (int i = 0; i < scoreDisplays.Length; ++i)
        {
            scoreDisplays[i].DisplayResultsScreen();
        }

        CalculateAndDisplayScore(roundsComplete, gameTime);
    }
    #endregion

    /// <summary>
    /// Score is 50 per round, scaled up only when rounds per second exceeds one: 4 rounds in 2 s
    /// gives 50*4*2 = 400, while 4 rounds in 60 s gives 200.
    /// </summary>
    private void CalculateAndDisplayScore(int roundsComplete, float gameTime)
    {
        //Calculate new score
        latestScore = (int)(50 * roundsComplete * Mathf.Max((roundsComplete / gameTime), 1f));

        //Update all score screens with latest score
        for (int i = 0; i < scoreDisplays.Length; ++i)
        {
            scoreDisplays[i].SetLatestScore(latestScore);
        }

        //Compare it to the best score, update if needed
        if (latestScore > bestScore)
        {
            // A tie keeps the old best, and the best screens are only rewritten when it changes.
            bestScore = latestScore;
            for (int i = 0; i < scoreDisplays.Length; ++i)
            {
                scoreDisplays[i].SetBestScore(bestScore);
            }
        }

        // roundsComplete / 10 is integer division before the add, so 25 rounds adds 2 and 9 rounds
        // adds nothing.
        megaDeathMultiplier += roundsComplete / 10;
    }
}
