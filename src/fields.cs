/// <summary>
/// Holds shared string constants for message names and unit tags, so senders and receivers compare
/// one spelling. Each MsgNames value is the camelCase form of its member name, e.g. ObjHitEnd is
/// "objHitEnd".
/// </summary>
public static class MsgNames
{
	public const string SaveCardData = "saveCardData";
	public const string ObjHint = "objHint";
	
	public const string NewTurn = "newTurn";
	public const string PlayerEnd = "playerEnd";
	
	public const string EndTurn = "endTurn";
	public const string ObjEnter = "objEnter";
	
	public const string ObjAction = "objAction";

	public const string ObjStop = "objStop";
	
	public const string ObjStay = "objStay";
	
	public const string ObjMove = "objMove";
	public const string ObjTouch = "objTouch";
	
	public const string ObjAtk = "objAtk";
	public const string ObjHit = "objHit";
	public const string ObjHitEnd = "objHitEnd";
	public const string ObjFall = "objFall";
	public const string ObjKill = "objKill";
	
	public const string CastHit = "castHit";
	
	public const string CardDraw = "cardDraw";
	public const string CardFire = "cardFire";
	public const string CardUse = "cardUse";
	public const string CardDrop = "cardDrop";
	
}
/// <summary>
/// Tag strings are matched by value, so changing one breaks every place that compares against the
/// old text.
/// </summary>
public static class UnitTagNames
{
	public const string LeaderTag = "leader";
	public const string HeroTag = "hero";
	public const string UnitTag = "unit";
	public const string MonTag = "mon";
	public const string MeleeTag = "melee";
	public const string GuardTag = "guard";
	public const string RangeTag = "range";
	public const string AoeTag = "aoe";
	public const string AssistTag = "assist";
	public const string EliteTag = "elite";
	public const string BossTag = "boss";
}
