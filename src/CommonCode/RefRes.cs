/*
 * Holds a Unity asset either as a serialized direct reference or as a Resources path, and hands it
 * out synchronously or through callbacks. A direct reference wins over the path, and an empty path
 * loads nothing. Async callbacks queue on one event while a single coroutine loads, and then all
 * of them get the result.
 */
using System;
using System.Collections;
using CommonCode;
using UnityEngine;

namespace CommonCode
{
    [Serializable]
    public class RefRes<T> : IStatefulUnit where T : UnityEngine.Object
    {
        [SerializeField] private T _res;

        private event Action<T> _onAsyncLoaded;
        private ResourceRequest _coLoading;

        [SerializeField] private string _assetPath = "";

        private IEnumerator CoLoad()
        {
            _coLoading = Resources.LoadAsync<T>(_assetPath);
            yield return _coLoading;
            // Every queued callback gets the same asset, and the queue and request are then
            // cleared so a later call starts a fresh load.
            _onAsyncLoaded(_coLoading.asset as T);
            _onAsyncLoaded = null;
            _coLoading = null;
        }

        public string rResName
        {
            get
            {
                if (_res != null)
                {
                    return _res.name;
                }
                // Without a direct reference, the name comes from the separately serialized
                // _resName, not from the path.
                return _resName;
            }
        }

        [SerializeField] private string _resName = "";

        public RefRes()
        {
        }

        //テスト用
        public RefRes(string assetPath)
        {
            _assetPath = assetPath;
        }

        public string rwAssetPath
        {
            get { return _assetPath; }
            set { _assetPath = value; }
        }

        public T loaded
        {
            get
            {
                if (_res != null)
                {
                    return _res;
                }

                if (_assetPath.Length == 0)
                {
                    return null;
                }

                // This loads on every access, and the result is never stored in _res.
                return Resources.Load<T>(_assetPath);
            }
        }

        public ResourceRequest asyncLoadReq
        {
            // Each read starts a new request, separate from the coroutine's.
            get { return Resources.LoadAsync<T>(_assetPath); }
        }

        public Action<T> asyncLoad
        {
            set
            {
                if (_res != null)
                {
                    value(_res);
                    return;
                }

                if (_assetPath.Length == 0) return;

                _onAsyncLoaded += value;
                // A load is already running, so the new callback just waits for it.
                if (_coLoading != null) return;

                RefResLoader.load(CoLoad());
            }
        }

        public void OnEnterState()
        {
        }

        public void OnExitState()
        {
        }
    }
}
