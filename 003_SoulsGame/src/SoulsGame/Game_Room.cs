using UnityEngine;
using CommonCode;
using System.Collections.Generic;
using Json;
using System;
using DG.Tweening;
using Sirenix.OdinInspector;
using Quest;

namespace SoulsGame
{
    [System.Serializable]
    public partial class Game_Room
    {
        private Transform _root;

        //点位基准
        //网格最中间点
        private Vector3 _anchorGridPosBL; //左下点
        //房间最中间点
        private Vector3 _anchorRoomPosBL; //左下点
        private Vector3 _anchorRoomPosTR; //右上点

        private Game_RoomGrid[] _grids = null;
        private Json_Room config = null;

        private string[] _endCheckData = null;

        //地底
        GameObject _underGround;

        //天気
        GameObject _weather;

        string _envAmbSnd = null;
        private const float _nightRate = 0.35f;

        private (string, int)[] _monMeleeList = null;
        private (string, int)[] _monDefenseList = null;
        private (string, int)[] _monRangeList = null;
        private (string, int)[] _monSpList = null;
        private (string, int)[] _monEliteList = null;
        private (string, int)[] _monBossList = null;

        private string _fixedMonMelee = null;
        private string _fixedMonDefense = null;
        private string _fixedMonRange = null;
        private string _fixedMonSp = null;
        private string _fixedMonElite = null;
        private string _fixedMonBoss = null;

        private (string, int)[] _monDrop = null;
        private (string, int)[] _eliteDrop = null;
        private (string, int)[] _bossDrop = null;

        private (string, int)[] _goldGround = null;
        private (string, int)[] _commonItems = null;
        private (string, int)[] _rareItems = null;

        private bool _aiStartAwake = false;

        private float _monGenRate = 1f;
        private float _monPosRand = 0f;

        private List<(int id, int aftSec, bool bossChk)> _waveList = null;
        int _curWaveIndex = 0;
        List<Vector3> _endPosList;
        Vector3 _waveBossPos;

        //セットアップ
        public void initAll(Json_Room cfg_)
        {
            // The root is named after the room id. All room objects hang under it, so destroying
            // it in end() removes them together.
            GameObject root = new GameObject(cfg_._id);
            _root = root.transform;

            config = cfg_;

            // Anchors must exist before the grids are built, since grids are placed from them.
            CalculateAnchors();

            initGrids();
        }

        public Json_RoomGrid rDefaultGrid => Cfg_Room.Inst.getGrid("abyss");

