using UnityEngine;

// Attaches set of GameObjects to a sprite, based on its attach points
public partial class tk2dSpriteAttachPoint : MonoBehaviour
{
    // Checks for a change in tk2dSpriteDefinition and updates the object list
    void UpdateObjects(tk2dBaseSprite baseSprite)
	{
		tk2dSpriteDefinition def = baseSprite.CurrentSprite;
		// Room for every existing child plus one new child per attach point, so the index used
		// when adding a child stays in range.
		int maxLength = def.attachPoints.Length + AttachTransforms.Count;
		if (maxLength > activeFlags.Length)
		{
			activeFlags = new bool[maxLength];
		}

		foreach (var attachPoint in def.attachPoints)
		{
			bool found = false;
			int i = 0;
			// No break, so every child with a matching name is placed and kept active.
			for (int objIndex = 0; objIndex < AttachTransforms.Count; ++objIndex)
			{
				var obj = AttachTransforms[objIndex];
				if (obj != null && FixCloneName(obj) == attachPoint.name)
				{
					activeFlags[i] = true;
					SetupTransformMatrix(attachPoint, obj);
					found = true;
				}
				i++;
			}
			if (!found)
			{
				var go = new GameObject(attachPoint.name);
				go.transform.parent = transform;
				SetupTransformMatrix(attachPoint, go.transform);
				activeFlags[AttachTransforms.Count] = true;
				AttachTransforms.Add(go.transform);
			}
		}

		if (DeactivateUnused)
		{
			for (int i = 0; i < AttachTransforms.Count; ++i)
			{
				if (AttachTransforms[i] != null)
				{
					var go = AttachTransforms[i].gameObject;
					
					if (activeFlags[i] && !go.activeSelf)
						go.SetActive(true);
					else if (!activeFlags[i] && go.activeSelf)
						go.SetActive(false);
				}
                activeFlags[i] = false;
            }
		}
	}

	// Fix names when cloning, 
	string FixCloneName(Transform t)
	{
		string name = "unknown";
		if (nameCache.TryGetValue(t, out name))
		{
			return name;
		}
		// The first name seen is kept, so later matching still uses it after the object is
		// renamed.
		nameCache[t] = t.name;
		return t.name;
	}
}
