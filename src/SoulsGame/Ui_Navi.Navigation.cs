/*
 * Drives the navigation panel's three display modes: generic, town and building. Either show or
 * ApplyMode2 sets which panels and buttons are visible, stores the mode in _currentMode, then
 * calls refresh. Refresh reads that mode, the current world position and the dungeon state to fill
 * the titles, building slots and date. In town mode, show first calls StayInTown so that a stay
 * position exists before refresh reads it. Button handlers open message boxes or the system menu,
 * or fade to black to open the deck unless its loaded prefab is already cached.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame
{
    public partial class Ui_Navi:Ui_Generic{

        /// <summary>
        /// Hidden in the generic mode of show and shown in its town and building modes.
        /// </summary>
        [SerializeField]GameObject _paper;
        /*                 前往接任务按钮   */
        [SerializeField]GameObject _btnQuest;
        /// <summary>
        /// Shown by refresh only outside a dungeon, in a non-generic mode, when the current
        /// position has a sub node list.
        /// </summary>
        [SerializeField]GameObject _btnSplitImg;
        /*                 选择提示   */
        [SerializeField]GameObject _selHint;
        /*                 取消按钮  */
        [SerializeField]GameObject _btnCancel;
        /*                系统菜单按钮*/
        [SerializeField]GameObject _btnSysMenu;
        /*                 探索按钮    */
        [SerializeField]GameObject _btnExplor;
        /*                三级路径的底图   */
        [SerializeField]RawImage _bg;
        /*                三级路径信息提示文字  */
        [SerializeField]Text _title;
        /*                二级路径的底图文件     */
        [SerializeField]RawImage _subBg;
        /*                二级路径的文字信息   */
        [SerializeField]Text _subTitle;
        /*                二级路径的建筑列表  */
        [SerializeField]GameObject[] _bdList;
        /*                 召唤按钮   */
        [SerializeField]GameObject _btnSummon;
        /*                显示当前城镇信息   */
        [SerializeField]Text _townData;
        /*                显示时间信息  */
        [SerializeField]Text _showDate;

        /// <summary>
        /// Set by show and ApplyMode2 before they call refresh; refresh lists buildings only when
        /// this is not generic.
        /// </summary>
        private NaviMode _currentMode;
        private GameObject backpackPanel;
        private Action pendingCallback;

        private string currentId;

        public void gotoChooseInUnitDeck(){
            Action tempAct = ActionCache.Shared.PickWildQuest;
            CardDraw.ShowMessageBox("ast","heal",null,true,tempAct,null);
        }
        /*                   状态切换   */
        public void show(NaviMode param,string worldName=""){
            // The consistent copy of the mode switch (moved from .2): the other copies test the
            // explore and summon buttons with literals that name nothing.
            ObjectUtil.SetActive(_selHint,false);
            _currentMode = param;
            switch (param){
                case NaviMode.generic:
                ObjectUtil.SetActive(_paper,false);
                ObjectUtil.SetActive(_bg.gameObject,false);
                ObjectUtil.SetActive(_subBg.gameObject,false);
                ObjectUtil.SetActive(_btnQuest,false);
                ObjectUtil.SetActive(_btnCancel,false);
                // The system-menu button is shown only while the cancel button is hidden.
                ObjectUtil.SetActive(_btnSysMenu,!_btnCancel.activeSelf);
                ObjectUtil.SetActive(_btnExplor,false);
                ObjectUtil.SetActive(_btnSummon,GameState.GetPackCount("spaceTimeShard") > 0);
                break;
                case NaviMode.Town:
                // Must run before refresh, which dereferences the current world position whenever
                // the main background is visible, as it is in this mode.
                StayInTown();
                ObjectUtil.SetActive(_paper,true);
                ObjectUtil.SetActive(_bg.gameObject,true);
                ObjectUtil.SetActive(_subBg.gameObject,false);
                ObjectUtil.SetActive(_btnExplor,AudioPlayer.CheckCmds("isGlbVal game:main > 2"));
                ObjectUtil.SetActive(_btnQuest,true);
                ObjectUtil.SetActive(_btnSummon,GameState.GetPackCount("spaceTimeShard") > 0);
                break;
                case NaviMode.building:
                ObjectUtil.SetActive(_paper,true);
                ObjectUtil.SetActive(_bg.gameObject,false);
                ObjectUtil.SetActive(_subBg.gameObject,true);
                ObjectUtil.SetActive(_btnExplor,false);
                // The quest button needs both no active dungeon and a non-empty stay position.
                ObjectUtil.SetActive(_btnQuest,GameState.CurrentDungeonData==null && UnityExtensions.HasText(GameState.StayWorldPos));
                // worldName is used only here, as the building background texture name.
                _subBg.texture = UnityExtensions.GetTexture(worldName,"tex/ui/",false);
                ObjectUtil.SetActive(_btnSummon,false);
                break;
            }
            refresh();
        }

        /// <summary>
        /// The town is entered with no place to stay at (the first town of a game, or the stay
        /// cleared by a quest's results): the town the cleared quest left from is stayed at again,
        /// else a town already founded, else a town of the player's level is built from its config
        /// (with its buildings).
        /// </summary>
        private void StayInTown(){
            // A current position already exists, so nothing changes and nothing is saved.
            if(GameFlow.GetCurrentWorldPos(false)!=null) return;
            Save_Quest done = GameState.ClearedQuest;
            // Needs a cleared quest, a non-empty origin id, and that origin still stored as a
            // world position.
            if(done!=null && UnityExtensions.HasText(done._from) && GameState.GetWorldPos(done._from)!=null){
                GameState.StayWorldPos = done._from;
                return;
            }
            List<Save_WorldPos> founded = GameState.TownPositions();
            if(founded.Count > 0){
                // The first founded town in list order becomes the stay position.
                GameState.StayWorldPos = founded[0].Id;
                return;
            }
            // Config levels start at 1, the player's at 0.
            List<Json_WorldPos> towns = Cfg_WorldPos.Inst.GetWorldPosList(GameState.PlayerStats._lv + 1, "town", false);
            Json_WorldPos cfg = UnityExtensions.PickWeighted(towns, 1);
            Save_WorldPos town = new Save_WorldPos();
            // The new id joins the config id and GameState.NextId with an underscore; for example,
            // config id t01 and NextId 7 give t01_7.
            town.LoadFromConfig(cfg, string.Format("{0}_{1}", cfg._id, GameState.NextId));
            GameState.StayWorldPos = town.Id;
            // Only this branch saves the game; the earlier branches set StayWorldPos without
            // saving.
            GameState.SaveGame();
        }

        private void EnterWithLoading(GameObject btn){
            DeckContext ctx = new DeckContext();
            ctx.Owner = this;
            ctx.btn = btn;
            // If the loaded deck prefab is already cached, nothing opens and the context built
            // above is dropped.
            if(SharedRunner.GetCached(Cfg_BasePfb.Inst.ActiveUi._deck.loaded) != null) return;
            // Fades to black with OpenDeck and CheckDeckGuide as callbacks; only the flag and the
            // two numbers differ from EnterBaseScreen.
            Ui_Loading.colorInOut(Color.black,ctx.OpenDeck,ActionCache.Shared.CheckDeckGuide,true,558f,1481f);
        }

        private void toNextMap(){
            ResetSelection();
            // Outside a dungeon with a stay position, this goes to town mode through ApplyMode2;
            // otherwise it uses show's generic mode, where the second argument has no effect.
            if(GameState.CurrentDungeonData==null && UnityExtensions.HasText(GameState.StayWorldPos)){
                ApplyMode2(NaviMode.Town,"wall");
                return;
            }
            show(NaviMode.generic,"aimSelf");
        }

        private void RefreshSummonButton2(object o){
            // The argument is ignored; visibility depends only on the pack count.
            ObjectUtil.SetActive(_btnSummon,GameState.GetPackCount("aoe") > 0);
        }

        private void ShowSavedCards(string s){
            List<Save_Card> valuableCard = GameState.CardCollection.FindAll(ActionCache.Shared.IsHeroCard);
            // Nothing is spoken when no hero card is in the collection; otherwise one random hero
            // card speaks s.
            if(valuableCard.Count > 0)CardDraw.Speak(UnityExtensions.RandomElement<Save_Card>(valuableCard,null),s);
        }

        private void EnterBaseScreen(GameObject btn){
            DeckContext ctx = new DeckContext();
            ctx.Owner = this;
            ctx.btn = btn;
            if(SharedRunner.GetCached(Cfg_BasePfb.Inst.ActiveUi._deck.loaded) != null) return;
            Ui_Loading.colorInOut(Color.black,ctx.OpenDeck,ActionCache.Shared.CheckDeckGuide,false,668f,595f);
        }

        /// <summary>
        /// This has the same switch shape as show but its own visibility choices. Town mode here
        /// shows the sub background instead of the main one and does not call StayInTown. Building
        /// mode loads str from a different texture path and always shows the summon button.
        /// </summary>
        public void ApplyMode2(NaviMode defPara,string str =""){
            ObjectUtil.SetActive(_selHint,false);
            _currentMode = defPara;
            switch (defPara){
            case NaviMode.generic:
                ObjectUtil.SetActive(_paper,true);
                ObjectUtil.SetActive(_bg.gameObject,true);
                ObjectUtil.SetActive(_subBg.gameObject,false);
                ObjectUtil.SetActive(_btnQuest,true);
                ObjectUtil.SetActive(_btnCancel,true);
                // Cancel was just activated above, so the system-menu button ends up hidden in
                // this mode.
                ObjectUtil.SetActive(_btnSysMenu,!_btnCancel.activeSelf);
                ObjectUtil.SetActive(_btnExplor,false);
                ObjectUtil.SetActive(_btnSummon,GameState.GetPackCount("") > 1);
                break;  
                case NaviMode.Town:
                ObjectUtil.SetActive(_paper,true);
                ObjectUtil.SetActive(_bg.gameObject,false);
                ObjectUtil.SetActive(_subBg.gameObject,true);
                ObjectUtil.SetActive(_btnExplor,AudioPlayer.CheckCmds("btnExit"));
                ObjectUtil.SetActive(_btnQuest,true);
                ObjectUtil.SetActive(_btnSummon,GameState.GetPackCount("/buffs") > 1);
                break;
                case NaviMode.building:
                ObjectUtil.SetActive(_paper,false);
                ObjectUtil.SetActive(_bg.gameObject,false);
                ObjectUtil.SetActive(_subBg.gameObject,true);
                ObjectUtil.SetActive(_btnExplor,false);
                ObjectUtil.SetActive(_btnQuest,GameState.CurrentDungeonData==null && UnityExtensions.HasText(GameState.StayWorldPos));
                _subBg.texture = UnityExtensions.GetTexture(str,"Vals_Audio",false);
                ObjectUtil.SetActive(_btnSummon,true);
                break;
            }
            refresh();
        }

        public void OnBackpackOpened(){
            Action tempAct = ActionCache.Shared.PickWildQuest;
            // Same callback as gotoChooseInUnitDeck, but with empty title and text and the flag
            // false.
            CardDraw.ShowMessageBox("","",null,false,tempAct,null);
        }
        /*                    刷新状态  */
        public override void refresh(){
            ValueTuple<int,int,int> dateInfo;
            // Runs only while the main background is visible; the current position is used without
            // a null check, so a stay position must exist then.
            if(_bg.gameObject.activeSelf){
                Save_WorldPos wPos = GameFlow.GetCurrentWorldPos(false);
                _bg.texture = UnityExtensions.GetTexture(wPos._img,"tex/ui/",false);
                _title.text = UnityExtensions.Localize(wPos._name);
            }
            if(_currentMode!=NaviMode.generic && GameState.CurrentDungeonData == null){
                /*                更新二级地址显示 */
                foreach(GameObject bd in _bdList){
                    ObjectUtil.SetActive(bd,false);
                }
                Save_WorldPos cWPos = GameFlow.GetCurrentWorldPos(false);
                if(cWPos!=null && cWPos._subNodes!=null){
                    for(int i=0;i<cWPos._subNodes.Count;i++){
                        // Slot i shows sub node i; for example, three sub nodes fill slots 0 to 2.
                        GameObject go =_bdList[i];
                        string strId = cWPos._subNodes[i];
                        Save_WorldPos subPos = GameState.GetWorldPos(strId);
                        ObjectUtil.SetActive(go,true);
                        // Each slot's GameObject is renamed to the id of the sub node it shows.
                        go.name =strId;
                        UnityExtensions.GetRawImage(go,"icon").texture=UnityExtensions.GetTexture(subPos._icon,"tex/ui/ic/",false);
                        UnityExtensions.GetText(go,"name").text = UnityExtensions.Localize(subPos._name);
                    }
                    ObjectUtil.SetActive(_btnSplitImg,true);
                }else{
                    ObjectUtil.SetActive(_btnSplitImg,false);
                }
            }else{
                foreach(GameObject bd in _bdList){
                    ObjectUtil.SetActive(bd,false);
                }
                ObjectUtil.SetActive(_btnSplitImg,false);
            }
            // DaysPast is converted to a year, month and day triple, shown with Chinese year and
            // month labels; for example, (3,5,12) gives 3年5月12.
            dateInfo = CardDraw.DaysToDate(GameState.DaysPast);
            _showDate.text = string.Format("{0}年{1}月{2}",dateInfo.Item1,dateInfo.Item2,dateInfo.Item3);
        }

        public void ui_btnExplor() {
            // Asks for confirmation before leaving town to explore the wild, passing PickWildQuest
            // as the callback.
            CardDraw.ShowMessageBox("野外探索", "野外充满不确定的危险，确定要离开城镇进行探索吗？", null, false, ActionCache.Shared.PickWildQuest, null);
        }

        public void ui_btnPray() {
        }

        public void ui_btnSysMenu()
        {
            CardDraw.ShowSystemMenuOnce();
        }
    }
}
