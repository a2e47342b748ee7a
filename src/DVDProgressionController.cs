/*
 * Carries per-disc data onto spawned disc objects. DVDPrefabIniter holds a stage, a label, two
 * textures and item data set in the inspector, and Init pushes them into the spawned
 * DVDProgressionController through Setup. The controller exposes the stage, label and TV image
 * read-only for the player to read.
 */
using LanlaLin;
using UnityEngine;

public class DVDPrefabIniter : MonoBehaviourPrefabIniter
{
    [SerializeField] private DVDProgressionController prefab;
    
    [SerializeField]
    public ProgressionStageData progressionStage;
    [SerializeField] private string progressionStageName;
    [SerializeField]
    private Texture2D dvdTexture;
    [SerializeField] private Texture2D TVTexture;

    [SerializeField] private WorldItemData worldItemData;

    public override MonoBehaviour GetPrefab()
    {
        return prefab;
    }

    public override void Init(MonoBehaviour spawnedPrefab)
    {
        (spawnedPrefab as DVDProgressionController).Setup(progressionStage, progressionStageName, dvdTexture, TVTexture, worldItemData);
    }
}

public class DVDProgressionController : MonoBehaviour
{
    [SerializeField] private ProgressionStageData progressionStageData;
    [SerializeField] private Renderer dvdRenderer;
    [SerializeField] private string textName;
    Texture2D textureName;
    [SerializeField] private WorldItem myWorldItem;

    public ProgressionStageData ProgressionStageData { get { return progressionStageData; } }
    public string DVDName { get { return textName; } }
    public Texture2D TVTexture { get { return textureName; } }



    /// <summary>
    /// Stores the stage, label and TV image and puts the disc texture on the disc's own renderer
    /// material; the world item's data is replaced only when worldItemData is given.
    /// </summary>
    public void Setup(ProgressionStageData progData, string dvdText, Texture2D texture, Texture2D TVTexture, WorldItemData worldItemData)
    {
        progressionStageData = progData;
        textName = dvdText;
        dvdRenderer.material.mainTexture = texture;
        textureName = TVTexture;
        if (worldItemData != null)
        {
            myWorldItem.ManualSetData(worldItemData);
        }
    }

}
