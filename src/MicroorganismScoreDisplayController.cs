/*
 * Drives the minigame's two screens: a score screen showing latest score, best score and
 * megadeaths, and a timer screen. Each Display method shows one screen and hides the other, and
 * Start opens on the score screen.
 */
using TMPro;
using UnityEngine;

public class MicroorganismScoreDisplayController : MonoBehaviour {

  [SerializeField] private TextMeshPro latestScoreText;
  [SerializeField] private TextMeshPro bestScoreText;
  [SerializeField] private TextMeshPro megadeathsText;
  [SerializeField] private TextMeshPro timerText;
  [SerializeField] private GameObject scoreScreen;
  [SerializeField] private GameObject timerScreen;

  private void Start() {
    DisplayResultsScreen();
  }

  public void DisplayResultsScreen() {
    scoreScreen.SetActive(true);
    timerScreen.SetActive(false);
  }

  public void DisplayTimerScreen() {
    scoreScreen.SetActive(false);
    timerScreen.SetActive(true);
  }

  public void SetLatestScore(int latestScore) {
    latestScoreText.text = latestScore.ToString();
  }

  public void SetBestScore(int bestScore) {
    bestScoreText.text = bestScore.ToString();
  }

  public void SetMegadeaths(int megadeaths) {
    megadeathsText.text = megadeaths.ToString();
  }

  public void SetTimer(float time) {
    // Shows two decimal places, so 3.14159 appears as "3.14".
    timerText.text = time.ToString("0.00");
  }
}
