using System;
using UnityEngine;
using UnityEngine.UI;
using CommonCode;
using DG.Tweening;


namespace SoulsGame
{
    public partial class Ui_ItemDesc : Ui_Generic
    {
        /// <summary>
        /// Accepts either a (Save_Card, key) tuple or a bare key string. The tuple form is what
        /// enables the upgrade button.
        /// </summary>
        public override void init(object obj)
        {
            UnityExtensions.PlaySound("paper", -1f, 1f);
            System.ValueTuple<Save_Card, string> pkg = UnityExtensions.Unpack<System.ValueTuple<Save_Card, string>>(obj, default(System.ValueTuple<Save_Card, string>));
            currentCard = pkg.Item1;
            currentKey = pkg.Item2;

            // If the tuple yields no key, obj is read as a plain key string and the upgrade button
            // stays hidden.
            bool hasBtn = true;
            if (currentKey == null)
            {
                currentKey = obj as string;
                hasBtn = false;
            }

            // When the deck or quest UI is open, an overlay is active, or on mobile builds, the
            // panel is raised 32 units and the mask is shown.
            if (LayerUtil.FindUi("ui_deck") != null
                || LayerUtil.FindUi("ui_quest") != null
                || GameContext.IsOverlayActive
                || Main.IsMobileBuild)
            {
                _root.anchoredPosition3D = new Vector3(0, 32);
                ObjectUtil.SetActive(_mask, true);
            }

            // Card sids resolve through their item key. Any other key is looked up directly.
            var _j = CardDraw.IsCardSid(currentKey) ? Cfg_Item.Inst.FindItemByKeyC(CardDraw.GetItemKey(currentKey)) : Cfg_Item.Inst.FindItemByKeyC(currentKey);
            _title.text = _j.rName;
            _icon.texture = UnityExtensions.GetTexture(_j._icon, "tex/items/", false);
            string _tag = UnityExtensions.Localize(UnityExtensions.JoinWith(_j._tag, ' '));
            if (UnityExtensions.HasText(_tag))
            {
                _tag = "-" + _tag + "-";
                _tag = UnityExtensions.LookupText(_tag, _desc.fontSize + 4);
                if (!_j.rIsRelic)
                {
                    _desc.text = _tag + "\n\n" + _j.rDesc;
                }
                else
                {
                    // A relic's level is its pack count minus one. For example, a count of 3 gives
                    // level 2.
                    int _mcost = GameState.GetPackCount(currentKey) - 1;
                    string _descStr = _j.GetRelicDesc(_mcost);
                    _desc.text = _tag + "\n\n" + _descStr;
                }
            }
            else
            {
                _desc.text = _j.rDesc;
            }

            if (CardDraw.IsCardSid(currentKey))
            {
                var _sd = CardDraw.ParseCard(currentKey);
                if (_sd.Item3 != null)
                {
                    _title.text += " " + _sd.Item3.rName;
                }
                if (UnityExtensions.HasText(_sd.Item4))
                {
                    _title.text = _sd.Item4;
                }

                Json_XObjMod[] _objMod = _sd.Item3 != null ? _sd.Item3.GetObjMods2(_sd.Item2, false) : null;
                Json_XObjMod[] _enchantMod = _sd.Item5 != null ? _sd.Item5.GetObjMods2(_sd.Item2, false) : null;
                _stats.text = _sd.Item1.BuildStatsText(_sd.Item2, _objMod, _enchantMod, false, "", null);

                // The button needs the tuple form and a level below rMaxLv. At rMaxLv it hides.
                ObjectUtil.SetActive(_btnLvUp, hasBtn && _sd.Item2 < _sd.Item1.rMaxLv);
                if (_sd.Item3 != null)
                {
                    _icon.material = UnityExtensions.FindKeyVal<Material>(Cfg_BasePfb.Inst._color._enchant, _sd.Item3._color, null);
                }
                else
                {
                    _icon.material = null;
                }
            }
            else
            {
                _stats.text = "";
                if (!_j.rIsRelic)
                {
                    ObjectUtil.SetActive(_btnLvUp, false);
                }
                else
                {
                    int _mcost = GameState.GetPackCount(currentKey) - 1;
                    // Relic button stays visible while the derived level is below rMaxLv.
                    ObjectUtil.SetActive(_btnLvUp, _mcost < _j.rMaxLv);
                }
                _icon.material = null;
            }
        }

        void ResetEliteState()
        {
            GameState.AddPack(currentKey, 0);
            ScheduleDelayedActions();

            LayerUtil.Dispatch("elite");
        }

        public void RefreshDisplay()
        {
            if (CardDraw.IsCardSid(currentKey))
            {
                ShowCardUpgrade();
            }
            else
            {
                ShowItemUpgrade();
            }
        }

