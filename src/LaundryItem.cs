/*
 * Shows one of three sets of objects for a piece of laundry, dirty, wet or clean, and points its
 * WorldItem at the matching data. Start forces the Dirty state, and each ChangeState case shows
 * one set and hides the other two.
 */
using LanlaLin;
using UnityEngine;

public class LaundryItem : MonoBehaviour
{
    [SerializeField]
    private GameObject[] cleanObjects;
    [SerializeField]
    private GameObject[] dirtyObjects;
    [SerializeField]
    private GameObject[] wetObjects;
    [SerializeField]
    private WorldItem worldItem;
    [SerializeField]
    private WorldItemData dirtyData;
    [SerializeField]
    private WorldItemData wetData;
    [SerializeField]
    private WorldItemData cleanData;

    public LaundryState state { get; private set; }

    private void Start()
    {
        ChangeState(LaundryState.Dirty, true);
    }

    public void ChangeState(LaundryState newState, bool force = false)
    {
        LaundryState oldState = state;
        state = newState;
        switch (state)
        {
            case LaundryState.Clean:
                // Cleaning takes effect only straight from Wet; for example, Dirty to Clean
                // without force changes no visuals or data. force skips that check.
                if(oldState == LaundryState.Wet || force)
                {
                    ToggleObjects(cleanObjects, true);
                    ToggleObjects(dirtyObjects, false);
                    ToggleObjects(wetObjects, false);
                    worldItem.ManualSetData(cleanData);
                }
                break;
            case LaundryState.Wet:
                ToggleObjects(cleanObjects, false);
                ToggleObjects(dirtyObjects, false);
                ToggleObjects(wetObjects, true);
                // Wetting works from any state, with no check of the previous one.
                worldItem.ManualSetData(wetData);
                break;
            case LaundryState.Dirty:
                ToggleObjects(cleanObjects, false);
                ToggleObjects(dirtyObjects, true);
                ToggleObjects(wetObjects, false);
                worldItem.ManualSetData(dirtyData);
                break;
        }
    }

    private void ToggleObjects(GameObject[] objects, bool state)
    {
        // Every entry must be non-null; an empty array changes nothing.
        for(int i = 0; i < objects.Length; i++)
        {
            objects[i].SetActive(state);
        }
    }
}
