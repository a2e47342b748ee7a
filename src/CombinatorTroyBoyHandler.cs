/*
 * Creates a TroyBoy character from a combined item. A dedicated capture camera photographs the
 * item from four angles into a strip texture. The prefab matching the outcome is then instantiated
 * and given the strip. Awake builds the capture render texture and camera that every capture
 * reuses. Captures are cached per item, and OnDestroy frees the render texture, the camera and
 * every cached texture.
 */
using System.Collections.Generic;
using LanlaLin;
using UnityEngine;

public class CombinatorTroyBoyHandler : CombinatorCombinationHandler
{
    [System.Serializable]
    class TroyBoyPrefabToOutomeDataMatch
    {
        [SerializeField]
        public TroyBoyController prefab;
        [SerializeField]
        public CombinatorOutcomeData outcomeData;
    }

    [SerializeField]
    TroyBoyPrefabToOutomeDataMatch[] outcomeDataPrefabs;

    [SerializeField]
    TroyBoyCaptureCameraController captureCamPrefab;
    [SerializeField]
    Shader captureShader;
    TroyBoyCaptureCameraController captureCam;
    RenderTexture captureTex;

    [SerializeField]
    int itemTextureWidth = 48;
    [SerializeField]
    int itemTextureHeight = 48;
    [SerializeField]
    Vector3 capturePivot = new Vector3(0f, 200f, 0f);
    Dictionary<PickupableItem, Texture2D> itemTextures = new Dictionary<PickupableItem, Texture2D>();

    void Awake()
    {
        // Holds one capture view (48 by 48 by default) with a 24-bit depth buffer; the strip
        // texture is four of these wide.
        captureTex = new RenderTexture(itemTextureWidth, itemTextureHeight, 24);
        captureTex.antiAliasing = 1;

        captureCam = Instantiate(captureCamPrefab);
        captureCam.gameObject.name = "_TroyBoyCaptureCam";
        captureCam.transform.position = capturePivot;
        captureCam.CaptureCamera.targetTexture = captureTex;
        // Objects render with the replacement shader, chosen by their RenderType tag.
        captureCam.CaptureCamera.SetReplacementShader(captureShader, "RenderType");

        captureCam.SetReadyState(false);
    }

    void OnDestroy()
    {
        if (captureTex != null)
            Destroy(captureTex);
        if (captureCam != null)
            Destroy(captureCam.gameObject);
        foreach (var tex in itemTextures.Values)
        {
            if (tex != null)
            {
                Destroy(tex);
            }
        }
    }

    public override GameObject HandleCombination(CombinationIngredientInfo ingredientInfo, CombinatorController combinator)
    {
        return CreateTroyBoyFromItem(ingredientInfo.secondaryGameObject.GetComponent<PickupableItem>(), ingredientInfo.combinationOutcomeData).gameObject;
    }

    public TroyBoyController CreateTroyBoyFromItem(PickupableItem item, CombinatorOutcomeData outcomeData)
    {
        Texture2D itemTexture = null;
        if (item != null)
        {
            // Each item keeps at most one texture, because an older capture is destroyed before
            // being replaced. A null item gives the TroyBoy a null texture.
            if (itemTextures.TryGetValue(item, out itemTexture))
            {
                Destroy(itemTexture);
            }
            itemTexture = CaptureItemTexture(item);
            itemTextures[item] = itemTexture;
        }

        TroyBoyController controller = null;

        // The loop doesn't stop at a match, so if several entries share this outcome, the last one
        // is used.
        for (int i = 0; i < outcomeDataPrefabs.Length; i++)
        {
            if(outcomeDataPrefabs[i].outcomeData == outcomeData)
            {
                controller = outcomeDataPrefabs[i].prefab;
            }
        }

        if(controller != null)
        {
            TroyBoyController troyBoy = Instantiate(controller);
            // Copies the prefab's name so the instance has no "(Clone)" suffix.
            troyBoy.name = controller.name;
            troyBoy.transform.SetParent(this.GetTransientSceneRoot());
            troyBoy.SetItemTexture(itemTexture);
            return troyBoy;
        }
        else
        {
            Debug.LogError("CombinatorTroyBoyHandler couldn't find a prefab matching the given outcome data. Talk to Jordan for help");
            return null;
        }

        
    }

