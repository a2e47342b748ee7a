/*
 * Makes a copy of the secondary ingredient psychedelic by giving every mesh material under it a
 * duplicate that uses the psychedelic shader. Duplicates are cached per original material, so
 * repeated calls share them. A reverse map lets SetPsychedelic(false) put the originals back. The
 * handler owns the duplicates and destroys them when it is destroyed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using LanlaLin;

public class CombinatorPsychedelicHandler : CombinatorCombinationHandler
{
    [SerializeField]
    private Shader psychedelicShader;
    [SerializeField]
    private Texture2D psychedelicDistortionTexture;

    /// <summary>
    /// Maps each original material to its psychedelic copy; unpsychMats holds the reverse mapping.
    /// </summary>
    private Dictionary<Material, Material> psychMats = new Dictionary<Material, Material>();
    private Dictionary<Material, Material> unpsychMats = new Dictionary<Material, Material>();

    void Awake()
    {
        // Sets the distortion texture globally under _PsychDistortTex so shaders can sample it.
        Shader.SetGlobalTexture("_PsychDistortTex", psychedelicDistortionTexture);
    }

    void OnDestroy()
    {
        foreach (var mat in psychMats.Values)
        {
            if (mat != null)
                Destroy(mat);
        }
    }

    public override GameObject HandleCombination(CombinationIngredientInfo ingredientInfo, CombinatorController combinator)
    {
        GameObject psychedItem = GameObject.Instantiate(ingredientInfo.secondaryGameObject);
        SetPsychedelic(psychedItem.transform, true);
        return psychedItem;
    }

    public void SetPsychedelic(Transform trans, bool isPsychedelic)
    {
        Renderer renderer = trans.GetComponent<Renderer>();
        if (renderer != null)
        {
            if (renderer is MeshRenderer || renderer is SkinnedMeshRenderer)
            {
                // sharedMaterials returns a copy of the array, so the edited array must be
                // assigned back for the change to take effect.
                var mats = renderer.sharedMaterials;
                for (var i = 0; i < mats.Length; i++)
                    mats[i] = isPsychedelic ? GetPsychedelicMaterial(mats[i]) : GetUnpsychedelicMaterial(mats[i]);
                renderer.sharedMaterials = mats;
            }
        }
        for (int i = 0; i < trans.childCount; i++)
        {
            SetPsychedelic(trans.GetChild(i), isPsychedelic);
        }
    }

    Material GetPsychedelicMaterial(Material mat)
    {
        Material psychMat = null;
        // Empty material slots stay null rather than getting a copy.
        if (mat != null)
        {
            if (psychMats.TryGetValue(mat, out psychMat))
                return psychMat;
            psychMat = new Material(mat);
            psychMat.shader = psychedelicShader;
            psychMats[mat] = psychMat;
            unpsychMats[psychMat] = mat;
        }
        return psychMat;
    }

    Material GetUnpsychedelicMaterial(Material mat)
    {
        Material unpsychMat = null;
        // The cast to object skips Unity's overloaded null check, so a destroyed material can
        // still be mapped back. Materials this handler didn't create come back unchanged.
        if ((object)mat != null && unpsychMats.TryGetValue(mat, out unpsychMat))
            return unpsychMat;
        return mat;
    }
}

public class DesktopProgramState
{

    public bool IsInfected;
}
