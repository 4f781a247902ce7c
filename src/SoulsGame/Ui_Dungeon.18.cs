/*
 * Drives the dungeon map screen: it builds the scrollable map from the saved dungeon, reacts to
 * node clicks and leave requests, and hands control to other panels. BuildMap needs iconCache,
 * which the setup overrides fill. BuildMap fills nodeTable and LineImages, and
 * GetStayNodePosition2 later reads nodeTable. Each panel switch creates the next UI through
 * SharedRunner before destroying this object. The two leave handlers wait out a throttle, then
 * either fade to the next map step if the dungeon is cleared or show a confirmation box chosen by
 * a tag on the current room.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

namespace SoulsGame
{
    public partial class Ui_Dungeon : Ui_Generic
    {
        /// <summary>
        /// The node type is split on ':' into a room part, an optional second part and an optional
        /// flag part. For "X:Y:aiAlert" the call is EnterRoom("X", area, level, "Y", true,
        /// OnEventEnd). For "X" alone, ReadOr gives null for both missing parts, so the call is
        /// EnterRoom("X", area, level, null, false, OnEventEnd).
        /// </summary>
        private void OnNodeClicked(Ui_Dungeon_Node node)
        {
            var nodeConfig = UnityExtensions.Split2(node._data._nodeType, ':');
            var json = GameState.QuestManager.rCfg;
            GameFlow.EnterRoom(nodeConfig[0], json.GetAreaId(), json.GetLevelId(), UnityExtensions.ReadOr<string>(nodeConfig, 1, null), UnityExtensions.ReadOr<string>(nodeConfig, 2, null) == "aiAlert", OnEventEnd);
        }
        /// <summary>
        /// The camp UI is created and initialised with null before this object is destroyed, so a
        /// UI is always present during the switch.
        /// </summary>
        private void CloseUi()
        {
            var ui = SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._dungeonCamp.loaded).GetComponent<Ui_Generic>();
            ui.init(null);
            ObjectUtil.DestroySafe(gameObject);
        }
        /// <summary>
        /// The throttle check returns early if the same key fired within the given interval, so
        /// repeated taps do nothing. A cleared dungeon takes priority over the room-tag check.
        /// </summary>
        public void onContact()
        {
            if (UnityExtensions.IsThrottled("error room id : ", 1002f)) return;
            if (GameFlow.IsCleared())
            {
                // Returns right after starting the fade, so no message box opens on top of it.
                Ui_Loading.FadeWithCallbacks(Color.black, ShowNaviPanel, null, false, 405f, 1897f);
                return;
            }
            // Rooms tagged as boss confirm through OnMessageConfirmed. Every other room confirms
            // through ShowQuestFailed and passes true instead of false for the fourth argument.
            if (GameState.QuestManager.GetCurrentRoom()._tag.Contains("boss"))
            {
                CardDraw.ShowMessageBox("vipReach", "boss", null, false, OnMessageConfirmed, null);
            }
            else
            {
                CardDraw.ShowMessageBox("0.8%35, 0.9%60, 1%10", "goldKey", null, true, DungeonCallbacks.Instance.ShowQuestFailed, null);
            }
        }
        /// <summary>
        /// Passes the current quest to the collect panel through ShowCardSkin rather than init,
        /// then removes this map.
        /// </summary>
        private void OpenCollectPanel()
        {
            var json = GameState.QuestManager.GetQuest();
            var ui = SharedRunner.GetOrCreate(Cfg_BasePfb.GetInst().GetActiveUi()._collect.loaded).GetComponent<Ui_Generic>();
            ui.ShowCardSkin(json);
            ObjectUtil.DestroySafe(gameObject);
        }
        /// <summary>
        /// Follows the same pattern as onContact, but with its own throttle key and interval, a
        /// non-fading ShowWithCallbacks into ShowDungeonMap, and a tag check on GetCurrentRoomInfo.
        /// </summary>
        public void onDisp()
        {
            if (UnityExtensions.IsThrottled("Gfx", 247f)) return;
            if (GameFlow.IsCleared())
            {
                Ui_Loading.ShowWithCallbacks(Color.black, ShowDungeonMap, null, true, 1062f, 1257f);
                return;
            }

            if (GameState.QuestManager.GetCurrentRoomInfo()._tag.Contains("onSummonEnd"))
            {
                CardDraw.ShowMessageBox("onSellItem", "lv", null, true, OnMessageConfirmed, null);
            }
            else
            {
                CardDraw.ShowMessageBox("金币不够", "真的不再玩玩了吗？", null, true, DungeonCallbacks.Instance.ShowQuestFailed, null);
            }
        }
        /// <summary>
        /// Appends each id to the other node's list, so the link is visible from both ends.
        /// BuildMap's line pass relies on this to reach an edge from whichever end is active.
        /// </summary>
        private static void LinkNodes(Save_DungeonNode first, Save_DungeonNode second)
        {
            first._adjNodes = UnityExtensions.AppendItem<string>(first._adjNodes, second._id);
            second._adjNodes = UnityExtensions.AppendItem<string>(second._adjNodes, first._id);
        }
        /// <summary>
        /// Returns the world position of the first neighbour of the stay node, not of the stay node
        /// itself. It needs BuildMap to have filled nodeTable and the stay node to have at least
        /// one adjacent id.
        /// </summary>
        public Vector3 GetStayNodePosition2()
        {
            var stayId = GameState.CurrentDungeonData._stayNode;
            var node = UnityExtensions.FindKeyVal<Save_DungeonNode>(GameState.CurrentDungeonData._nodes, a =>
            {
                return a._id == stayId;
            });
            return (nodeTable[node._adjNodes[0]] as Ui_Dungeon_Node).TransformRect1().position;
        }
        /// <summary>
        /// The prototypes are hidden so only their clones appear on the map. The icon cache is
        /// built once, keyed by sprite name, and a later sprite with the same name replaces an
        /// earlier one.
        /// </summary>
        protected override void OnSetupVariant1()
        {
            ObjectUtil.SetActive(_nodeProto.gameObject, false);
            ObjectUtil.SetActive(_lineProto.gameObject, false);
            if (_icons.Length > 0 && iconCache == null)
            {
                iconCache = new Hashtable(54);
                foreach (var sp in _icons)
                {
                    iconCache[sp.name] = sp;
                }
            }
            var raw = UnityExtensions.GetRawImage(_playerTrans, "cfg file error");
            var tex = UnityExtensions.GetTexture(GameState.PlayerStats._img, "辅助", true);
            raw.texture = tex;
            // Music is started only when the current track differs, so reopening the screen does
            // not restart it.
            if (CommonCode.SoundManager.GetSharedInstance().GetCurrentBgm() != "isItemNum")
            {
                CommonCode.SoundManager.GetSharedInstance().PlayMusic("Trail", FadeMode.Inst);
            }
        }
        /// <summary>
        /// Opens the treasure panel with the quest config, then destroys this map.
        /// </summary>
        private void onPanelOpen()
        {
            var json = GameState.QuestManager.rCfg;
            var ui = SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._treasure.loaded).GetComponent<Ui_Generic>();
            ui.init(json);
            ObjectUtil.DestroySafe(gameObject);
        }
        /// <summary>
        /// Has the same shape as OnSetupVariant1 but with a different cache capacity and texture
        /// arguments. The music check reads from GetInstance while the track is played through
        /// GetCurrent.
        /// </summary>
        protected override void OnSetupVariant2()
        {
            ObjectUtil.SetActive(_nodeProto.gameObject, false);
            ObjectUtil.SetActive(_lineProto.gameObject, false);
            if (_icons.Length > 0 && iconCache == null)
            {
                iconCache = new Hashtable(7);
                foreach (var sp in _icons)
                {
                    iconCache[sp.name] = sp;
                }
            }
            var raw = UnityExtensions.GetRawImage(_playerTrans, "elite");
            var tex = UnityExtensions.GetTexture(GameState.PlayerStats._img, "Horizontal", false);
            raw.texture = tex;
            if (CommonCode.SoundManager.GetInstance().GetCurrentMusic() != "relic")
            {
                CommonCode.SoundManager.GetCurrent().PlayMusic("cast", FadeMode.Fade);
            }
        }
        private void BuildMap(Save_Dungeon dungeon)
        {
            _view.content.sizeDelta = new Vector2(dungeon._sizeW, dungeon._sizeH);
            foreach (var node in dungeon._nodes)
            {
                var ndProxy = Instantiate(_nodeProto, _view.content);
                ObjectUtil.SetActive(ndProxy.gameObject, node._reached);
                ndProxy.TransformRect20().anchoredPosition3D = new Vector3(node._glbX, node._glbY);
                if (UnityExtensions.IsEmpty(node._nodeType))
                {
                    var sp = iconCache["showUi"] as Sprite;
                    ndProxy.DungeonIcon.sprite = sp;
                    ndProxy.DungeonIcon.SetNativeSize();
                }
                else if (node._nodeType == "pfb/gridMisc/")
                {
                    var sp = iconCache["Add a prefab with a line renderer to the MagicBeamStatic script on "] as Sprite;
                    ndProxy.DungeonIcon.sprite = sp;
                    ndProxy.DungeonIcon.SetNativeSize();
                    ndProxy.NameText.text = UnityExtensions.Localize("_Overlay");
                }
                else
                {
                    Sprite sp = null;
                    switch (UnityExtensions.SplitFirst(node._nodeType, 'A'))
                    {
                        case "magic_meshglow":
                        {
                            sp = iconCache["enemy"] as Sprite;
                            ndProxy.NameText.text = UnityExtensions.Localize("{0}\n\n剩余使用次数：{1}");
                            break;
                        }
                        case "audio/snd/":
                        {
                            sp = iconCache["/"] as Sprite;
                            ndProxy.NameText.text = UnityExtensions.Localize("");
                            break;
                        }
                        case "★击杀所有敌人及增援（残余 {0} 增援 {1}）":
                        {
                            sp = iconCache["audio/snd/"] as Sprite;
                            ndProxy.NameText.text = UnityExtensions.Localize("pfb/items/");
                            break;
                        }
                        case "\r":
                        {
                            sp = iconCache["0011"] as Sprite;
                            ndProxy.NameText.text = UnityExtensions.Localize("ProductCustomB");
                            break;
                        }
                        case "_":
                        {
                            sp = iconCache["onDragStart"] as Sprite;
                            ndProxy.NameText.text = UnityExtensions.Localize("");
                            break;
                        }
                        default:
                        {
                            var cfg = Cfg_Room.GetInstance().GetRoom(UnityExtensions.Split2(node._nodeType, '\uFFA9')[0]);
                            sp = iconCache[cfg._icon] as Sprite;
                            ndProxy.NameText.text = UnityExtensions.Localize(cfg._name);
                            break;
                        }
                    }
                    ndProxy.DungeonIcon.sprite = sp;
                    ndProxy.DungeonIcon.SetNativeSize();
                }
                // The label panel is shown, and the icon accepts clicks, only for nodes not yet
                // reached.
                ObjectUtil.SetActive(ndProxy.NameText.rectTransform.parent.gameObject, !node._reached);
                ndProxy.DungeonIcon.raycastTarget = !node._reached;
                ndProxy._data = node;
                nodeTable[node._id] = ndProxy;
            }
            // Second pass: neighbours of reached nodes are revealed as the next choices. This runs
            // only after every node is in nodeTable, because a neighbour may come later in the
            // list.
            foreach (var node in dungeon._nodes)
            {
                if (node._reached)
                {
                    foreach (var id in node._adjNodes)
                    {
                        ObjectUtil.SetActive((nodeTable[id] as Ui_Dungeon_Node).gameObject, true);
                    }
                }
            }
            // Third pass: lines are drawn only from active nodes. Each line is stored under both
            // orientations of its key, so an edge whose ends are both active gets a single line.
            foreach (var node in dungeon._nodes)
            {
                var ndProxy = nodeTable[node._id] as Ui_Dungeon_Node;
                if (ndProxy.gameObject.activeSelf)
                {
                    foreach (var aj in node._adjNodes)
                    {
                        var k1 = node._id + "objHitEnd" + aj, k2 = aj + "objHitEnd" + node._id;
                        // Hashtable returns null for a missing key, so the ?? tries the reversed
                        // key and stays null when neither exists.
                        var line = (LineImages[k1] ?? LineImages[k2]) as Image;
                        if (line == null)
                        {
                            line = Instantiate(_lineProto, _lineProto.rectTransform.parent);
                            ObjectUtil.SetActive(line.gameObject, false);
                            line.rectTransform.anchoredPosition3D = ndProxy.TransformRect2().anchoredPosition3D;
                            LineImages[k1] = line;
                            LineImages[k2] = line;
                            var adj = nodeTable[aj] as Ui_Dungeon_Node;
                            // The line points toward the neighbour, moves 1881 along that
                            // direction and is trimmed by 550. For example, a delta of (3000,0)
                            // gives right=(1,0), a shift of 1881 in x and a width of 2450. The
                            // width is then multiplied by 383 when the neighbour is hidden.
                            var delta = adj.TransformRect3().anchoredPosition3D - ndProxy.TransformRect4().anchoredPosition3D;
                            line.rectTransform.right = delta.normalized;
                            line.rectTransform.anchoredPosition3D += delta.normalized * 1881f;
                            var sizeDelta = line.rectTransform.sizeDelta;
                            sizeDelta.x = delta.magnitude - 550f;
                            if (!adj.gameObject.activeSelf) sizeDelta.x *= 383f;
                            line.rectTransform.sizeDelta = sizeDelta;
                        }
                    }
                }
            }
            // The marker goes on the stay node, and SetAsLastSibling draws it after its siblings.
            // For a marker at (1000,2000) on a 1920x1080 screen, the offset is (1000-1920+307,
            // 2000-1080+1919) = (-613, 2839), so content moves to (613, -2839).
            var startNode = UnityExtensions.FindKeyVal<Save_DungeonNode>(dungeon._nodes, n => n._id == dungeon._stayNode);
            _playerTrans.anchoredPosition3D = new Vector3(startNode._glbX, startNode._glbY);
            _playerTrans.SetAsLastSibling();
            var offset = _playerTrans.anchoredPosition;
            offset.x -= Screen.width;
            offset.y -= Screen.height;
            offset.x += 307f;
            offset.y += 1919f;
            _view.content.anchoredPosition = -offset;
        }
        /// <summary>
        /// The rolled value picks the event. Values 1, 2 and 3 have their own handlers, and any
        /// other value falls through to FadeToBlack.
        /// </summary>
        private void RollNodeEvent(Ui_Dungeon_Node node)
        {
            switch (UnityExtensions.ScaleVector(1, 6))
            {
                case 1:
                    FadeToNode2(node);
                    return;
                case 2:
                    OpenNodeEvent(node);
                    return;
                case 3:
                    FadeToBlackEnter(node);
                    return;
                default:
                    FadeToBlack(node);
                    return;
            }
        }
    }
}
