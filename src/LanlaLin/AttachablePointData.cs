using UnityEngine;

namespace LanlaLin
{
    // The kind of an attach point (the hat point, the glasses point...); points are told apart by it,
    // by reference or by ItemName.
    [CreateAssetMenu(menuName = "LanlaLin/AttachablePointData")]
    public class AttachablePointData : WorldItemData
    {
    }
}
