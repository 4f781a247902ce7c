namespace SoulsGame {
 [System.Serializable]
 public class Json_Dungeon : IIndexed {
  public string _id = "";
  public string _name = "";
  public string _desc = "";
  public int _gameLv;
  public string _tag = "";
  public int _weight;
  public string[] _data;
  public string _genMode;
  public string _rooms;
  public string[] _randRooms;
/// <summary>
/// Both the index and GetWeight return _weight, so the index is the weight.
/// </summary>
public int GetIndex(){return _weight;}
public int GetWeight(){return _weight;}
}}
