/// <summary>
/// Collects the fixed strings and numbers the game shares: generation modes, mission kinds, grid
/// and spawn tags, trigger names, config file names, resource folder prefixes, save keys, and a few
/// integer values. It also builds a config folder path and two solid-color textures when the class
/// is first used. The folder prefixes end in a slash, while the config names start with one.
/// </summary>
public static class ResourcePaths {
 public const string GenModeRandom = "rand";
 public const string GenModeOnePath = "1path";
 public const string GenModeTree = "tree";
 public const string MissionKill = "kill";
 public const string MissionGetItem = "getItem";
 public const string MissionClear = "clear";
 public const string MissionReach = "reach";
 public const string MissionVipReach = "vipReach";
 public const string MissionKia = "kia";
 public const string GridAbyss = "abyss";
 public const string GridWall = "wall";
 public const string GridBlock = "block";
 public const string SpawnMonMelee = "mon_melee";
 public const string SpawnMonDefense = "mon_defense";
 public const string SpawnMonRange = "mon_range";
 public const string SpawnMonSp = "mon_sp";
 public const string SpawnMonElite = "mon_elite";
 public const string SpawnMonBoss = "mon_boss";
 public const string SpawnItemGold = "item_gold";
 public const string SpawnItemCommon = "item_common";
 public const string SpawnItemRare = "item_rare";
 public const string SpawnStartPos = "sp_startPos";
 public const string SpawnEndPos = "sp_endPos";
 public const string SpawnTarget = "sp_target";
 public const string TriggerKill = "kill";
 public const string TriggerWave = "wave";
 public const string TriggerDel = "del";
 public const string TagRoomBorder = "roomBorder";
 public const string TagShieldBlock = "shieldBlock";
 public const string TagCrushAble = "crushAble";
 public const string JsonObjs = "/objs";
 public const string JsonCards = "/cards";
 public const string JsonGrids = "/grids";
 public const string JsonBattles = "/battles";
 public const string JsonDungeons = "/dungeons";
 public const string JsonBuffs = "/buffs";
 public const string JsonCamp = "/camp";
 public const string JsonTroops = "/troops";
 public const string JsonMission = "/mission";
 public const string JsonItems = "/items";
 public const string JsonRelics = "/relics";
 public const string JsonTrueNames = "/trueNames";
 public const string JsonCardSkills = "/cardSkills";
 public const string JsonWorldPos = "/worldPos";
 public const string JsonQuest = "/quest";
 public const string PrefabEnv = "pfb/env/";
 public const string PrefabObjs = "pfb/objs/";
 public const string PrefabGridMisc = "pfb/gridMisc/";
 public const string PrefabSkills = "pfb/skills/";
 public const string PrefabFx = "pfb/fx/";
 public const string PrefabItems = "pfb/items/";
 public const string TexObjs = "tex/objs/";
 public const string TexCards = "tex/cards/";
 public const string TexFx = "tex/fx/";
 public const string TexUi = "tex/ui/";
 public const string TexUiIcon = "tex/ui/ic/";
 public const string TexItems = "tex/items/";
 public const string TexSkills = "tex/skills/";
 public const string AudioSnd = "audio/snd/";
 public const string AudioCv = "audio/cv/";
 /// <summary>
 /// These integers are kept as they stand; their names give only their value, not their use.
 /// </summary>
 public const int Value48 = 48;
 public const int Value49 = 49;
 public const int Value50 = 50;
 public const int Value52 = 52;
 public const int Value60 = 60;
 public const int Value101 = 101;
 public const int Value200 = 200;
 public const int Value300 = 300;
 public const int Value3000 = 3000;
 public const string TrueString = "true";
 public const string KeyTown = "town";
 public const string KeyWorkshop = "workshop";
 public const string KeyBlackWorkshop = "blackWorkshop";
 public const string KeyShop = "shop";
 public const string KeyBlackShop = "blackShop";
 public const string KeyTavern = "tavern";
 public const string KeyRunDate = "runDate";
 public const string KeyLv = "lv";
 public const string KeyProduct = "product";
 public const string KeyProductList = "productList";
 public const string KeyRelation = "relation";
 public const string KeyTradeValue = "tradeValue";
 public const string KeyGoldRestore = "goldRestore";
 public const string KeyGold = "gold";
 public const string KeyTavernSlotFlag = "tavernSlotFlag";
 /// <summary>
 /// Builds a 16 by 16 RGBA4444 texture without mipmaps, filled with one color. If no color is
 /// passed, default(Color) gives every channel zero, so the texture is transparent black.
 /// </summary>
 private static UnityEngine.Texture2D CreateSolidTexture(UnityEngine.Color color = default(UnityEngine.Color)) {
  UnityEngine.Texture2D texture = new UnityEngine.Texture2D(16, 16, UnityEngine.TextureFormat.RGBA4444, false);
  // 256 is 16 times 16: SetPixels here needs one entry for each pixel of the texture.
  UnityEngine.Color[] pixels = new UnityEngine.Color[256];
  for (int i = 0; i < pixels.Length; i++) {
   pixels[i] = color;
  }
  texture.SetPixels(pixels);
  // Apply copies the pixels set on the CPU to the GPU; without it the texture would not show the
  // fill color.
  texture.Apply();
  return texture;
 }
 /// <summary>
 /// Replace changes every "/Assets" in the data path, so "/proj/Assets" becomes "/proj/cfg".
 /// </summary>
 public static readonly string BasePath = UnityEngine.Application.dataPath.Replace("/Assets", "/cfg");
 /// <summary>
 /// These fields are set once, when the class is first used. The Texture2D constructor is a Unity
 /// main-thread API, so that first use has to happen on the main thread.
 /// </summary>
 public static readonly UnityEngine.Texture2D WhiteTexture = CreateSolidTexture(UnityEngine.Color.white);
 public static readonly UnityEngine.Texture2D ClearTexture = CreateSolidTexture(UnityEngine.Color.clear);
}
