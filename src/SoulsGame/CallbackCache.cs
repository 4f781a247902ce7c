namespace SoulsGame
{
    /// <summary>
    /// Shared callbacks of the item slots, created once and cached.
    /// </summary>
    public sealed class CallbackCache
    {
        public static readonly CallbackCache Instance = new CallbackCache();

        // After an item moves, every open panel redraws so none shows the old place.
        internal void RefreshAllPanels()
        {
            foreach (Ui_Generic ui in new System.Collections.Generic.List<Ui_Generic>(Ui_Generic.UiByName.Values))
            {
                ui.refresh();
            }
        }
    }
}
