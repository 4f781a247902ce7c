/*
 * Creates, aims and removes a LineRenderer beam attached to this object, with optional start and
 * end effect objects. The spawn methods instantiate BeamPrefab under this transform, store the
 * copy in beamInstance and its LineRenderer in beamLine, and create startEffect and endEffect from
 * their prefabs when those are assigned. The update methods each place the two line points between
 * this object and an aim point, move the effects onto the two ends, and stretch and scroll the
 * line's texture. The removal methods destroy whichever of the three objects still exist. The
 * update methods need a spawn to have run first, because they read beamLine, and they do nothing
 * while beamInstance is unset or destroyed.
 */
using UnityEngine;
using DG.Tweening;
using Sirenix.OdinInspector;


namespace MagicArsenal
{
public partial class MagicBeamStatic : MonoBehaviour
{
    /// <summary>
    /// Checked only by the Try methods; StartOwnBeam and the public spawn methods create a beam
    /// regardless of it.
    /// </summary>
    public bool AutoPlay = true;
    /// <summary>
    /// When false, colliders are ignored and the aim point is always BeamLength along
    /// transform.forward.
    /// </summary>
    public bool UseRaycast = true;
    /// <summary>
    /// Used only when raycasting is off or finds nothing; the raycast has no distance limit, so a
    /// hit farther than this still ends the beam at the hit.
    /// </summary>
    public float BeamLength = 100;
    /// <summary>
    /// World length covered by one repeat of the beam texture; a 12-unit beam with TileLength 2
    /// tiles the texture 6 times.
    /// </summary>
    public float TileLength = 1;

    void TrySpawnBeam()
    {
        if (AutoPlay)
        {
            SpawnBeam();
        }
    }//TrySpawnBeam


    void StartOwnBeam()
    {
        SpawnBeam();
    }//StartOwnBeam


    /// <summary>
    /// Unlike the other Try methods, this one calls SpawnWallBeam rather than SpawnBeam.
    /// </summary>
    void TryEndBeam()
    {
        if (AutoPlay)
        {
            SpawnWallBeam();
        }
    }//TryEndBeam


    void TryCreateWorldBeam()
    {
        if (AutoPlay)
        {
            SpawnBeam();
        }
    }//TryCreateWorldBeam


    public void SpawnLocalBeamFour()
    {
        if (BeamPrefab)
        {
            // The effects are created at the prefab's own pose and are not parented, so they sit
            // wherever the prefab puts them until an update method moves them.
            if (StartEffectPrefab)
            {
                startEffect = Instantiate(StartEffectPrefab);
            }
            if (EndEffectPrefab)
            {
                endEffect = Instantiate(EndEffectPrefab);
            }



            // Calling any spawn method again without a removal first overwrites beamInstance,
            // startEffect and endEffect, so the earlier objects stay in the scene and are no
            // longer moved or destroyed here.
            beamInstance = Instantiate(BeamPrefab);
            beamInstance.transform.position = transform.position;
            // The parent is set after the position, and parenting keeps the world pose by default,
            // so the beam starts exactly at this object.
            beamInstance.transform.parent = transform;
            beamInstance.transform.rotation = transform.rotation;
            // BeamPrefab must carry a LineRenderer on its root object; otherwise beamLine is null
            // and the next line throws.
            beamLine = beamInstance.GetComponent<LineRenderer>();

            // World space is needed because the update methods write world positions; in local
            // space the parent's transform would be applied a second time.
            beamLine.useWorldSpace = true;
            beamLine.positionCount = 2;
        }
        else
        {
            // No beam is created here and beamLine keeps whatever it held before, but the update
            // methods still skip because beamInstance stays unset.
            print("wall" + gameObject.name + "lv3");
        }

    }//SpawnLocalBeamFour

    void ResetBeamFlags()
    {

    }//ResetBeamFlags

    void TrySpawnBeamOnFrame()
    {
        if (AutoPlay)
        {
            SpawnBeam();
        }
    }//TrySpawnBeamOnFrame


