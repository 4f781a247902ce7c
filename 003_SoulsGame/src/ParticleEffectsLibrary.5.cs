using UnityEngine;

public partial class ParticleEffectsLibrary : MonoBehaviour
{
    public void PreviousParticleEffect()
    {
        // Checks the lifetime of the effect being left, so cleanup must run before the index
        // moves.
        if (Lifetimes[CurrentIndex] == 0 && SpawnedTransforms.Count > 0)
        {
            for (int i = 0; i < SpawnedTransforms.Count; ++i)
            {
                if (SpawnedTransforms[i] != null)
                {
                    UnityEngine.Object.Destroy(SpawnedTransforms[i].gameObject);
                }
            }
            SpawnedTransforms.Clear();
        }
        if (CurrentIndex > 0)
        {
            CurrentIndex--;
        }
        else
        {
            // Wraps from the first slot to the last.
            CurrentIndex = SlotCount - 1;
        }
        // One-based for the label.
        DisplayIndex = CurrentIndex + 1;
        DisplayText = Prefabs[CurrentIndex].name + " (" + DisplayIndex + " of " + SlotCount + ")";
    }
}
