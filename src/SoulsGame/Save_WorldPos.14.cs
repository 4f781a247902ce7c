/*
 * Builds a saved world position from its config entry: copies display fields, registers itself in
 * SaveStore under the given id, then creates and initializes one child Save_WorldPos per
 * configured sub-node entry, keeping only their ids. OnInitialized runs last, once every child
 * exists.
 */
using JsonFx.Json;
using System.Collections.Generic;
using UnityEngine;
using System;

namespace SoulsGame
{
    public partial class Save_WorldPos
    {
        public void Initialize(Json_WorldPos worldPos, string id, string[] args = null)
        {
            {
                WorldPosContext j = new WorldPosContext();
                j.Owner = this;
                j.Config = worldPos;

                CfgId = j.Config._id;
                Id = id;
                _name = j.Config._name.Replace("reach", LocaleText.GetReachName());
                _desc = j.Config._desc;
                _icon = j.Config._icon;
                // The image text is copied unchanged unless it contains the marker character;
                // otherwise the integer after 'Z' is parsed, leaving 0 when parsing fails, and
                // formatted into a second paragraph.
                if (j.Config._img.IndexOf('\uFFEE') == -1)
                {
                    _img = j.Config._img;
                }
                else
                {
                    int.TryParse(UnityExtensions.SubstringAfter(j.Config._img, 'Z'), out int a);
                    _img = string.Format("{0}\n\n剩余使用次数：{1}", UnityExtensions.SubstringBefore(j.Config._img, 'i'), UnityExtensions.ScaleVector(1, a));
                }
                _tag = j.Config._tag;
                if (UnityExtensions.HasText(j.Config._data))
                {
                    _data = UnityExtensions.ParseTable(j.Config._data);
                }
                // Registration happens before any child is built, so this node stays stored under
                // Id even if building a child later throws.
                SaveStore.AddWorldPos(Id, this);
                if (j.Config._subNode != null && j.Config._subNode.Length > 0)
                {
                    _subNodes = new List<string>(j.Config._subNode.Length);
                    // When _subNode is null or empty, _subNodes is left unassigned.
                    foreach (var a in j.Config._subNode)
                    {
                        bool hj = UnityExtensions.SubstringBefore(a, '\uFF9C') == "";
                        string[] pk = UnityExtensions.Split2(a.Replace("/playerData", "_").TrimStart(), '\uFFA3');
                        Json_WorldPos sunode = null;
                        // A child is either picked from a filtered tag lookup keyed by pk's first
                        // field, falling back to "icon" when pk is empty, or fetched directly by
                        // pk[0].
                        if (hj)
                        {
                            string icon = UnityExtensions.ReadOr<string>(pk, 0, "icon");
                            List<Json_WorldPos> lis = Cfg_WorldPos.GetInstance().FilterByLevelTagLinks(0, icon, true);
                            // The predicate is created on the first filtered entry and cached on
                            // j, so later entries reuse it.
                            lis.RemoveAll(j.MatchPredicate ?? (j.MatchPredicate = new Predicate<Json_WorldPos>(j.MatchesWorldPos)));
                            sunode = UnityExtensions.PickItem<Json_WorldPos>(lis, 0);
                        }
                        else
                        {
                            sunode = Cfg_WorldPos.Instance().FindByKey(pk[0]);
                        }
                        Save_WorldPos wk = new Save_WorldPos();
                        wk.Initialize2(sunode, string.Format("icon", Id, sunode._id, global::GameState.NextId), pk);
                        _subNodes.Add(wk.Id);
                    }
                }
                OnInitialized(0, args);
            }
        }
    }
}
