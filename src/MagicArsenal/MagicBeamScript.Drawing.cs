/*
 * Draws a straight two-point beam that stops at the first raycast hit, places the start and end
 * objects facing each other at its ends, and scrolls its texture.
 */
using UnityEngine;

namespace MagicArsenal
{
    public partial class MagicBeamScript : MonoBehaviour
    {
        private void DrawLinearBeam(Vector3 start, Vector3 direction)
        {
            this.beamLine.positionCount = 2;
            this.beamLine.SetPosition(0, start);
            this.startObject.transform.position = start;
            Vector3 endPoint = Vector3.zero;
            RaycastHit raycastHit;
            if (Physics.Raycast(start, direction, out raycastHit))
            {
                // Pulls the end back toward the start by hitOffset so it sits just before the hit
                // surface.
                endPoint = raycastHit.point - direction.normalized * this.hitOffset;
            }
            else
            {
                endPoint = base.transform.position + direction * 100f;
            }
            this.endObject.transform.position = endPoint;
            this.beamLine.SetPosition(1, endPoint);
            this.startObject.transform.LookAt(this.endObject.transform.position);
            this.endObject.transform.LookAt(this.startObject.transform.position);
            float length = Vector3.Distance(start, endPoint);
            // Tiles once per tileLength; a 10-unit beam with tileLength 2 gets scale 5.
            this.beamLine.sharedMaterial.mainTextureScale = new Vector2(length / this.tileLength, 1f);
            this.beamLine.sharedMaterial.mainTextureOffset -= new Vector2(Time.deltaTime * this.scrollSpeed, 0f);
        }
    }
}
