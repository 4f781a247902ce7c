/*
 * Batches tk2dTextMesh commits: static calls queue meshes on one lazily found or created hidden
 * manager, which drains the queue in LateUpdate, again at end of frame through a coroutine started
 * in OnEnable, or on demand through FlushQueues.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[AddComponentMenu("")]
public class tk2dUpdateManager : MonoBehaviour {
    static tk2dUpdateManager _instance;

    // Instance of the MonoBehaviour
    static tk2dUpdateManager Instance {
        get {
            if (_instance == null) {
                // Reuses a manager already in the scene; otherwise it creates one on a hidden
                // object that is kept across scene loads.
                _instance = FindObjectOfType(typeof(tk2dUpdateManager)) as tk2dUpdateManager;
                if (_instance == null) {
                    // This is a hideFlags only object and is not intended to be serialized
                    GameObject go = new GameObject("@tk2dUpdateManager");
                    go.hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector;
                    _instance = go.AddComponent<tk2dUpdateManager>();
                    DontDestroyOnLoad(go);
                }
            }
            return _instance;
        }
    }
	
	[SerializeField]
	List<tk2dTextMesh> textMeshes = new List<tk2dTextMesh>(64);
	
    void OnEnable() { StartCoroutine(RunOnEndOfFrame()); }		
    void LateUpdate() { RunCommits(); }
	
	void RunCommits() {
		int count = textMeshes.Count;
		for (int i = 0; i < count; ++i) {
			tk2dTextMesh mesh = textMeshes[i];
			// Destroyed meshes compare equal to null in Unity, so they are skipped.
			if (mesh != null) {
				mesh.DoNotUse__CommitInternal();
			}
		}
		// Clearing after each pass commits every queued entry once per drain, so a mesh queued
		// twice is committed twice.
		textMeshes.Clear();
	}
	
    IEnumerator RunOnEndOfFrame() {
        while (true) {
            yield return new WaitForEndOfFrame();
			RunCommits();
        }
    }
	
    public static void FlushQueues() {
        Instance.RunCommits();
    }

    public static void QueueCommit(tk2dTextMesh textMesh) {
        Instance.QueueCommitInternal(textMesh);
    }

    void QueueCommitInternal(tk2dTextMesh textMesh) {
		textMeshes.Add(textMesh);
	}
}
