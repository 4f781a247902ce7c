/*
 * Runs a step-by-step guide screen for one guide id. init keeps the configured steps whose
 * _guideId matches the id it is given, then shows the first one. Each step places _hintRect from a
 * key and types its localized message. Update places the hint again every frame, so it follows
 * targets that move. Each screen click moves to the next step, and after the last step the guide
 * is recorded and the screen destroyed.
 */
using DG.Tweening;
using Sirenix.OdinInspector;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame
{
    public partial class Ui_Guide : Ui_Generic
    {
        [SerializeField]
        private RectTransform _hintRect;
        [SerializeField]
        private UnityEngine.UI.Text _msg;
        [Header("----------")]
        [SerializeField]
        private Ui_GuideMsg[] _guideCfgs;
        /// <summary>
        /// currentIndex starts at 0 and indexes guideMsgs; ui_clickScreen is the only place that
        /// raises it.
        /// </summary>
        private string currentGuideId;
        private List<Ui_GuideMsg> guideMsgs;
        private int currentIndex;
        /// <summary>
        /// Static, so it is shared by every Ui_Guide instance and keeps its entries after a guide
        /// screen is destroyed.
        /// </summary>
        private static Dictionary<string, Transform> hintTargets = new Dictionary<string, Transform>();

        public override void init( object _data ) 
        {
            currentGuideId = _data as string;

            // _guideCfgs holds the steps of all guides, and this keeps only those whose _guideId
            // equals the id passed to init.
            guideMsgs = _guideCfgs.SelectWhere<Ui_GuideMsg>( x => x._guideId == currentGuideId );
            //取出对应的数据进行显示
            ShowPaperGuide();
        }

        #region 箭头移动与文本显示

        #endregion

        

        #region 操作时的提示

        /// <summary>
        /// Positions _hintRect for a step key. Four names are handled specially, and only "player",
        /// "ally" and "enemy" also move the camera's look-at point. Any other key is looked up in
        /// the static registry and, if that gives no target, is read as coordinates.
        /// </summary>
        void ShowTargetForKey( string key )
        {
            switch( key )
            {
                case "dungeonNode":
                    Ui_Dungeon dungeon = getUi( "ui_dungeon" ) as Ui_Dungeon;
                    _hintRect.position = dungeon.getGuideNodePos();
                    return;
                case "player":
                    _hintRect.position = GameFlow.Context.transform.position;
                    Game_CamMgr.Ins.NowLookAtObj = GameFlow.Context.transform.position;
                    return;
                // The ally is the first object in AllObjects that is not the player context and
                // has HintReady set; if there is none, the hint and camera stay where they were.
                case "ally":
                    Game_XObj ally = null;
                    foreach( Game_XObj item in Game_XObj.AllObjects )
                    {
                        if( item != GameFlow.Context && item.HintReady )
                        {
                            ally = item;
                            break;
                        }
                    }

                    if( ally != null )
                    {
                        _hintRect.position = ally.transform.position;
                        Game_CamMgr.Ins.NowLookAtObj = ally.transform.position;
                    }
                    return;
                case "enemy":
                    Game_XObj enemy = null;
                    foreach( Game_XObj item in Game_XObj.OtherTeamObjs )
                    {
                        if( item.IsHintReady )
                        {
                            // The first shown enemy becomes the candidate without any check. Later
                            // enemies replace it only if they are closer and have a QueuedSkill.
                            if( !enemy )
                            {
                                enemy = item;
                                continue;
                            }

                            if( item.QueuedSkill != null )
                            {
                                Vector2 nearestOffset = enemy.transform.position - GameFlow.Context.transform.position;
                                Vector2 itemOffset = item.transform.position - GameFlow.Context.transform.position;
                                if( itemOffset.sqrMagnitude < nearestOffset.sqrMagnitude )
                                {
                                    enemy = item;
                                }
                            }
                        }
                    }

                    if( enemy != null )
                    {
                        _hintRect.position = enemy.transform.position;
                        Game_CamMgr.Ins.NowLookAtObj = enemy.transform.position;
                    }
                    return;
                
                default:
                    // A key with no entry leaves target null. So does a key whose Transform has been
                    // destroyed, because Unity compares it equal to null. Both cases fall through
                    // to coordinate parsing.
                    hintTargets.TryGetValue( key, out Transform target );
                    if( target != null )
                    {
                        Vector3 hintPos = target.position;
                        hintPos.z = 0;
                        _hintRect.position = hintPos;
                        return;
                    }

                    // Used for keys such as "120,-40": the first two comma-separated fields are
                    // read as x and y, with 0f passed as the fallback for each. The result sets
                    // the anchored position, unlike the cases above, which set the world position.
                    var pos = UnityExtensions.SplitTrimmed( key, ',' );
                    _hintRect.anchoredPosition3D = new Vector3( UnityExtensions.ReadOr<float>( pos, 0, 0f ), UnityExtensions.ReadOr<float>( pos, 1, 0f ) );
                    return;
            }
        }

        #endregion
        

        #region 公共方法

        /// <summary>
        /// A second call with the same key replaces the earlier Transform.
        /// </summary>
        public static void AddTarget( string key, Transform tsf )
        {
            hintTargets[ key ] = tsf;
        }

        /// <summary>
        /// Dictionary.Remove does nothing for a key that is not present.
        /// </summary>
        public static void remove( string key )
        {
            hintTargets.Remove( key );
        }

        #endregion


        /// <summary>
        /// Because this runs every frame, "dungeonNode" calls getUi each frame, and objects that
        /// move keep the hint on them.
        /// </summary>
        void Update()
        {
            // After the last step the screen is closing (removed at the end of the frame).
            if (currentIndex >= guideMsgs.Count) return;
            Ui_GuideMsg cfg = guideMsgs[currentIndex];
            ShowTargetForKey( cfg._hintPos );
        }

        protected override void OnSetupBase()
        {
            _msg.text = "";
        }

        /// <summary>
        /// Example with three steps: clicks one and two show steps 1 and 2, and click three sets
        /// currentIndex to 3, which records the guide and destroys the screen.
        /// </summary>
        public void ui_clickScreen()
        {
            currentIndex++;
            if (currentIndex < guideMsgs.Count)
            {
                ShowPaperGuide();
            }
            else
            {
                // Records step value 1 for this guide id in GameState before the screen is
                // destroyed.
                GameState.SetGuideStep(currentGuideId, 1);
                ui_destroy();
            }
        }

        /// <summary>
        /// Places the hint before setting its size, then types the localized text into _msg.
        /// </summary>
        private void ShowPaperGuide()
        {
            UnityExtensions.PlaySound("paper", -1f, 1f);
            var stepMsg = guideMsgs[currentIndex];
            ShowTargetForKey(stepMsg._hintPos);
            _hintRect.sizeDelta = stepMsg._hintRectSize;
            CardDraw.TypeText(_msg, UnityExtensions.Localize(stepMsg._msg), 0.3f);
        }
    }
}
