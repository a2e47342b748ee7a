/*
 * Writes a "Give Me:" list on the note, one line per needed item. Null and none entries give blank
 * lines, so positions hold: [A, none, B] gives "Give Me:\nA\n\nB".
 */
using LanlaLin;
using UnityEngine;

public class HatchMonsterPostitController : MonoBehaviour
{
    [SerializeField] TMPro.TextMeshPro writtenText;
    [SerializeField] WorldItemData none;

    private const string giveMe = "Give Me:";
    private const string newLine = "\n";

    public void Init(WorldItemData[] worldItemsNeeded)
    {
        string postitText = string.Empty;

        postitText += giveMe;
        for(int i = 0; i < worldItemsNeeded.Length; i++)
        {
            postitText += newLine;
            if (worldItemsNeeded[i] != null && worldItemsNeeded[i] != none)            
                postitText += worldItemsNeeded[i].ItemName;
        }
        Debug.Log(postitText);
        writtenText.text = postitText;
    }
}
