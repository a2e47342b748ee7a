/*
 * Runs once on Awake to strip a scene down using four inspector-filled lists: it destroys the
 * listed game objects, deactivates others, destroys the listed components and disables the listed
 * scripts, in that order.
 */
using UnityEngine;

namespace LanlaLin
{
    public class RemoveForTrailer : MonoBehaviour
    {
        [SerializeField]
        private GameObject[] gameObjectsToDestroy;

		[SerializeField]
        private GameObject[] gameObjectsToDeactivate;

        [SerializeField]
        private Component[] componentsToDestroy;

        [SerializeField]
        private MonoBehaviour[] scriptsToDisable;

        private void Awake()
		{
            for (int i = 0; i < gameObjectsToDestroy.Length; i++)
			{
                // Unity defers Destroy until the end of the frame, so the later loops can still
                // reach these objects during this Awake.
                Destroy(gameObjectsToDestroy[i]);
            }
			for (int i = 0; i < gameObjectsToDeactivate.Length; i++)
			{
				gameObjectsToDeactivate[i].SetActive(false);
			}
			for (int i = 0; i < componentsToDestroy.Length; i++)
			{
				Destroy(componentsToDestroy[i]);
			}
			for (int i = 0; i < scriptsToDisable.Length; i++)
			{
				scriptsToDisable[i].enabled = false;
			}
		}
	}
}
