/*
 * Renders an item-specific label once into a render texture and uses it as the main texture on one
 * or more meshes. Setup fills each text field with the item's full name between a random prefix
 * and postfix, and can colour it. It then renders the camera a single time and assigns the result.
 * The render texture is created once per component, reused by later Setup calls and destroyed with
 * the component.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CombinatorRenderTextureItem : MonoBehaviour
{
    private const string materialPropertyName = "_MainTex";

    [SerializeField]
    Camera renderTextureCamera;
    [SerializeField]
    MeshRenderer meshRenderer;
    [SerializeField]
    MeshRenderer[] additionalMeshRenderers;
    [SerializeField]
    ChangeableText[] changeableText;
    [SerializeField]
    ParticleSystem optionalParticleSystem;

    RenderTexture cachedRenderTexture;

    public void Setup(LanlaLin.WorldItemData itemData)
    {
        // StartCoroutine runs SetupInternal up to its first yield before returning, so the text
        // and render are done before the particle colour is set. Only clearing the camera target
        // waits a frame.
        StartCoroutine(this.SetupInternal(itemData));

        if(optionalParticleSystem != null)
        {
            optionalParticleSystem.startColor = itemData.OverallColor;
        }
    }

    void OnDestroy()
    {
        if(cachedRenderTexture != null)
        {
            Destroy(cachedRenderTexture);
            cachedRenderTexture = null;
        }
    }

    IEnumerator SetupInternal(LanlaLin.WorldItemData itemData)
    {
        if(cachedRenderTexture == null)
        {
            // 2048 by 2048 with no depth buffer.
            cachedRenderTexture = new RenderTexture(2048, 2048, 0);
            cachedRenderTexture.wrapMode = TextureWrapMode.Repeat;
        }

        renderTextureCamera.gameObject.SetActive(true);
        renderTextureCamera.targetTexture = cachedRenderTexture;

        string prefix = string.Empty;
        string postfix = string.Empty;

        for(int i = 0; i < changeableText.Length; i++)
        {
            prefix = string.Empty;
            postfix = string.Empty;

            if(changeableText[i].prefix.Length > 0)
            {
                // Random.Range with int arguments excludes the upper bound, so the index always
                // falls inside the array; an empty array leaves that affix empty.
                prefix = changeableText[i].prefix[Random.Range(0, changeableText[i].prefix.Length)];
            }

            if(changeableText[i].postfix.Length > 0)
            {
                postfix = changeableText[i].postfix[Random.Range(0, changeableText[i].postfix.Length)];
            }

            changeableText[i].textMeshPro.text = prefix + itemData.ItemFullName + postfix;

            if(changeableText[i].colorItemText)
            {
                changeableText[i].textMeshPro.color = itemData.OverallColor;
            }
        }

        // Rendered by hand once; the camera is switched off afterwards, so the texture holds this
        // single frame.
        renderTextureCamera.Render();
        renderTextureCamera.gameObject.SetActive(false);

        meshRenderer.material.SetTexture(materialPropertyName, cachedRenderTexture);

        for(int i = 0; i < additionalMeshRenderers.Length; i++)
        {
            additionalMeshRenderers[i].material.SetTexture(materialPropertyName, cachedRenderTexture);
        }

        yield return null;

        renderTextureCamera.targetTexture = null;
    }
}

[System.Serializable]
public class ChangeableText
{
    public TMPro.TextMeshPro textMeshPro;
    public string[] prefix;
    public string[] postfix;
    /// <summary>
    /// Defaults to true, so the text takes the item's colour unless this is turned off.
    /// </summary>
    public bool colorItemText = true;
}
