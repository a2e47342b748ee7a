/*
 * Exposes the capture camera and switches all listed light objects on or off together to match the
 * requested ready state.
 */
using UnityEngine;

public class TroyBoyCaptureCameraController : MonoBehaviour {
    [SerializeField] private Camera captureCamera;
    [SerializeField] private GameObject[] lightsGameObjects;

    public Camera CaptureCamera {
        get {
            return captureCamera;
        }
    }

    public void SetReadyState(bool isReadyToRender) {
        for (int i = 0; i < lightsGameObjects.Length; i++) {
            lightsGameObjects[i].SetActive(isReadyToRender);
        }
    }
}