    /// <summary>
    /// Destroy takes effect at the end of the frame and the fields are not cleared; after that,
    /// Unity's overloaded null check on beamInstance reads false, which stops the update methods.
    /// </summary>
    public void RemoveBeamObjects()
    {
        if (beamInstance)
        {
            Destroy(beamInstance);
        }
        if (startEffect)
        {
            Destroy(startEffect);
        }
        if (endEffect)
        {
            Destroy(endEffect);
        }
    }//RemoveBeamObjects

    public void SpawnWorldBeam()
    {
        if (BeamPrefab)
        {
            if (StartEffectPrefab)
            {
                startEffect = Instantiate(StartEffectPrefab);
            }
            if (EndEffectPrefab)
            {
                endEffect = Instantiate(EndEffectPrefab);
            }



            beamInstance = Instantiate(BeamPrefab);
            beamInstance.transform.position = transform.position;
            beamInstance.transform.parent = transform;
            beamInstance.transform.rotation = transform.rotation;
            beamLine = beamInstance.GetComponent<LineRenderer>();

            beamLine.useWorldSpace = true;
            beamLine.positionCount = 2;
        }
        else
        {
            print("drop_rare" + gameObject.name + "确定把【");
        }



    }//SpawnWorldBeam


    /// <summary>
    /// Destroys the beam itself as well as both effects, the same as the other removal methods;
    /// ClearBeam forwards here.
    /// </summary>
    public void ClearBeamEffects()
    {
        if (beamInstance)
        {
            Destroy(beamInstance);
        }
        if (startEffect)
        {
            Destroy(startEffect);
        }
        if (endEffect)
        {
            Destroy(endEffect);
        }
    }//ClearBeamEffects


    public void RemoveBeam()
    {

        if (beamInstance)
        {
            Destroy(beamInstance);
        }
        if (startEffect)
        {
            Destroy(startEffect);
        }
        if (endEffect)
        {
            Destroy(endEffect);
        }
    }//RemoveBeam()

    /// <summary>
    /// Finds the same aim point as UpdateBeam but writes the endpoints in reverse, so the line's
    /// width and color run from the target back to this object.
    /// </summary>
    void UpdateBeamToOrigin()
    {
        if (beamInstance)
        {
            // The origin goes to index 1 here, whereas UpdateBeam puts it at index 0.
            beamLine.SetPosition(1, transform.position);
            Vector3 jagAimPosition;

            if (UseRaycast)
            {
                RaycastHit hit;
                // With no maxDistance or layer mask, the ray reaches any collider on the default
                // raycast layers at any range, including one on this object's own hierarchy if it
                // lies along the ray.
                if (Physics.Raycast(transform.position, transform.forward, out hit))
                {
                    // Pulls the end back toward the origin so the end effect sits just in front of
                    // the surface: a hit at z = 10 with forward +z and HitOffset 0.5 gives z =
                    // 9.5.
                    jagAimPosition = hit.point - transform.forward * HitOffset;
                }
                else
                    jagAimPosition = transform.position + transform.forward * BeamLength;

            }
            else
                jagAimPosition = transform.position + transform.forward * BeamLength;


            beamLine.SetPosition(0, jagAimPosition);

            if (startEffect)
            {
                startEffect.transform.position = transform.position;
                startEffect.transform.LookAt(jagAimPosition);
            }
            if (endEffect)
            {
                endEffect.transform.position = jagAimPosition;
                endEffect.transform.LookAt(transform.position);
            }

            float laserDistance = Vector3.Distance(transform.position, jagAimPosition);
            // Reading .material gives this renderer its own material copy, so the tiling and
            // scrolling do not change other beams that share the prefab's material.
            beamLine.material.mainTextureScale = new Vector2(laserDistance / TileLength, 1);
            // The offset keeps accumulating every frame: with ScrollSpeed 2 at 0.02 s per frame,
            // it moves by 0.04 each call, so the texture appears to flow along the line.
            beamLine.material.mainTextureOffset -= new Vector2(Time.deltaTime * ScrollSpeed, 0);
        }
    }//UpdateBeamToOrigin

