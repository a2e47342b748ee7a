/*
 * On start, moves every listed child transform up to this object's parent, then destroys this
 * object so only the children remain.
 */
using LanlaLin;
using UnityEngine;
using System.Collections.Generic;

public class CombinatorBinCleanup : MonoBehaviour {
	public List<Transform> children = new List<Transform>();

	void Start () {
		Transform newParent = this.gameObject.transform.parent;

		for(int i = 0; i < children.Count; i++){
			children[i].transform.parent = newParent;
		}

		Destroy(this.gameObject);
	}
}
