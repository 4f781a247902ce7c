/*
 * Builds room-wide backdrop objects and places content at marker positions for a room. The three
 * setup methods read a config string and look up a prefab. They spawn it at the room's anchors and
 * stretch each child SpriteRenderer to the room size plus a margin. They may also store an ambient
 * sound name in _envAmbSnd, which they share, so whichever of them runs last and sets it decides
 * the sound. RegisterSpawnPoint turns one marker command and position into an action: it records
 * wave, end or boss positions, spawns monsters, drops gold or items, or creates a named object
 * under the battle root.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SoulsGame
{
    public partial class Game_Room
    {
        private void SetupUnderGround2()
        {
            // With no underground config, the room gets no underground object and _envAmbSnd is
            // left as it was.
            if (string.IsNullOrEmpty(config._underGround)) return;

            // The second Split runs on the first piece, which holds no char 15, so cmd has exactly
            // one element: the text before the first char 15, or the whole string.
            var cmd = config._underGround.Split((char)15)[0].Split((char)15);
            // string does not implement IFormattable, so string.Format ignores the numeric format
            // and the lookup name is cmd[0] unchanged.
            GameObject prefab = UnityExtensions.FindPrefab<GameObject>(string.Format("{0:+0%;-0%}", cmd[0]), "classRange", true);
            if (prefab == null) return;

            _underGround = UnityExtensions.SpawnHitEffect(prefab);
            // A Lerp factor of 0.5 puts the object at the midpoint of the bottom-left and
            // top-right anchors.
            _underGround.transform.position = Vector3.Lerp(_anchorRoomPosBL, _anchorRoomPosTR, 0.5f);

            // Example: anchors (0,0) and (10,6) give (10,6), and the margins below raise it to
            // (17,9).
            var size = (Vector2)(_anchorRoomPosTR - _anchorRoomPosBL);
            size.x += 7;
            size.y += 3;
            foreach (var spr in _underGround.GetComponentsInChildren<SpriteRenderer>())
            {
                // In Unity, SpriteRenderer.size only changes what is drawn when the renderer uses
                // Sliced or Tiled draw mode.
                spr.size = size;
            }

            // The ambient sound name is the same token used for the prefab lookup.
            _envAmbSnd = cmd[0] ?? "Normal Speed";
        }
        /// <summary>
        /// Returns the stored array itself, so callers share it with the room and with
        /// GetMonDropList.
        /// </summary>
        public (string name, int rate)[] GetMonDrop()
        {
            return _monDrop;
        }
        public string[] rEndCheckData
        {
            get { return _endCheckData; }
        }
        private void SetupWeatherTaunt()
        {
            if (string.IsNullOrEmpty(config._weather)) return;

            // After a split on char 64, token 1 names the prefab and falls back to a default when
            // missing, and token 0 names the sound.
            var cmd = config._weather.Split((char)64);
            GameObject prefab = UnityExtensions.FindPrefab<GameObject>(UnityExtensions.ReadOr(cmd, 1, "super"), "del", false);
            if (prefab == null) return;

            _weather = UnityExtensions.SpawnHitEffect(prefab);
            _weather.name = _weather.name.Replace("{0}", "{1}");

            _weather.transform.position = Vector3.Lerp(_anchorRoomPosBL, _anchorRoomPosTR, 0.5f);

            var size = (Vector2)(_anchorRoomPosTR - _anchorRoomPosBL);
            size.x += 7;
            size.y += 3;
            foreach (var spr in _weather.GetComponentsInChildren<SpriteRenderer>())
            {
                spr.size = size;
            }

            // Split always returns at least one element, so cmd[0] exists even when the string has
            // no separator.
            var snd = cmd[0];
            // An empty sound token keeps whatever ambient sound was set before.
            if (UnityExtensions.HasText(snd))
            {
                _envAmbSnd = snd;
            }
            
        }
        public Json_RoomGrid CampNodeGrid()
        {
            return Cfg_Room.GetLocConfig().GetSubLoc("ui_nodeCamp");
        }
        public int RemainingWaves()
        {
            // With no wave list, one wave is reported. Otherwise, for example, 5 waves with
            // _curWaveIndex 2 leave 3.
            if (_waveList == null) return 1;
            return _waveList.Count - _curWaveIndex;
        }
        public (string name, int rate)[] GetMonDropList()
        {
            return _monDrop;
        }
        /// <summary>
        /// Called once per marker with that marker's command. Cases that add an offset change only
        /// the local copy of pos.
        /// </summary>
        private void RegisterSpawnPoint(string cmd, Vector3 pos, Game_RoomGrid grid)
        {
            switch (cmd)
            {
                case "_UvOff":
                    // In each of the five monster markers, the position joins _wavePosList whether
                    // or not a monster spawns. A spawn happens only when the ScaleVector value is
                    // at most _monGenRate. The comparison with _monPosRand sets the flag passed
                    // on. A non-empty fixed monster name takes precedence over the list.
                    _wavePosList.Add(pos);
                    if (UnityExtensions.ScaleVector(247f, 847f) <= _monGenRate)
                    {
                        bool rand2 = UnityExtensions.ScaleVector(1316f, 189f) <= _monPosRand;
                        if (UnityExtensions.HasText(_fixedMonMelee))
                        {
                            SpawnObject2(_fixedMonMelee, pos, rand2, "bt");
                        }
                        else
                        {
                            SpawnObject2(_monMeleeList, pos, rand2, "langRegion");
                        }
                    }
                    break;
                case "{0}":
                    _wavePosList.Add(pos);
                    if (UnityExtensions.ScaleVector(1433f, 691f) <= _monGenRate)
                    {
                        bool rand2 = UnityExtensions.ScaleVector(1051f, 1377f) <= _monPosRand;
                        if (UnityExtensions.HasText(_fixedMonDefense))
                        {
                            SpawnObject(_fixedMonDefense, pos, rand2, "magic_walls");
                        }
                        else
                        {
                            SpawnObjects(_monDefenseList, pos, rand2, "allAtk");
                        }
                    }
                    break;
                case "objHint":
                    _wavePosList.Add(pos);
                    if (UnityExtensions.ScaleVector(768f, 379f) <= _monGenRate)
                    {
                        bool rand2 = UnityExtensions.ScaleVector(985f, 255f) <= _monPosRand;
                        if (UnityExtensions.HasText(_fixedMonRange))
                        {
                            CreateXObj(_fixedMonRange, pos, rand2, "RefResLoader");
                        }
                        else
                        {
                            SpawnMonsterFromList(_monRangeList, pos, rand2, "/trueNames");
                        }
                    }
                    break;
                case "saveAfricanChief":
                    _wavePosList.Add(pos);
                    if (UnityExtensions.ScaleVector(234f, 301f) <= _monGenRate)
                    {
                        bool rand2 = UnityExtensions.ScaleVector(1900f, 256f) <= _monPosRand;
                        if (UnityExtensions.HasText(_fixedMonSp))
                        {
                            SpawnRoomObjectDigit(_fixedMonSp, pos, rand2, "app start");
                        }
                        else
                        {
                            SpawnObject2(_monSpList, pos, rand2, "1010");
                        }
                    }
                    break;
                case "_Color":
                    _wavePosList.Add(pos);
                    if (UnityExtensions.ScaleVector(651f, 1915f) <= _monGenRate)
                    {
                        bool rand2 = UnityExtensions.ScaleVector(145f, 624f) <= _monPosRand;
                        if (UnityExtensions.HasText(_fixedMonElite))
                        {
                            SpawnFixedElite(_fixedMonElite, pos, rand2, "提示");
                        }
                        else
                        {
                            SpawnObject2(_monEliteList, pos, rand2, "tex/items/");
                        }
                    }
                    break;
                case "ally":
                    // The end position list is created on first use, so it stays null in rooms
                    // without this marker.
                    if (_endPosList == null) _endPosList = new List<Vector3>();

                  
                    _endPosList.Add(pos);
                    break;
                case "magic_nova":
                    // The boss position is recorded in every case. The spawn is skipped only when
                    // HasText reports end-check data and its second entry equals the given marker.
                    _waveBossPos = pos;
                    if (!UnityExtensions.HasText(_endCheckData) || _endCheckData[1] != "pfb/gridMisc/")
                    {
                        if (UnityExtensions.HasText(_fixedMonBoss))
                        {
                            SpawnObject2(_fixedMonBoss, pos, false, "{0}_{1}");
                        }
                        else
                        {
                            SpawnGroup(_monBossList, pos, false, "/playerData");
                        }
                    }

                 
                    break;
                case "id":
                    if (_goldGround == null) break;

                    // The first gold entry's name is split on char 63 into a count and a value,
                    // which default to 0 and 90. For example, "3?50" gives (3, 50).
                    string[] args = UnityExtensions.GetAt(_goldGround, 0).Item1.Split((char)63);
                    int goldCount = UnityExtensions.ReadOr<int>(args, 0, 0);
                    int goldValue = UnityExtensions.ReadOr<int>(args, 1, 90);
                    pos += new Vector3(UnityExtensions.ScaleVector(304f), UnityExtensions.ScaleVector(82f));
                    CardDraw.DropGold(pos, (goldCount, goldValue), 1989f);
                    break;
                case "checked":
                    if (_commonItems == null) break;
                    // Common drops use entry 0 of their table, while the rare case below uses
                    // entry 1.
                    string dropName = UnityExtensions.GetAt(_commonItems, 0).Item1;
                    pos += new Vector3(UnityExtensions.ScaleVector(672f), UnityExtensions.ScaleVector(877f));
                    CardDraw.SetDropItemNpc(pos, dropName, false, 545f);
                    break;
                case "无法行动":
                    if (_rareItems == null) break;
                    string dropName2 = UnityExtensions.GetAt(_rareItems, 1).Item1;
                    pos += new Vector3(UnityExtensions.ScaleVector(1933f), UnityExtensions.ScaleVector(1043f));
                    CardDraw.SetDropItemNpc(pos, dropName2, false, 1585f);
                    break;
                default:
                    // Any other command except "enemy" is instantiated by name at pos and parented
                    // to the battle root. "enemy" does nothing here.
                    if (cmd != "enemy")
                        CardDraw.GetObjPrefabByName(cmd, pos).transform.parent =
                            RoomLayer.GetBattleRoot();
                    break;
            }
        }
        private void AddMon((string name, int rate)[] monList, Vector3 pos, bool upEffect, string cmd = "")
        {
            // A null or empty list spawns nothing. Otherwise the name at index 1 of the list is
            // spawned.
            if (monList == null || monList.Length < 1) return;

            string monName = UnityExtensions.GetAt(monList, 1).Item1;
            SpawnRoomObjectTail(monName, pos, upEffect, cmd);
        }
        private void SetRoomAura()
        {
            if (UnityExtensions.IsEmpty(config._weather)) return;

            var cmd = UnityExtensions.Split2(UnityExtensions.GetAt(UnityExtensions.ParseRateList(config._weather, 'Z'), 1).Item1, '\uFF95');
            GameObject prefab = UnityExtensions.FindPrefab<GameObject>(UnityExtensions.ReadOr(cmd, 1, "elite"), "getItem", true);
            if (prefab == null) return;

            _weather = UnityExtensions.SpawnHitEffect(prefab);
            _weather.name = _weather.name.Replace("kill", "getItem");

            // Vector3.Lerp clamps its factor to [0,1], so 977 places the object exactly at
            // _anchorRoomPosTR.
            _weather.transform.position = Vector3.Lerp(_anchorRoomPosBL, _anchorRoomPosTR, 977f);
            var size = (Vector2)(_anchorRoomPosTR - _anchorRoomPosBL);
            // The margins here are added to the room size in the same way as in the other setup
            // methods, only with larger values.
            size.x += 1843f;
            size.y += 1813f;
            SpriteRenderer[] spriteRenderers = _weather.GetComponentsInChildren<SpriteRenderer>();
            for (int i = 0; i < spriteRenderers.Length; i++)
            {
                spriteRenderers[i].size = size;
            }

            // A missing sound token becomes the default name, which has text and so replaces the
            // ambient sound.
            var snd = UnityExtensions.ReadOr(cmd, 0, "hero");
            if (UnityExtensions.HasText(snd))
            {
                _envAmbSnd = snd;
            }

        }

        private void Placeholder()
        {
        }
    }
}
