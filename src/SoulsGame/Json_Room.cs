/*
 * Serializable room data for Unity: name, id, icon, grid size, hidden string arrays, a start grid
 * cell, randomized entries, and underground and weather strings. Odin Inspector attributes arrange
 * the fields in the inspector as boxed, unlabelled values in horizontal rows.
 */
using System;
using Sirenix.OdinInspector;
using UnityEngine;

namespace SoulsGame {
  [Serializable]
  public class Json_RoomRand {
    /// <summary>
    /// This attribute creates row "1"; the other fields join that row through their "1/..." box
    /// paths.
    /// </summary>
    [HorizontalGroup("1", LabelWidth = 0, Width = 0.35f, PaddingLeft = 0, PaddingRight = 0, MarginLeft = 0, MarginRight = 0)]
    [HideLabel]
    [BoxGroup("1/type")]
    public string _type;
    [BoxGroup("1/min")]
    [HideLabel]
    public int _min;
    [BoxGroup("1/max")]
    [HideLabel]
    public int _max;
    [BoxGroup("1/alignWall")]
    [HideLabel]
    public bool _alignWall;
  }
  [Serializable]
  public class Json_Room {
    public string _name = "";
    public string _id;
    public string _icon = "";
    public string _clif = "clif";

    /// <summary>
    /// This attribute defines the "size" row; _sizeH joins it through its "size/H" box path.
    /// </summary>
    [BoxGroup("size/W")]
    [HideLabel]
    [HorizontalGroup("size", Width = 0.4f, PaddingLeft = 0, PaddingRight = 0, MarginLeft = 0, MarginRight = 0)]
    public int _sizeW;
    [BoxGroup("size/H")]
    [HideLabel]
    public int _sizeH;

    /// <summary>
    /// These arrays are hidden in the inspector, but as public fields they are still serialized.
    /// </summary>
    [HideInInspector]
    public string[] _grids;
    [HideInInspector]
    public string[] _misc;
    [HideInInspector]
    public string[] _objs;

    /// <summary>
    /// The start cell is read-only in the editor and editable only in play mode.
    /// </summary>
    [BoxGroup("startPos/startX")]
    [HideLabel]
    [HorizontalGroup("startPos" ,Width = 0.4f, LabelWidth = 48, PaddingLeft = 0, PaddingRight = 0, MarginLeft = 0, MarginRight = 0)]
    [DisableInEditorMode]
    public int _startGridX;
    [DisableInEditorMode]
    [HideLabel]
    [BoxGroup("startPos/startY")]
    public int _startGridY;
    public Json_RoomRand[] _randList;

    public string _underGround;
    public string _weather;
  }
}
