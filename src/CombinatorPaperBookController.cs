/*
 * Controls a paper or book item's title text and an optional image, which stays hidden until
 * SetImage supplies a texture.
 */
using TMPro;
using UnityEngine;

public class CombinatorPaperBookController : MonoBehaviour
{
    private const string materialPropertyName = "_MainTex";

    [SerializeField]
    TextMeshPro title;
    [SerializeField]
    MeshRenderer optionalImageRenderer;

    void Awake()
    {
        // Hidden on wake, so a book that never gets an image shows none.
        if(optionalImageRenderer != null)
        {
            optionalImageRenderer.enabled = false;
        }
    }

    public void SetTitle(string newTitle)
    {
        title.text = newTitle;
    }

    public void SetImage(Texture newTexture)
    {
        // A null texture or a missing renderer keeps the image hidden.
        if(newTexture != null && optionalImageRenderer != null)
        {
            optionalImageRenderer.material.SetTexture(materialPropertyName, newTexture);
            optionalImageRenderer.enabled = true;
        }
    }
}
