/*
 * Spawns configured effect prefabs and plays a randomly picked sound when the component reaches
 * chosen Unity lifecycle events. Entries with a delay are scheduled through a DelayedTrigger that
 * keeps the entry and its owner. Spawned effects are moved to this object's position and
 * initialised through Game_Fx when present.
 */
namespace SoulsGame
{
	public class Ex_FxSndPlay : UnityEngine.MonoBehaviour
	{
		[UnityEngine.SerializeField]
		private TriggerCfg[] _triggerList;
		private void Trigger(LifecycleHook triggerEvent)
		{
			// A DelayedTrigger is built for every entry, so each scheduled callback keeps its own
			// config.
			TriggerCfg[] a = _triggerList;
			for (int b = 0; b < a.Length; b++)
			{
				Ex_FxSndPlay.DelayedTrigger c = new Ex_FxSndPlay.DelayedTrigger();
				c.Config = a[b];
				c.Owner = this;
				if (c.Config._trigger == triggerEvent)
				{
					// Delays of 0.001 seconds or less count as zero and fire within this call.
					if (c.Config._delay > 0.001f)
					{
						UnityExtensions.DelaySeconds(c.Config._delay, new System.Action(c.FireDelayed));
					}
					else
					{
						UnityEngine.GameObject l = c.Config._fx.loaded;
						UnityEngine.GameObject r;
						if ((object)l == null)
						{
							r = null;
						}
						else
						{
							r = UnityExtensions.Spawn(l);
						}
						UnityEngine.GameObject g = r;
						if (g != null)
						{
							g.transform.position = base.transform.position;
							g.GetComponent<Game_Fx>()?.Init(null);
						}
						UnityEngine.AudioClip w = UnityExtensions.RandomElement<CommonCode.RefAudioClip>(c.Config._snd, null)?.loaded;
						if ((object)w == null)
						{
						}
						else
						{
							UnityExtensions.PlaySound(w, -1f, 1f);
						}
					}
				}
			}
		}
		private void Awake()
		{
			// With an empty list the component destroys itself instead of firing onAwake.
			if (_triggerList.Length < 1)
			{
				UnityEngine.Object.Destroy(this);
				return;
			}
			Trigger(LifecycleHook.onAwake);
		}
		private void OnEnable()
		{
			Trigger(LifecycleHook.onEnable);
		}
		private void Start()
		{
			Trigger(LifecycleHook.onStart);
		}
		private void OnDisable()
		{
			// onDisable entries fire only when the object is tagged "del".
			if (base.tag != "del")
			{
				return;
			}
			Trigger(LifecycleHook.onDisable);
		}
		private sealed class DelayedTrigger
		{
			public TriggerCfg Config;
			public Ex_FxSndPlay Owner;
			internal void FireDelayed()
			{
				UnityEngine.GameObject a = Config._fx.loaded;
				UnityEngine.GameObject b;
				if ((object)a == null)
				{
					b = null;
				}
				else
				{
					b = UnityExtensions.Spawn(a);
				}
				if (b != null)
				{
					// If the owner is destroyed during the delay, the effect stays where Spawn put
					// it.
					if (Owner != null)
					{
						b.transform.position = Owner.transform.position;
					}
					b.GetComponent<Game_Fx>()?.Init(null);
				}
				// No picked reference or no loaded clip means no sound.
				UnityEngine.AudioClip g = UnityExtensions.RandomElement<CommonCode.RefAudioClip>(Config._snd, null)?.loaded;
				if ((object)g == null)
				{
					return;
				}
				UnityExtensions.PlaySound(g, -1f, 1f);
			}
		}
	}
}
