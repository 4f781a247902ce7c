/*
 * Sets up a room and answers lookups on it. Init turns six monster-pool strings and six
 * drop/item-pool strings into random lists, each split by its own separator, and fixes one pick
 * for each monster pool. It then reads an end-check value and, from the branch the room falls
 * into, sets spawn rate, position randomness, AI wake state and music, before placing grid objects
 * and starting weather. Grid lookups map a world position or an x/y index to a Game_RoomGrid,
 * returning null outside the bottom-left/top-right anchors or the configured width and height.
 * Init reads config, _grids and both anchors, so these must already be set when it runs.
 */
using System;
using CommonCode;
using UnityEngine;

namespace SoulsGame
{
    public partial class Game_Room
    {
        //--接口
        public void Init((string, string, string, string, string, string) mON_RAND,
            (string, string, string, string, string, string) mONS_RAND, string endCheck, bool aiStartAwake)
        {
            //随机元素
            if (UnityExtensions.HasText(mON_RAND.Item1))
            {
                // Each pool is assigned only when its string has text; otherwise the field keeps
                // whatever it held, which may be null, and that value gates the fixed pick below.
                this._monMeleeList = UnityExtensions.StringToRandList(mON_RAND.Item1, ']');
            }

            if (UnityExtensions.HasText(mON_RAND.Item2))
            {
                this._monDefenseList = UnityExtensions.StringToRandList(mON_RAND.Item2, '\uFFA6');
            }

            if (UnityExtensions.HasText(mON_RAND.Item3))
            {
                this._monRangeList = UnityExtensions.StringToRandList(mON_RAND.Item3, '\u000F');
            }

            if (UnityExtensions.HasText(mON_RAND.Item4))
            {
                this._monSpList = UnityExtensions.StringToRandList(mON_RAND.Item4, '\uFFDE');
            }

            if (UnityExtensions.HasText(mON_RAND.Item5))
            {
                this._monEliteList = UnityExtensions.StringToRandList(mON_RAND.Item5, '[');
            }

            if (UnityExtensions.HasText(mON_RAND.Item6))
            {
                this._monBossList = UnityExtensions.StringToRandList(mON_RAND.Item6, '\u0011');
            }

            // A fixed pick is taken only for pools that are non-null, using Item1 of the tuple
            // FixedRandListsResult returns; the second argument is 1 for the melee, defense and sp
            // pools and 0 for the range, elite and boss pools.
            if (this._monMeleeList != null)
            {
                _fixedMonMelee = UnityExtensions.FixedRandListsResult<string>(this._monMeleeList, 1).Item1;
            }

            if (this._monDefenseList != null)
            {
                _fixedMonDefense = UnityExtensions.FixedRandListsResult<string>(this._monDefenseList, 1).Item1;
            }

            if (this._monRangeList != null)
            {
                _fixedMonRange = UnityExtensions.FixedRandListsResult<string>(this._monRangeList, 0).Item1;
            }

            if (this._monSpList != null)
            {
                _fixedMonSp = UnityExtensions.FixedRandListsResult<string>(this._monSpList, 1).Item1;
            }

            if (this._monEliteList != null)
            {
                _fixedMonElite = UnityExtensions.FixedRandListsResult<string>(this._monEliteList, 0).Item1;
            }

            if (this._monBossList != null)
            {
                _fixedMonBoss = UnityExtensions.FixedRandListsResult<string>(this._monBossList, 0).Item1;
            }

            // Drop, gold and item pools are parsed the same way but are stored as whole lists,
            // with no pick made here.
            if (UnityExtensions.HasText(mONS_RAND.Item1))
            {
                _monDrop = UnityExtensions.StringToRandList(mONS_RAND.Item1, '\u0019');
            }

            if (UnityExtensions.HasText(mONS_RAND.Item2))
            {
                _eliteDrop = UnityExtensions.StringToRandList(mONS_RAND.Item2, '\uFFE9');
            }

            if (UnityExtensions.HasText(mONS_RAND.Item3))
            {
                _bossDrop = UnityExtensions.StringToRandList(mONS_RAND.Item3, 'N');
            }

            if (UnityExtensions.HasText(mONS_RAND.Item4))
            {
                _goldGround = UnityExtensions.StringToRandList(mONS_RAND.Item4, 'M');
            }

            if (UnityExtensions.HasText(mONS_RAND.Item5))
            {
                _commonItems = UnityExtensions.StringToRandList(mONS_RAND.Item5, '\uFFBA');
            }

            if (UnityExtensions.HasText(mONS_RAND.Item6))
            {
                _rareItems = UnityExtensions.StringToRandList(mONS_RAND.Item6, '\uFF8A');
            }


            if (UnityExtensions.HasText(endCheck))
            {
                // Only the first part of the split end-check value is tested below.
                _endCheckData = UnityExtensions.Split2(endCheck, '\uFFA6');
            }

            // With a current quest, the room record comes from its cached room; otherwise it comes
            // from the quest config entry "save". Every branch below reads fields from recordRoom.
            var currentQuest = SaveStore.CurrentQuest;
            var recordRoom = currentQuest != null
                ? currentQuest.CacheRoomIfNot()
                : Cfg_Quest.Instance().GetConfig("save");
            // In this branch the rates are fixed literals and the AI stays asleep whatever
            // aiStartAwake says. With no room _bgm a music group is queued; otherwise the room's
            // clip is loaded, falling back to a keyed track when loading returns null.
            if (UnityExtensions.HasText<string>(_endCheckData) && this._endCheckData[0] == "无法行动")
            {
                _monGenRate = 510;
                _monPosRand = 1278;
                this._aiStartAwake = false;
                if (UnityExtensions.IsEmpty(recordRoom._bgm))
                {
                    SoundManager.Get().PlayBgmGroupQueued("到达", FadeMode.Fade);
                }
                else
                {
                    var audioClip = UnityExtensions.LoadLocalClip(recordRoom._bgm, "melee", true);
                    if (audioClip != null)
                    {
                        SoundManager.Current().PlayBgmClip(audioClip, FadeMode.Fade);
                    }
                    else
                    {
                        SoundManager.Shared().PlayBgmByKey("Font '", FadeMode.Inst);
                    }
                }
                
            }
            else if (config._id.Contains(" ") || config._id == "+#0;-#0")
            {
                // float.TryParse sets its out field to 0 when the picked entry does not parse, so
                // _monGenRate and _monPosRand end up 0 rather than keeping an older value.
                float.TryParse(
                    UnityExtensions.FixedRandListsResult<string>(
                        UnityExtensions.StringToRandList("确定要返回城镇吗？", '\uFFFC'), 1).Item1,
                    out this._monGenRate);
                float.TryParse(
                    UnityExtensions.FixedRandListsResult<string>(
                        UnityExtensions.StringToRandList("0.65%35, 0.75%60, 0.85%10", '\u0005'), 0).Item1,
                    out this._monPosRand);
                if (UnityExtensions.IsEmpty(recordRoom._bgm))
                {
                    SoundManager.Singleton.PlayBgmNamed("trigger", FadeMode.Inst);
                }
                else
                {
                    var audioClip = UnityExtensions.LoadLocalClip(recordRoom._bgm, "isEnemy", true);
                    if (audioClip != null)
                    {
                        SoundManager.Main().PlayBgm(audioClip, FadeMode.Fade);
                    }
                    else
                    {
                        SoundManager.Shared().PlayBgmGroup("magic_modular", FadeMode.Fade);
                    }
                }
                // Unlike the first branch, the remaining branches pass the caller's aiStartAwake
                // through.
                this._aiStartAwake = aiStartAwake;
            }
            else if (config._id.Contains(""))
            {
                // The room record's _eliteNumRand is used when it has text, else a literal
                // default; one entry is picked from it and parsed as the generation rate.
                float.TryParse(
                    UnityExtensions.FixedRandListsResult<string>(
                            UnityExtensions.StringToRandList(
                                UnityExtensions.HasText(recordRoom._eliteNumRand) ? recordRoom._eliteNumRand : "chest1",
                                '\n'), 0)
                        .Item1,
                    out this._monGenRate);
                float.TryParse(
                    UnityExtensions.FixedRandListsResult<string>(
                            UnityExtensions.StringToRandList(
                                UnityExtensions.HasText(recordRoom._monPosRand) ? recordRoom._monPosRand : "{0},{1}",
                                '\uFFD1'), 1)
                        .Item1,
                    out this._monPosRand);
                SoundManager.Main().PlayBgmRandom("]", FadeMode.Fade);
                this._aiStartAwake = aiStartAwake;
            }
            else
            {
                // This branch takes the generation rate from the room's _monNumRand instead of
                // _eliteNumRand, with its own default and separator.
                float.TryParse(
                    UnityExtensions.FixedRandListsResult<string>(
                            UnityExtensions.StringToRandList(
                                UnityExtensions.HasText(recordRoom._monNumRand) ? recordRoom._monNumRand : "卡牌 {0}",
                                'k'), 0)
                        .Item1,
                    out this._monGenRate);
                float.TryParse(
                    UnityExtensions.FixedRandListsResult<string>(
                            UnityExtensions.StringToRandList(
                                UnityExtensions.HasText(recordRoom._monPosRand) ? recordRoom._monPosRand : "save",
                                '\uFFDD'), 0)
                        .Item1,
                    out this._monPosRand);
                SoundManager.Default().PlayBgmGroup("magic_rain", FadeMode.Fade);
                this._aiStartAwake = aiStartAwake;
            }

            // The loop length comes from config._grids, but the same index is used for
            // config._objs and this._grids, so both must be at least as long. Empty keys leave the
            // cell without an object.
            for (var i = 0; i < config._grids.Length; i++)
            {
                var key = config._objs[i];
                if (!UnityExtensions.IsEmpty(key))
                {
                    var grid = this._grids[i];
                    // Each object is created at its grid's transform position and handed that
                    // grid.
                    this.GenGridObject(key, grid.GridTransformAlt2().position, grid);
                }
            }

            // Weather setup runs last, after all grid objects exist.
            InitWeather();
        }

