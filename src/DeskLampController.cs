/*
 * Switches the lamp's light object on or off each time its button is pushed, and swaps the tube's
 * material to match.
 */
using UnityEngine;
using LanlaLin;

public class DeskLampController : MonoBehaviour {

    [SerializeField]
    private PushableButton button;
    [SerializeField]
    private GameObject lightObject;
    [SerializeField]
    private Renderer flourecentTube;
    [SerializeField]
    private Material offMaterial;
    [SerializeField]
    private Material onMaterial;

    private void OnEnable()
    {
        button.OnButtonPushed += OnButtonPushed;
    }

    private void OnDisable()
    {
        button.OnButtonPushed -= OnButtonPushed;
    }

    void OnButtonPushed(PushableButton pushableButton)
    {
        lightObject.SetActive(!lightObject.activeSelf);
        // Reads the state after the toggle, so the material always follows the light: on gives
        // onMaterial and off gives offMaterial.
        flourecentTube.material = lightObject.activeSelf ? onMaterial : offMaterial;
    }
}
