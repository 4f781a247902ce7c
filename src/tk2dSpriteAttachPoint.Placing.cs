/*
 * Keeps child transforms placed on the attach points of a sprite's current definition. OnEnable
 * hooks UpdateObjects to SpriteChanged; each call matches attach points to transforms by cached
 * name, creates missing ones, places them, and can toggle active state from per-index flags.
 */
using UnityEngine;

// Attaches set of GameObjects to a sprite, based on its attach points
public partial class tk2dSpriteAttachPoint : MonoBehaviour
{
    // Checks for a change in tk2dSpriteDefinition and updates the object list
    void UpdateObjects(tk2dBaseSprite baseSprite)
	{
		tk2dSpriteDefinition def = baseSprite.CurrentSprite;
		// In the worst case every attach point creates a new transform, so the flags need room for
		// both counts.
		int maxLength = def.attachPoints.Length + AttachTransforms.Count;
		if (maxLength > activeFlags.Length)
		{
			activeFlags = new bool[maxLength];
		}

		foreach (var attachPoint in def.attachPoints)
		{
			bool found = false;
			int i = 0;
			for (int objIndex = 0; objIndex < AttachTransforms.Count; ++objIndex)
			{
				var obj = AttachTransforms[objIndex];
				if (obj != null && FixCloneName(obj) == attachPoint.name)
				{
					activeFlags[i] = true;
					PlaceAttachPoint(attachPoint, obj);
					found = true;
				}
				i++;
			}
			if (!found)
			{
				var go = new GameObject(attachPoint.name);
				go.transform.parent = transform;
				PlaceAttachPoint(attachPoint, go.transform);
				// The flag is set at Count before Add, which is the new transform's index.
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
                // Flags are cleared so the next update starts from none active.
                activeFlags[i] = false;
            }
		}
	}

	// Fix names when cloning, 
	string FixCloneName(Transform t)
	{
		string name = "unknown";
		// The first name seen for a transform is cached and returned later, even after renaming.
		if (nameCache.TryGetValue(t, out name))
		{
			return name;
		}
		nameCache[t] = t.name;
		return t.name;
	}

	void OnEnable() {
		if(attachedSprite != null)
		    attachedSprite.SpriteChanged += UpdateObjects;
    }

	private void PlaceAttachPoint(tk2dSpriteDefinition.AttachPoint point, Transform target)
	{
		target.localPosition = Vector3.Scale(point.position, this.attachedSprite.scale);
		target.localScale = this.attachedSprite.scale;
		// Flipping one axis negates the angle: scale (-1, 1) gives -1, so 30 degrees becomes -30.
		float mirrorSign = Mathf.Sign(this.attachedSprite.scale.x) * Mathf.Sign(this.attachedSprite.scale.y);
		target.localEulerAngles = new Vector3(9f, 622f, point.angle * mirrorSign);
	}
}
