using UnityEngine;

/// <summary>
/// Runs in edit mode too, so while previewing in the editor only one child of objContainer stays
/// active.
/// </summary>
[ExecuteInEditMode]
public class AssetBuilder2D : MonoBehaviour 
{
    public GameObject objContainer;
    public GameObject notForUseObjContainer;

    private GameObject currentlyActiveObject; //Goal here is to be able to set only one new valid object active to avoid non-used children being active junk stacking in the background

	// Use this for initialization
	void Awake () 
    {
        // Physics.gravity is global and affects every rigidbody in the scene, in edit mode as
        // well.
        Physics.gravity = Vector3.zero;
	}
	
	// Update is called once per frame
	void Update () 
    {
        // notForUseObjContainer is only checked for null here and is never otherwise read.
        if(objContainer != null && notForUseObjContainer != null )
        {
            bool newObjectFound = false;
            // This is also true after the recorded object has been destroyed.
            if(currentlyActiveObject == null) //If our current active object is null make sure it was not accidentially disabled
            {
                // The first active child in child order is kept, and any others found active are
                // turned off.
                foreach(Transform child in objContainer.transform) //Cycle through all possible objects to see if any are set to active
                {
                    if(child.gameObject.activeInHierarchy)
                    {
                        if(newObjectFound == false)
                        {
                            currentlyActiveObject = child.gameObject;
                            newObjectFound = true;
                        }
                        else
                        {
                            child.gameObject.SetActive(false); //There should only be one active object at any given time
                        }
                    }
                }
                
                // An empty container leaves nothing recorded, so the search runs again next frame.
                if(currentlyActiveObject == null && objContainer.transform.childCount > 0) //If nothing was found enable the first child in the list, need to check childCount to avoid weirndess if there isn't anything
                {
                    //If we weren't able to find a valid object to be our active object, set the first one in the list to active and set it as our active object
                    currentlyActiveObject = objContainer.transform.GetChild(0).gameObject;
                    currentlyActiveObject.gameObject.SetActive(true);
                }
            }
            else
            {
                // Turning on a different child makes it the active one, and every other child,
                // including the old one, is then turned off. If the current child is only
                // deactivated, it stays recorded and no child is re-enabled.
                foreach(Transform child in objContainer.transform) //Cycle through all possible objects to see if any are set to active
                {
                    if(child.gameObject.activeInHierarchy && child.gameObject != currentlyActiveObject)
                    {
                        currentlyActiveObject = child.gameObject;
                        newObjectFound = true;
                        break;
                    }
                }

                if(newObjectFound)
                {
                    foreach(Transform child in objContainer.transform) //Close down any erroroneous children that are still enabled
                    {
                        if(child.gameObject.activeInHierarchy && child.gameObject != currentlyActiveObject)
                        {
                            child.gameObject.SetActive(false);
                        }
                    }
                }
            }
        }
	}
}
