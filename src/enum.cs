/// <summary>
/// Declares the enums shared across the game: animations, layer indices and masks, skill and
/// modifier parameter keys, tiles, nations, officer abilities and sprite flags. Most are plain
/// ordinal lists, so reordering or inserting members shifts every later value. LayerMask2 mirrors
/// LayerKind as bits, and SpriteTransform holds combinable high-bit flags.
/// </summary>
public enum CycleDirection
{
	NotDefined,
	
	Previous,
	Next
}
public enum ActorAnimation
{
	enter,
	enterBad,
	atk,
	atkL,
	atkSA,
	hit,
	hitL,
	die,
	
	cheer,
	select,
	thanks,
	lvUp
}
public enum LayerKind
{
	scene,
	Effect,
	ray,
	None,
	water,
	ui,

	/// <summary>
	/// Explicit values leave 6 and 7 unused; item follows check_all, so it is 13.
	/// </summary>
	Team = 8,
	team_1 = 9,
	check_0 = 10,
	check_1 = 11,
	check_all = 12,
	item,

	abyss = 30, 
	voidness = 31, 
}
public enum SkillParam
{
	manaCost,
	range,
	hitRadius,
	atkTimes,
	atkCd,
	playTime,
	pierce,
	aimError,
	flySpeed,
	flyCol,
	flySpread,
	castAngle,
	castAngleRot,
	passBlock,
	atk,
	atkM,
	atkMin,
	atkX,
	armorPierce,
	resistCrush,
	resistCrushM,
	parryBreak,
	drainHp,
	hitPower,
	exDamage,
	usage
}
public enum ModType
{
	manaCost,
	Hp,
	speed,
	Atk,
	AtkMagic,
	randAtk,
	randAtkM,
	atkMin,
	AtkMax,

	parry,
	parryHold,
	parryBreak,
	armor,
	armorPierce,
	atkDecay,

	resist,
	resistM,
	resistCrush,
	resistCrushM,

	zoc,
	prec,
	dodge,

	thorns,
	thornsM,
	
	atkTimes,
	pierce,
	aimError,
	flyCol,
	flySpread,
	castAngle,
	hitRadius,

	buffPierce,
	buffResist,
	buffLv,

	fatalPower,
	drainHp,
	hitPower,
	exDamage,
	reflect,
	freeze

}
public enum DragState
{
	none,
	dragingObj
}
public enum LifecycleHook
{
	onAwake,
	onStart,
	onEnable,
	onDisable
}
public enum Nation
{
	Poles,
	English,
	Franks,
	Teutons,
	Danes,
	Spaniards,
	Saracens,
	Mongols,
	Slavs,
	Malians
}
public enum TileKind
{
	abyss,
	wall,
	block
}
[System.Flags]
public enum SpriteTransform
{
	None = 0,
	
	/// <summary>
	/// FlipX is 1 &lt;&lt; 24, FlipY 1 &lt;&lt; 25 and Rot90 1 &lt;&lt; 26, leaving the low 24 bits
	/// free; flags combine, e.g. FlipX | Rot90 = 83886080.
	/// </summary>
	FlipX	= 16777216,
	
	FlipY	= 33554432,
	
	Rot90	= 67108864,
}
public enum OfficerAbility
{
    leadership,
    battleSkill,
    command,
    action,
    aid,
    trade,
    soul,
    recruit,
    supply
}
public enum FadeMode
{
    Fade,
    Inst
}
[System.Flags]
public enum LayerMask2
{
	/// <summary>
	/// Each bit is 1 shifted by the matching LayerKind value, e.g. team_0 = 1 &lt;&lt; Team (8) =
	/// 256 and item = 1 &lt;&lt; 13 = 8192.
	/// </summary>
	scene = 1,
	fx = 2,
	ray = 4,
	empty = 8,
	water = 16,
	ui = 32,
	team_0 = 256,
	team_1 = 512,
	check_0 = 1024,
	check_1 = 2048,
	check_all = 4096,
	item = 8192,

	abyss = 1 << 30,
	/// <summary>
	/// 1 &lt;&lt; 31 sets the sign bit, so voidness is negative as an int.
	/// </summary>
	voidness = 1 << 31, 
}
public enum EntryKind
{
	type,
}
public enum SkillParam2
{
	type,
	zoc,
	trigger,
	triggerInv,
	triggerPeriod,
	
	rangeMin,
	range,
	cd,
	
	hitRadius,

	atkTimes,
	atkCd,

	playTime,
	pierce,
	aimError,
	flySpeed,
	flyCol,
	flySpread,
	castAngle,
	castAngleRot,
	passBlock,
	
	chargeSpeed,
	chargeTime,
	chargeEnd,

	atk,
	atkM,
	atkDecay,
	atkMin,
	atkX,

	armorPierce,
	
	resistCrush,
	resistCrushM,

	buffPierce,

	drainHp,
	hitPower,
	exDamage,

	reflect,

	summon,

}

public enum ijjijjjjjiiiijjjjjjjjjiijjjiiiiiijiijijiiiijjji
{
	none,
}
