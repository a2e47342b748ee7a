/*
 * Builds a flat cardboard cutout of the secondary ingredient. A cutout prefab and an image texture
 * are looked up by the ingredient's asset name, the prefab is instantiated, and a copy of its mesh
 * is laid over it with the image applied. Lookups use dictionaries filled once in Awake while
 * preloading is on, and per-call Resources loads otherwise. A fixed fallback cutout and image
 * stand in when no cutout matches.
 */
using System.Collections.Generic;
using LanlaLin;
using UnityEngine;

public class CombinatorCardboardHandler : CombinatorCombinationHandler {

    [SerializeField]
    private Material cutoutMaterial;

    [SerializeField]
    private GameObject failGameObject;
    /// <summary>
    /// Cutout prefabs keyed by asset name and filled in Awake; a later asset with the same name
    /// overwrites an earlier one.
    /// </summary>
    private Dictionary<string, GameObject> preloadedCutoutObjects;
    private Dictionary<string, Texture> preloadedObjectImages;

    /// <summary>
    /// Chooses between the preloaded dictionaries and per-call Resources.Load; while true, Awake
    /// must fill both dictionaries before any combination runs.
    /// </summary>
    private bool PRELOAD_ALL_ASSETS = true;

    void Awake()
    {
        if (PRELOAD_ALL_ASSETS == true)
        {
            preloadedCutoutObjects = new Dictionary<string, GameObject>();
            GameObject[] cutouts = Resources.LoadAll<GameObject>("CardboardCutouts_Combinator");
            for (int i = 0; i < cutouts.Length; i++)
            {
                preloadedCutoutObjects[cutouts[i].name] = cutouts[i];
            }

            preloadedObjectImages = new Dictionary<string, Texture>();
            Texture[] imgs = Resources.LoadAll<Texture>("ObjectImages");
            for (int i = 0; i < imgs.Length; i++)
            {
                preloadedObjectImages[imgs[i].name] = imgs[i];
            }
        }
    }

    public override GameObject HandleCombination(CombinationIngredientInfo ingredientInfo, CombinatorController combinator) {
        GameObject instantiatedObject = null;
        GameObject objectCutout = null;
        Texture objectImage = null;

        string objectName = ingredientInfo.secondaryWorldItemData.name;
        // For an asset named "Lamp", the cutout looked up is "Lamp_CO" and the image is "Lamp".
        string outcomeCutoutName = objectName + "_CO";

        if (PRELOAD_ALL_ASSETS == true)
        {
            preloadedCutoutObjects.TryGetValue(outcomeCutoutName, out objectCutout);
            preloadedObjectImages.TryGetValue(objectName, out objectImage);
        } else
        {
            objectCutout = Resources.Load("CardboardCutouts_Combinator/" + outcomeCutoutName) as GameObject;
            objectImage = Resources.Load("ObjectImages/" + objectName) as Texture;
        }

        // The fallback replaces the image too, so an image that was found is discarded whenever
        // the cutout is missing.
        if (objectCutout == null)
        {
            objectCutout = Resources.Load("CardboardCutouts_Combinator/MortyN14_CO") as GameObject;
            objectImage = Resources.Load("ObjectImages/MortyN14") as Texture;
        }

        // A cutout without an image yields null rather than an untextured cutout.
        if (objectCutout != null && objectImage != null)
        {
            instantiatedObject = GameObject.Instantiate(objectCutout);

            // Enable optimized outline
            MeshRenderer originalMeshRenderer = instantiatedObject.GetComponentInChildren<MeshRenderer>();
            // The duplicated renderer object is placed exactly on the original and parented to it,
            // so it follows the cutout; this copy carries the image.
            GameObject outlineObject = GameObject.Instantiate(originalMeshRenderer.gameObject);
            outlineObject.transform.position = originalMeshRenderer.transform.position;
            outlineObject.transform.rotation = originalMeshRenderer.transform.rotation;
            outlineObject.transform.parent = originalMeshRenderer.transform;
            // Any outline container copied along with the renderer is removed from the duplicate.
            ModelOutlineContainer container = outlineObject.GetComponentInChildren<ModelOutlineContainer>();
            if (container != null)
            {
                GameObject.Destroy(container.gameObject);
            }

            MeshRenderer outlineMeshRenderer = outlineObject.GetComponent<MeshRenderer>();

            outlineMeshRenderer.material = cutoutMaterial;
            // Set through the duplicate's renderer, so the original cutout keeps its own material.
            outlineMeshRenderer.material.SetFloat("_ZOffsetScale", -0.5f);
            outlineMeshRenderer.material.SetTexture("_MainTex", objectImage);

            // The highlight controller gets only the original mesh filter, so the image overlay is
            // left out of highlighting; the refresh follows the reassignment.
            MeshFilter[] newMeshFilters = new MeshFilter[1];
            newMeshFilters[0] = originalMeshRenderer.gameObject.GetComponent<MeshFilter>();

            HighlightableMeshController meshController = instantiatedObject.GetComponent<HighlightableMeshController>();
            meshController.MeshFilters = newMeshFilters;
            meshController.ForceRefreshMeshes(true);
            return instantiatedObject;
        } else
        {
            return null;
        }
    }
}