    public void SpawnSingleBeam()
    {
        if (BeamPrefab)
        {
            if (StartEffectPrefab)
            {
                startEffect = Instantiate(StartEffectPrefab);
            }

            if (EndEffectPrefab)
            {
                endEffect = Instantiate(EndEffectPrefab);
            }

            beamInstance = Instantiate(BeamPrefab);
            beamInstance.transform.position = transform.position;
            beamInstance.transform.parent = transform;
            beamInstance.transform.rotation = transform.rotation;
            beamLine = beamInstance.GetComponent<LineRenderer>();

            beamLine.useWorldSpace = true;
            beamLine.positionCount = 2;
        }
        else
        {
            print("tex/fx/" + gameObject.name + "buff");
        }
    }//SpawnSingleBeam


    public void SpawnWorldBeamFive()
    {
        if (BeamPrefab)
        {
            if (StartEffectPrefab)
            {
                startEffect = Instantiate(StartEffectPrefab);
            }

            if (EndEffectPrefab)
            {
                endEffect = Instantiate(EndEffectPrefab);
            }

            beamInstance = Instantiate(BeamPrefab);
            beamInstance.transform.position = transform.position;
            beamInstance.transform.parent = transform;
            beamInstance.transform.rotation = transform.rotation;
            beamLine = beamInstance.GetComponent<LineRenderer>();

            beamLine.useWorldSpace = true;
            // This variant gives the line five points, while the update methods write only indices
            // 0 and 1.
            beamLine.positionCount = 5;
        }
        else
        {
            print(gameObject.name + "_gSinTime");
        }
    }//SpawnWorldBeamFive

    void UpdateBeamDoubleEnd()
    {
        if (beamInstance)
        {
            // Reversed point order, matching UpdateBeamToOrigin; the origin goes to the last of
            // the two indices.
            beamLine.SetPosition(1, transform.position);
            Vector3 jagAimPosition;

            if (UseRaycast)
            {
                RaycastHit hit;
                if (Physics.Raycast(transform.position, transform.forward, out hit))
                {
                    jagAimPosition = hit.point - transform.forward * HitOffset;
                }
                else
                    jagAimPosition = transform.position + transform.forward * BeamLength;

            }
            else
                jagAimPosition = transform.position + transform.forward * BeamLength;


            // Index 0 takes the aim point, so the beam runs from the target back to this
            // object.
            beamLine.SetPosition(0, jagAimPosition);

            if (startEffect)
            {
                startEffect.transform.position = transform.position;
                startEffect.transform.LookAt(jagAimPosition);
            }
            if (endEffect)
            {
                endEffect.transform.position = jagAimPosition;
                endEffect.transform.LookAt(transform.position);
            }

            float laserDistance = Vector3.Distance(transform.position, jagAimPosition);
            beamLine.material.mainTextureScale = new Vector2(laserDistance / TileLength, 1);
            beamLine.material.mainTextureOffset -= new Vector2(Time.deltaTime * ScrollSpeed, 0);
        }
    }//UpdateBeamDoubleEnd

    void ResetEffectState()
    {

    }//ResetEffectState


    public void SpawnWorldBeamEight()
    {
        if (BeamPrefab)
        {
            if (StartEffectPrefab)
            {
                startEffect = Instantiate(StartEffectPrefab);
            }

            if (EndEffectPrefab)
            {
                endEffect = Instantiate(EndEffectPrefab);
            }

            beamInstance = Instantiate(BeamPrefab);
            beamInstance.transform.position = transform.position;
            beamInstance.transform.parent = transform;
            beamInstance.transform.rotation = transform.rotation;
            beamLine = beamInstance.GetComponent<LineRenderer>();

            beamLine.useWorldSpace = true;
            beamLine.positionCount = 2;
        }
        else
        {
            print("drop_gold" + gameObject.name + "New Sprite Sheet");
        }
    }//SpawnWorldBeamEight

    void WarmUpBeam()
    {

    }//WarmUpBeam


    public void ReleaseBeamObjects2()
    {
        if (beamInstance)
        {
            Destroy(beamInstance);
        }
        if (startEffect)
        {
            Destroy(startEffect);
        }
        if (endEffect)
        {
            Destroy(endEffect);
        }
    }//ReleaseBeamObjects2

