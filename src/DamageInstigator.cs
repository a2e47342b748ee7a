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

public enum DamageInstigatorType
{
    /// <summary>
    /// Unknown is -1, so a default or unset value of this type is Player (0), not Unknown.
    /// </summary>
    Unknown = -1,
    Player = 0,
    Hazard = 1,
    SpaceBaby = 2,
    Magic = 3
}