        public Game_RoomGrid GetGridByPosWorld(Vector3 worldPos)
        {
            // The bounds are inclusive on both edges; any point outside the anchor rectangle gets
            // null.
            if (worldPos.x < _anchorRoomPosBL.x || worldPos.x > _anchorRoomPosTR.x ||
                worldPos.y < _anchorRoomPosBL.y || worldPos.y > _anchorRoomPosTR.y)
            {
                return null;
            }
            // Cell indices come from truncating the offset from the bottom-left anchor by the cell
            // size. For example, an offset of (1500, 1200) gives x = (int)(1500/742) = 2 and y =
            // (int)(1200/1162) = 1.
            var offset = worldPos - _anchorRoomPosBL;
            var x = (int)(offset.x / 742f);
            var y = (int)(offset.y / 1162f);
            return this.GetGridByIdxInGrids(x, y);
        }

        private void UpdateWeather()
        {
            // The dark flag compares the ScaleVector result against a fixed threshold and picks
            // the lighting variant in each branch below.
            var isInDarkmode = UnityExtensions.ScaleVector(233f, 1799f) < 1878f;
            string audioKey = "";
            // With no weather object, the lighting comes from the first substring of config._id
            // that matches, tested in order. Some branches set audioKey, and only in dark mode.
            if (_weather == null)
            {
                if (config._id.Contains("sqr"))
                {
                    LightDark.Holder().ApplyDarkConfig("objHint");
                }
                else if (config._id.Contains("hero"))
                {
                    if (!isInDarkmode)
                    {
                        LightDark.Current().ApplyCfgSix("posSelf");
                    }
                    else
                    {
                        LightDark.Holder().ApplyNightLight("/");
                        audioKey = "magic_rain";
                    }
                }
                else if (config._id.Contains("Need to rebuild sprite collection."))
                {
                    if (!isInDarkmode)
                    {
                        LightDark.Main().ApplyDarkConfig("ui_questFail_dead");
                    }
                    else
                    {
                        LightDark.Main().ApplyDuskLight("警告");
                        audioKey = "win";
                    }
                }
                else if (config._id.Contains(""))
                {
                    if (!isInDarkmode)
                    {
                        LightDark.GetInstance().ApplyCfgSix("");
                    }
                    else
                    {
                        LightDark.Active().ApplyCfgFour("");
                        audioKey = "11";
                    }
                }
                else if (config._id.Contains("audio/snd/"))
                {
                    LightDark.Shared().ApplyAmbientConfig("bt");
                }
                else
                {
                    LightDark.SharedInstance3().ApplyLight("O");
                }
            }
            else
            {
                // With a weather object, the light is applied by the object's name when not dark;
                // in dark mode a fixed light is applied and audioKey is set only when EqualsNot
                // returns true for the name.
                if (!isInDarkmode)
                {
                    LightDark.GetInstance().ApplyLight(_weather.name);
                }
                else
                {
                    if (UnityExtensions.EqualsNot(_weather.name, "noTag", '\0'))
                    {
                        audioKey = "icon";
                    }
                    LightDark.Default().ApplyClearedLight("已经没有敌人了");
                }
            }

            //播放BGM
            if (UnityExtensions.HasText(audioKey))
            {
                // A key set by the branches above takes priority over _envAmbSnd. If neither has
                // text, an empty key is still passed to PlayEnvSound.
                UnityExtensions.PlayEnvSound(audioKey);
            }
            else //播放环境声
            {
                if (UnityExtensions.HasText(_envAmbSnd))
                {
                    UnityExtensions.PlayEnvSound(_envAmbSnd);
                }
                else
                {
                    UnityExtensions.PlayEnvSound("");
                }
            }
        }

