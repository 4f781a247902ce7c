/*
 * Holds the dungeon config table as a ScriptableObject singleton that is loaded from Resources the
 * first time Inst is read. Editor buttons either clear the serialized array or merge entries from
 * a dungeons JSON file into it, replacing entries by id or appending new ones. Get looks up
 * entries by id through a hashtable built from the array on its first call.
 */
using System.Collections;
using UnityEngine;
using Sirenix.OdinInspector;

namespace SoulsGame {
[CreateAssetMenu(menuName = "Cfg/"+nameof(Cfg_Dungeon))]
public class Cfg_Dungeon : ScriptableObject, IPoolable
{
    static Cfg_Dungeon _inst;

    [SerializeField]
    Json_Dungeon[] _initDungeons;

    Hashtable _bufDungeons;

    public static Cfg_Dungeon Inst
    {
        get
        {
            // Resources.Load returns null when no asset of that name exists, so the load is tried
            // again on every access until it succeeds.
            if (_inst == null)
            {
                _inst = Resources.Load<Cfg_Dungeon>(nameof(Cfg_Dungeon));
            }
            return _inst;
        }
    }

    [Button]
    public void ResetTable()
    {
        _initDungeons = new Json_Dungeon[]{};
    }

    [Button]
    public void ReloadFromFile()
    {
        var loaded = ResourceLoader.LoadFromFile<Json_Dungeon[]>(ResourcePaths.BasePath + "/dungeons", false);
        if (loaded == null)
        {
            Debug.LogError("cfg file error");
            return;
        }

        foreach (var entry in loaded)
        {
            // Entries without an id are skipped entirely, including the tag change.
            if (!UnityExtensions.IsEmpty(entry._id))
            {
                // An empty tag becomes "dungeon", and a tag "boss" becomes "boss dungeon".
                entry._tag = UnityExtensions.IsEmpty(entry._tag) ? "dungeon" : entry._tag + " dungeon";
                var (found, index) = UnityExtensions.FindWithIndex(_initDungeons, v => v._id == entry._id);
                // A null match means the id is new, so the entry is appended; otherwise it
                // replaces the old entry in place.
                if (found != null)
                {
                    _initDungeons[index] = entry;
                }
                else
                {
                    _initDungeons = UnityExtensions.Append(_initDungeons, entry);
                }
            }
        }
        Debug.Log(string.Format("dungeon update : {0}", _initDungeons.Length));

        if (ResourceLoader.LoadFromFile<Json_Dungeon[]>(ResourcePaths.BasePath + "/camp", false) == null)
        {
            Debug.LogError("cfg file error");
        }
    }

    void InitBuffer()
    {
        // Built once, on the first lookup. Entries merged later by ReloadFromFile are not seen while
        // this buffer exists.
        if (_bufDungeons == null)
        {
            _bufDungeons = new Hashtable(128);
            foreach (var dungeon in _initDungeons)
            {
                // If two entries share an id, the later one in the array wins.
                _bufDungeons[dungeon._id] = dungeon;
            }
        }
    }

    public Json_Dungeon Get(string id)
    {
        InitBuffer();
        // Unknown ids yield null rather than throwing.
        return _bufDungeons[id] as Json_Dungeon;
    }
}
}
