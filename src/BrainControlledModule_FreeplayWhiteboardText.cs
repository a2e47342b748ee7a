/*
 * Brain module that passes a status value to the freeplay whiteboard text, then completes the
 * requesting effect at once.
 */
using LanlaLin;
using LanlaLin.Brain;
using UnityEngine;

public class BrainControlledModule_FreeplayWhiteboardText : BrainControlledModule {

    [SerializeField]
    private FreeplayWhiteboardText freeplayWhiteboardText;

    public void JerryStatusUpdate(BrainEffectInstance requestingEffect, FreeplayWhiteboardText.JerryEnum status)
    {
        freeplayWhiteboardText.JerryUpdate(status);
        Complete(requestingEffect);
    }
}
