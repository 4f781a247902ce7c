/*
 * Builds a caster's skill instance from a config and level, and decides when it may be cast. The
 * constructor resolves the level data, loads the skill prefab from Resources, and applies the
 * level's object modifier. It then splits each buff string into tokens, spawns the keep effect on
 * the caster and registers the instance with the caster. TryCast asks the prefab for target data,
 * starts the cooldown, clears the per-cast hit counts and runs the cast as a coroutine on the
 * caster.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;


namespace SoulsGame
{
    public partial class Game_XSkill_Inst : IMessageReceiver
    {
        /// <summary>
        /// Keyed by the target's hash code, so distinct objects that share a hash share one count.
        /// </summary>
        System.Collections.Generic.Dictionary<int, int> _hitCount = new System.Collections.Generic.Dictionary<int, int>(16);

        public Game_XSkill_Inst( Game_XObj sCaster, Json_XObjSkill config, int level ) {
            _caster = sCaster;
            this.config = config;
            _showId = config.id;
            _data = config.GetData( level );
            _castTypeData = UnityExtensions.SplitTrimmed(config.castType, ',');

            // load pfb
            if(_data!=null){
                // The prefab loads only when level data exists, and a missing prefab is only
                // logged.
                string path = rSkillType;
                prefab = Resources.Load<Game_XSkill>( "pfb/skills/" + path );
                if (prefab == null) {
                    UnityExtensions.Log( "no skill : " + path, default(Color), "" );
                }
            }
            
            _objMod = config.GetObjMod( level );
            if (_objMod != null ) {
                _caster.addObjMod( _objMod );
            }
            
            var buffs = config.GetBuffs( level );
            if (buffs != null) {
                // One row per buff, each holding that buff's space-separated tokens.
                _buffsData = new string[buffs.Length][];
                for (var i = 0; i < buffs.Length; ++i) {
                    _buffsData[i] = UnityExtensions.SplitTrimmed(buffs[i],' ');
                }
            }

            Game_Fx pfb = CardDraw.SpawnFx( config.rFxKeep, _caster.transform );
             if(pfb!=null){
                pfb.Init( config.rFxKeep );
            }

            // Runs after data, modifier and effect setup, so the caster receives a fully built
            // instance.
            _caster.addCell( this );
        }
        public string GetSkillId() {
            return config.id;
        }
        public string[] GetCastTypes3() {
            return _castTypeData;
        }

        // 跟踪在技能施放期间所攻击的目标
        public void RecordHit3(Game_XObj target) {
            if (target == null) {
                return;
            }
            var hashKey = target.GetHashCode();
            int count = 0;
            // TryGetValue leaves count at 0 for a new target, so the first hit stores 1 and the
            // second stores 2.
            _hitCount.TryGetValue(hashKey, out count);
            _hitCount[hashKey] = ++count;
        }

        public bool TryCast(bool autoTarget = true, Vector3 ctrlDir = default(Vector3) ) {

            if (rIsActive) {
                return false;
            }

            if(Cooldown>0){
                return false;
            }
            // A null result means no valid cast, and the cooldown and hit counts stay unchanged.
            object sTargetData = prefab.canCast(this, autoTarget, ctrlDir );
            if( sTargetData == null )
                return false;

            SetOnceCooldown();

            // Hit counts are cleared on every successful cast, so RecordHit counts hits for the
            // current cast only.
            _hitCount.Clear();

            _caster.StartCoroutine( CastRoutine( sTargetData, ctrlDir, null ) );

            return true;
        }

        public bool IsStateSkill3()
        {
            return prefab != null && prefab.isStateSkill(this);
        }

        public float GetCastDuration() {
            float power = CardDraw.CalcStat(_caster, ModType.Atk, 1588f );
            // triggerPeriod defaults to 450. Below 61 a fixed divisor of 1707 is used instead, so
            // power 3414 gives 843 + 2 = 845. With cd 450 and power 900 the result is 385 + 2 =
            // 387.
            float cd = UnityExtensions.GetModValue<SkillParam2>(rData, SkillParam2.triggerPeriod , 450f);
            if (cd < 61f) {
                return 843f + power/1707f;
            } else {
                return 385f + power/cd;
            }
        }

        public string GetTag() {
            // A config tag with text overrides the prefab's default tag.
            return UnityExtensions.HasText(config.tag) ? config.tag : prefab.defTag();
        }
    }
} // end namespace
