/*
 * Lays out a string as a row of per-letter particle systems under this object, using the first
 * child as the model for every letter. GenerateText first measures the whole string to get its
 * width. It then positions each letter by shifting its renderer pivot around the row centre, and
 * copies size, sprite, colours, delay and lifetime onto that letter. Child 0 stays the template:
 * children 1 to the letter count are used and any others are hidden. Awake and both refresh
 * methods re-capture the first child as the model.
 */
using UnityEngine;
using UnityEngine.Rendering;


namespace CartoonFX
{
	public partial class CFXR_ParticleText_Runtime : MonoBehaviour
	{
		public void GenerateText(string newText)
		{
			// Returns silently on null text or on a font whose character setup fails validation.
			if (newText == null || FontAsset == null || !FontAsset.ValidateCharSetup())
			{
				return;
			}

			if (transform.childCount == 0)
			{
				Debug.LogError("CFXR_ParticleText_Runtime requires a child with a Particle System component to act as the model for other letters.");
				return;
			}

			float charactersXPos = 0.0f;
			int charCount = 0;

			for (int i = 0; i < newText.Length; i++)
			{
				char character = newText[i];
				if (TakesNoParticle(character))
				{
					// The first character adds no width in this measuring pass.
					if (i > 0)
					{
						charactersXPos += Spacing * CharScale;
					}
				}
				else
				{
					charCount += 1;

					if (i > 0)
					{
						int charIndex = FontAsset.CharSequence.IndexOf(newText[i]);
						float charWidth = FontAsset.CharSprites[charIndex].rect.width + FontAsset.CharKerningOffsets[charIndex].post + FontAsset.CharKerningOffsets[charIndex].pre;
						// Sprite widths are in pixels, and 0.01 converts them to layout units.
						charactersXPos += (charWidth * 0.01f + Spacing) * CharScale;
					}
				}
			}

			if ((transform.childCount - 1) < charCount)
			{
				GameObject charObjClone = transform.GetChild(0).gameObject;
				// Starts at childCount - 1 because child 0 is the template, not a letter slot.
				for (int i = (transform.childCount - 1); i < charCount; i += 1)
				{
					GameObject newChar = Instantiate(charObjClone);
					newChar.transform.SetParent(transform);
					newChar.transform.localPosition = Vector3.zero;
					newChar.transform.localRotation = Quaternion.identity;
				}
			}

			// Half the measured width is the offset that centres the row on this transform.
			float charactersXStart = charactersXPos * 0.5f;
			charactersXPos = 0.0f;

			int charIt = 0;
			for (int i = 0; i < newText.Length; i++)
			{
				char character = newText[i];
				if (TakesNoParticle(character))
				{
					charactersXPos += Spacing * CharScale;
				}
				else
				{
					charIt += 1;

					int charIndex = FontAsset.CharSequence.IndexOf(newText[i]);
					Sprite sprite = FontAsset.CharSprites[charIndex];
					// For example, CharScale 1 and a 50-pixel-wide sprite give 1.0.
					float charModelScale = CharScale * sprite.rect.width * 0.02f;

					charactersXPos += FontAsset.CharKerningOffsets[charIndex].pre * 0.01f * CharScale;
					// Divided by the model scale because the pivot is in particle-size units: an x
					// of 0.3 with a start of 0.5 and a scale of 1.0 gives -0.2.
					float charXPivot = (charactersXPos - charactersXStart) / charModelScale;
					float charWidth = sprite.rect.width + FontAsset.CharKerningOffsets[charIndex].post;
					charactersXPos += (charWidth * 0.01f + Spacing) * CharScale;

					// charIt was already incremented, so letters start at child 1.
					GameObject charObj = transform.GetChild(charIt).gameObject;
					charObj.name = character.ToString();

					ParticleSystem ps = charObj.GetComponent<ParticleSystem>();
					ParticleSystem.MainModule main = ps.main;
					main.startSizeXMultiplier = baseSizeX * charModelScale;
					main.startSizeYMultiplier = baseSizeY * charModelScale;
					main.startSizeZMultiplier = baseSizeZ * charModelScale;
					ps.textureSheetAnimation.SetSprite(0, sprite);

					// Converts degrees to radians.
					main.startRotation = StartRotation * 0.01745329251f;

					main.startColor = StartColor;
					ParticleSystem.CustomDataModule customData = ps.customData;
					customData.enabled = true;
					customData.SetColor(ParticleSystemCustomData.Custom1, CustomColorA);
					customData.SetColor(ParticleSystemCustomData.Custom2, CustomColorB);

					if (StaggerLifetime)
					{
						main.startDelay = LetterDelay * i;
						// With LifetimeLerp 1, every letter ends at the same time: with
						// baseLifetime 1, LetterDelay 0.1 and length 5, letter 0 gets 1.5, and
						// letter 4 starts at 0.4 with lifetime 1.1.
						main.startLifetime = Mathf.LerpUnclamped(baseLifetime, baseLifetime + LetterDelay * (newText.Length - i), LifetimeLerp);
					}
					else
					{
						main.startDelay = LetterDelay;
						main.startLifetime = baseLifetime;
					}
					// Reads .constant, so the lifetime is kept in constant mode.
					main.startLifetime = main.startLifetime.constant * LifetimeScale;

					ParticleSystemRenderer psr = ps.GetComponent<ParticleSystemRenderer>();
					psr.enabled = true;
					psr.pivot = new Vector3(basePivot.x + charXPivot, basePivot.y, basePivot.z);
					psr.sortingFudge += i * SortingStep;
				}
			}

			for (int i = 1; i < transform.childCount; i += 1)
			{
				// Hides children left over from longer earlier text.
				transform.GetChild(i).gameObject.SetActive(i <= charCount);
			}

			GetComponent<ParticleSystem>().Play();
		}
		private void Awake()
		{
			CaptureFirstChildModel();
		}

		private void RefreshLightingLayout() {
			CaptureFirstChildModel();
		}

		private void RefreshWorldPositionLayout() {
			CaptureFirstChildModel();
		}
	}
}
