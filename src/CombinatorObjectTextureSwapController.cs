/*
 * Lets a combined object show a picture. SetImage switches the object's mesh to a new material and
 * reveals a separate image renderer carrying the texture. ReplaceWorldItemData swaps the item data
 * on this object's WorldItem.
 */
using LanlaLin;
using UnityEngine;

public class CombinatorObjectTextureSwapController : MonoBehaviour
{
    private const string materialPropertyName = "_MainTex";

    [SerializeField]
    MeshRenderer imageRenderer;
    [SerializeField]
    MeshRenderer objectMesh;
    [SerializeField]
    Material newMaterial;
    [SerializeField]
    WorldItemData optionalReplacementData;

    public void SetImage(Texture newTexture)
    {
        // A null texture leaves the object unchanged.
        if(newTexture != null)
        {
            objectMesh.material = newMaterial;
            imageRenderer.material.SetTexture(materialPropertyName, newTexture);
            imageRenderer.enabled = true;
            imageRenderer.gameObject.SetActive(true);
        }
    }

    public void ReplaceWorldItemData()
    {
        // Does nothing unless replacement data is assigned and a WorldItem is on this GameObject.
        if(optionalReplacementData != null)
        {
            WorldItem wi = GetComponent<WorldItem>();
            if(wi != null)
            {
                wi.ManualSetData(optionalReplacementData);
            }
        }
    }
}
