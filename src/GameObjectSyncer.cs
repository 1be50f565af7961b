/*
 * Mirrors chosen transforms of a base hierarchy onto the matching transforms of a duplicate
 * hierarchy. AddSyncObject pairs an object with the transform at the same relative path under the
 * duplicate root. Each Sync call then copies active state and local position, rotation and scale
 * from every original to its copy.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameObjectSyncer {
    private struct SyncPair {
        public Transform original;
        public Transform duplicated;
    }

    private List<SyncPair> syncPairs;
    private GameObject baseGameObject;
    private GameObject subGameObject;

    public GameObjectSyncer(GameObject baseGameObject, GameObject subGameObject) {
        this.syncPairs = new List<SyncPair>();
        this.baseGameObject = baseGameObject;
        this.subGameObject = subGameObject;
    }

    public GameObject GetSubGameObject() {
        return subGameObject;
    }

    /// <summary>
    /// The path is relative to baseGameObject and must exist under subGameObject. Otherwise Find
    /// returns null for the duplicate and Sync fails on that pair.
    /// </summary>
    public void AddSyncObject(GameObject obj) {
        string path = GameUtility.GetGameObjectPath(obj, baseGameObject);
        SyncPair syncPair;
        syncPair.original = obj.transform;
        syncPair.duplicated = subGameObject.transform.Find(path);
        syncPairs.Add(syncPair);
    }

    public void Sync() {
        int count = syncPairs.Count;
        for (int i = 0; i < count; i++) {
            Transform original = syncPairs[i].original;
            Transform duplicated = syncPairs[i].duplicated;

            // activeSelf is copied, so the copy follows the original's own flag rather than its
            // parents' active state.
            duplicated.gameObject.SetActive(original.gameObject.activeSelf);

            duplicated.localPosition = original.localPosition;
            duplicated.localRotation = original.localRotation;
            duplicated.localScale = original.localScale;
        }
    }
}
