using System.Collections.Generic;
using UnityEngine;

namespace SoulsGame
{
    /// <summary>
    /// Phase of the battle's turn loop.
    /// </summary>
    public enum BattleState
    {
        none,
        Operate,    // the player plays cards and moves the hero
        Enemy,      // the monsters run their commands
        End,        // the room is won or lost
    }

    /// <summary>
    /// Aim state of the player's unit while it is dragged.
    /// </summary>
    public enum XState
    {
        none,
        aim,
    }

    /// <summary>
    /// What the player's pointer may do on a unit.
    /// </summary>
    public enum InputResult
    {
        none,
        busy,
    }

    /// <summary>
    /// The battle's state and its pool, held by GameFlow.PoolRecycler: turn and round counters,
    /// phase, action points, the hand and the draw and discard piles, the units whose actions are
    /// still running, and the cast objects that registered for the room.
    /// </summary>
    public class GameFlow_Battle
    {
        /// <summary>Action points given at the start of each player turn.</summary>
        public const int TurnPoints = 3;
        /// <summary>Cards drawn at the start of each player turn.</summary>
        public const int TurnDraw = 5;
        /// <summary>The hand holds at most this many cards.</summary>
        public const int HandMax = 10;

        // ---- turns ----
        /// <summary>Player turns begun in this room; skill cooldowns count against it.</summary>
        public int TurnCount;
        /// <summary>Rounds finished (the player's turn and then the monsters').</summary>
        public int Round;
        /// <summary>Actions begun in this room (cards played, unit casts, turns); per-action
        /// caches and trigger records reset when it changes.</summary>
        public int LogicTick;
        /// <summary>Rooms entered since the battle state was made.</summary>
        public int EnterCount;
        public BattleState State;
        public XState state;
        public GameFlow.Enum_PlanAction planAction;
        /// <summary>Set by the end-turn button; the turn loop then runs the monsters' turn.</summary>
        public bool IsPlayerEnd;
        /// <summary>Set when the room is won or lost; no more turns start.</summary>
        public bool gameEnd;
        /// <summary>Input on the battle is refused while set (an exit is being reached, a card
        /// is being resolved, the room has ended).</summary>
        public bool IsLocked;
        /// <summary>Action points left in this turn; cards cost from it.</summary>
        public int ItemCount;
        /// <summary>How often each card tag was played in this room.</summary>
        public Dictionary<string, int> CardUsedCount = new Dictionary<string, int>();

        // ---- cards ----
        public List<Save_Card> Hands = new List<Save_Card>(HandMax);
        /// <summary>The top of the pile is the end of the list: a card added there is drawn next.</summary>
        public List<Save_Card> DrawPile = new List<Save_Card>();
        public List<Save_Card> DiscardPile = new List<Save_Card>();

        // ---- units and objects ----
        readonly HashSet<Game_XObj> _busyUnits = new HashSet<Game_XObj>();
        readonly HashSet<GameObject> _objects = new HashSet<GameObject>();
        readonly List<GameObject> _recycled = new List<GameObject>();
        Game_XObj _draggingObj;

        /// <summary>The value that Register gives a pooled object's state once it is live.</summary>
        public int Active => 1;

        /// <summary>The cards of this battle that are not in the player's deck (cards created
        /// during the battle); they get the battle's messages besides the deck.</summary>
        public List<Save_Card> SaveCards
        {
            get
            {
                var list = new List<Save_Card>();
                var deck = GameState.CardCollection;
                foreach (var pile in new[] { Hands, DrawPile, DiscardPile })
                {
                    foreach (var card in pile)
                    {
                        if (card != null && !deck.Contains(card) && !list.Contains(card)) list.Add(card);
                    }
                }
                return list;
            }
        }

        /// <summary>The unit the player is dragging to aim; aiming while it is set.</summary>
        public Game_XObj DraggingObj
        {
            get => _draggingObj;
            set
            {
                _draggingObj = value;
                state = value == null ? XState.none : XState.aim;
            }
        }

        /// <summary>A pointer click is refused while the player is not in the card phase.</summary>
        public InputResult eInputResult => State == BattleState.Operate ? InputResult.none : InputResult.busy;

        /// <summary>The guide step of the current quest; the battle's guide runs while it is above 0.</summary>
        public int GuideStage => GameState.CurrentQuest == null ? 0 : GameState.GetGuideStep(GameState.CurrentQuest._id);

        /// <summary>Units whose actions (state skills, knock-backs) are still running.</summary>
        public int ActiveCount
        {
            get
            {
                _busyUnits.RemoveWhere(IsSettled);
                return _busyUnits.Count;
            }
        }

