using UnityEngine;

// Source data of a sprite collection as the collection asset keeps it (tk2dSpriteCollection's
// field types).

/// <summary>One source texture of the collection.</summary>
[System.Serializable]
public class tk2dSpriteCollectionDefinition
{
	public string name = "";
	public Texture2D texture = null;
}

/// <summary>A sprite sheet cut into equal tiles.</summary>
[System.Serializable]
public class tk2dSpriteSheetSource
{
	public Texture2D texture;
	public int tilesX;
	public int tilesY;
}

/// <summary>A font built into the collection's atlas.</summary>
[System.Serializable]
public class tk2dSpriteCollectionFont
{
	public Object bmFont;
	public Texture2D texture;
}

/// <summary>Defaults given to new textures of the collection.</summary>
[System.Serializable]
public class tk2dSpriteCollectionDefault
{
	public tk2dBaseSprite.Anchor anchor = tk2dBaseSprite.Anchor.MiddleCenter;
	public bool additive = false;
	public Vector3 scale = new Vector3(1, 1, 1);
}

/// <summary>Another collection whose sprites this one takes in.</summary>
[System.Serializable]
public class tk2dLinkedSpriteCollection
{
	public string name = "";
	public tk2dSpriteCollection spriteCollection = null;
}
