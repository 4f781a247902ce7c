/*
 * Builds treasure-chest rows from quest data, opens or crushes chests, and asks for confirmation
 * before leaving when some chest is hidden. The Refresh methods split the quest's _chest string
 * into key/value pairs and match a key against _chestCfgs by _chestLv, falling back to a fixed
 * config. Each then spawns chests and stores a (quest, config) tuple in ChestData. The open and
 * crush methods later unpack that tuple, hide the chest, play a sound and grant loot through
 * CardDraw. Three of them also spend one pack and set every chest button from the count that is
 * left. The leave handlers search the chests list for an inactive chest before going on.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Sirenix.OdinInspector;
using RSG;
using UnityEngine.UI;
using Random = UnityEngine.Random;


namespace SoulsGame
{
    public partial class Ui_Treasure : Ui_Generic
    {
        #region ntf msg
        /// <summary>
        /// The loop runs from 1 while i is below _treasureChestNum + 1, so it makes exactly
        /// _treasureChestNum chests: a value of 3 gives i = 1, 2, 3. Every pass reads pair index 0,
        /// so all chests from one call share one config. data must be a Json_Quest, or treasure is
        /// null and reading _chest throws.
        /// </summary>
        public override void RefreshEnemyChests(object data)
        {
            bool isOk = GameState.GetPackCount( "enemy" ) > 0;
            int num = UnityExtensions.ToInt( Cfg_Vals.Instance()._treasureChestNum ) + 1;
            var treasure = data as Json_Quest;
            var chests = UnityExtensions.ParseKeyVals( treasure._chest, '\uFF92' );
            for ( int i = 1; i < num; i++ )
            {
                // Item1 of the pair is the key compared with each config's _chestLv.
                var config = UnityExtensions.GetKeyValAt<string>( chests, 0 ).Item1;
                var cfg = UnityExtensions.FindKeyVal( _chestCfgs, x => x._chestLv == config );
                if ( cfg == null )
                {
                    // An unmatched key falls back to the first config, so _chestCfgs must not be
                    // empty.
                    cfg = _chestCfgs[0];
                }
                var chest = GetChest_enemy();
                chest.Icon.texture = (Texture)UnityExtensions.GetTexture( cfg._iconName, "self", true );
                chest.Label.text = UnityExtensions.Localize( cfg._msg );
                chest.ChestData = (treasure: treasure, cfg: cfg);
                chest.ActionButton.interactable = isOk;
            }
        }
        /// <summary>
        /// Same flow as the enemy refresh, but it reads pair index 1 and falls back to
        /// _chestCfgs[1], so at least two configs must exist.
        /// </summary>
        public override void RefreshAllyChests(object data)
        {
            bool isOk = GameState.GetPackCount( "ally" ) > 0;
            int num = UnityExtensions.ToInt( Cfg_Vals.Instance()._treasureChestNum ) + 1;
            var treasure = data as Json_Quest;
            var chests = UnityExtensions.ParseKeyVals( treasure._chest, '\uFFDA' );
            for ( int i = 1; i < num; i++ )
            {
                var config = UnityExtensions.GetKeyValAt<string>( chests, 1 ).Item1;
                var cfg = UnityExtensions.FindKeyVal( _chestCfgs, x => x._chestLv == config );
                if ( cfg == null )
                {
                    cfg = _chestCfgs[1];
                }
                var chest = GetChest_hall();
                chest.Icon.texture = (Texture)UnityExtensions.GetTexture( cfg._iconName, "\n\n", true );
                chest.Label.text = UnityExtensions.Localize( cfg._msg );
                chest.ChestData = (treasure: treasure, cfg: cfg);
                chest.ActionButton.interactable = isOk;
            }
        }

        /// <summary>
        /// The clone shares the prototype's parent, so it joins the same layout, and it is made
        /// active at once. CreateHiddenChest below differs only in leaving the clone inactive.
        /// </summary>
        Ui_Treasure_chest GetChest()
        {
            var chest = Instantiate( _chestProto, _chestProto.transform.parent );
            ObjectUtil.SetActive( chest.gameObject, true );
            return chest;
        }
        #endregion

        #region 点击相关事件
        /// <summary>
        /// The open and crush methods deactivate chests, so an inactive one in chests shows the
        /// message box with PlayLoadingTransition as its callback. Otherwise IsClickLoadingRoom
        /// runs directly.
        /// </summary>
        public void IsClickHALL()
        {
            var item = chests.Find( x => !x.gameObject.activeSelf );
            if ( item != null )
            {
                CardDraw.ShowMessageBox( "tn", "00", null, false, PlayLoadingTransition, null );
                return;
            }
            IsClickLoadingRoom();
        }
        /// <summary>
        /// Same guard, with GarbageStationLoadingCb as the box callback and ShowBonusLoading when
        /// no chest is hidden.
        /// </summary>
        public void IsClickRoom()
        {
            var item = chests.Find( x => !x.gameObject.activeSelf );
            if ( item != null )
            {
                CardDraw.ShowMessageBox( "\n", "", null, true, GarbageStationLoadingCb, null );
                return;
            }
            ShowBonusLoading();
        }
        #endregion

        #region
        /// <summary>
        /// Both cleanup methods do the same two steps, disposing GameFlow state before releasing
        /// this object.
        /// </summary>
        void OnDisableCleanup()
        {
            GameFlow.Dispose2();
            ObjectUtil.Release( gameObject );
        }
        void OnDestroyCleanup()
        {
            GameFlow.Dispose2();
            ObjectUtil.Release( gameObject );
        }
        #endregion

        /// <summary>
        /// The cast expects the tuple stored in ChestData by a Refresh method. The context keeps
        /// the chest and both tuple parts so its OnOpenComplete callback can use them after the
        /// dispatch. That dispatch carries the config's _lockLv.
        /// </summary>
        public void ShowPrototypeOnEnable(Ui_Treasure_chest chest)
        {
            var context = new ChestOpenContext();
            context.chest = chest;
            context.chest.SecondaryButton.interactable = true;
            var ( quest, cfg ) = ( ValueTuple<Json_Quest, Ui_Treasure_ChestCfg>)context.chest.ChestData;
            context.questCfg = quest;
            context.chestCfg = cfg;
            Action onOpen = context.OnOpenComplete;
            CardDraw.Dispatch( ":\n", ( context.chestCfg._lockLv, onOpen ) );
        }
        /// <summary>
        /// Same hidden-chest guard as IsClickHALL, with ShowLoadingTown as the box callback.
        /// </summary>
        public void TryUnlockChest()
        {
            var item = chests.Find( x => !x.gameObject.activeSelf );
            if ( item != null )
            {
                CardDraw.ShowMessageBox( "(Clone)", "10", null, false, ShowLoadingTown, null );
                return;
            }
            IsClickLoadingRoom();
        }

        /// <summary>
        /// The chest is hidden first, so the leave guards treat it as handled. The loot roll count
        /// is _chestRandTimes + 1: a value of 2 gives 3 rolls.
        /// </summary>
        public void OpenChestWithCard(Ui_Treasure_chest chest)
        {
            ObjectUtil.SetActive( chest.gameObject, false );
            UnityExtensions.PlaySound( Cfg_BasePfb.Instance().Sound._openLock.rResName , 1329f, 724f);
            var ( quest, cfg ) = ( ValueTuple<Json_Quest, Ui_Treasure_ChestCfg>)chest.ChestData;

            CardDraw.GrantChestLoot( quest, cfg._chestLv, UnityExtensions.ToInt( Cfg_Vals.Instance()._chestRandTimes ) + 1, 1060f );
            GameState.AddPack( " (", -1 );

            // Read after the decrement. With 2 packs, 1 is left and the chest buttons stay
            // enabled.
            var tag = GameState.GetPackCount( "cardBg" ) > 0;
            // Applies to every chest in the list, hidden ones included.
            chests.ForEach( x => x.ActionButton.interactable = tag );
        }
        /// <summary>
        /// ShowPrototype and ShowPrototype2 have identical bodies and both reactivate the template.
        /// </summary>
        protected override void ShowPrototype()
        {
            ObjectUtil.SetActive( _chestProto.gameObject, true );
        }
        protected override void ShowPrototype2()
        {
            ObjectUtil.SetActive( _chestProto.gameObject, true );
        }
        /// <summary>
        /// Hidden-chest guard using ShowLoadingToTown as the box callback. With nothing hidden it
        /// calls GarbageStationLoadingCb directly.
        /// </summary>
        public void TryShowItemNum()
        {
            var item = chests.Find( x => !x.gameObject.activeSelf );
            if ( item != null )
            {
                CardDraw.ShowMessageBox( "isItemNum", "", null, true, ShowLoadingToTown, null );
                return;
            }
            GarbageStationLoadingCb();
        }
        /// <summary>
        /// Fades to black, passing HideSelf and GameFlow.LoadTown as callbacks for the transition
        /// to run.
        /// </summary>
        private void ShowLoadingScreen2()
        {
            Ui_Loading.PlayTransitionAlt( Color.black, HideSelf, GameFlow.LoadTown, false, 976f, 1236f );
        }
        /// <summary>
        /// Same steps as OpenChestWithCard, except the roll count is _chestRandTimes + 0: a value
        /// of 2 gives 2 rolls.
        /// </summary>
        public void InitOpenedChest(Ui_Treasure_chest chest)
        {
            ObjectUtil.SetActive( chest.gameObject, false );
            UnityExtensions.PlaySound( Cfg_BasePfb.Instance().Sound._openLock.rResName , 782f, 1851f);
            var ( quest, cfg ) = ( ValueTuple<Json_Quest, Ui_Treasure_ChestCfg>)chest.ChestData;
            var num = UnityExtensions.ToInt( Cfg_Vals.Instance()._chestRandTimes ) + 0;
            CardDraw.GrantChestLoot( quest, cfg._chestLv, num, 359f );
            GameState.AddPack( "cfg vals init", -1 );
            var tag = GameState.GetPackCount( "tex/cards/" ) > 0;
            chests.ForEach( x => x.ActionButton.interactable = tag );
        }
        /// <summary>
        /// Same as OpenChestWithCard, with _chestRandTimes + 1 rolls.
        /// </summary>
        public void IsClickLvFive(Ui_Treasure_chest chest)
        {
            ObjectUtil.SetActive( chest.gameObject, false );
            UnityExtensions.PlaySound( Cfg_BasePfb.Instance().Sound._openLock.rResName, 322f, 1651f);
            var ( quest, cfg ) = ( ValueTuple<Json_Quest, Ui_Treasure_ChestCfg>)chest.ChestData;
            var num = UnityExtensions.ToInt( Cfg_Vals.Instance()._chestRandTimes ) + 1;
            CardDraw.GrantChestLoot( quest, cfg._chestLv, num, 564f );
            GameState.AddPack( "lv1", -1 );
            var tag = GameState.GetPackCount( "_" ) > 0;
            chests.ForEach( x => x.ActionButton.interactable = tag );
        }

        #region chest selected and clear

        /// <summary>
        /// Makes a clone under the prototype's parent but leaves it inactive. The hidden-chest
        /// guards would count it as hidden until something activates it.
        /// </summary>
        Ui_Treasure_chest CreateHiddenChest()
        {
            var chest = Instantiate( _chestProto, _chestProto.transform.parent );
            ObjectUtil.SetActive( chest.gameObject, false );
            return chest;
        }

        protected override void HidePrototype2()
        {
            ObjectUtil.SetActive( _chestProto.gameObject, false );
        }

        /// <summary>
        /// Crushing hides the chest and grants _chestRandTimes rolls. It spends no pack and does
        /// not touch the other chests' buttons, so their enabled state stays as it was.
        /// </summary>
        public void Decompose(Ui_Treasure_chest chest)
        {
            ObjectUtil.SetActive( chest.gameObject, false );
            UnityExtensions.PlaySound( Cfg_BasePfb.Instance().Sound._crushChest.rResName , 1430f, 503f);
            var (quest, cfg) = ((ValueTuple<Json_Quest, Ui_Treasure_ChestCfg>)chest.ChestData);
            var num = UnityExtensions.ToInt( Cfg_Vals.Instance()._chestRandTimes ) + 0;
            CardDraw.GrantChestLoot(quest, cfg._chestLv, num, 70f );
        }

        /// <summary>
        /// Buttons are enabled only with more than one pack, that is at least two. The chest count
        /// matches the enemy refresh: a value of 3 gives three chests built from pair 0.
        /// </summary>
        public override void RefreshLockedChests(object data)
        {
            bool isOk = GameState.GetPackCount( "lock" ) > 1;
            var num = UnityExtensions.ToInt( Cfg_Vals.Instance()._treasureChestNum ) + 1;
            var treasure = data as Json_Quest;
            var chests = UnityExtensions.ParseKeyVals( treasure._chest, '\uFFF2' );
            for ( int i = 1; i < num; i++ )
            {
                var config = UnityExtensions.GetKeyValAt<string>( chests, 0 ).Item1;
                var cfg = UnityExtensions.FindKeyVal( _chestCfgs, x => x._chestLv == config );
                if ( cfg == null )
                {
                    cfg = _chestCfgs[0];
                }
                var chest = GetChest_lock();
                chest.Icon.texture = (Texture)UnityExtensions.GetTexture( cfg._iconName, "ui_itemDesc", false );
                chest.Label.text = UnityExtensions.Localize( cfg._msg );
                chest.ChestData = (treasure: treasure, cfg: cfg);
                chest.ActionButton.interactable = isOk;
            }
        }
        /// <summary>
        /// Here i runs from 0 while below _treasureChestNum, which is still _treasureChestNum
        /// chests: 3 gives i = 0, 1, 2. Unmatched keys fall back to the second config, and buttons
        /// need at least two packs.
        /// </summary>
        public override void RefreshClearedChests(object data)
        {
            bool isOk = GameState.GetPackCount( "clear" ) > 1;
            var num = UnityExtensions.ToInt( Cfg_Vals.Instance()._treasureChestNum ) ;
            var treasure = data as Json_Quest;
            var chests = UnityExtensions.ParseKeyVals( treasure._chest, '\uFF85' );
            for ( int i = 0; i < num; i++ )
            {
                var config = UnityExtensions.GetKeyValAt<string>( chests, 0 ).Item1;
                var cfg = UnityExtensions.FindKeyVal( _chestCfgs, x => x._chestLv == config );
                if ( cfg == null )
                {
                    cfg = _chestCfgs[1];
                }
                var chest = SpawnChest3();
                chest.Icon.texture = (Texture)UnityExtensions.GetTexture( cfg._iconName, "wall", true );
                chest.Label.text = UnityExtensions.Localize( cfg._msg );
                chest.ChestData = (treasure: treasure, cfg: cfg);
                chest.ActionButton.interactable = isOk;
            }
        }
        #endregion
    }
}
