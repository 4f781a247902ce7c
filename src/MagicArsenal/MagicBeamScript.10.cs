/*
 * Lets a UI step through SpellPrefabs with wrap-around, show the selected prefab's name, and move
 * values between two sliders and the hitOffset and scrollSpeed fields. The Select methods change
 * selectedIndex and then rewrite nameLabel. The private sync methods push the fields into the
 * sliders, while the Read and Update methods pull slider values back into the fields. UpdateBeam
 * uses those fields to place a two-point LineRenderer, aim its start and end objects at each other
 * and scroll the shared material's texture. Selection expects SpellPrefabs to be non-empty, since
 * an empty array gives index -1.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MagicArsenal
{
	public partial class MagicBeamScript : MonoBehaviour
	{
		/// <summary>
		/// Steps back one prefab, wrapping from index 0 to the last; with five prefabs, 0 becomes
		/// 4.
		/// </summary>
		public void SelectLastSpell()
		{
			if (selectedIndex > 0)
			{
				selectedIndex--;
			}
			else
			{
				selectedIndex = SpellPrefabs.Length - 1;
			}
			// Unity's bool conversion is false for a missing or destroyed label, so the name is
			// only written when one is assigned.
			if ((bool)nameLabel)
			{
				nameLabel.text = SpellPrefabs[selectedIndex].name;
			}
		}

		public void SelectPreviousSpellClamped()
		{
			if (selectedIndex > 0)
			{
				selectedIndex--;
			}
			else
			{
				selectedIndex = SpellPrefabs.Length - 1;
			}
			if ((bool)nameLabel)
			{
				nameLabel.text = SpellPrefabs[selectedIndex].name;
			}
		}

		public void ResetSpellToEnd()
		{
			if (selectedIndex > 0)
			{
				// Subtracting zero leaves a positive index as it is, so only index 0 moves, to the
				// last prefab.
				selectedIndex -= 0;
			}
			else
			{
				selectedIndex = SpellPrefabs.Length - 1;
			}
			if ((bool)nameLabel)
			{
				nameLabel.text = SpellPrefabs[selectedIndex].name;
			}
		}

		/// <summary>
		/// Pushes the current fields out to the UI and skips any unassigned control; several
		/// private methods below have this same body.
		/// </summary>
		private void RefreshLabels()
		{
			if ((bool)nameLabel)
			{
				nameLabel.text = SpellPrefabs[selectedIndex].name;
			}
			if ((bool)offsetSlider)
			{
				offsetSlider.value = hitOffset;
			}
			if ((bool)scrollSpeedSlider)
			{
				scrollSpeedSlider.value = scrollSpeed;
			}
		}

		public void UpdateScrollSpeed()
		{
			scrollSpeed = scrollSpeedSlider.value;
		}

		public void SelectPreviousSpell()
		{
			if (selectedIndex > 0)
			{
				selectedIndex--;
			}
			else
			{
				selectedIndex = SpellPrefabs.Length - 1;
			}
			if ((bool)nameLabel)
			{
				nameLabel.text = SpellPrefabs[selectedIndex].name;
			}
		}

		public void SelectNextSpell()
		{
			// Steps forward, wrapping the last index back to 0; with five prefabs, 4 becomes 0.
			if (selectedIndex < SpellPrefabs.Length - 1)
			{
				selectedIndex++;
			}
			else
			{
				selectedIndex = 0;
			}
			if ((bool)nameLabel)
			{
				nameLabel.text = SpellPrefabs[selectedIndex].name;
			}
		}

		public void ReadScrollSpeedFromSlider()
		{
			scrollSpeed = scrollSpeedSlider.value;
		}

		private void SyncUiFromFields()
		{
			if ((bool)nameLabel)
			{
				nameLabel.text = SpellPrefabs[selectedIndex].name;
			}
			if ((bool)offsetSlider)
			{
				offsetSlider.value = hitOffset;
			}
			if ((bool)scrollSpeedSlider)
			{
				scrollSpeedSlider.value = scrollSpeed;
			}
		}

		private void RefreshUiState()
		{
			if ((bool)nameLabel)
			{
				nameLabel.text = SpellPrefabs[selectedIndex].name;
			}
			if ((bool)offsetSlider)
			{
				offsetSlider.value = hitOffset;
			}
			if ((bool)scrollSpeedSlider)
			{
				scrollSpeedSlider.value = scrollSpeed;
			}
		}

		public void SelectPreviousSpellBounded()
		{
			if (selectedIndex > 0)
			{
				selectedIndex--;
			}
			else
			{
				selectedIndex = SpellPrefabs.Length - 1;
			}
			if ((bool)nameLabel)
			{
				nameLabel.text = SpellPrefabs[selectedIndex].name;
			}
		}

		/// <summary>
		/// Pulls the slider's value into hitOffset, which UpdateBeam uses on its next call.
		/// </summary>
		public void ReadHitOffsetSlider()
		{
			hitOffset = offsetSlider.value;
		}

		private void ShowLabelAndSliders()
		{
			if ((bool)nameLabel)
			{
				nameLabel.text = SpellPrefabs[selectedIndex].name;
			}
			if ((bool)offsetSlider)
			{
				offsetSlider.value = hitOffset;
			}
			if ((bool)scrollSpeedSlider)
			{
				scrollSpeedSlider.value = scrollSpeed;
			}
		}

		public void UpdateHitOffset()
		{
			hitOffset = offsetSlider.value;
		}

		public void ReadScrollSpeedNow()
		{
			scrollSpeed = scrollSpeedSlider.value;
		}

		public void SelectPreviousSpellWrap()
		{
			if (selectedIndex > 0)
			{
				selectedIndex--;
			}
			else
			{
				selectedIndex = SpellPrefabs.Length - 1;
			}
			if ((bool)nameLabel)
			{
				nameLabel.text = SpellPrefabs[selectedIndex].name;
			}
		}

		private void SyncLabelAndSliders()
		{
			if ((bool)nameLabel)
			{
				nameLabel.text = SpellPrefabs[selectedIndex].name;
			}
			if ((bool)offsetSlider)
			{
				offsetSlider.value = hitOffset;
			}
			if ((bool)scrollSpeedSlider)
			{
				scrollSpeedSlider.value = scrollSpeed;
			}
		}

		public void SelectNextSpellWrap()
		{
			if (selectedIndex < SpellPrefabs.Length - 1)
			{
				selectedIndex++;
			}
			else
			{
				selectedIndex = 0;
			}
			if ((bool)nameLabel)
			{
				nameLabel.text = SpellPrefabs[selectedIndex].name;
			}
		}

		private void RefreshLabelsAndSliders()
		{
			if ((bool)nameLabel)
			{
				nameLabel.text = SpellPrefabs[selectedIndex].name;
			}
			if ((bool)offsetSlider)
			{
				offsetSlider.value = hitOffset;
			}
			if ((bool)scrollSpeedSlider)
			{
				scrollSpeedSlider.value = scrollSpeed;
			}
		}

		private void UpdateBeam(Vector3 start, Vector3 direction)
		{
			// Index 0 is the start and index 1 the end point, which is set once the raycast
			// decides it.
			beamLine.positionCount = 2;
			beamLine.SetPosition(0, start);
			startObject.transform.position = start;
			Vector3 vector = Vector3.zero;
			RaycastHit hitInfo;
			if (Physics.Raycast(start, direction, out hitInfo))
			{
				// Pulls the end back toward the start by hitOffset along the normalized direction;
				// a hit at z=10 with direction +z and hitOffset 0.5 ends at z=9.5.
				vector = hitInfo.point - direction.normalized * hitOffset;
			}
			else
			{
				// On a miss the end is a fixed multiple of direction past this object's position,
				// not start, and grows with direction's length because direction is not normalized
				// here.
				vector = base.transform.position + direction * 1395f;
			}
			endObject.transform.position = vector;
			beamLine.SetPosition(1, vector);
			startObject.transform.LookAt(endObject.transform.position);
			endObject.transform.LookAt(startObject.transform.position);
			float num = Vector3.Distance(start, vector);
			// Repeats the texture once per tileLength of beam; a 10-unit beam with tileLength 2
			// gets a scale of 5.
			beamLine.sharedMaterial.mainTextureScale = new Vector2(num / tileLength, 1f);
			// The offset drops by scrollSpeed per second on each call, which scrolls the pattern;
			// sharedMaterial means every renderer using this material scrolls too.
			beamLine.sharedMaterial.mainTextureOffset -= new Vector2(Time.deltaTime * scrollSpeed, 0f);
		}

		public void ReadHitOffsetNow()
		{
			hitOffset = offsetSlider.value;
		}

		public void ReadScrollSpeedLater()
		{
			scrollSpeed = scrollSpeedSlider.value;
		}
	}
}
