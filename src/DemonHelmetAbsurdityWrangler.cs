/*
 * At Start, strips the helmet behaviour from any item that is not the demon mask data at a world
 * scale of exactly one. The switcher, DemonHelmetController and AttachableItem components are
 * destroyed where present, and then this component removes itself. A matching item keeps all of
 * them, including this component.
 */
using UnityEngine;
using LanlaLin;

public class DemonHelmetAbsurdityWrangler : MonoBehaviour {

    [SerializeField]
    private WorldItemData demonMaskData;

	// Use this for initialization
	void Start () {
        WorldItem worldItem = GetComponent<WorldItem>();

        // Unity's Vector3 equality is approximate, so tiny float drift still counts as unit scale,
        // while any real parent scaling does not.
        if(worldItem.Data != demonMaskData || transform.lossyScale != Vector3.one)
        {
            AttachGameObjectSwitcher switcher = GetComponent<AttachGameObjectSwitcher>();
            DemonHelmetController demon = GetComponent<DemonHelmetController>();
            AttachableItem attachable = GetComponent<AttachableItem>();

            if(switcher != null)
            {
                Destroy(switcher);
            }
            
            if(demon != null)
            {
                Destroy(demon);
            }

            if (attachable != null)
            {
                Destroy(attachable);
            }

            Destroy(this);
        }
	}
}
