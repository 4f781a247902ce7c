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

    public void NextParticleEffect()
    {
        // A lifetime of 0 for the current slot makes stepping forward destroy every tracked object
        // first. Entries already destroyed compare equal to null under Unity's
        // overloaded ==, so they are skipped.
        if (this.Lifetimes[this.CurrentIndex] == 0f && this.SpawnedTransforms.Count > 0)
        {
            for (int i = 0; i < this.SpawnedTransforms.Count; i++)
            {
                if (this.SpawnedTransforms[i] != null)
                {
                    UnityEngine.Object.Destroy(this.SpawnedTransforms[i].gameObject);
                }
            }
            // Cleared after the loop rather than during it, so removing entries doesn't shift the
            // indices being walked.
            this.SpawnedTransforms.Clear();
        }
        // Wraps forward: with 5 slots, index 4 goes back to 0.
        if (this.CurrentIndex < this.SlotCount - 1)
        {
            this.CurrentIndex++;
        }
        else
        {
            this.CurrentIndex = 0;
        }
        this.DisplayIndex = this.CurrentIndex + 1;
        // DisplayIndex is one-based for display, so CurrentIndex 2 with 5 slots reads "(3 of 5)".
        this.DisplayText = this.Prefabs[this.CurrentIndex].name + " (" + this.DisplayIndex.ToString() + " of " + this.SlotCount.ToString() + ")";
    }

    // The label of the current effect, as Awake and the steppers build it: "Name (2 of 5)".
    public string GetCurrentPENameString()
    {
        return DisplayText;
    }
}
