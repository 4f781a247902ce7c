/*
 * Keeps the game's persistent data in one in-memory dictionary and moves it to and from storage.
 * Callers write values with setData, either at the top level or inside a named group dictionary,
 * and read them back with getData, which converts stored values to the requested type or falls
 * back to a default. On save, the whole dictionary is serialized either into a single PlayerPrefs
 * string or into a playerData file under the current save folder, optionally wrapped inside a
 * SaveDataBase subclass. The load methods replace the dictionary with what was stored, so values
 * set before loading are lost.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace CommonCode
{
    public class SaveLoad : MonoBehaviour
    {
        /// <summary>
        /// Holds top-level values and group dictionaries together under string keys; setData and
        /// getData tell them apart by checking whether an entry is a Dictionary&lt;string,
        /// object&gt;.
        /// </summary>
        private Dictionary<string, object> _saveData = new Dictionary<string, object>(128);
        /// <summary>
        /// The single PlayerPrefs key that holds the whole serialized save.
        /// </summary>
        private const string SaveKey = "save";
        [SerializeField]
        private bool _isEncode;
        [SerializeField]
        private string _curSaveName = "Player";
        [SerializeField]
        private bool _useUnitySave = true;
        /// <summary>
        /// Raised at the start of save, before serializing, so handlers can still push their latest
        /// values into the dictionary.
        /// </summary>
        public event Action Saving;

        public void setData(string group, string key, object value)
        {
            _saveData.TryGetValue(group, out object targetGroup);
            // If the group key already holds a non-dictionary value, that value is overwritten by
            // a new empty group.
            if(targetGroup == null || !(targetGroup is Dictionary<string, object>))
            {
                targetGroup = new Dictionary<string, object>(128);
                _saveData[group] = targetGroup;
            }
            (targetGroup as Dictionary<string, object>)[key] = value;
        }

        /// <summary>
        /// Shares its key space with group names, so the same key can replace a whole group.
        /// </summary>
        public void setData(string key, object value)
        {
            _saveData[key] = value;
        }
        
        /// <summary>
        /// An empty or unreadable store yields null, which becomes an empty dictionary so later
        /// reads fall back to defaults.
        /// </summary>
        public void load()
        {
            if (_useUnitySave)
            {
                string s = PlayerPrefs.GetString(SaveKey, "");
                _saveData = ResourceLoader.ijiijijjijjijijjjjiiiiijiiiiijjiijjjjiiiijijiij<Dictionary<string, object>>(s, _isEncode);
                if (_saveData == null)
                {
                    _saveData = new Dictionary<string, object>();
                }
            }
            else
            {
                string path = getSaveDir() + "/playerData";
                _saveData = ResourceLoader.iijjiiijjiiijjijjijjjjiijijjjjijjiijijjjijiijii<Dictionary<string, object>>(path, _isEncode);
                if (_saveData == null)
                {
                    _saveData = new Dictionary<string, object>();
                }
            }
        }

        /// <summary>
        /// Returns null when nothing was stored, leaving the current dictionary untouched.
        /// </summary>
        public T loadCustom<T>() where T : SaveDataBase
        {
            if (_useUnitySave)
            {
                T customSaveData = ResourceLoader.ijiijijjijjijijjjjiiiiijiiiiijjiijjjjiiiijijiij<T>(PlayerPrefs.GetString(SaveKey, ""), _isEncode);
                if (customSaveData == null)
                {
                    return customSaveData;
                }
                // The dictionary is replaced only when the loaded object actually carries one.
                if (customSaveData._data != null)
                {
                    _saveData = customSaveData._data;
                }
                return customSaveData;
            }
            T fileSaveData = ResourceLoader.iijjiiijjiiijjijjijjjjiijijjjjijjiijijjjijiijii<T>(getSaveDir() + "/playerData", _isEncode);
            if (fileSaveData == null)
            {
                return fileSaveData;
            }
            if (fileSaveData._data != null)
            {
                _saveData = fileSaveData._data;
            }
            return fileSaveData;
        }

        /// <summary>
        /// Registers this component as the shared instance, so it must be awake before other code
        /// reads MonoSingleton&lt;SaveLoad&gt;.Instance.
        /// </summary>
        private void Awake()
        {
            MonoSingleton<SaveLoad>.Instance = this;
        }

        private static string getRootDir()
        {
            return Application.persistentDataPath;
        }
        
        /// <summary>
        /// With customSaveData, the current dictionary is attached to it as _data and the whole
        /// object is written, which loadCustom later reverses.
        /// </summary>
        public void save(object customSaveData = null)
        {
            if(Saving != null)
            {
                Saving();
            }
            
            if (_useUnitySave)
            {
                if (customSaveData == null)
                {
                    string s = ResourceLoader.ijiiijjjjijjijiijjijjijjjiiiiijiiiijjjjjjijijjj(_saveData, _isEncode);
                    PlayerPrefs.SetString(SaveKey, s);
                    PlayerPrefs.Save();
                }
                else
                {
                    SaveDataBase saveDataBase = customSaveData as SaveDataBase;
                    // Anything other than a SaveDataBase subclass throws before anything is
                    // written.
                    if(!(customSaveData is SaveDataBase))
                        throw new UnityException("customSaveData is not child class of SaveDataBase");
                    saveDataBase._data = _saveData;
                    string s = ResourceLoader.ijiiijjjjijjijiijjijjijjjiiiiijiiiijjjjjjijijjj(saveDataBase, _isEncode);
                    PlayerPrefs.SetString(SaveKey, s);
                }
            }
            else
            {
                // The save folder is created on demand, because the file write needs it to exist.
                string path = getSaveDir();
                if(!Directory.Exists(path))
                    Directory.CreateDirectory(path);
                string savePath = path + "/playerData";
                if(customSaveData == null)
                    ResourceLoader.ijjijiijiiijijijiijjijjijiijijiiijjijjjijijiiij(_saveData, savePath, _isEncode);
                else
                {
                    SaveDataBase saveDataBase = customSaveData as SaveDataBase;
                    if(!(customSaveData is SaveDataBase))
                        throw new UnityException("customSaveData is not child class of SaveDataBase");
                    saveDataBase._data = _saveData;
                    ResourceLoader.ijjijiijiiijijijiijjijjijiijijiiijjijjjijijiiij(saveDataBase, savePath, _isEncode);
                }
            }
        }
        
        /// <summary>
        /// Returns defaultValue when the group is missing, is not a dictionary, or lacks the key.
        /// </summary>
        public T getData<T>(string group, string key, T defaultValue)
        {
            if(!_saveData.TryGetValue(group, out object targetGroup))
                return defaultValue;
            if(!(targetGroup is Dictionary<string, object>))
                return defaultValue;
            if (!(targetGroup as Dictionary<string, object>).TryGetValue(key, out object value))
            {
                return defaultValue;
            }
            if (value is T)
            {
                return (T) value;
            }
            try
            {
                TypeCode typeCode = Convert.GetTypeCode(value);
                // TypeCode.Empty (null) and TypeCode.Object (types without IConvertible) cannot go
                // through Convert.ChangeType, so a direct cast is tried instead.
                if (typeCode <= TypeCode.Object)
                {
                    return ((T) value);
                }
                // Converts to the runtime type of defaultValue; for example, a stored long 5 read
                // with int default 0 becomes int 5.
                return ((T) Convert.ChangeType(value, defaultValue.GetType()));
            }
            catch
            {
                // Any failed cast or conversion, including a null defaultValue here, returns the
                // default.
                return defaultValue;
            }
        }

        /// <summary>
        /// Same lookup and conversion as the group overload, but on top-level entries only.
        /// </summary>
        public T getData<T>(string key, T defaultValue)
        {
            if(!_saveData.TryGetValue(key, out object value))
                return defaultValue;
            if (value is T)
            {
                return (T) value;
            }
            try
            {
                TypeCode typeCode = Convert.GetTypeCode(value);
                if (typeCode <= TypeCode.Object)
                {
                    return ((T) value);
                }
                return ((T) Convert.ChangeType(value, defaultValue.GetType()));
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// An empty key clears every entry and group; otherwise one top-level key or whole group is
        /// removed.
        /// </summary>
        public void delData(string key = "")
        {
            if (key.Length == 0)
            {
                _saveData.Clear();
            }
            else
            {
                _saveData.Remove(key);
            }
        }
        
        /// <summary>
        /// Does nothing when the group is missing or not a dictionary.
        /// </summary>
        public void delData(string group, string key)
        {
            _saveData.TryGetValue(group, out object targetGroup);
            if(targetGroup == null || !(targetGroup is Dictionary<string, object>))
            {
                return;
            }
            (targetGroup as Dictionary<string, object>).Remove(key);
        }

        /// <summary>
        /// Builds persistentDataPath/Saves/_curSaveName/fileName; for example, with the default
        /// "Player" and "a.dat" the path ends Saves/Player/a.dat.
        /// </summary>
        public string getSavePath(string fileName)
        {
            return string.Format("{0}/Saves/{1}/{2}", getRootDir(), _curSaveName, fileName);
        }
        
        public string getSaveDir()
        {
            return string.Format("{0}/Saves/{1}", getRootDir(), _curSaveName);
        }
    }
}
