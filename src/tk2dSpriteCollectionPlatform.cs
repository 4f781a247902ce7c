/// <summary>
/// Pairs a platform name with a sprite collection in a serializable entry, with checks on both
/// fields and copying from another entry.
/// </summary>
[System.Serializable]
public class tk2dSpriteCollectionPlatform
{
	public string name = "";
	public tk2dSpriteCollection spriteCollection;

	public bool Valid
	{
		// A null name throws here rather than returning false.
		get { return name.Length > 0 && spriteCollection != null; }
	}

	public void CopyFrom(tk2dSpriteCollectionPlatform source) { name = source.name; spriteCollection = source.spriteCollection; }
	public void CopyFrom2(tk2dSpriteCollectionPlatform source) { name = source.name; spriteCollection = source.spriteCollection; }
	public void CopyFrom3(tk2dSpriteCollectionPlatform source) { name = source.name; spriteCollection = source.spriteCollection; }
	/// <summary>
	/// Needs at least two characters: "ab" with a collection passes, "a" fails.
	/// </summary>
	public bool HasNameLongerThanZeroAndCollection() { return name.Length > 1 && spriteCollection != null; }
	public bool HasNameLongerThanOneAndCollection() { return name.Length > 1 && spriteCollection != null; }
	/// <summary>
	/// An empty name alone makes this true, whatever the collection.
	/// </summary>
	public bool IsNameEmptyOrHasCollection() { return name.Length <= 0 || spriteCollection != null; }
}
