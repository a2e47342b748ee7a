/*
 * Asset listing type names in order; Contains tests membership and GetIndexOf gives a name's
 * position.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
[CreateAssetMenu(menuName = "Tools/CombinatorTypeRemovalOrder")]
public class CombinatorTypeRemovalOrder : ScriptableObject
{
    [SerializeField] List<string> types;

    HashSet<string> typesHashSet;

    public bool Contains(string typeName)
    {
        if(typesHashSet == null)
        {
            // The set is built on the first call only, so later edits to types are missed by
            // Contains but seen by GetIndexOf, which returns -1 when a name is absent.
            typesHashSet = new HashSet<string>(types);
        }

        return typesHashSet.Contains(typeName);
    }

    public int GetIndexOf(string typeName)
    {
        return types.IndexOf(typeName);
    }
}
