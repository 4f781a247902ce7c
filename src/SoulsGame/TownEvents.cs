namespace SoulsGame
{
    /// <summary>
    /// The way back to town: the town shows under the fade, and its entry event runs once the
    /// screen has faded back to town.
    /// </summary>
    public sealed class TownEvents
    {
        public static readonly TownEvents Instance = new TownEvents();

        /// <summary>The town shows with its buttons (the navi of a game continued on a map was in
        /// its generic mode).</summary>
        internal void ShowTown()
        {
            ObjectUtil.SetActive(Ui_Navi.Inst.gameObject, true);
            Ui_Navi.Inst.show(Ui_Navi.NaviMode.Town);
        }

        /// <summary>The town entry: its story shows while its conditions hold (the welcome, once
        /// a game), then the actions registered for the entry run (e.g. the town guide). The game
        /// is saved, with the story's mark and the Hp shares the room's end gave the cards after
        /// the results had saved.</summary>
        internal void TriggerEnterTown()
        {
            bool shown = CardDraw.TryShowStory(ConfigEntry.onEnterTown, DispatchEnterTown);
            GameState.SaveGame();
            if (!shown) DispatchEnterTown();
        }

        internal void TriggerEnterTownAlt()
        {
            TriggerEnterTown();
        }

        void DispatchEnterTown()
        {
            CardDraw.Dispatch(ConfigEntry.onEnterTown, null);
        }
    }
}
