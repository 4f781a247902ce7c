/*
 * Copies the current values of two slider fields into scrollSpeed and hitOffset.
 */
using UnityEngine;

namespace MagicArsenal
{
	public partial class MagicBeamScript : MonoBehaviour
	{
		public void ReadScrollSpeed3()
		{
			scrollSpeed = scrollSpeedSlider.value;
		}

		public void ReadHitOffset()
		{
			hitOffset = offsetSlider.value;
		}
	}
}
