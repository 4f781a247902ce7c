/*
 * Gives access to a single shared Cfg_Buff asset and rebuilds its _initBuffs array from fixed
 * lists of calls. Five static getters share one _inst field: the first getter read loads the asset
 * from Resources, and every getter after that returns the same object. Each of the four Record or
 * Load methods clears the shared _tempBuffList, makes a fixed series of Add helper calls, and then
 * copies the list into _initBuffs with ToArray. Because they share the scratch list, two of these
 * methods must not run at the same time, and whichever finishes last sets _initBuffs.
 */
namespace SoulsGame
{
    public partial class Cfg_Buff : UnityEngine.ScriptableObject, IPoolable
    {
        /// <summary>
        /// Loads lazily by asset name: nameof(Cfg_Buff) gives "Cfg_Buff", so the asset must be
        /// named that and sit in a Resources folder. If Resources.Load finds nothing, _inst stays
        /// null and the next read tries to load again.
        /// </summary>
        public static Cfg_Buff GetInstance3           { get { if (_inst == null) {  _inst = UnityEngine.Resources.Load<Cfg_Buff>(nameof(Cfg_Buff));               } return _inst;        } }
        /// <summary>
        /// Rebuilds _initBuffs from a fixed series of 27 helper calls, always made in the same
        /// order.
        /// </summary>
        public void RecordAfghan()
        {
            // Clearing first keeps entries left over from an earlier build out of this snapshot.
            _tempBuffList.Clear();
            // Each helper gets a ModType name as text, an int that is 0 or 1 in every call here,
            // and a bool; the helpers themselves decide how these are used.
            AddBuffEntries(ModType.Hp.ToString(), 0, false);
            AddCastBuffs(ModType.randAtk.ToString(), 1, true);
            AddManaBuffs(ModType.speed.ToString(), 0, false);
            AddAttackBuffs(ModType.manaCost.ToString(), 1, true);
            AddBuffVariants2(ModType.AtkMagic.ToString(), 1, false);
            AddSpeedBuffs(ModType.Hp.ToString(), 0, true);
            AddHealBuffs(ModType.speed.ToString(), 0, false);
            // Casting an integer to ModType always compiles. If the value has no named member,
            // Enum.ToString returns its digits, so the helper gets text such as "-35" instead of a
            // name.
            AddManaBuffs(((ModType)(-35)).ToString(), 0, true);
            AddBuffEntries(((ModType)(-69)).ToString(), 1, true);
            AddMiscBuffs3(((ModType)59).ToString(), 0, false);
            AddUvOffsetBuffs(((ModType)(-35)).ToString(), 0, false);
            AddBuffVariants2(((ModType)121).ToString(), 1, true);
            AddDefenseBuffs(((ModType)(-80)).ToString(), 1, false);
            AddStatBuffs2(((ModType)108).ToString(), 0, false);
            AddEnemyBuffs(ModType.Hp.ToString(), 0, false);
            AddTimedBuffs(((ModType)(-52)).ToString(), 0, true);
            AddSelectBuffs(((ModType)(-27)).ToString(), 0, true);
            AddStackBuffs(((ModType)95).ToString(), 1, true);
            AddErrorEntries(((ModType)(-1)).ToString(), 1, true);
            AddBuffEntries(((ModType)40).ToString(), 0, true);
            AddSkillBuffs(((ModType)(-116)).ToString(), 1, false);
            AddMiscBuffs2(((ModType)(-105)).ToString(), 1, true);
            AddCastBuffs(((ModType)(-20)).ToString(), 1, true);
            AddCardBuffs(((ModType)(-22)).ToString(), 0, true);
            AddCastBuffs(((ModType)51).ToString(), 0, false);
            AddAuraBuffs(((ModType)41).ToString(), 1, true);
            AddEnemyBuffs(ModType.freeze.ToString(), 1, false);
            // The array is built only after the last call, so _initBuffs holds whatever the list
            // contains at this point.
            _initBuffs = _tempBuffList.ToArray();
        }
        /// <summary>
        /// Follows the same clear, add, and snapshot steps as RecordAfghan, with 27 calls of its
        /// own that include AddEffectBuffEntries, AddQuestBuffs and AddSpawnBuffEntries.
        /// </summary>
        public void RecordAkita()
        {
            // _tempBuffList is shared by all four builder methods, so its contents are only valid
            // for the duration of one call.
            _tempBuffList.Clear();
            AddObjectBuffs(ModType.manaCost.ToString(), 0, false);
            AddDefenseBuffs(ModType.Atk.ToString(), 0, false);
            AddSelectBuffs(ModType.Atk.ToString(), 1, false);
            AddEffectBuffEntries(ModType.AtkMax.ToString(), 0, true);
            AddObjectBuffs(ModType.speed.ToString(), 1, false);
            AddQuestBuffs(ModType.Hp.ToString(), 1, true);
            AddBuffEntries(ModType.AtkMagic.ToString(), 0, true);
            AddErrorEntries(((ModType)(-55)).ToString(), 0, false);
            AddHealBuffs(ModType.drainHp.ToString(), 0, true);
            AddEffectBuffEntries(((ModType)(-85)).ToString(), 1, true);
            AddAttackBuffs(((ModType)56).ToString(), 0, false);
            AddSelectBuffs(((ModType)(-81)).ToString(), 0, false);
            AddPassiveBuffs(((ModType)(-122)).ToString(), 1, false);
            AddSampleBuffs(((ModType)(-23)).ToString(), 0, true);
            AddStatusBuffs(ModType.reflect.ToString(), 0, true);
            AddSpawnBuffEntries(((ModType)(-8)).ToString(), 0, true);
            AddEffectBuffEntries(((ModType)(-71)).ToString(), 1, true);
            AddQuestBuffs(((ModType)(-13)).ToString(), 0, false);
            AddDebuffs(((ModType)114).ToString(), 0, true);
            AddSampleBuffs(((ModType)(-122)).ToString(), 1, false);
            AddDefenseBuffs(((ModType)(-9)).ToString(), 0, false);
            AddSpawnBuffEntries(ModType.flyCol.ToString(), 0, false);
            AddMiscBuffs2(((ModType)41).ToString(), 0, true);
            AddStatBuffs2(((ModType)(-60)).ToString(), 0, false);
            AddMiscBuffs(((ModType)(-62)).ToString(), 0, true);
            AddCardBuffs(((ModType)(-121)).ToString(), 1, false);
            AddErrorEntries(((ModType)82).ToString(), 0, false);
            // Overwrites any _initBuffs set by an earlier builder method, so only the last one to
            // run takes effect.
            _initBuffs = _tempBuffList.ToArray();
        }
        /// <summary>
        /// Reads and writes the same _inst as GetInstance3, so whichever getter runs first does the
        /// load and the others return that object.
        /// </summary>
        public static Cfg_Buff GetTemplateInstance { get { if (_inst == null) {  _inst = UnityEngine.Resources.Load<Cfg_Buff>(nameof(Cfg_Buff));               } return _inst;        } }
        public static Cfg_Buff GetLoadedInstance { get { if (_inst == null) {  _inst = UnityEngine.Resources.Load<Cfg_Buff>(nameof(Cfg_Buff));               } return _inst;        } }
        public static Cfg_Buff GetCachedInstance { get { if (_inst == null) {  _inst = UnityEngine.Resources.Load<Cfg_Buff>(nameof(Cfg_Buff));               } return _inst;        } }
        /// <summary>
        /// Rebuilds _initBuffs from a fixed series of 27 calls, one of which passes
        /// ModType.buffPierce to AddUvOffsetBuffs.
        /// </summary>
        public void LoadPierceBuffs()
        {
            _tempBuffList.Clear();
            AddMiscBuffs2(ModType.manaCost.ToString(), 1, false);
            AddSpeedBuffs(ModType.randAtkM.ToString(), 0, true);
            AddEffectBuffEntries(ModType.randAtk.ToString(), 0, true);
            AddStatusBuffs(ModType.AtkMax.ToString(), 0, false);
            AddTriggerBuffs(ModType.atkMin.ToString(), 0, false);
            AddPassiveBuffs(ModType.speed.ToString(), 0, false);
            AddCastBuffs(ModType.AtkMax.ToString(), 1, true);
            AddObjectBuffs(ModType.randAtkM.ToString(), 1, true);
            AddQuestBuffs(((ModType)(-24)).ToString(), 1, true);
            AddBuffVariants(((ModType)(-48)).ToString(), 0, false);
            AddSelectBuffs(((ModType)(-128)).ToString(), 1, false);
            AddStatusBuffs(((ModType)(-24)).ToString(), 1, true);
            AddErrorEntries(((ModType)(-68)).ToString(), 1, false);
            AddSkillBuffs(((ModType)49).ToString(), 0, true);
            AddCastBuffs(((ModType)(-33)).ToString(), 1, true);
            AddCardBuffs(((ModType)(-40)).ToString(), 1, false);
            // A named ModType member produces its identifier text here, for example "buffPierce".
            AddUvOffsetBuffs(ModType.buffPierce.ToString(), 1, true);
            AddCastBuffs(((ModType)115).ToString(), 1, true);
            AddSpeedBuffs(((ModType)(-127)).ToString(), 1, false);
            AddEffectBuffEntries(((ModType)(-90)).ToString(), 0, false);
            AddQuestBuffs(((ModType)42).ToString(), 0, false);
            AddSampleBuffs(((ModType)(-1)).ToString(), 1, false);
            AddShieldBuffs(((ModType)(-92)).ToString(), 0, false);
            AddTriggerBuffs(((ModType)(-33)).ToString(), 1, false);
            AddAuraBuffs(((ModType)(-122)).ToString(), 0, true);
            AddEnemyBuffs(((ModType)68).ToString(), 0, true);
            AddBuffVariants(((ModType)(-42)).ToString(), 0, false);
            // Until this assignment runs, _initBuffs keeps the array from the previous build.
            _initBuffs = _tempBuffList.ToArray();
        }
        /// <summary>
        /// Behaves the same as the other getters, checking _inst and loading it from Resources only
        /// while it is null.
        /// </summary>
        public static Cfg_Buff GetAssetInstance { get { if (_inst == null) {  _inst = UnityEngine.Resources.Load<Cfg_Buff>(nameof(Cfg_Buff));               } return _inst;        } }
        /// <summary>
        /// Builds _initBuffs from 27 calls, among them ModType.resistM passed to AddMiscBuffs2 and
        /// calls to AddRelicBuffs and AddBaseBuffs.
        /// </summary>
        public void LoadResistBuffs()
        {
            _tempBuffList.Clear();
            AddSelectBuffs(ModType.Hp.ToString(), 0, true);
            AddMiscBuffs2(ModType.Atk.ToString(), 0, false);
            AddMiscBuffs3(ModType.atkMin.ToString(), 1, false);
            AddShieldBuffs(ModType.Atk.ToString(), 0, true);
            AddEquipBuffs(ModType.Atk.ToString(), 1, true);
            AddCastBuffs(ModType.atkMin.ToString(), 0, true);
            AddMiscBuffs3(ModType.AtkMax.ToString(), 1, true);
            AddEffectBuffEntries(((ModType)(-40)).ToString(), 0, true);
            AddTimedBuffs(((ModType)(-121)).ToString(), 0, true);
            AddHealBuffs(((ModType)126).ToString(), 0, true);
            // The same helper can appear several times in a row with different arguments; each
            // call counts separately, here with int 0 and then 1.
            AddErrorEntries(((ModType)(-112)).ToString(), 0, true);
            AddErrorEntries(((ModType)(-110)).ToString(), 1, true);
            AddMiscBuffs2(ModType.resistM.ToString(), 1, true);
            AddEffectBuffEntries(ModType.Atk.ToString(), 0, false);
            AddStatBuffs2(((ModType)41).ToString(), 0, false);
            AddDefenseBuffs(((ModType)113).ToString(), 1, false);
            AddEnemyBuffs(((ModType)(-60)).ToString(), 0, false);
            AddHealBuffs(((ModType)(-85)).ToString(), 0, true);
            AddErrorEntries(((ModType)48).ToString(), 0, false);
            AddSampleBuffs(((ModType)(-98)).ToString(), 0, false);
            AddStackBuffs(((ModType)(-33)).ToString(), 1, true);
            AddStatBuffs2(((ModType)(-106)).ToString(), 0, false);
            AddObjectBuffs(((ModType)(-52)).ToString(), 0, true);
            AddRelicBuffs(((ModType)115).ToString(), 0, false);
            AddBaseBuffs(((ModType)(-90)).ToString(), 0, true);
            AddEquipBuffs(((ModType)77).ToString(), 1, true);
            AddAuraBuffs(((ModType)(-15)).ToString(), 0, false);
            // Replaces _initBuffs as the last step, after all 27 calls have gone through the
            // shared list.
            _initBuffs = _tempBuffList.ToArray();
        }
    }
}
