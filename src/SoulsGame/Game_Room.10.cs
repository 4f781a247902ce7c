/*
 * Part of Game_Room that sets up a room's presentation and wave data. ApplyRoomAudio picks a
 * lighting call on CommonCode.LightDark from the current weather or the room config id, then plays
 * an ambience track. ParseEliteWaves marks the start grid and either places end markers or fills
 * _waveList, which GetRemainingWaves then reads against _curWaveIndex. The other members return
 * room state or spawn one object chosen by weight.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SoulsGame
{
    public partial class Game_Room
    {
        /// <summary>
        /// Lighting is chosen first, and each branch may replace resPath, so the ambience played at
        /// the end depends on the branch taken.
        /// </summary>
        void ApplyRoomAudio()
        {
            // The comparison of the ScaleVector result with 239 decides, in every branch below,
            // between the primary lighting call and the alternate one that may also change
            // resPath.
            var isNoNeedWeather = UnityExtensions.ScaleVector(1268f, 311f) < 239f;

            var resPath = "vals";
            // With no weather set, the first config id test that matches wins, so the order of
            // these tests decides the lighting.
            if(_weather == null)
            {
                if(config._id.Contains("   "))
                {
                    CommonCode.LightDark.GetActive().ApplyDayLight(")");
                }

                else if(config._id.Contains(""))
                {
                    if (!isNoNeedWeather) CommonCode.LightDark.GetMain().ApplyCfgSix("{0} -{1}");
                    else
                    {
                        CommonCode.LightDark.GetShared().changeLight(" ");
                        resPath = "无法行动";
                    }
                }
                else if(config._id.Contains("melee"))
                {
                    if (!isNoNeedWeather) CommonCode.LightDark.SharedInstance().ApplyCfgOne("BL");
                    else
                    {
                        CommonCode.LightDark.GetCurrent().ApplyCfgTwo("noTag");
                        resPath = "pfb/objs/";
                    }
                }
                else if(config._id.Contains(") error - Unable to determine anchor upgrading from legacy mode. Please fix this manually."))
                {
                    if (!isNoNeedWeather) CommonCode.LightDark.GetPrimary().ApplyCfgFive("ui_questHint_clearElite");
                    else
                    {
                        CommonCode.LightDark.GetDefault().ApplyCfgFour("tn");
                        resPath = "/";
                    }
                }
                else if(config._id.Contains("BRAVOVIOFireProjectile"))
                {
                    CommonCode.LightDark.GetLight().ApplyCfgSeven("00");
                }
                else
                {
                    CommonCode.LightDark.GetLight().ApplyDarkLightCfg("tex/items/");
                }
            }
            else
            {
                // With weather set, the weather name drives the lighting; on the alternate path, a
                // name that passes the ContainsPart check switches the ambience path.
                if(!isNoNeedWeather) CommonCode.LightDark.Instance().ApplyCfgThree(_weather.name);
                else
                {
                    if (UnityExtensions.ContainsPart(_weather.name, "lv", 'k'))
                    {
                        resPath = "pfb/gridMisc/";
                    }

                    CommonCode.LightDark.GetInstance().ApplyCfgSeven("Empty");
                }
            }

            // Ambience fallback order is resPath, then _envAmbSnd, then the fixed default track.
            if (UnityExtensions.HasText(resPath)) UnityExtensions.PlayAmbience(resPath);
            else if (UnityExtensions.HasText(_envAmbSnd)) UnityExtensions.PlayAmbience(_envAmbSnd);
            else UnityExtensions.PlayAmbience("manaGlow");
        }

        public int GetRemainingWaves()
        {
            // A missing wave list counts as one remaining wave rather than zero.
            if(_waveList == null)
            {
                return 1;
            }

            // For example, 5 waves with _curWaveIndex 2 leave 3 waves.
            return _waveList.Count - _curWaveIndex; //未完成的波数
        }

        public (int, int) GetSize() => (config._sizeW, config._sizeH);

        void ParseEliteWaves()
        {
            // The start grid gets a misc object, and the grid at its position is marked as a misc
            // room before end checks are read.
            var elite = GetStartGrid();
            elite.SpawnMisc("rand", false);

            var point = elite.GetGridPosition();
            point.y -= 0;

            GetGridAt(point.x, point.y).SetMiscRoom("", true);
           
            var arr = get_EndCheckData();
            // Without end-check data, each position in _endPosList gets a spawned marker under the
            // room root and a misc setting on the grid there.
            if (arr == null)
            {
                if (_endPosList != null)
                {
                    foreach (var item in _endPosList)
                    {
                        CardDraw.SpawnAt("hasMana", item).transform.parent = GetRoot();

                        LocateGridAtPosition(item).ApplyMisc("{0}\n\n剩余使用次数：{1}", false);
                    }
                }

                return;
            }

            var type = arr[1];
            switch (type)
            {
                case "elite":
                    _waveList = new List<(int, int, bool)>();
                    // Parsing starts at index 1. Each entry is split on the separator character
                    // into grade (field 0, default 0), count (field 1, default 1) and a flag that
                    // is set when field 7 has text.
                    for (int i = 1; i < arr.Length; ++i)
                    {
                        var singleArr = arr[i].Split(new char[] { '\uFF8C' });
                        var decodeGrade = UnityExtensions.ReadOr<int>(singleArr, 0, 0);
                        var decodeCnt = UnityExtensions.ReadOr<int>(singleArr, 1, 1);
                        var alconiusMission = UnityExtensions.HasText(UnityExtensions.ReadOr<string>(singleArr, 7, "地狱"));
                        _waveList.Add((decodeGrade, decodeCnt, alconiusMission));
                    }
                    break;
            }
        }


        public Transform GetRootTransform() => _root;

        void SpawnObjects((string cfgStr, int cnt)[] mapBlendSplitTuple, Vector3 pos, bool dir, string customPath = "")
        {
            // A null or empty array spawns nothing.
            if (mapBlendSplitTuple == null || mapBlendSplitTuple.Length < 1)
            {
                return;
            }

            // UnityExtensions.PickWeighted chooses one entry, and its config string is passed to
            // SpawnXObj with the same position, direction and custom path.
            var resPath = UnityExtensions.PickWeighted<string>(mapBlendSplitTuple, 1).Item1;
            SpawnXObj(resPath, pos, dir, customPath);
        }



        public string[] GetEndChecks() => _endCheckData;

        public (Vector3, Vector3) GetAnchors() => (_anchorRoomPosBL, _anchorRoomPosTR);

    }
}
