/*
 * Exposes the blast shield lever, its button materializer, previous and next buttons and location
 * label through read-only properties, so other code can reach them from one component. Each getter
 * returns the inspector reference unchanged, null if unassigned.
 */
using UnityEngine;
using LanlaLin;
using TMPro;

/// <summary>
/// References some components about the switch that lifts the Blast shield so these things can be accessed globally.
/// </summary>
public class BlastShieldLeverReference : MonoBehaviour 
{
    /// <summary>
    /// Assigned only in the inspector; no code here changes these references.
    /// </summary>
    [SerializeField]
    private GrabbableSlider lever;
    [SerializeField]
    private MaterializeEffect buttonMaterializer;
    [SerializeField]
    private PushableButton buttonPrev;
    [SerializeField]
    private PushableButton buttonNext;
    [SerializeField]
    private TextMeshPro locationLabel;

    public GrabbableSlider Lever
    {
        get 
        {
            return lever; 
        }
    }

    public MaterializeEffect ButtonMaterializer
    {
        get 
        { 
            return buttonMaterializer; 
        }
    }

    public PushableButton ButtonPrev
    {
        get 
        { 
            return buttonPrev; 
        }
    }

    public PushableButton ButtonNext
    {
        get 
        { 
            return buttonNext; 
        }
    }

    public TextMeshPro LocationLabel
    {
        get 
        { 
            return locationLabel; 
        }
    }
}