        //初期化
        public void initDatas((string, string, string, string, string, string) monList_, (string, string, string, string, string, string) dropList_, string endCheck_, bool aiStartAwake_)
        {
            //モンスター類
            if (UnityExtensions.HasText(monList_.Item1))
            {
                _monMeleeList = UnityExtensions.split(monList_.Item1, ',');
            }
            if (UnityExtensions.HasText(monList_.Item2))
            {
                _monDefenseList = UnityExtensions.split(monList_.Item2, ',');
            }
            if (UnityExtensions.HasText(monList_.Item3))
            {
                _monRangeList = UnityExtensions.split(monList_.Item3, ',');
            }
            if (UnityExtensions.HasText(monList_.Item4))
            {
                _monSpList = UnityExtensions.split(monList_.Item4, ',');
            }
            if (UnityExtensions.HasText(monList_.Item5))
            {
                _monEliteList = UnityExtensions.split(monList_.Item5, ',');
            }
            if (UnityExtensions.HasText(monList_.Item6))
            {
                _monBossList = UnityExtensions.split(monList_.Item6, ',');
            }
            // Each fixed monster is the first entry of its list. It stays null when the list text
            // was empty.
            if (_monMeleeList != null)
            {
                _fixedMonMelee = UnityExtensions.list<string>(_monMeleeList, 0).Item1;
            }
            if (_monDefenseList != null)
            {
                _fixedMonDefense = UnityExtensions.list<string>(_monDefenseList, 0).Item1;
            }
            if (_monRangeList != null)
            {
                _fixedMonRange = UnityExtensions.list<string>(_monRangeList, 0).Item1;
            }
            if (_monSpList != null)
            {
                _fixedMonSp = UnityExtensions.list<string>(_monSpList, 0).Item1;
            }
            if (_monEliteList != null)
            {
                _fixedMonElite = UnityExtensions.list<string>(_monEliteList, 0).Item1;
            }
            if (_monBossList != null)
            {
                _fixedMonBoss = UnityExtensions.list<string>(_monBossList, 0).Item1;
            }

            //ドロップテーブル
            if (UnityExtensions.HasText(dropList_.Item1))
            {
                _monDrop = UnityExtensions.split(dropList_.Item1, ',');
            }
            if (UnityExtensions.HasText(dropList_.Item2))
            {
                _eliteDrop = UnityExtensions.split(dropList_.Item2, ',');
            }
            if (UnityExtensions.HasText(dropList_.Item3))
            {
                _bossDrop = UnityExtensions.split(dropList_.Item3, ',');
            }
            if (UnityExtensions.HasText(dropList_.Item4))
            {
                _goldGround = UnityExtensions.split(dropList_.Item4, ',');
            }
            if (UnityExtensions.HasText(dropList_.Item5))
            {
                _commonItems = UnityExtensions.split(dropList_.Item5, ',');
            }
            if (UnityExtensions.HasText(dropList_.Item6))
            {
                _rareItems = UnityExtensions.split(dropList_.Item6, ',');
            }

            //タイプ別出現
            if (UnityExtensions.HasText(endCheck_))
            {
                _endCheckData = UnityExtensions.Split2(endCheck_, '.');
            }
            Save_Quest saveQuest = GameState.CurrentQuest;
            // With no current quest, the "test" quest supplies BGM and random tables.
            Json_Quest quest = (saveQuest != null ? saveQuest.QuestData : Cfg_Quest.Inst.getData("test"));

            // The first '.'-separated field of endCheck_ picks wave mode. In wave mode generation
            // and position randomness are zeroed, and AI always starts awake whatever
            // aiStartAwake_ says.
            if (UnityExtensions.HasText(_endCheckData) && _endCheckData[0] == "wave")
            {
                _monGenRate = 0f;
                _monPosRand = 0f;
                _aiStartAwake = true;
                //BGM
                if (UnityExtensions.IsEmpty(quest._bgm))
                {
                    SoundManager.inst.changeBgm("boss", FadeMode.Fade);
                }
                else
                {
                    AudioClip bgm = UnityExtensions.audioClip(quest._bgm, "audio/bgm/", false);
                    if (bgm != null)
                    {
                        SoundManager.inst.changeBgm(bgm, FadeMode.Fade);
                    }
                    else
                    {
                        SoundManager.inst.changeBgm("bigBoss", FadeMode.Fade);
                    }
                }
            }
            else if (config._id.Contains("boss") || config._id == "guideEnd")
            {
                // Only entry 0 of the parsed list is read. If parsing fails, float.TryParse sets
                // the rate to 0, so no monsters are generated.
                float.TryParse(UnityExtensions.list<string>(UnityExtensions.split("0.8%35, 0.9%60, 1%10", ','), 0).Item1, out _monGenRate);
                float.TryParse(UnityExtensions.list<string>(UnityExtensions.split("0.25%25, 0.5%50, 1%25", ','), 0).Item1, out _monPosRand);
                //BGM
                if (UnityExtensions.IsEmpty(quest._bgm))
                {
                    SoundManager.inst.changeBgm("boss", FadeMode.Fade);
                }
                else
                {
                    AudioClip bgm = UnityExtensions.audioClip(quest._bgm, "audio/bgm/", false);
                    if (bgm != null)
                    {
                        SoundManager.inst.changeBgm(bgm, FadeMode.Fade);
                    }
                    else
                    {
                        SoundManager.inst.changeBgm("bigBoss", FadeMode.Fade);
                    }
                }
                _aiStartAwake = aiStartAwake_;
            }
            else if(config._id.Contains("room"))
            {
                // The quest's own text takes priority, and the inline default is used only when
                // the quest leaves it blank.
                float.TryParse(UnityExtensions.list<string>(UnityExtensions.split(UnityExtensions.HasText(quest._eliteNumRand) ? quest._eliteNumRand : "0.65%35, 0.75%60, 0.85%10", ','), 0).Item1, out _monGenRate);
                float.TryParse(UnityExtensions.list<string>(UnityExtensions.split(UnityExtensions.HasText(quest._monPosRand) ? quest._monPosRand : "0.25%25, 0.5%50, 1%25", ','), 0).Item1, out _monPosRand);

                SoundManager.inst.changeBgm("elite", FadeMode.Fade);
                _aiStartAwake = aiStartAwake_;
            }
            else 
            { 
                float.TryParse(UnityExtensions.list<string>(UnityExtensions.split(UnityExtensions.HasText(quest._monNumRand) ? quest._monNumRand : "0.4%25, 0.5%60, 0.6%15", ','), 0).Item1, out _monGenRate);
                float.TryParse(UnityExtensions.list<string>(UnityExtensions.split(UnityExtensions.HasText(quest._monPosRand) ? quest._monPosRand : "0.25%25, 0.5%50, 1%25", ','), 0).Item1, out _monPosRand);

                SoundManager.inst.changeBgm("zaku", FadeMode.Fade);
                _aiStartAwake = aiStartAwake_;
            }

            //オブジェクトの初期化
            for (int i = 0; i < config._grids.Length; i++)
            {
                string code = config._objs[i];
                if (!UnityExtensions.IsEmpty(code))
                {
                    Game_RoomGrid grid = _grids[i];
                    initGridObj(code, grid.rGridTrans.position, grid);
                }
            }

            ApplyWaveLayout();
        }

