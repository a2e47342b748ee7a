/*
 * Plays the assigned death particle effect whenever Die is called.
 */
using UnityEngine;

public class DyingButtmouthAnimationEventController : MonoBehaviour
{
    [SerializeField] private ParticleSystem deathPFX;

    public void Die()
    {
        deathPFX.Play();
    }
}
