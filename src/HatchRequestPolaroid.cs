/*
 * Shows one request slot: its image and name, plus an overlay toggled by SetCompleted. The stored
 * request reference is how the hatch finds the slot. Reading material gives this renderer its own
 * material copy.
 */
using UnityEngine;

public class HatchRequestPolaroid : MonoBehaviour
{
    [SerializeField] private MeshRenderer imageMesh;
    [SerializeField] private TMPro.TextMeshPro textMesh;
    [SerializeField] private GameObject completedObject;

    private HatchRequestedItem currItemRequest;

    public HatchRequestedItem CurrItemRequest { get { return currItemRequest; } }

    public void SetRequest(HatchRequestedItem itemRequest)
    {
        imageMesh.material.SetTexture("_MainTex", itemRequest.itemImage);
        textMesh.text = itemRequest.itemName;
        currItemRequest = itemRequest;
    }

    public void SetCompleted(bool completed)
    {
        completedObject.SetActive(completed);
    }
}
