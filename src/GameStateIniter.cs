using UnityEngine;

public class GameStateIniter : MonoBehaviour 
{
    #region Private Methods

    private void Awake()
    {
        // Init ProgressionManager first, in case anything tries to access it
        // during the GameStateController.LoadState() call
        LanlaLin.ProgressionManager.Instance.Init();

        // Loads only when no state is held yet, so state already in memory isn't overwritten by
        // the saved preferences.
        if (GlobalStorage.Instance.GameStateData == null)
        {
            GameStateController.LoadState();
            Debug.Log("GameStateController loaded state! (playing from GameStateIniter)");
        }

        // Make sure the CurrentStage is updated based on loaded state!
        LanlaLin.ProgressionManager.Instance.UpdateCurrentStageBasedOnGameState();
    }

    #endregion // Private Methods
}
