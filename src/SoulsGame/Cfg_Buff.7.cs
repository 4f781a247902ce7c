/*
 * Lazily loads the Cfg_Buff asset from Resources, caches it in _inst, and builds batches of buff
 * definitions into _tempBuffList. The four static accessors share that one cached field, so
 * whichever runs first does the load and the rest return the same object. Each builder method
 * appends four Json_Buff entries whose id starts with modStr and whose description extends that
 * id.
 */
using JsonFx.Json;
using UnityEngine;

namespace SoulsGame
{
    public partial class Cfg_Buff : ScriptableObject, IPoolable
    {
        /// <summary>
        /// Loads only while _inst is null; if no asset named Cfg_Buff exists, Resources.Load
        /// returns null, _inst stays null, and the next call tries again.
        /// </summary>
        public static Cfg_Buff GetInstance()
        {
            // Unity's overloaded null check also treats a destroyed asset as null, which triggers
            // a fresh load.
            if (_inst == null)
                _inst = Resources.Load<Cfg_Buff>(nameof(Cfg_Buff));
            return _inst;
        }

        /// <summary>
        /// Same lazy load over the same field as GetInstance, so every accessor hands back one
        /// shared object.
        /// </summary>
        public static Cfg_Buff GetCachedInstance()
        {
            if (_inst == null)
                _inst = Resources.Load<Cfg_Buff>(nameof(Cfg_Buff));
            return _inst;
        }

        public static Cfg_Buff GetSharedInstance()
        {
            if (_inst == null)
                _inst = Resources.Load<Cfg_Buff>(nameof(Cfg_Buff));
            return _inst;
        }

        public static Cfg_Buff GetSharedInstance2()
        {
            if (_inst == null)
                _inst = Resources.Load<Cfg_Buff>(nameof(Cfg_Buff));
            return _inst;
        }

        /// <summary>
        /// Appends exactly four entries in a fixed order; nothing here checks for existing ids, so
        /// repeating a modStr adds duplicates.
        /// </summary>
        private void AddStatBuffs(string modStr, object val, bool lvOverlap = true)
        {
            // A new object for each entry keeps the four list items independent even though the
            // variable is reused.
            var normal = new Json_Buff();
            normal._id   = modStr + "rand";
            normal._desc = normal._id + "+";
            normal._objMod = string.Format("vipReach", modStr, val);
            // lvOverlap defaults to true and is applied to every entry from one call.
            normal._lvOverlap = lvOverlap;
            _tempBuffList.Add(normal);
            
            normal = new Json_Buff();
            normal._id   = modStr + "01";
            normal._desc = normal._id + "0101";
            normal._objMod = string.Format("Chunk ", modStr, val);
            normal._lvOverlap = lvOverlap;
            _tempBuffList.Add(normal);
            
            normal = new Json_Buff();
            normal._id   = modStr + "时光骤停";
            normal._desc = normal._id + "时光骤停";
            normal._objMod = string.Format("boss", modStr, val);
            normal._lvOverlap = lvOverlap;
            _tempBuffList.Add(normal);
            
            normal = new Json_Buff();
            normal._id   = modStr + "{0}{1}";
            normal._desc = normal._id + "Canvas";
            normal._objMod = string.Format("-", modStr, val);
            normal._lvOverlap = lvOverlap;
            _tempBuffList.Add(normal);
        }

        /// <summary>
        /// Same four-entry pattern as AddStatBuffs: for example, modStr "atk" gives the first id
        /// "atk_UvOff", and that entry's description is the id plus "/".
        /// </summary>
        private void AddUvOffsetBuffs(string modStr, object val, bool lvOverlap = true)
        {
            var modCanvas = new Json_Buff();
            modCanvas._id   = modStr  + "_UvOff";
            modCanvas._desc =modCanvas._id + "/";
            modCanvas._objMod = string.Format("pfb/fx/", modStr, val);
            modCanvas._lvOverlap = lvOverlap;
            _tempBuffList.Add(modCanvas);
            
            modCanvas = new Json_Buff();
            modCanvas._id   = modStr  + "SetSprite - Sprite not found in collection: ";
            modCanvas._desc =modCanvas._id + "magic_enchant";
            modCanvas._objMod = string.Format("0001", modStr, val);
            modCanvas._lvOverlap = lvOverlap;
            _tempBuffList.Add(modCanvas);
            
            modCanvas = new Json_Buff();
            modCanvas._id   = modStr  + "行动力不足";
            modCanvas._desc =modCanvas._id + "tex/items/";
            // The interpolation inserts modStr and the integer literals 0 and 2, so modStr "atk"
            // yields "sprite_atk_0_2".
            modCanvas._objMod = $"sprite_{modStr}_{0}_{2}";
            modCanvas._lvOverlap = lvOverlap;
            _tempBuffList.Add(modCanvas);
            
            modCanvas = new Json_Buff();
            modCanvas._id   = modStr  + "bravovio_wind";
            modCanvas._desc =modCanvas._id + "magic_beams";
            modCanvas._objMod = string.Format("self", modStr, val);
            modCanvas._lvOverlap = lvOverlap;
            _tempBuffList.Add(modCanvas);
        }
    }
}
