/*
 * A scene singleton that pre-creates copies of configured prefabs and hands them out by prefab
 * name. Awake registers each prefab in a name-keyed dictionary and calls CreatePool on it, so
 * Acquire returns null for every name until Awake has run. Release maps a copy back to its prefab
 * through its name, restores the prefab's parent and transform, then calls Recycle.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Elbevan.Zion {
	public class ZionObjectPool : ZionSingleton<ZionObjectPool> {

		// within a single scene, ObjectPool has to be hooked by an object
		System.Collections.Generic.Dictionary<string, GameObject> objectDict = new System.Collections.Generic.Dictionary<string, GameObject>();
		public List<PooledObject> pooledObjects = new List<PooledObject>();

		protected ZionObjectPool() {}

		[System.Serializable]
		public struct PooledObject {
			public GameObject obj;
			public int objCount;
		}

		void Awake() {
			Logger.DebugLog("Instantiate object pool");

			// HACK Since high quality lobby has a background model, re-position the hierarchy instance for ObjectPool
			transform.localPosition = new Vector3(0, ZionSingleton<ZionLobbyManager>.Instance.videoSphere.scale * 2, 0);

			// Dictionary.Add throws on a repeated name, so two prefabs with the same name stop
			// registration at the second.
			for (int i=0; i<pooledObjects.Count; ++i) {
				GameObject go = pooledObjects[i].obj;
				Logger.DebugLog("Add " + go.name);
				objectDict.Add (go.name, go);
				go.CreatePool(pooledObjects[i].objCount);
				go.SetActive(false);
			}
		}

		public GameObject Acquire(string name) {
			if (objectDict.ContainsKey (name)) {
				GameObject go = objectDict [name].Spawn ();
				go.SetActive (true);
				return go;
			}
			return null;
		}

		public void Release(GameObject go) {
			if (go == null) {
				Logger.DebugLog("Oops - trying to release null object from object pool");
				return;
			}
			go.transform.SetParent (this.transform);
			go.transform.localPosition = Vector3.zero;
			// Removing every "(Clone)" turns "Coin(Clone)" back into the key "Coin"; a renamed
			// copy finds no key and stays under the pool at its origin.
			string key = go.name.Replace ("(Clone)", string.Empty);
			if (objectDict.ContainsKey (key)) {
				// HACK Set new parent and transform based on original
				GameObject original = objectDict [key];
				go.transform.SetParent (original.transform.parent);
				go.transform.localPosition = Vector3.zero;
				go.transform.localRotation = original.transform.localRotation;
				go.transform.localScale = original.transform.localScale;
			}
			go.Recycle ();
		}

		public void DestroyObject(GameObject go) {
			go.transform.SetParent (this.transform);
			go.transform.localPosition = Vector3.zero;

			Destroy(go);
		}
	}
}
