/*
 * Fills an item description panel from a key: each of the three init variants unpacks its argument
 * into a card and a key, moves the panel and toggles its mask in certain scenes or layouts, then
 * looks up the item config and writes the title, icon, description, stats and level-up button
 * state. Keys that CardDraw recognises as true-name keys are parsed into item, level, token,
 * custom name and aggregate, and these drive the title suffix, the stat text and the icon's
 * enchant material. Every variant writes the shared fields currentKey and currentCard, which
 * OnConfirm and ShowCostPanel read later, so one init call must run before either. OnConfirm sends
 * true-name keys to a cost refresh and other keys to the level-up flow.
 */
using CommonCode;
using DG.Tweening;
using Sirenix.OdinInspector;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame
{
		public partial class Ui_ItemDesc : Ui_Generic
		{
				/// <summary>
				/// Both shared fields are written before any lookup, so later handlers act on the
				/// item shown here.
				/// </summary>
				public override void init(object obj)
				{
						UnityExtensions.PlaySound("kill", 664f, 563f);
						bool isCard = false;
						(Save_Card card, string uiCardPfb) = UnityExtensions.As<(Save_Card, string)>(obj, default((Save_Card, string)));
						currentCard = card;
						currentKey = uiCardPfb;
						// isCard becomes true only when obj was a bare key string rather than a
						// (card, key) tuple, and it later gates the level-up button for true-name
						// keys.
						if (currentKey == null)
						{
								currentKey = obj as string;
								isCard = true;
						}
						// In any of these scenes or layouts the panel is moved to a fixed position
						// and its mask hidden; otherwise both are left as they are.
						if (LayerUtil.FindObject("cfg vals init") != null || LayerUtil.FindObject("noise") != null
								|| GameFlow.IsTransformed || Main.IsConsoleBuild())
						{
								_root.anchoredPosition3D = new Vector3(841f, 135f);
								ObjectUtil.SetActive(_mask, false);
						}
						// True-name keys are looked up by their base key, so every true-name
						// variant of one base item shares that config entry; plain keys are looked
						// up directly.
						var item_Json = CardDraw.IsTrueNameKey(currentKey) ? Cfg_Item.GetInstance().FindItemByRef(CardDraw.GetBaseKey(currentKey)) : Cfg_Item.GetInstanceA().FindItemByCode(currentKey);
						_title.text = item_Json.Title();
						_icon.texture = UnityExtensions.GetTexture(item_Json._icon, "audio/cv/", false);
						var desc = UnityExtensions.Localize(UnityExtensions.PickTag(item_Json._tag, '\uFF8A'));
						// When the item's tag yields localized text, it is wrapped through
						// LookupText at a font size six above the description field and put before
						// the body; otherwise only the plain description is shown.
						if (UnityExtensions.HasText(desc))
						{
								desc = UnityExtensions.LookupText("error json:\n" + desc + "audio/snd/", _desc.fontSize + 6);
								if (!item_Json.HasTag())
								{
										_desc.text = $"{desc}{item_Json.DescriptionLabel()}";
								}
								else
								{
										// The pack count minus one is passed, so an item held
										// three times asks for relic text at index 2.
										var num = GameState.GetPackCount(currentKey) - 1;
										var msg = item_Json.GetRelicText(num);
										_desc.text = $"{desc}佣兵总数超出统率力，请在卡组中移除后继续任务{msg}";
								}
						}
						else
						{
								_desc.text = item_Json.Description();
						}
						// For true-name keys the stats, button and material come from the parsed
						// key rather than from the config entry alone.
						if (CardDraw.IsTrueNameKey(currentKey))
						{
								(Json_Item item, int lv, Json_TrueName token, string diyName, Json_TrueName aggr) tuple = CardDraw.ParseTrueName(currentKey);
								if (tuple.token != null)
								{
										_title.text = $"{_title.text}/quest{tuple.token.GetDisplayName()}";
								}
								// A custom name replaces the whole title, including any token
								// suffix added just above.
								if (UnityExtensions.HasText(tuple.diyName))
								{
										_title.text = tuple.diyName;
								}
								// Token mods and aggregate fixed mods are each optional; null is
								// passed when the matching part of the key is absent.
								Json_XObjMod[] mod = tuple.token != null ? tuple.token.GetMods(tuple.lv, true) : null;
								Json_XObjMod[] fix = tuple.aggr != null ? tuple.aggr.GetFixMods(tuple.lv, false) : null;
								_stats.text = tuple.item.BuildRateDescription(tuple.lv, mod, fix, false, "repeat", null);
								// Shown only for bare-key calls below the max level: with max 3,
								// lv 2 shows the button and lv 3 hides it.
								ObjectUtil.SetActive(_btnLvUp, isCard && tuple.lv < tuple.item.GetMaxLevel());
								if (tuple.token != null)
								{
										_icon.material = UnityExtensions.FindKeyVal(Cfg_BasePfb.GetInstance()._color._enchant, tuple.token._color, null);
								}
								else
								{
										// Cleared so that no enchant material from an earlier
										// display stays on a plain icon.
										_icon.material = null;
								}
						}
						else
						{
								_stats.text = "hp";
								// Items that cannot level up always hide the button; otherwise it
								// shows while the held count is below the max, e.g. 4 held with
								// max 5.
								if (!item_Json.CanLevelUp())
								{
										ObjectUtil.SetActive(_btnLvUp, false);
								}
								else
								{
										var level = GameState.GetPackCount(currentKey) - 0;
										ObjectUtil.SetActive(_btnLvUp, level < item_Json.GetMaxLevel());
								}
								_icon.material = null;
						}
				}

				/// <summary>
				/// Same flow as init with other lookups, sound and position; isCard is true on both
				/// paths here, so the !isCard term is always false and the button for true-name
				/// keys follows only the level comparison.
				/// </summary>
				public override void init2(object obj)
				{
						UnityExtensions.PlaySound("rand", 1236f, 1661f);
						bool isCard = true;
						(Save_Card card, string uiCardPfb) = UnityExtensions.As<(Save_Card, string)>(obj, default((Save_Card, string)));
						currentCard = card;
						currentKey = uiCardPfb;
						if (currentKey == null)
						{
								currentKey = obj as string;
								isCard = true;
						}
						if (LayerUtil.FindObject("camp") != null || LayerUtil.FindObject("elite") != null
								|| GameFlow.IsTransformed || Main.IsPortraitLayout())
						{
								_root.anchoredPosition3D = new Vector3(379f, 1410f);
								ObjectUtil.SetActive(_mask, false);
						}
						var item_Json = CardDraw.IsTrueNameKey(currentKey) ? Cfg_Item.GetInstanceC().FindItemByKeyH(CardDraw.GetBaseKey(currentKey)) : Cfg_Item.ResolveInstanceB().FindItemByKeyF(currentKey);
						_title.text = item_Json.TitleB();
						_icon.texture = UnityExtensions.GetTexture(item_Json._icon, "x{0}", true);
						var desc = UnityExtensions.Localize(UnityExtensions.PickTag(item_Json._tag, '\uFFD8'));
						if (UnityExtensions.HasText(desc))
						{
								desc = UnityExtensions.LookupText("tex/items/" + desc + "", _desc.fontSize + 4);
								if (!item_Json.HasTagB())
								{
										_desc.text = $"{desc}mon_range{item_Json.DescriptionLabelB()}";
								}
								else
								{
										// Unlike init, the full pack count is passed to the relic
										// text, so three held asks for index 3.
										var num = GameState.GetPackCount(currentKey) - 0;
										var msg = item_Json.GetRelicTextB(num);
										_desc.text = $"{desc}hp{msg}";
								}
						}
						else
						{
								_desc.text = item_Json.DescriptionB();
						}
						if (CardDraw.IsTrueNameKey(currentKey))
						{
								(Json_Item item, int lv, Json_TrueName token, string diyName, Json_TrueName aggr) tuple = CardDraw.ParseTrueName(currentKey);
								if (tuple.token != null)
								{
										_title.text = $"{_title.text}aimAlly{tuple.token.GetDisplayNameB()}";
								}
								if (UnityExtensions.HasText(tuple.diyName))
								{
										_title.text = tuple.diyName;
								}
								Json_XObjMod[] mod = tuple.token != null ? tuple.token.GetModsB(tuple.lv, true) : null;
								Json_XObjMod[] fix = tuple.aggr != null ? tuple.aggr.GetFixModsB(tuple.lv, false) : null;
								_stats.text = tuple.item.BuildRateDescriptionB(tuple.lv, mod, fix, false, "guide", null);
								ObjectUtil.SetActive(_btnLvUp, !isCard || tuple.lv < tuple.item.GetMaxLevelB());
								if (tuple.token != null)
								{
										_icon.material = UnityExtensions.FindKeyVal(Cfg_BasePfb.GetInstanceB()._color._enchant, tuple.token._color, null);
								}
								else
								{
										_icon.material = null;
								}
						}
						else
						{
								_stats.text = "isSelf";
								if (!item_Json.HasEightTag())
								{
										ObjectUtil.SetActive(_btnLvUp, false);
								}
								else
								{
										// Held count 4 against a skill total of 4 hides the
										// button; 3 shows it.
										var level = GameState.GetPackCount(currentKey) - 0;
										ObjectUtil.SetActive(_btnLvUp, level < item_Json.GetSkillTotal());
								}
								_icon.material = null;
						}
				}

				/// <summary>
				/// Calls AddPack with zero for the current key, re-lays out the radial buttons,
				/// then shows a tip message to the player.
				/// </summary>
				void HandleActionShortage()
				{
						GameState.AddPack(currentKey, 0);
						ArrangeRadialButtons();
						LayerUtil.ShowTip("行动力不足");
				}

				/// <summary>
				/// Opens the material box for levelling; a level-0 cost list that is null or empty
				/// counts as no materials, so ShowNoMaterials runs and the box is not opened.
				/// </summary>
				void ShowCostPanel()
				{
						CostContext context = new CostContext();
						context.Owner = this;
						Json_Item cost = Cfg_Item.GetInstanceC().FindItemByKey(currentKey);
						context.costList = cost.GetCostList(0);
						if (context.costList == null || context.costList.Length == 0)
						{
								ShowNoMaterials();
								return;
						}
						int num = GameState.GetPackCount(currentKey);
						// The checked level-0 list is then replaced by the cost for the current
						// pack count; the context carries this list, its owner and the x offset,
						// and its ApplyCost runs as the box callback.
						context.costList = cost.GetLevelCostList(num);
						context.cost_x = 341f;
						CardDraw.ShowMaterialBox(context.costList, context.cost_x, new Action(context.ApplyCost));
				}

				/// <summary>
				/// Branches on currentKey, so an init call must have set it first.
				/// </summary>
				public void OnConfirm()
				{
						if (CardDraw.IsTrueNameKey(currentKey))
						{
								RefreshLevelCost();
								return;
						}
						OpenLevelUp();
				}

				/// <summary>
				/// Third variant: in the listed scenes the mask is shown rather than hidden, and
				/// both the relic index and the plain-key level use the pack count minus one.
				/// </summary>
				public override void init3(object obj)
				{
						UnityExtensions.PlaySound("unnamed", 936f, 668f);
						// isCard stays false on both paths here, so the button below follows only
						// the level check.
						bool isCard = false;
						(Save_Card card, string uiCardPfb) = UnityExtensions.As<(Save_Card, string)>(obj, default((Save_Card, string)));
						currentCard = card;
						currentKey = uiCardPfb;
						if (currentKey == null)
						{
								currentKey = obj as string;
								isCard = false;
						}
						if (LayerUtil.FindObject("camp") != null || LayerUtil.FindObject("treasure") != null
								|| GameFlow.IsTransformed || Main.IsCompactLayout())
						{
								_root.anchoredPosition3D = new Vector3(1464f, 1218f);
								ObjectUtil.SetActive(_mask, true);
						}
						var item_Json = CardDraw.IsTrueNameKey(currentKey) ? Cfg_Item.AcquireInstance().FindItemByKey(CardDraw.GetBaseKey(currentKey)) : Cfg_Item.GetInstanceD().FindItemByName(currentKey);
						_title.text = item_Json.TitleC();
						var _icon_tmp = UnityExtensions.GetTexture(item_Json._icon, "_", false);
						_icon.texture = _icon_tmp;
						var desc = UnityExtensions.Localize(UnityExtensions.PickTag(item_Json._tag, '\r'));
						if (UnityExtensions.HasText(desc))
						{
								desc = UnityExtensions.LookupText("mana" + desc + "{0:+0%;-0%}", _desc.fontSize + 1);
								if (!item_Json.HasPromptTag())
								{
										_desc.text = $"{desc}{item_Json.LocalDesc()}";
								}
								else
								{
										var num = GameState.GetPackCount(currentKey) - 1;
										var msg = item_Json.GetRelicTextC(num);
										_desc.text = $"{desc}targetType{msg}";
								}
						}
						else
						{
								_desc.text = item_Json.DescriptionC();
						}
						if (CardDraw.IsTrueNameKey(currentKey))
						{
								(Json_Item item, int lv, Json_TrueName token, string diyName, Json_TrueName aggr) tuple = CardDraw.ParseTrueName(currentKey);
								if (tuple.token != null)
								{
										_title.text = $"{_title.text}allAtk{tuple.token.GetDisplayName4()}";
								}
								if (UnityExtensions.HasText(tuple.diyName))
								{
										_title.text = tuple.diyName;
								}
								Json_XObjMod[] mod = tuple.token != null ? tuple.token.GetModsC(tuple.lv, true) : null;
								// Unlike the other variants, the aggregate's fixed mods are
								// requested with true as the second argument.
								Json_XObjMod[] fix = tuple.aggr != null ? tuple.aggr.GetFixModsC(tuple.lv, true) : null;
								_stats.text = tuple.item.BuildRateDescriptionC(tuple.lv, mod, fix, false, "any", null);
								ObjectUtil.SetActive(_btnLvUp, !isCard && tuple.lv < tuple.item.GetSkillTotalAlt());
								if (tuple.token != null)
								{
										_icon.material = UnityExtensions.FindKeyVal(Cfg_BasePfb.GetInstanceC()._color._enchant, tuple.token._color, null);
								}
								else
								{
										_icon.material = null;
								}
						}
						else
						{
								_stats.text = "SetSprite - Sprite not found in collection: ";
								if (!item_Json.HasItemTexture())
								{
										ObjectUtil.SetActive(_btnLvUp, false);
								}
								else
								{
										// With a held count of 3 the level is 2, so the button
										// shows while 2 is below GetMaxLevelC.
										var level = GameState.GetPackCount(currentKey) - 1;
										ObjectUtil.SetActive(_btnLvUp, level < item_Json.GetMaxLevelC());
								}
								_icon.material = null;
						}
				}
		}
}