        public (string, int)[] MonDropItems()
        {
            return _monDrop;
        }

        Game_XObj SpawnObject(string name_, Vector3 pos_, bool isSd_, string objID = "")
        {
            // Codes read "code?lv?…?dropKey?…?atkLv", split on '?'. Missing fields fall back to
            // level 1, drop key "gold" and attack level 1.
            string[] parts = name_.Split('?');
            string objCode = parts[0];
            Json_XObj cfg = ObjectConfig.LoadInstanceA().findObj(objCode);
            // Lookup tries store A by exact code, then the first match from store B. It returns
            // null when neither has the code.
            if (cfg == null)
            {
                cfg = UnityExtensions.list<Json_XObj>(ObjectConfig.LoadInstanceB().rList(objCode, false), 0);
                if (cfg == null)
                {
                    return null;
                }
            }

            //レベルの整理
            int lv = UnityExtensions.ReadOr<int>(parts, 1, 1);
            // A level of -1 draws from the wild-monster level weights. Any level below -1 is the
            // player's level plus a draw from the backup weights.
            if (lv == -1)
            {
                lv = UnityExtensions.pickWeight(Cfg_Vals.GetInstance()._wildMonLv);
            }
            else if (lv < -1)
            {
                //ワールドレベルに収める
                lv = GameState.PlayerStats._lv + UnityExtensions.pickWeight(Cfg_Vals.GetBackupInstance()._wildMonLv);
                lv = UnityExtensions.mind(lv, 4);
            }
            float atkLv = UnityExtensions.ReadOr<float>(parts, 5, 1f);

            string dropKey = UnityExtensions.ReadOr<string>(parts, 3, "gold");

            Game_XObj xobj = CardDraw.creObj(cfg._id, pos_, lv, null, true, objID, _aiStartAwake, isSd_, atkLv);
            if (UnityExtensions.HasText(dropKey))
            {
                //exModを見ての処理
                Json_TrueName trueName = Cfg_TrueName.GetNameInstance().extraMod(dropKey);
                // The drop key is first tried as an extra-mod name. If it is not one, it is
                // rewritten before the name-list lookup.
                if (trueName == null)
                {
                    if (dropKey == "wall")
                    {
                        dropKey = "all";
                    }
                    else if (dropKey[0] == 'Q')
                    {
                        //questのfを全角にする
                        dropKey = dropKey.Substring(0).Replace('f', 'Ｆ');
                    }
                    else
                    {
                        dropKey = xobj.GetLabel();
                    }

                    // Entry 1 of the name list is taken, not entry 0. With fewer than two matches
                    // the spawn reports null.
                    trueName = UnityExtensions.list<Json_TrueName>(Cfg_TrueName.GetListInstance().nameList(dropKey, true), 1);
                    if (trueName == null)
                    {
                        return null;
                    }
                }

                xobj?.setExMod(trueName.adjIDs(), trueName.lvFix(lv, true));
            }

            return xobj;
        }

        public (Vector3 BL, Vector3 TR) GetRoomBounds3()
        {
            return (_anchorRoomPosBL, _anchorRoomPosTR);
        }

        public void end()
        {
            // Objects are cleared before their parent roots are destroyed. The underground and
            // weather objects are destroyed separately because they sit outside _root.
            Game_XObj.clearAll();

            ObjectUtil.destroy(_root.gameObject);
            ObjectUtil.destroy(_underGround);
            ObjectUtil.destroy(_weather);

            UnityExtensions.stopParticleAll("stop");
        }

        public Game_RoomGrid GetGridAt(Vector3 pos_)
        {
            // Points outside the room rectangle, in x and y only, have no cell. Points exactly on
            // an edge still count as inside.
            if(pos_.x < _anchorRoomPosBL.x || pos_.x > _anchorRoomPosTR.x || pos_.y < _anchorRoomPosBL.y || pos_.y > _anchorRoomPosTR.y)
            {
                return null;
            }

            //可能な限り計算して出す
            Vector2 pos = pos_ - _anchorRoomPosBL;

            // Cells are 705 wide and 1770 tall from the bottom-left corner, so an offset of (1500,
            // 2000) gives cell (2, 1). Casting to int truncates toward zero, which is flooring
            // here because offsets inside the bounds are never negative.
            int x = (int)(pos.x / 705);
            int y = (int)(pos.y / 1770);

            return GetGrid(x, y);
        }

        public (string, int)[] dropListMon => _monDrop;
    }
}
