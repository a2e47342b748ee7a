/*
 * Clears the whiteboard or swaps the sprite on it for brain effects. Replacing starts the
 * controller's ReplaceSprite coroutine on this module and passes Complete to TimeManager.Invoke
 * with a delay of twice the arm's extend clip length. The three Add methods only log an error and
 * complete right away.
 */
using UnityEngine;
using LanlaLin;
using LanlaLin.Brain;


public class BrainControlledModule_Whiteboard : BrainControlledModule
{
    //
    // Public Vars
    //
    [SerializeField] WhiteboardController whiteboardController;

    //
    // Actions
    //

    public void ClearBoard(BrainEffectInstance requestingEffect)
    {
        whiteboardController.ClearBoard();
        Complete(requestingEffect);
    }

    public void AddSpriteToBoard(BrainEffectInstance requestingEffect, Sprite sprite)
    {
        Debug.LogError("Add Sprite to white board is depricated. Please use replace sprite instead.");
        Complete(requestingEffect);
    }

    public void AddSpriteToBoardPlatformDependent(BrainEffectInstance requestingEffect)
    {
        Debug.LogError("Add Sprite to white board is depricated. Please use replace sprite instead.");
        Complete(requestingEffect);
    }
    
    public void AddSpriteToBoardNoAnimation(BrainEffectInstance requestingEffect, Sprite sprite)
    {
        Debug.LogError("Add Sprite to white board is depricated. Please use replace sprite instead.");
        Complete(requestingEffect);
    }

    public void ReplaceSpriteOnBoard(BrainEffectInstance requestingEffect, Sprite sprite)
    {
        StartCoroutine(whiteboardController.ReplaceSprite(sprite));
        // With a 0.75 s extend clip, the delay passed is 1.5 s.
        TimeManager.Invoke(Complete, requestingEffect, whiteboardController.whiteboardArmController.ExtendClip.length * 2.0f);
    }

    public void ReplaceSpriteOnBoardPlatformDependent(BrainEffectInstance requestingEffect, Sprite spriteVive, Sprite spriteTouch)
    {
        Sprite sprite = spriteVive;
        // spriteTouch is used only when the hardware type is OculusRift, and any other type gets
        // spriteVive.
        if(VRPlatform.GetCurrVRPlatformHardwareType() == VRPlatformHardwareType.OculusRift)
        {
            sprite = spriteTouch;
        }

        StartCoroutine(whiteboardController.ReplaceSprite(sprite));
        TimeManager.Invoke(Complete, requestingEffect, whiteboardController.whiteboardArmController.ExtendClip.length * 2.0f);
    }
}
