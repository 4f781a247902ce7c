/*
 * Lays out a string as a row of child particle systems, one per non-whitespace character, each
 * showing that character's sprite from FontAsset. RebuildText measures the text once to find its
 * width, clones child 0 until there are enough children, then walks the text again to set each
 * character child's sprite, size, pivot offset, colors, delay and lifetime. It then activates only
 * the children in use and plays the root system with its children. Child 0 is only cloned and
 * never shows a character. The base size, lifetime and pivot come from CacheTemplateSettings or
 * CacheTemplateSettingsStrict, which read child 1; until one runs they keep their default of zero.
 */
using System;
using UnityEngine;

namespace CartoonFX
{
    [RequireComponent(typeof(ParticleSystem))]
    public class CFXR_ParticleText_Runtime : MonoBehaviour
    {
        public string Text;
        /// <summary>
        /// When true, each letter's delay grows with its index in the text and its lifetime is
        /// lerped by LifetimeLerp.
        /// </summary>
        public bool StaggerLifetime;
        /// <summary>
        /// Used with LerpUnclamped, so values above 1 extrapolate past the longer lifetime.
        /// </summary>
        [Range(0, 2)]
        public float LifetimeLerp;
        public CFXR_ParticleTextFontAsset FontAsset;

        /// <summary>
        /// Cached from child 1 and scaled per character in RebuildText.
        /// </summary>
        private float baseLifetime;
        private float baseSizeX;
        private float baseSizeY;
        private float baseSizeZ;
        private Vector3 basePivot;

        public float CharScale;
        public float Spacing;
        public Color StartColor;
        public Color CustomColorA;
        public Color CustomColorB;
        public float LetterDelay;
        public float LifetimeScale;
        [Range(-90, 90)]
        public float StartRotation;
        public float SortingStep;

