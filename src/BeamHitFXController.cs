using UnityEngine;

public class BeamHitFXController : MonoBehaviour
{
    /// <summary>
    /// How long to leave the effect on before turning it off
    /// </summary>
    [SerializeField]
    private float delay = 0.25f;

    /// <summary>
    /// Each enable restarts the timer, so the object hides delay seconds after every activation.
    /// </summary>
    void OnEnable()
    {
        Invoke("TurnOff", delay);
    }

    void TurnOff()
    {
        gameObject.SetActive(false);
    }
}