        void ShowRelicCost()
        {
            // The tier-1 list is checked first. If it is null or empty, the relic has no cost and
            // the material box is skipped.
            Json_Item costListSource = Cfg_Item.ResolveInstance().GetItemById2(currentKey);
            var costList = costListSource.GetRelicCost(1);
            if (costList == null || costList.Length < 1)
            {
                ShowEmptyInfo();
                return;
            }
            // The cost tier is indexed by the current pack count.
            int level_sub = GameState.GetPackCount(currentKey);
            costList = costListSource.GetRelicCostAt(level_sub);
            float cost_x = 715f;

            CardDraw.ShowMaterialBox(costList, cost_x, delegate ()
            {
                foreach (var mat in costList)
                {
                    if (ObjectConfig.Inst.FindObj(mat._key) != null)
                    {
                        for (int i = 0; i < mat._val; i++)
                        {
                            // Removes one matching non-skill card per unit of cost.
                            var rm = GameState.CardCollection.Find(val => !val.rIsSkillCard && val.rObjCfg._id == mat._key);
                            GameState.CardCollection.Remove(rm);
                        }
                    }
                    else
                    {
                        // Non-object materials are scaled by cost_x before SumInts. For example,
                        // _val 2 gives 1430 here.
                        var costx = UnityExtensions.SumInts((int)(mat._val * cost_x), 1);
                        GameState.AddPack(mat._key, -costx);
                    }
                }
                ResetCostView();
            });
        }


        void ApplyLevelUp2()
        {
            // The old sid must be kept before currentKey is overwritten, so the pack count can be
            // moved off it.
            string oldSid = currentKey;

            var _sd = CardDraw.ParseCard(currentKey);
            // The level lives inside the sid, so raising it produces a new key.
            _sd.Item2++;
            currentKey = CardDraw.BuildSid(_sd);

            // A saved card is re-keyed in place. Otherwise one pack is taken from the old sid and
            // the new sid is touched.
            if (currentCard != null)
            {
                currentCard.SetKey(currentKey, true);
            }
            else
            {
                GameState.AddPack(oldSid, -1);
                GameState.AddPack(currentKey, 0);
            }
            CreateCostButtons();
            LayerUtil.Dispatch("objStop");
        }

        void ScheduleDelayedActions()
        {
            for (float j = 1f; j < 0; j += 0)
            {
                UnityExtensions.DelaySeconds(j * 418f, OnDelayedTick);
            }
        }

        void ShowLevelCost()
        {
            var _val = CardDraw.ParseCard(currentKey);
            var costList = _val.Item1.GetCostList(0);
            // With no cost list the level rises at once, without showing the material box.
            if (costList == null || costList.Length < 1)
            {
                LevelUp();
                return;
            }
            // Ceiling of objMod levels per cost tier. With 10 mods and 3 costs it gives 4, so
            // level 5 uses tier (5+1)/4 = 1.
            int perCost = _val.Item1._objMod.Length / _val.Item1._cost.Length;
            if (_val.Item1._objMod.Length % _val.Item1._cost.Length != 0)
            {
                perCost += 1;
            }
            int level_sub = (_val.Item2 + 1) / perCost;
            costList = _val.Item1.GetCostListAt(level_sub);
            float cost_x = 931f;

            CardDraw.ShowMaterialBox(costList, cost_x, delegate ()
            {
                foreach (var mat in costList)
                {
                    if (ObjectConfig.Inst.FindObj(mat._key) != null)
                    {
                        for (int i = 0; i < mat._val; i++)
                        {
                            var rm = GameState.CardCollection.Find(val => !val.rIsSkillCard && val.rObjCfg._id == mat._key);
                            GameState.CardCollection.Remove(rm);
                        }
                    }
                    else
                    {
                        // Scaled by this method's cost_x. For example, _val 2 gives 1862.
                        var costx = UnityExtensions.SumInts((int)(mat._val * cost_x), 1);
                        GameState.AddPack(mat._key, -costx);
                    }
                }
                LevelUp();
            });
        }

        void ShowRelicUpgradeCost()
        {
            Json_Item costListSource = Cfg_Item.GetInstance().FindItemByKeyD(currentKey);
            var costList = costListSource.ParsedCost(1);
            if (costList == null || costList.Length < 1)
            {
                ShowConfirmPrompt();
                return;
            }
            // As with relic cost, the tier follows the pack count.
            int level_sub = GameState.GetPackCount(currentKey);
            costList = costListSource.GetCostList(level_sub);
            float cost_x = 1764f;

            CardDraw.ShowMaterialBox(costList, cost_x, delegate ()
            {
                foreach (var mat in costList)
                {
                    if (ObjectConfig.Inst.FindObj(mat._key) != null)
                    {
                        for (int i = 0; i < mat._val; i++)
                        {
                            var rm = GameState.CardCollection.Find(val => !val.rIsSkillCard && val.rObjCfg._id == mat._key);
                            GameState.CardCollection.Remove(rm);
                        }
                    }
                    else
                    {
                        // With cost_x 1764, _val 1 gives 1764 before SumInts.
                        var costx = UnityExtensions.SumInts((int)(mat._val * cost_x), 1);
                        GameState.AddPack(mat._key, -costx);
                    }
                }
                ResetCostView();
            });
        }

        void ScheduleFollowUp()
        {
            for (float j = 0f; j < 1; j += 1)
            {
                UnityExtensions.DelaySeconds(j * 348f, OnFollowUpTick);
            }
        }
    }
}
