/*
 * Alert-related members of the object: the audio setup turns each "name%pitch" string into a name
 * and pitch pair, and the alert wakes objects within a radius on this object's layer, limited to
 * its own group unless every group is asked for.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using DG.Tweening;
using UnityEngine.EventSystems;
using CommonCode;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace SoulsGame
{
    public partial class Game_XObj : Game_Cell, IEndDragHandler, IDragHandler, 
    IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
    {
        public static HashSet<Game_XObj> SameTeamSet
        {
            get { return sameTeamObjs; }
        }

        public float TextAlpha
        {
            set { _imgComp.SetAlpha(value); }
        }


        private void _handleAudios(string[] audios)
        {
            // Each entry is split on '%': the first part is the name and the second is the pitch,
            // which falls back to 1 if missing, so "hit%2" gives ("hit", 2).
            ParsedEntries = new (string str, int pitch)[audios.Length];
            for (int i = 0; i < audios.Length; i++)
            {
                var ss = UnityExtensions.SplitTrimmed(audios[i], '%');
                ParsedEntries[i] = (ss[0], UnityExtensions.ReadOr<int>(ss, 1, 1));
            }
            aiQueue.Clear();
        }


        public void aiAlert(float alertRad, bool alertAllGrp = false)
        {
            var selfPos = transform.position;
            // The filter stays null when alertAllGrp is true; otherwise only targets whose grpId
            // matches this object's are kept.
            System.Func<Game_XObj, bool> isAlert = null;
            if (!alertAllGrp)
            {
                isAlert = (Game_XObj targetEntity) =>
                {
                    return targetEntity.grpId == grpId;
                };
            }
            // The mask 1 << gameObject.layer limits the search to this object's own layer.
            var aiItems = CardDraw.FindTargets(selfPos, Vector3.up, 0f, alertRad, 1 << gameObject.layer, isAlert);
            foreach (var x in aiItems)
            {
                x.Item1.aiAwake(false);
            }
        }





    }
}
