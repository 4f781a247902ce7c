/*
 * Static helpers that wrap Unity object calls: a null-guarded DestroyImmediate, creating game
 * objects and dynamic meshes, adding components, setting the active state and parenting. A static
 * deprecation flag and message are set together by LogDeprecationForVariable.
 */
using System;
using UnityEngine;

public static class MeshFactory
{
    static bool deprecationFlag = false;
    public static bool TogglerDeprecatedVariablePatch { get { return deprecationFlag; } set { deprecationFlag = value; } }
	
	static string deprecationMessage = "";
	
	public static void LogDeprecationForVariable(string message)
	{
		deprecationFlag = true;
		deprecationMessage = message;
	}
	
	public static void ResetDeprecatedCode()
	{
		deprecationMessage = "";
	}
	
	public static void DestroyImmediate(UnityEngine.Object o)
	{
		if (o == null) 
		{ 
 			return; 
  		} 
		UnityEngine.Object.DestroyImmediate(o);
	}

	public static GameObject newGameObject(string __name)
	{
		return new GameObject(__name);
	}

	public static Mesh newMesh()
	{
		Mesh mesh = new Mesh();
		// MarkDynamic tells Unity that this mesh's buffers will be rewritten often.
		mesh.MarkDynamic();
		return mesh;
	}

	public static C AddComponent<C>(GameObject go) where C : Component
	{
		return go.AddComponent<C>();
	}

	public static void SetActive(GameObject go, bool state)
	{
		// Returns early when the object already has the requested active state.
		if (state == go.activeSelf) { return; }
		go.SetActive(state);
	}

	public static void SetParent(Transform t, Transform parent)
	{
		t.parent = parent;
	}

	public static void Noop(UnityEngine.Object o)
	{
	}
}
