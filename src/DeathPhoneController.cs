using UnityEngine;

// The purgatory phone. Its handset (DeathPhoneHandset) resumes from the saved clip index, and index 0
// is the first-death clip, heard after the intro; skipping the first death saves index 1, so the
// handset starts past it with the intro already heard.
public class DeathPhoneController : MonoBehaviour
{
    public void SkipFirstDeath()
    {
        GameStateData state = GlobalStorage.Instance.GameStateData;
        if (state.LastPlayedDeathPhoneClip == 0)
        {
            state.SetLastPlayedDeathPhoneClip(1);
            GameStateController.SaveState();
        }
    }
}
