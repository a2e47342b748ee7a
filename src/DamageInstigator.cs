/*
 * Holds a damage instigator type that is set in the Inspector and can be read or changed through
 * InstigatorType.
 */
using UnityEngine;

public class DamageInstigator : MonoBehaviour {

    [SerializeField]
    private DamageInstigatorType instigatorType;

    public DamageInstigatorType InstigatorType
    {
        get
        {
            return instigatorType;
        }
        set
        {
            instigatorType = value;
        }
    }

}