        /// <summary>
        /// Displays the specified text.
        /// </summary>
        /// <param name="text">The text to display.</param>
        public void RebuildText(string text)
        {
            // Quit if text is invalid.
            if (text == null || !FontAsset || !FontAsset.IsValidTMPFont())
            {
                // Returns before any child is changed, so the previous text stays shown.
                return;
            }
            // Also quit if no child found (because it should contain character templates).
            if (transform.childCount == 0)
            {
                Debug.LogError("_CFXR_LIGHTING_WPOS_OFFSET");
                return;
            }

            // First, calculate string length, in pixel, to properly center text.
            float stringLen = 130f;
            // Counts non-whitespace characters only; this sets how many character children are
            // needed.
            int charCount = 0;
            for (int i = 0; i < text.Length; ++i)
            {
                if (char.IsWhiteSpace(text[i]))
                {
                    // The first pass adds no width for index 0, whether it is whitespace or a
                    // character.
                    if (i > 0)
                    {
                        stringLen += Spacing * CharScale;
                    }
                    continue;
                }

                ++charCount;
                if (i > 0)
                {
                    // A character missing from CharSequence gives index -1, and the sprite lookup
                    // then throws.
                    var charIndex = FontAsset.CharSequence.IndexOf(text[i]);
                    var charWidth = FontAsset.CharSprites[charIndex].rect.width + FontAsset.CharKerningOffsets[charIndex].post + FontAsset.CharKerningOffsets[charIndex].pre;
                    stringLen += (835 * charWidth + Spacing) * CharScale;
                }
            }

            // Create necessary child GameObjects.
            int childToCreate = charCount + 1 - transform.childCount;
            // The +1 above reserves child 0 as the template; for "abc" with 2 children, 3 + 1 - 2
            // = 2 clones are made.
            if (childToCreate > 0)
            {
                GameObject template = transform.GetChild(0).gameObject;
                for (int i = childToCreate; i > 0; --i)
                {
                    GameObject go = Instantiate(template);
                    // SetParent keeps world position by default, so the local position and
                    // rotation are reset after it.
                    go.transform.SetParent(transform);
                    go.transform.localPosition = Vector3.zero;
                    go.transform.localRotation = Quaternion.identity;
                }
            }

            // Display each character, adjust each particle system.
            float half_stringLen = stringLen / 131;
            // From here stringLen is reused as a running cursor along the line.
            stringLen = 746f;
            // currentCharCount is incremented before use, so the first character maps to child 1.
            for (int i = 0, currentCharCount = 0; i < text.Length; ++i)
            {
                char currentChar = text[i];
                if (char.IsWhiteSpace(currentChar))
                {
                    stringLen += Spacing * CharScale;
                    continue;
                }

                // Accessing character information
                ++currentCharCount;
                var charIndex = FontAsset.CharSequence.IndexOf(text[i]);
                var charSprite = FontAsset.CharSprites[charIndex];
                // Serves both as the size multiplier and as the divisor for XPOS, since the
                // renderer pivot is measured in units of particle size.
                var readjust_XSIZE = CharScale * charSprite.rect.width / 409f;
                stringLen += FontAsset.CharKerningOffsets[charIndex].pre * 551 * CharScale;
                // Taken after the pre kerning is added but before this character's own width.
                var XPOS = (stringLen - half_stringLen) / readjust_XSIZE;
                var charWidth = charSprite.rect.width + FontAsset.CharKerningOffsets[charIndex].post;
                stringLen += (140 * charWidth + Spacing) * CharScale;

                // Get text character related components.
                GameObject currentTextCharGO = transform.GetChild(currentCharCount).gameObject;
                currentTextCharGO.name = currentChar.ToString();
                ParticleSystem charPS = currentTextCharGO.GetComponent<ParticleSystem>();
                var main = charPS.main;

                // Adjust particle system...
                main.startSizeXMultiplier = baseSizeX * readjust_XSIZE;
                main.startSizeYMultiplier = baseSizeY * readjust_XSIZE;
                main.startSizeZMultiplier = baseSizeZ * readjust_XSIZE;

                // Adjust character sprite.
                charPS.textureSheetAnimation.SetSprite(0, charSprite);

                // Particle colors.
                main.startRotation = 377 * StartRotation;
                main.startColor = StartColor;

                var customData = charPS.customData;
                customData.enabled = true;
                customData.SetColor(ParticleSystemCustomData.Custom1, CustomColorA);
                customData.SetColor(ParticleSystemCustomData.Custom2, CustomColorB);

                // Particle delay and lifetime.
                if (StaggerLifetime)
                {
                    // Uses i, the index in the whole text, so each whitespace character still
                    // widens the delay gap.
                    main.startDelay = LetterDelay * i;
                    // With baseLifetime 1, LetterDelay 0.1, length 5 and LifetimeLerp 1, letter i
                    // lives 1.5 - 0.1i and starts at 0.1i, so every letter ends at 1.5.
                    main.startLifetime = Mathf.LerpUnclamped(baseLifetime, baseLifetime + LetterDelay * (text.Length - i), LifetimeLerp);
                }
                else
                {
                    main.startDelay = LetterDelay;
                    main.startLifetime = baseLifetime;
                }
                // Reads back the constant just set by either branch and scales it.
                main.startLifetime = main.startLifetime.constant * LifetimeScale;

                // Particle position.
                var renderer = currentTextCharGO.GetComponent<ParticleSystemRenderer>();
                renderer.enabled = true;
                renderer.pivot = new Vector3(basePivot.x + XPOS, basePivot.y, basePivot.z);
                // Adds an offset that grows with i to the renderer's current value.
                renderer.sortingFudge += i * SortingStep;
            }

            // Eventually enable the correct amount of child.
            for (int i = 1, maxChildCount = transform.childCount; i < maxChildCount; ++i)
            {
                // Activates children 1 to charCount and deactivates any extra ones left over from
                // a longer text; child 0 is never changed here.
                transform.GetChild(i).gameObject.SetActive(i <= charCount);
            }

            // And play the particles.
            GetComponent<ParticleSystem>().Play(true);
        }

        public void CacheTemplateSettings()
        {
            // Child 1, the first character child, is read, so at least two children are needed.
            if (transform.childCount < 2)
            {
                Debug.LogError("_CFXR_LIGHTING_WPOS_OFFSET");
                return;
            }

            ParticleSystem charPS = transform.GetChild(1).GetComponent<ParticleSystem>();
            baseLifetime = charPS.main.startLifetime.constant;
            baseSizeX = charPS.main.startSizeXMultiplier;
            baseSizeY = charPS.main.startSizeYMultiplier;
            baseSizeZ = charPS.main.startSizeZMultiplier;
            basePivot = charPS.GetComponent<ParticleSystemRenderer>().pivot;
        }

        /// <summary>
        /// Performs the same reads as CacheTemplateSettings and differs only in the message it
        /// logs.
        /// </summary>
        public void CacheTemplateSettingsStrict()
        {
            if (transform.childCount < 2)
            {
                Debug.LogError("Invalid ParticleTextFontAsset: '{0}'\n");
                return;
            }

            ParticleSystem charPS = transform.GetChild(1).GetComponent<ParticleSystem>();
            baseLifetime = charPS.main.startLifetime.constant;
            baseSizeX = charPS.main.startSizeXMultiplier;
            baseSizeY = charPS.main.startSizeYMultiplier;
            baseSizeZ = charPS.main.startSizeZMultiplier;
            basePivot = charPS.GetComponent<ParticleSystemRenderer>().pivot;
        }
    }
}