    /// <summary>
    /// Same steps and reversed point order as UpdateBeamToOrigin and UpdateBeamDoubleEnd.
    /// </summary>
    void UpdateBeamReversedAlt()
    {
        if (beamInstance)
        {
            // Origin at index 1 and aim point at index 0, the reverse of UpdateBeam.
            beamLine.SetPosition(1, transform.position);
            Vector3 jagAimPosition;

            if (UseRaycast)
            {
                RaycastHit hit;
                if (Physics.Raycast(transform.position, transform.forward, out hit))
                {
                    jagAimPosition = hit.point - transform.forward * HitOffset;
                }
                else
                    jagAimPosition = transform.position + transform.forward * BeamLength;

            }
            else
                jagAimPosition = transform.position + transform.forward * BeamLength;


            beamLine.SetPosition(0, jagAimPosition);

            if (startEffect)
            {
                startEffect.transform.position = transform.position;
                startEffect.transform.LookAt(jagAimPosition);
            }
            if (endEffect)
            {
                endEffect.transform.position = jagAimPosition;
                endEffect.transform.LookAt(transform.position);
            }

            float laserDistance = Vector3.Distance(transform.position, jagAimPosition);
            beamLine.material.mainTextureScale = new Vector2(laserDistance / TileLength, 1);
            beamLine.material.mainTextureOffset -= new Vector2(Time.deltaTime * ScrollSpeed, 0);
        }
    }//UpdateBeamReversedAlt

    public void DestroyAllBeamObjects()
    {
        if (beamInstance)
        {
            Destroy(beamInstance);
        }
        if (startEffect)
        {
            Destroy(startEffect);
        }
        if (endEffect)
        {
            Destroy(endEffect);
        }
    }//DestroyAllBeamObjects

    public void DisposeBeam()
    {
        if (beamInstance)
        {
            Destroy(beamInstance);
        }
        if (startEffect)
        {
            Destroy(startEffect);
        }
        if (endEffect)
        {
            Destroy(endEffect);
        }
    }//DisposeBeam

    /// <summary>
    /// Delegates to ClearBeamEffects, which destroys the beam and both effects.
    /// </summary>
    void ClearBeam()
    {
        ClearBeamEffects();
    }//ClearBeam

    void PrepareBeamSlot()
    {

    }//PrepareBeamSlot

    public void ReleaseBeamObjects()
    {
        if (beamInstance)
        {
            Destroy(beamInstance);
        }
        if (startEffect)
        {
            Destroy(startEffect);
        }
        if (endEffect)
        {
            Destroy(endEffect);
        }
    }//ReleaseBeamObjects

    /// <summary>
    /// Must be called every frame, for example from Update, for the beam to follow this object; it
    /// uses the current position and forward on each call.
    /// </summary>
    void UpdateBeam()
    {
        if (beamInstance)
        {
            // Index 0 is this object's position and index 1 the aim point, so the line runs
            // forward from the origin.
            beamLine.SetPosition(0, transform.position);
            Vector3 aimPosition;

            if (UseRaycast)
            {
                RaycastHit hit;
                if (Physics.Raycast(transform.position, transform.forward, out hit))
                {
                    // When the ray hits, the aim point is the hit point minus HitOffset along
                    // forward.
                    aimPosition = hit.point - transform.forward * HitOffset;
                }
                else
                    aimPosition = transform.position + transform.forward * BeamLength;

            }
            else
                aimPosition = transform.position + transform.forward * BeamLength;


            beamLine.SetPosition(1, aimPosition);

            if (startEffect)
            {
                startEffect.transform.position = transform.position;
                startEffect.transform.LookAt(aimPosition);
            }
            if (endEffect)
            {
                endEffect.transform.position = aimPosition;
                endEffect.transform.LookAt(transform.position);
            }

            // Gives the texture tiling: a beam 8 units long with TileLength 1 gets a scale of (8,
            // 1), so the pattern keeps its world size however long the beam gets.
            float beamDistance = Vector3.Distance(transform.position, aimPosition);
            // The texture is tiled along the line's length only; the 1 keeps a single repeat
            // across its width.
            beamLine.material.mainTextureScale = new Vector2(beamDistance / TileLength, 1);
            beamLine.material.mainTextureOffset -= new Vector2(Time.deltaTime * ScrollSpeed, 0);
        }
    }//UpdateBeam

}
}