    Texture2D CaptureItemTexture(PickupableItem item)
    {
        // Places four views side by side; 48 by 48 views give a 192 by 48 texture, with view i
        // starting at x = 48 * i.
        Texture2D itemTexture = new Texture2D(itemTextureWidth * 4, itemTextureHeight);
        itemTexture.filterMode = FilterMode.Point;
        itemTexture.wrapMode = TextureWrapMode.Clamp;

        // ReadPixels reads from the active render texture, so the capture texture is made active
        // here and the previous one is restored afterwards.
        RenderTexture prevActive = RenderTexture.active;
        RenderTexture.active = captureTex;
        Rect texRect = new Rect(0f, 0f, itemTextureWidth, itemTextureHeight);

        bool destroyItemWhenComplete = false;
        // An item with no valid scene, such as a prefab asset, is instantiated for the capture and
        // destroyed afterwards.
        if(!item.gameObject.scene.IsValid())
        {
            destroyItemWhenComplete = true;
            item = Instantiate(item);
        }

        Vector3 origItemPos = item.transform.position;
        Quaternion origItemRot = item.transform.rotation;
        // The item moves to the capture pivot with identity rotation and returns to its original
        // pose after capturing.
        item.transform.position = capturePivot;
        item.transform.rotation = Quaternion.identity;

        TroyBoyCaptureParams captureParams = item.GetComponent<TroyBoyCaptureParams>();

        float maxBoundsSize = 0;
        Vector3 captureCamRotateAmount = Vector3.up;

        // TroyBoyCaptureParams overrides the framing and the rotation axis; without it, the camera
        // frames the combined renderer bounds and turns around Y.
        if (captureParams != null)
        {
            Vector3 captureSize = captureParams.CaptureSize;
            maxBoundsSize = Mathf.Max(Mathf.Max(captureSize.x, captureSize.y), captureSize.z);
            captureCam.transform.position = item.transform.TransformPoint(captureParams.CaptureCenter);
            captureCam.transform.rotation = item.transform.rotation * Quaternion.Euler(captureParams.CaptureEulers);

            captureCamRotateAmount = captureParams.CaptureCamRotateAmount;
        }
        else
        {
            Bounds bounds1 = CalculateBounds(item.transform);
            maxBoundsSize = Mathf.Max(Mathf.Max(bounds1.size.x, bounds1.size.y), bounds1.size.z);
            captureCam.transform.position = bounds1.center;
            captureCam.transform.rotation = Quaternion.identity;
        }
        // The half-height is the largest dimension times 1.5 over 2; for example, a largest side
        // of 2 gives 1.5, a view 3 units tall.
        captureCam.CaptureCamera.orthographicSize = maxBoundsSize * 1.5f / 2f;
        captureCam.CaptureCamera.aspect = (float)itemTextureWidth / (float)itemTextureHeight;

        captureCam.SetReadyState(true);
        for (int i = 0; i < 4; i++)
        {
            // The camera turns before each render, so with the default Y axis the four views are
            // taken at 90, 180, 270 and 360 degrees.
            captureCam.transform.Rotate(captureCamRotateAmount.x * 90f, captureCamRotateAmount.y * 90f, captureCamRotateAmount.z * 90f);
            captureCam.CaptureCamera.Render();
            itemTexture.ReadPixels(texRect, itemTextureWidth * i, 0);
        }
        captureCam.SetReadyState(false);
        // Apply uploads the pixels read above so the texture can be drawn.
        itemTexture.Apply();

        RenderTexture.active = prevActive;

        item.transform.position = origItemPos;
        item.transform.rotation = origItemRot;

        if(destroyItemWhenComplete)
        {
            GameObject.Destroy(item.gameObject);
        }

        return itemTexture;
    }

    Bounds CalculateBounds(Transform trans)
    {
        // Starts as a zero-size box at the transform's position, which an enabled mesh renderer
        // replaces with its own bounds. Without one, that position stays in the result, so a root
        // at the origin with one child spanning x 1.5 to 2.5 gives x 0 to 2.5.
        Bounds b = new Bounds(trans.position, Vector3.zero);
        Renderer rend = trans.GetComponent<Renderer>();
        if (rend != null && rend.enabled && (rend is MeshRenderer || rend is SkinnedMeshRenderer))
            b = rend.bounds;
        for (int i = 0; i < trans.childCount; i++)
        {
            // Inactive children and children with zero-size bounds are left out.
            if (!trans.GetChild(i).gameObject.activeSelf)
                continue;
            Bounds bc = CalculateBounds(trans.GetChild(i));
            if (bc.size != Vector3.zero)
                b.Encapsulate(bc);
        }
        return b;
    }
}
