/*
 * Turns the secondary ingredient of a combination into a TroyBoy wearing a picture of that item.
 * Awake builds a camera and render texture once. Each capture moves the item to a fixed pivot,
 * photographs it from four sides into one strip texture, and puts it back. Strips are cached per
 * item, and any earlier strip for the same item is destroyed and replaced. OnDestroy releases the
 * camera, the render texture and every cached strip.
 */
using System.Collections.Generic;
using LanlaLin;
using UnityEngine;

public class CombinatorBlueprintHandler : CombinatorCombinationHandler
{
    [SerializeField]
    private TroyBoyController troyBoyPrefab;
    [SerializeField]
    private GameObject captureCamPrefab;
    [SerializeField]
    private Shader captureShader;
    private Camera captureCam;
    private RenderTexture captureTex;
    [SerializeField]
    private int itemTextureWidth = 48;
    [SerializeField]
    private int itemTextureHeight = 48;
    [SerializeField]
    private Vector3 capturePivot = new Vector3(0.0f, 200.0f, 0.0f);
    private Dictionary<PickupableItem, Texture2D> itemTextures = new Dictionary<PickupableItem, Texture2D>();

    void Awake()
    {
        // Setup capture texture
        captureTex = new RenderTexture(itemTextureWidth, itemTextureHeight, 24);
        captureTex.antiAliasing = 1;

        // Setup capture cam
        captureCam = (Instantiate(captureCamPrefab) as GameObject).GetComponent<Camera>();
        captureCam.name = "_TroyBoyCaptureCam";
        captureCam.transform.position = capturePivot;
        captureCam.targetTexture = captureTex;

        // Setup shader replacement
        captureCam.SetReplacementShader(captureShader, "RenderType");
    }

    void OnDestroy()
    {
        if (captureTex != null)
        {
            Destroy(captureTex);
        }

        if (captureCam != null)
        {
            Destroy(captureCam.gameObject);
        }

        foreach (Texture2D texture in itemTextures.Values)
        {
            if (texture != null)
            {
                Destroy(texture);
            }
        }
    }

    public override GameObject HandleCombination(CombinationIngredientInfo ingredientInfo, CombinatorController combinator)
    {
        // A secondary object without a PickupableItem yields a TroyBoy with no texture.
        return CreateTroyBoyFromItem(ingredientInfo.secondaryGameObject.GetComponent<PickupableItem>()).gameObject;
    }

    public TroyBoyController CreateTroyBoyFromItem(PickupableItem item)
    {
        Texture2D tempTex = null;
        if (item != null)
        {
            if (itemTextures.TryGetValue(item, out tempTex))
            {
                Destroy(tempTex);
            }
            tempTex = CaptureItemTexture(item);
            itemTextures[item] = tempTex;
        }
        TroyBoyController troyBoy = Instantiate(troyBoyPrefab) as TroyBoyController;
        troyBoy.name = troyBoyPrefab.name;
        troyBoy.transform.SetParent(this.GetTransientSceneRoot());
        troyBoy.SetItemTexture(tempTex);

        return troyBoy;
    }

    private Texture2D CaptureItemTexture(PickupableItem item)
    {
        // Four views sit side by side, so the default 48×48 gives a 192×48 texture.
        Texture2D itemTexture = new Texture2D(itemTextureWidth * 4, itemTextureHeight);
        itemTexture.filterMode = FilterMode.Point;
        itemTexture.wrapMode = TextureWrapMode.Clamp;

        RenderTexture currentRT = RenderTexture.active;
        RenderTexture.active = captureTex;

        Rect rectReadPicture = new Rect(0, 0, itemTextureWidth, itemTextureHeight);

        Vector3 originalPosition = item.transform.position;
        Quaternion originalRotation = item.transform.rotation;

        item.transform.position = capturePivot;
        item.transform.rotation = Quaternion.identity;

        TroyBoyCaptureParams captureParams = item.GetComponent<TroyBoyCaptureParams>();
        float largestDimension = 0.0f;
        // Capture params give an explicit size, center and angle; otherwise the view is fitted to
        // the renderer bounds and looks along the world axes.
        if (captureParams != null)
        {
            largestDimension = Mathf.Max(captureParams.CaptureSize.x, captureParams.CaptureSize.y, captureParams.CaptureSize.z);
            captureCam.transform.position = item.transform.TransformPoint(captureParams.CaptureCenter);
            captureCam.transform.rotation = item.transform.rotation * Quaternion.Euler(captureParams.CaptureEulers);
        }
        else
        {
            Bounds bounds = CalculateBounds(item.transform);
            largestDimension = Mathf.Max(bounds.size.x, bounds.size.y, bounds.size.z);
            captureCam.transform.position = bounds.center;
            captureCam.transform.rotation = Quaternion.identity;
        }

        // Orthographic size is half the view height, so the view spans 1.5 times the largest
        // dimension: an item 2 units tall gets size 1.5, which is a view 3 units high.
        captureCam.orthographicSize = (largestDimension * 1.5f) / 2.0f;
        captureCam.aspect = (float)itemTextureWidth / (float)itemTextureHeight;

        // The camera turns 90° about its own Y before each render, so the four views are a
        // quarter, half, three quarters and a full turn from the start. ReadPixels copies from the
        // active render texture into slot i.
        for (int i = 0; i < 4; ++i)
        {
            captureCam.transform.Rotate(0, 90, 0);
            captureCam.Render();
            itemTexture.ReadPixels(rectReadPicture, itemTextureWidth * i, 0);
        }
        itemTexture.Apply();

        // Restoring the active render texture and the item's pose leaves the scene as it was
        // before the capture.
        RenderTexture.active = currentRT;

        item.transform.position = originalPosition;
        item.transform.rotation = originalRotation;

        return itemTexture;
    }

    /// <summary>
    /// Without a usable renderer on the transform, the result starts as a zero-size box at its
    /// position, so that point stays inside the result. Only enabled mesh or skinned mesh renderers
    /// add their bounds, and children with zero-size bounds are skipped.
    /// </summary>
    private Bounds CalculateBounds(Transform trans)
    {
        Bounds retVal = new Bounds(trans.position, Vector3.zero);
        Renderer r = trans.GetComponent<Renderer>();
        if (r != null && r.enabled)
        {
            if (r is MeshRenderer || r is SkinnedMeshRenderer)
            {
                retVal = r.bounds;
            }
        }

        for (int i = 0; i < trans.childCount; ++i)
        {
            if (trans.gameObject.activeSelf)
            {
                Bounds childBounds = CalculateBounds(trans.GetChild(i));
                if (childBounds.size != Vector3.zero)
                {
                    retVal.Encapsulate(childBounds);
                }
            }
        }

        return retVal;
    }
}
