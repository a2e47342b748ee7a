/*
 * Asset holding a list of allowed type names, exposed as an array and checked with Contains.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
[CreateAssetMenu(menuName = "Tools/CombinatorTypeWhiteList")]
public class CombinatorTypeWhiteList : ScriptableObject
{
    [SerializeField]
    private string[] typesWhiteListed;

    public string[] TypesWhiteListed
    {
        get { return typesWhiteListed; }
    }
    
    HashSet<string> typesHashSet;

    private Type GetTypeByName(string name)
    {
        var assemblies = AppDomain.CurrentDomain.GetAssemblies();
        foreach (var assembly in assemblies)
        {
            foreach (var type in assembly.GetTypes())
            {
                if (type.Name == name)
                {
                    return type;
                }
            }
        }
        return null;
    }

    public bool Contains(string typeName)
    {
        if (typesHashSet == null)
        {
            // The set is built on the first call, so later changes to the array aren't picked up.
            // Matching is exact and case-sensitive under the default string comparer.
            typesHashSet = new HashSet<string>(typesWhiteListed);
        }

        return typesHashSet.Contains(typeName);
    }
}
