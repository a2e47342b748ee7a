using LanlaLin.SceneManagement;
using UnityEngine;

// Finds where an object belongs among the loaded scenes. Each multi-scene scene has one root
// object holding its SceneController; objects outside such a scene (the persistent ones, or a
// plain scene) have no controller and no scene root.
public static class MultiSceneGameObjectExtensions
{
    public static SceneController GetSceneController(this GameObject gameObject)
    {
        SceneController controller = gameObject.transform.root.GetComponent<SceneController>();
        if (controller == null)
        {
            // An object at the top level of a scene (e.g. let go of by the point it hung on) belongs to that scene's root.
            foreach (SceneController root in Object.FindObjectsOfType<SceneController>())
            {
                if (root.gameObject.scene == gameObject.scene)
                {
                    return root;
                }
            }
        }
        return controller;
    }

    public static SceneController GetSceneController(this Component component)
    {
        return component.gameObject.GetSceneController();
    }

    // The transform of the scene's root object, or null (the top level of its scene).
    public static Transform GetSceneRoot(this GameObject gameObject)
    {
        SceneController controller = gameObject.GetSceneController();
        return controller != null ? controller.transform : null;
    }

    public static Transform GetSceneRoot(this Component component)
    {
        return component.gameObject.GetSceneRoot();
    }

    // Where objects spawned at runtime for this object's scene go, so that they switch off with it.
    // Without a scene controller that is the persistent transient root of GlobalStorage.
    public static Transform GetTransientSceneRoot(this GameObject gameObject)
    {
        SceneController controller = gameObject.GetSceneController();
        return controller != null ? controller.TransientRoot : GlobalStorage.Instance.TransientRoot;
    }

    public static Transform GetTransientSceneRoot(this Component component)
    {
        return component.gameObject.GetTransientSceneRoot();
    }
}
