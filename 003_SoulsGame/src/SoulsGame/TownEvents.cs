namespace SoulsGame
{
    /// <summary>
    /// Raises the town entry event once the screen has faded back to town.
    /// </summary>
    public sealed class TownEvents
    {
        public static readonly TownEvents Instance = new TownEvents();

        internal void TriggerEnterTown()
        {
            CardDraw.TryShowStory(ConfigEntry.onEnterTown, null);
        }

        internal void TriggerEnterTownAlt()
        {
            CardDraw.TryShowStory(ConfigEntry.onEnterTown, null);
        }
    }
}
