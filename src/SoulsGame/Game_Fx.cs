/*
 * Unity effect that can add a random Z tilt, scale itself from a config tuple, raise the sorting
 * order of its child particle renderers and remove itself after a set time. ApplySortOrderB is set
 * only through Init calling SetSortingOrder, so Init must run before Start for the fade path. On
 * that path Start schedules fadeOut, which detaches the object, stops emission and destroys it
 * once particles die out or about five seconds pass. Otherwise Start just destroys the object
 * after _time.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

namespace SoulsGame
{
    public class Game_Fx : MonoBehaviour
    {
        [SerializeField]
        protected float _time;
        [SerializeField]
        protected float _randRotZ;
        [SerializeField]
        private bool _fixedAngles;
        [SerializeField]
        protected int _sortOrder = 200;

        private Vector3 _angles;
        protected bool ApplySortOrderB;

        public bool SortingPending
        {
            get { return ApplySortOrderB; }
        }

        public bool Finished { get; private set; }

        private void Start()
        {
            if (!_fixedAngles && _randRotZ > 0.1f)
            {
                Vector3 angles = transform.localEulerAngles;
                angles.z += UnityExtensions.ScaleVector(_randRotZ);
                transform.localEulerAngles = angles;
            }
            // A _time of 0.01 or less schedules no removal here, so the effect stays until fadeOut
            // is called or it is destroyed some other way.
            if (_time > 0.01f)
            {
                if (!ApplySortOrderB)
                {
                    Destroy(gameObject, _time);
                    return;
                }
                Invoke("fadeOut", _time);
            }
        }

        private void LateUpdate()
        {
            if (_fixedAngles)
            {
                // _angles is recorded in Init; if Init was never called it stays Vector3.zero.
                transform.localEulerAngles = _angles;
            }
        }

        private void OnDestroy()
        {
            // Passing false kills tweens on this transform without jumping them to their end
            // values.
            transform.DOKill(false);
        }

        public virtual void Init(object data)
        {
            _angles = transform.localEulerAngles;
            if (data != null)
            {
                // Throws InvalidCastException unless data is exactly this tuple type. Only Item2
                // is read: "1.5" multiplies the current scale by 1.5, and unparsable text leaves
                // the scale unchanged.
                var config = ((string, string, string, int, int, int, bool, bool, Color))data;
                float scale;
                if (!float.TryParse(config.Item2, out scale))
                {
                    scale = 1f;
                }
                transform.localScale *= scale;
            }
            SetSortingOrder(_sortOrder);
        }

        protected virtual void SetSortingOrder(int order)
        {
            ParticleSystemRenderer[] renderers = GetComponentsInChildren<ParticleSystemRenderer>();
            if (renderers.Length < 1)
            {
                return;
            }
            foreach (ParticleSystemRenderer renderer in renderers)
            {
                // The order is added, not assigned. A renderer at 5 with the default 200 ends at
                // 205, and a second call would add 200 again.
                renderer.sortingOrder += order;
            }
            ApplySortOrderB = true;
        }

        public virtual void setDir(Vector3 dir)
        {
            if (_fixedAngles)
            {
                return;
            }
            // Zeroing z keeps the up axis in the XY plane, so only the Z rotation changes.
            dir.z = 0f;
            transform.up = dir.normalized;
            transform.localEulerAngles = CardDraw.NormalizeEuler(transform.localEulerAngles);
        }

        public virtual void fadeOut()
        {
            Finished = true;
            // Detaching keeps the fading particles alive if the former parent is destroyed.
            transform.parent = null;
            ParticleSystem[] particles = GetComponentsInChildren<ParticleSystem>();
            if (particles.Length < 1)
            {
                ObjectUtil.SafeDestroy(gameObject);
                return;
            }
            foreach (ParticleSystem particle in particles)
            {
                particle.Stop();
            }
            StartCoroutine(WaitParticles(particles));
        }

        private IEnumerator WaitParticles(ParticleSystem[] pars)
        {
            // Limits the wait to about five seconds of smoothed frame time, even if particles are
            // still alive.
            float time = 5f;
            while (time > 0f)
            {
                bool alive = false;
                foreach (ParticleSystem particle in pars)
                {
                    if (particle.particleCount > 0)
                    {
                        alive = true;
                        break;
                    }
                }
                if (!alive)
                {
                    break;
                }
                time -= Time.smoothDeltaTime;
                yield return null;
            }
            ObjectUtil.SafeDestroy(gameObject);
        }
    }
}