        static bool IsSettled(Game_XObj obj) => obj == null || !obj.IsAlive() || obj.IsTurnReady();

        /// <summary>The engine's frame: values cached per frame compare against it.</summary>
        public int frameIndex => Time.frameCount;

        public void Add(Game_XObj obj)
        {
            if (obj != null) _busyUnits.Add(obj);
        }

        public void Remove(Game_XObj obj)
        {
            _busyUnits.Remove(obj);
        }

        // ---- pooled objects ----
        public void Register(GameObject obj)
        {
            if (obj == null) return;
            _recycled.Remove(obj);
            _objects.Add(obj);
        }

        /// <summary>Takes a registered object out of play and keeps it until the battle is
        /// disposed; it stays active, as its caller fades it out next (a cast object's effect).
        /// An object that never registered is destroyed.</summary>
        public void Recycle(GameObject obj)
        {
            if (obj == null) return;
            if (!_objects.Remove(obj))
            {
                ObjectUtil.SafeDestroy(obj);
                return;
            }
            _recycled.Add(obj);
        }

        /// <summary>Registered objects still in play.</summary>
        public int ObjectCount
        {
            get
            {
                _objects.RemoveWhere(o => o == null);
                return _objects.Count;
            }
        }

        public int RecycledCount => _recycled.Count;

        // ---- turn steps used by GameFlow ----
        /// <summary>Starts the battle of a room: the deck's skill cards and the unit cards of
        /// units still standing (all but the player's own card, whose unit is already in the
        /// room) are shuffled into the draw pile, the counters start over.</summary>
        public void Begin(IEnumerable<Save_Card> deck)
        {
            Clear();
            EnterCount++;
            foreach (var card in deck)
            {
                if (card == null || card == GameState.PlayerStats) continue;
                if (card.rIsSkillCard || card._hpRate > 0f) DrawPile.Add(card);
            }
            Shuffle(DrawPile);
        }

        /// <summary>Moves up to count cards from the draw pile to the hand; an empty draw pile
        /// takes the shuffled discard pile. Returns the cards drawn.</summary>
        public List<Save_Card> Draw(int count)
        {
            var drawn = new List<Save_Card>();
            for (int i = 0; i < count && Hands.Count < HandMax; i++)
            {
                if (DrawPile.Count == 0)
                {
                    if (DiscardPile.Count == 0) break;
                    DrawPile.AddRange(DiscardPile);
                    DiscardPile.Clear();
                    Shuffle(DrawPile);
                }
                var card = DrawPile[DrawPile.Count - 1];
                DrawPile.RemoveAt(DrawPile.Count - 1);
                Hands.Add(card);
                drawn.Add(card);
            }
            return drawn;
        }

        /// <summary>Moves up to count cards from the end of the hand to the discard pile.</summary>
        public List<Save_Card> Drop(int count)
        {
            var dropped = new List<Save_Card>();
            for (int i = 0; i < count && Hands.Count > 0; i++)
            {
                var card = Hands[Hands.Count - 1];
                Hands.RemoveAt(Hands.Count - 1);
                DiscardPile.Add(card);
                dropped.Add(card);
            }
            return dropped;
        }

        /// <summary>A played card leaves the hand and is counted by tag; a skill card goes to the
        /// discard pile, a unit card's unit stands in the room, so its card is dealt again only at
        /// the next room's start (Begin).</summary>
        public void Use(Save_Card card)
        {
            Hands.Remove(card);
            if (card.rIsSkillCard) DiscardPile.Add(card);
            string tag = card.rTag;
            if (!string.IsNullOrEmpty(tag))
            {
                CardUsedCount.TryGetValue(tag, out int used);
                CardUsedCount[tag] = used + 1;
            }
            LogicTick++;
        }

        /// <summary>Empties the piles and counters and destroys the pooled objects.</summary>
        public void Clear()
        {
            foreach (var obj in _objects) ObjectUtil.SafeDestroy(obj);
            foreach (var obj in _recycled) ObjectUtil.SafeDestroy(obj);
            _objects.Clear();
            _recycled.Clear();
            _busyUnits.Clear();
            Hands.Clear();
            DrawPile.Clear();
            DiscardPile.Clear();
            CardUsedCount.Clear();
            TurnCount = 0;
            Round = 0;
            LogicTick = 0;
            ItemCount = 0;
            State = BattleState.none;
            state = XState.none;
            planAction = GameFlow.Enum_PlanAction.none;
            _draggingObj = null;
            IsPlayerEnd = false;
            gameEnd = false;
            IsLocked = false;
        }

        static void Shuffle(List<Save_Card> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = Random.Range(0, i + 1);
                (list[i], list[j]) = (list[j], list[i]);
            }
        }
    }
}
