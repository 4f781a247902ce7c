/*
 * Draws a beam along a path of world points, placing a start effect at the first point. Callers
 * fill Points and then call beamPos, which lays one stretched sprite and one hit effect per
 * segment. Those pairs come from a pool that grows when needed, and its first pair is the
 * serialized line and hit effect. fadeOut stops further updates, fades every effect, thins the
 * lines for about a second and then destroys the object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SoulsGame {
    public class Game_Fx_Beam : Game_Fx {
        [SerializeField]
        SpriteRenderer _line = null;
        [SerializeField]
        Game_Fx _fxStart = null;
        [SerializeField]
        Game_Fx _fxHit = null;

        bool _end;

        /// <summary>
        /// Entry i covers the segment from point i to point i+1; entries are reused and never
        /// removed.
        /// </summary>
        List<(SpriteRenderer line,Game_Fx fx)>  _pool = new List<(SpriteRenderer , Game_Fx) >( 32 );
        List<Vector3>   _beampath = new List<Vector3>( 8 );
        /// <summary>
        /// Starting at -1 makes the first beamPos call always run hideAll.
        /// </summary>
        int _beampathCount = -1;

        public List<Vector3> Points {
            get { return _beampath; }
        }

        void Awake(){
            // Both templates also serve as pool entry 0, so they are moved far along x until
            // beamPos places them.
            _line.transform.position    = new Vector3( 100000.00f, 0.00f );
            _fxHit.transform.position   = new Vector3( 100000.00f, 0.00f );

            _pool.Add( (  _line, _fxHit ) );
        }

        protected override void SetSortingOrder( int order ) {
            ApplySortOrderB = true;
            _sortOrder      = order;

            // The order is added to each renderer's current value instead of replacing it.
            foreach( var renderer in GetComponentsInChildren<ParticleSystemRenderer>() ) {
                renderer.sortingOrder += order;
            }
        }

        (SpriteRenderer line, Game_Fx fx) getPoolItem( int index ) {
            // Existing pairs are switched back on, since hideAll may have turned them off.
            if( index < _pool.Count ) {
                var item = _pool[ index ];
                ObjectUtil.SetActive( item.line.gameObject, true );
                ObjectUtil.SetActive( item.fx.gameObject, true );
                return item;
            }    // if( index < _pool.Count ) {

            var line = Instantiate( _line );
            line.transform.parent = transform;
            // Pairs created after SetSortingOrder do not see that loop, so they take the stored
            // order here.
            line.sortingOrder     = _sortOrder;

            var fx = Instantiate( _fxHit );
            fx.transform.parent = transform;

            foreach( var renderer in fx.GetComponentsInChildren<ParticleSystemRenderer>() ) {
                renderer.sortingOrder += _sortOrder;
            }

            var pair = ( line, fx );
            _pool.Add( pair );
            return pair;
        }

        void hideAll() {
            foreach( var pair in _pool ) {
                ObjectUtil.SetActive( pair.line.gameObject, false );
                ObjectUtil.SetActive( pair.fx.gameObject, false );
            }    // foreach( Poole pair in _pool ) {
        }

        public void beamPos( bool scaleByZoom = false ) {
            if( _end ) {
                return;
            }    // if( _end ) {

            // Hiding happens only when the point count changes. For example, if the path shrinks
            // from 5 to 3 points, pairs 2 and 3 would otherwise stay visible. The pairs still in
            // use are switched back on by getPoolItem.
            if( _beampathCount != _beampath.Count ) {
                hideAll();
                _beampathCount = _beampath.Count;
            }    // if( _beampathCount != _beampath.Count ) {

            _fxStart.transform.position = _beampath[ 0 ];
            _fxHit.transform.position   = _beampath[ _beampath.Count - 1 ];

            for( int i = 1; i < _beampath.Count; i++ ) {
                var pair    = getPoolItem( i - 1 );

                Vector3 p1  = _beampath[ i - 1 ];
                Vector3 p2  = _beampath[ i ];

                // The cast drops z, so the length and direction are measured in the XY plane.
                var   dt = (Vector2)(p2 - p1);
                var dist = dt.magnitude;

                if( scaleByZoom ) {
                    // A ZoomLevel of 1 gives dist × 0.6667, and a ZoomLevel of 3 gives about zero.
                    dist *= 1f - Game_CamMgr.Ins.ZoomLevel * 0.3333f;
                }

                var size    = pair.line.size;
                size.x      = dist;
                pair.line.size      = size;
                pair.line.transform.position = p1;

                // Turns the sprite's x axis toward p2, so its width of dist spans the segment.
                pair.line.transform.right    = dt.normalized;
                pair.fx.transform.position   = p2;
            }    // for( int i = 1; i < _beampath.Count; i++ ) {
        }

        public override void fadeOut() {
            // Setting _end makes beamPos return at once, so the path is frozen during the fade.
            _end = true;
            _fxStart.fadeOut();

            foreach( var pair in _pool ) {
                pair.fx.fadeOut();
            }    // foreach( Poole pair in _pool ) {

            StartCoroutine( fadeOutRoutine( 1f ) );
        }

        IEnumerator fadeOutRoutine( float duration = 1f ) {
            while( duration > 0f ) {
                foreach( var pair in _pool ) {
                    var scale   = pair.line.transform.localScale;
                    // Each frame cuts the height by 10% whatever the frame time, so after 60
                    // frames it is about 0.0018 of its start.
                    scale.y     *= 0.9f;
                    pair.line.transform.localScale = scale;
                }    // foreach( Poole item in _pool ) {

                duration -= Time.smoothDeltaTime;
                yield return null;
            }    // while( duration > 0f ) {

            // Runs once the summed frame times use up the duration.
            ObjectUtil.SafeDestroy( gameObject );
        }
    }
}
