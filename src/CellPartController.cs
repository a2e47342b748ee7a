using LanlaLin;
using UnityEngine;

// Marks an item as a cell part of the microorganism feeding game: the swarm only eats cell parts, and
// the game asks for them by CellWorldItemData, showing CellPartPrompt.
public class CellPartController : MonoBehaviour
{
    [SerializeField]
    private GameObject cellPartPrompt;
    [SerializeField]
    private WorldItemData cellWorldItemData;

    public GameObject CellPartPrompt { get { return cellPartPrompt; } }

    public WorldItemData CellWorldItemData { get { return cellWorldItemData; } }
}
