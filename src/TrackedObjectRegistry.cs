/// <summary>
/// Keeps a set of tracked objects alongside public state fields: several Save_Card lists, a
/// string-to-int count map and flags. Callers add and remove objects. PruneAndCount and
/// TrackedCount both read the count, but first drop every Game_XObj whose state skills have all
/// ended or whose boolean field is false.
/// </summary>
public class TrackedObjectRegistry {
    public bool isEnabled;
    public bool isPaused;
    public ijjijjjjjiiiijjjjjjjjjiijjjiiiiiijiijijiiiijjji linkedObject;
    public long elapsedTicks;
    public bool isDirty;
    public int slotCount;
    public void RemoveTrackedObject(object trackedObject) {
        trackedObjects.Remove(trackedObject);
    }
    public int PruneAndCount() {
        // Pruning happens on every count, so reading TrackedCount also changes the set.
        trackedObjects.RemoveWhere(IsFinishedObject);
        return trackedObjects.Count;
    }
    public void AddTrackedObject(object trackedObject) {
        // The set ignores a duplicate add, so each object is counted once; removing an absent
        // object does nothing.
        trackedObjects.Add(trackedObject);
    }
    public int TrackedCount {
        get {
            trackedObjects.RemoveWhere(IsFinishedObject);
            return trackedObjects.Count;
        }
    }
    public System.Collections.Generic.List<SoulsGame.Save_Card> savedCards = new System.Collections.Generic.List<SoulsGame.Save_Card>();
    public System.Collections.Generic.List<SoulsGame.Save_Card> drawPileCards = new System.Collections.Generic.List<SoulsGame.Save_Card>();
    public System.Collections.Generic.List<SoulsGame.Save_Card> discardCards = new System.Collections.Generic.List<SoulsGame.Save_Card>();
    public System.Collections.Generic.List<SoulsGame.Save_Card> exhaustCards = new System.Collections.Generic.List<SoulsGame.Save_Card>();
    public System.Collections.Generic.List<SoulsGame.Save_Card> pendingCards = new System.Collections.Generic.List<SoulsGame.Save_Card>();
    public System.Collections.Generic.List<SoulsGame.Save_Card> removedCards = new System.Collections.Generic.List<SoulsGame.Save_Card>();
    public System.Collections.Generic.Dictionary<string, int> cardCounts = new System.Collections.Generic.Dictionary<string, int>();
    private System.Collections.Generic.HashSet<object> trackedObjects = new System.Collections.Generic.HashSet<object>();
    public TrackedObjectRegistry() {
    }
    private static bool IsFinishedObject(object trackedObject) {
        SoulsGame.Game_XObj gameObject = trackedObject as SoulsGame.Game_XObj;
        if (gameObject != null) {
            return !gameObject.iijijjjjiiiiijjjjjiiijijijijijjjjjiiiiijjiijjij || gameObject.isAllStateSkillsEnd();
        }
        // Anything that is not a Game_XObj, including null, gets false here and so is never
        // pruned.
        return trackedObject is SoulsGame.Game_XObj;
    }
}
