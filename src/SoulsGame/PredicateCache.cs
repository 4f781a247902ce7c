using System;

namespace SoulsGame
{
    /// <summary>
    /// Shared predicates of the screens, created once and cached.
    /// </summary>
    public sealed class PredicateCache
    {
        public static readonly PredicateCache Instance = new PredicateCache();
        public static Predicate<Ui_Treasure_chest> ActiveFilter;
        public static Predicate<Save_Card> HeroCardFilter;

        // A chest still on screen has not been opened.
        internal bool IsActive(Ui_Treasure_chest chest)
        {
            return chest.gameObject.activeSelf;
        }

        internal bool IsHeroCard(Save_Card card)
        {
            return !card.rIsSkillCard && card.rObjCfg.rTagMatchHero;
        }

        internal bool IsNonSkillCard(Save_Card card)
        {
            return !card.rIsSkillCard;
        }
    }
}