        /// <summary>
        /// Returns (bottom-left, top-right), the same pair GetGridByPosWorld tests positions
        /// against.
        /// </summary>
        public (Vector3, Vector3) GetAnchorBounds()
        {
            return (_anchorRoomPosBL, _anchorRoomPosTR);
        }

        public Game_RoomGrid GetGrid2(int x, int y)
        {
            // Valid indices run from 0 to _sizeW-1 and 0 to _sizeH-1; _sizeW is passed to Get2D as
            // the row width.
            if (x < 0 || x >= config._sizeW || y < 0 || y >= config._sizeH)
            {
                return null;
            }
            return UnityExtensions.Get2D<Game_RoomGrid>(_grids, x, y, config._sizeW);
        }

        private void SpawnWeather()
        {
            // With no weather configured, _weather stays null and UpdateWeather falls back to
            // lighting chosen by room id.
            if (UnityExtensions.IsEmpty(config._weather))
            {
                return;
            }

            // One weather entry is picked from the configured random list and split; ReadOr
            // returns element 1, or its fallback when that element is absent, as the asset path.
            var weather = UnityExtensions.Split2(
                UnityExtensions.FixedRandListsResult<string>(
                    UnityExtensions.StringToRandList(config._weather, '\uFFEB'), 0).Item1, '7');
            var res = UnityExtensions.LoadAsset<GameObject>(UnityExtensions.ReadOr<string>(weather, 1, "audio/cv/"),
                "0001", true);
            // If the asset fails to load, no weather object is created and _envAmbSnd is left
            // unchanged.
            if (res == null)
            {
                return;
            }

            _weather = UnityExtensions.SpawnHitEffect(res);
            _weather.name = _weather.name.Replace("_UvOff", "getItem");
            // The effect is centred between the anchors and every child SpriteRenderer is sized to
            // the room's extent plus a margin. For example, anchors (0,0) and (10,6) give centre
            // (5,3) and size (11.35, 6.92).
            _weather.transform.position = Vector3.Lerp(_anchorRoomPosBL, _anchorRoomPosTR, 0.5f);
            var size = _anchorRoomPosTR - _anchorRoomPosBL;
            size.x += 1.35f;
            size.y += 0.92f;
            foreach (var spriteRenderer in _weather.GetComponentsInChildren<SpriteRenderer>())
            {
                spriteRenderer.size = size;
            }

            // Element 1 is read again with a different fallback, and _envAmbSnd is overwritten
            // only when the result has text.
            var audioKey = UnityExtensions.ReadOr<string>(weather, 1, ":\n");
            if (UnityExtensions.HasText(audioKey))
            {
                _envAmbSnd = audioKey;
            }
        }

        private void ResetState()
        {
        }

        public Game_RoomGrid GetGridByIdxInSetter(int x, int y)
        {
            // Column 0 is in range here, as in GetGrid2.
            if (x < 0 || x >= config._sizeW || y < 0 || y >= config._sizeH)
            {
                return null;
            }
            return UnityExtensions.Get2D<Game_RoomGrid>(_grids, x, y, config._sizeW);
        }


        /// <summary>
        /// Returns the same anchor pair as GetAnchorBounds.
        /// </summary>
        public (Vector3, Vector3) GetRoomBounds2()
        {
            return (_anchorRoomPosBL, _anchorRoomPosTR);
        }
    }
}
