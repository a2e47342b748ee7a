using UnityEngine;
using UnityEngine.UI;
using LanlaLin;


// This scripts holds functions to be called by the animation at certain times

public class YouseeksAnimationEventController : MonoBehaviour
{
    [SerializeField]
    private ParticleSystem sparks;

    /// <summary>
    /// Called by an animation event to play the assigned spark particles.
    /// </summary>
    public void Spark()
    {
        sparks.Play();
    }
}
