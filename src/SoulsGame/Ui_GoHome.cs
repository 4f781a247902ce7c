/*
 * Shows one slot per town position from GameState, with its image, localized name and Id as
 * payload, and hides the unused slots. Picking a slot sets the stay position, then fades to black,
 * clearing the room, closing the panel and dispatching onEnterTown. The delete button sets a
 * position to null after confirmation and rebuilds the slots.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
namespace SoulsGame {
    public class Ui_GoHome : Ui_Generic {
        /// <summary>
        /// 头图数据配置
        /// </summary>
        [SerializeField] Ui_GoHome_Slot[] _slots;

        [SerializeField] GameObject _btnToNewTown;

        public override void init( object data ) {
            refresh();
        }

        /// <summary>
        /// 刷新
        /// </summary>
        public override void refresh() {

            // Every slot is hidden first, so slots from a longer earlier list disappear after a
            // town is removed.
            foreach (var slot in _slots) ObjectUtil.SetActive( slot.gameObject, false );
            var worldPosList = GameState.TownPositions();
            for ( int i = 0; i < worldPosList.Count; i++ ) {
                var data = worldPosList[i];
                // Indexes _slots by position, so _slots needs at least as many entries as
                // GameState returns.
                var slot = _slots[i];
                ObjectUtil.SetActive( slot.gameObject, true );
                slot.Icon.texture = UnityExtensions.GetTexture( data._img, "tex/ui/", false );
                slot.Label.text = UnityExtensions.Localize( data._name );
                slot.Payload = data.Id;
            }

            // The first slot's highlight shows only with two or more towns: one town hides it, two
            // shows it.
            if ( worldPosList.Count < 2 )
                ObjectUtil.SetActive( _slots[ 0 ].Highlight, false );
            else
                ObjectUtil.SetActive( _slots[ 0 ].Highlight, true );

            // With exactly 8 positions the button still shows; only a ninth position hides it.
            if ( worldPosList.Count > 8 )
                ObjectUtil.SetActive( _btnToNewTown, false );
            else
                ObjectUtil.SetActive( _btnToNewTown, true );

        }

        /// <summary>
        /// 回到旧城
        /// </summary>
        /// <param name="slot"></param>
        public void ui_onSlot( Ui_GoHome_Slot slot ) {
            // Payload holds the Id stored in refresh; as string gives null if it is not a string.
            GameState.StayWorldPos = slot.Payload as string;
            Ui_Loading.colorInOut( Color.black, () => {
                GameFlow.ClearRoom();
                ui_destroy();
            }, () => {
                CardDraw.Dispatch( "onEnterTown", null );
            }, true, 0.3f, 0.9f );

        }

        /// <summary>
        /// 删除城镇
        /// </summary>
        /// <param name="slot"></param>
        public void ui_btnDelTown( Ui_GoHome_Slot slot ) {
            CardDraw.ShowMessageBox( "移除据点", "确定永久放弃这个据点吗？", null, false, () => {
                // Runs only from the confirm callback; refresh then rebuilds the slots from the
                // updated list.
                GameState.SetWorldPos( slot.Payload as string, null );
                refresh();
            }, null );
        }



        /// <summary>
        /// 前往新城镇
        /// </summary>
        public void ui_btnToNewTown() {
            GameFlow.SetNewTown( true );
            Ui_Loading.colorInOut( Color.black, () => {
                GameFlow.ClearRoom();
                ui_destroy();

            }, () => {
                CardDraw.Dispatch( "onEnterTown", null );
            }, true, 0.3f, 0.9f );
        }
    }
}
