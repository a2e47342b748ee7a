/*
 * Shows or hides one renderer when a black light turns it on or off.
 */
using UnityEngine;

public class BlackLightEquationController : MonoBehaviour 
{
    [SerializeField]
    private Renderer rendererOfState;

    public void ToggleState(bool state)
    {
        rendererOfState.enabled = state;
    }
}
