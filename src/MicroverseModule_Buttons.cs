/*
 * A module completed by pushing the one button whose mesh is lit; buttons and buttonMeshes are
 * used as index-aligned arrays.
 */
using UnityEngine;
using LanlaLin;

public class MicroverseModule_Buttons : MicroverseMachineModuleController
{
    [SerializeField] private PushableButton[] buttons;
    [SerializeField] private MeshRenderer[] buttonMeshes;
    [SerializeField] private Material lightOnMaterial;
    [SerializeField] private Material lightOffMaterial;

    private int currentRequiredButtonIndex;

    private void OnEnable()
    {
        for(int i = 0; i < buttons.Length; ++i)
        {
            buttons[i].OnButtonPushed += ButtonPushed;
        }
    }

    private void OnDisable()
    {
        for(int i = 0; i < buttons.Length; ++i)
        {
            buttons[i].OnButtonPushed -= ButtonPushed;
        }
    }

    private void ButtonPushed(PushableButton button)
    {
        if(IsAwaitingAction)
        {
            for(int i = 0; i < buttons.Length; ++i)
            {
                // Only the required button completes the module, and only while an action is
                // awaited; other presses are ignored.
                if(buttons[i] == button && currentRequiredButtonIndex == i)
                {
                    CompleteModule();
                }
            }
        }
    }

    protected override void ActivateModule()
    {
        // Unlike the dial and slider modules, the same button can be chosen twice in a row.
        currentRequiredButtonIndex = Random.Range(0, buttons.Length);
        buttonMeshes[currentRequiredButtonIndex].material = lightOnMaterial;
    }

    protected override void DeactivateModule()
    {
        for(int i = 0; i < buttonMeshes.Length; ++i)
        {
            buttonMeshes[i].material = lightOffMaterial;
        }
    }
}
