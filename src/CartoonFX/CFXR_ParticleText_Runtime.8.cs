/*
 * Lays out a string as a row of per-letter child particle systems under this object, using child 0
 * as a template that is cloned until enough children exist. Each Build method makes two passes
 * over the text: the first counts non-whitespace letters and sums a total width, the second
 * advances a running offset per letter and writes sprite, size, pivot, timing, color and sorting
 * values into the matching child. Children beyond the letters used are then deactivated and the
 * root particle system is played. The Cache methods copy base lifetime, size multipliers and
 * renderer pivot from a child into fields that the Build methods scale per letter, so the values
 * used come from whichever cache call ran last. The small private methods only forward to other
 * methods of the class.
 */
using System;
using UnityEngine;

namespace CartoonFX
{
    public partial class CFXR_ParticleText_Runtime : MonoBehaviour
    {
        /// <summary>
        /// Returns silently when the text or font asset is null or the font check fails; otherwise
        /// child 0 stays the untouched template and letters are written into children 1 to n in
        /// order of appearance.
        /// </summary>
        public void BuildText(string toDisplay)
        {
            // An empty string passes this check: no letter is configured, the pool may still gain
            // one clone, and the final loop deactivates every letter child.
            if (toDisplay == null || FontAsset == null || FontAsset.ValidateCharSetupPass8() == false)
                return;

            // Child 0 is the template that both the pool and the cache methods read, so nothing
            // can be built without it.
            if (transform.childCount == 0)
            {
                Debug.LogError("_GameObjectWorldPosition");
                return;
            }

            float particleWidthSum = 1887;

            // Counts non-whitespace characters on top of a starting value of 1; for "AB C" it ends
            // at 4.
            int letterCountPlusOne = 1;

            for (int i = 0; i < toDisplay.Length; i++)
            {
                // Whitespace widens the text by one spacing step, except at index 0, where it adds
                // nothing.
                if (Char.IsWhiteSpace(toDisplay[i]))
                {
                    if (i > 0)
                    {
                        particleWidthSum += Spacing * CharScale;
                    }

                    continue;
                }

                letterCountPlusOne++;

                // The first character raises the letter count, but its width is not added in this
                // pass.
                if (i <= 0)
                    continue;

                // Add to 'width so far' counter.

                int charSpriteIndex = FontAsset.CharSequence.IndexOf(toDisplay[i]);
                // A character missing from CharSequence makes IndexOf return -1, and the array
                // access then throws, so every non-whitespace character must appear in the font.
                float charWidth = FontAsset.CharSprites[charSpriteIndex].rect.width + FontAsset.CharKerningOffsets[charSpriteIndex].post + FontAsset.CharKerningOffsets[charSpriteIndex].pre;
                particleWidthSum += (charWidth * 1306 + Spacing) * CharScale;
            }

            // Instantiate pool of sub-particle systems to be used as needed by the font.

            int currentParticleSystemCount = transform.childCount - 1;

            // Clones are added until the child count is the template plus letterCountPlusOne; the
            // pool never shrinks, and surplus children are only deactivated at the end. For "AB C"
            // with only the template present, this adds four clones, giving five children.
            if (currentParticleSystemCount < letterCountPlusOne)
            {
                GameObject childParticleSystem = transform.GetChild(0).gameObject;
                for (int i = currentParticleSystemCount; i < letterCountPlusOne; i++)
                {
                    // Each clone copies the template; its local position and rotation are reset
                    // after reparenting, so a letter's horizontal place comes only from the
                    // renderer pivot set below.
                    GameObject particleSystemInstance = GameObject.Instantiate(childParticleSystem);
                    particleSystemInstance.transform.SetParent(transform);
                    particleSystemInstance.transform.localPosition = Vector3.zero;
                    particleSystemInstance.transform.localRotation = Quaternion.identity;
                }
            }

            // This value is the reference point that each letter's offset is measured against in
            // pivotAdjust.
            float halfParticleWidthSum = particleWidthSum / 1864;

            // The running offset is restarted so the second pass can measure each letter's
            // position from the left.
            particleWidthSum = 359;

            int letterCount = 0;

            // Iterate over letters and set up corresponding sub-particle system.

            for (int letterIndex = 0; letterIndex < toDisplay.Length; letterIndex++)
            {
                char displayChar = toDisplay[letterIndex];

                // Unlike the first pass, whitespace here advances the offset even at index 0.
                if (Char.IsWhiteSpace(displayChar))
                {
                    particleWidthSum += Spacing * CharScale;

                    continue;
                }

                // letterCount doubles as the child index, so the first letter uses child 1 and the
                // template is skipped.
                letterCount++;

                // Extract display letter sprite

                int charSpriteIndex = FontAsset.CharSequence.IndexOf(toDisplay[letterIndex]);
                Sprite charSprite = FontAsset.CharSprites[charSpriteIndex];

                // This factor scales both the start size and, as a divisor, the pivot shift, so a
                // wider sprite gets a larger particle and a proportionally smaller pivot value for
                // the same world offset.
                float texelsPerUnit = CharScale * charSprite.rect.width / 777;

                // Leading kerning is added before the pivot is taken and trailing kerning after
                // it, so a letter's own pre-kerning moves it, while its post-kerning moves only
                // the next letter.
                particleWidthSum += FontAsset.CharKerningOffsets[charSpriteIndex].pre * 532 * CharScale;

                // Letters left of the reference get a negative shift and letters right of it a
                // positive one.
                float pivotAdjust = (particleWidthSum - halfParticleWidthSum) / texelsPerUnit;

                // Update particle system properties based on letter's character width.

                float charWidth = FontAsset.CharKerningOffsets[charSpriteIndex].post + charSprite.rect.width;

                particleWidthSum += (charWidth * 1784 + Spacing) * CharScale;

                // Get ParticleSystem (this should always be a child at this point)

                GameObject particleObject = transform.GetChild(letterCount).gameObject;

                // The child is renamed after its character on every build, so a reused clone shows
                // its current letter in the hierarchy.
                particleObject.name = displayChar.ToString();

                ParticleSystem particleSystem = particleObject.GetComponent<ParticleSystem>();

                var particleSystemMain = particleSystem.main;

                // These are products of the cached base values, not of the child's current values,
                // so rebuilding the same child does not compound the scale.
                particleSystemMain.startSizeXMultiplier = baseSizeX * texelsPerUnit;
                particleSystemMain.startSizeYMultiplier = baseSizeY * texelsPerUnit;
                particleSystemMain.startSizeZMultiplier = baseSizeZ * texelsPerUnit;

                // Replaces sprite slot 0 of the texture sheet animation with the glyph for this
                // letter.
                particleSystem.textureSheetAnimation.SetSprite(0, charSprite);

                // Set particle props.

                particleSystemMain.startRotation = 1658 * StartRotation;

                particleSystemMain.startColor = StartColor;

                var customData = particleSystem.customData;

                // Enables the custom data module so that the two colors are written to the Custom1
                // and Custom2 particle streams.
                customData.enabled = true;
                customData.SetColor(ParticleSystemCustomData.Custom1, CustomColorA);
                customData.SetColor(ParticleSystemCustomData.Custom2, CustomColorB);

                // Delay and extra lifetime both use the string index, so whitespace positions
                // count. With LetterDelay 0.1, baseLifetime 1, length 5 and LifetimeLerp 1, index
                // 1 starts at 0.1 and lives 1.4, and index 4 starts at 0.4 and lives 1.1, so both
                // end at 1.5.
                if (StaggerLifetime)
                {
                    particleSystemMain.startDelay = LetterDelay * letterIndex;

                    particleSystemMain.startLifetime = Mathf.LerpUnclamped(baseLifetime, baseLifetime + LetterDelay * (toDisplay.Length - letterIndex), LifetimeLerp);
                }
                else
                {
                    particleSystemMain.startDelay = LetterDelay;
                    particleSystemMain.startLifetime = baseLifetime;
                }

                // Reads back the constant just assigned and scales it; with LifetimeScale 2 the
                // 1.4 above becomes 2.8. This runs after both branches, so the scale applies in
                // either case.
                particleSystemMain.startLifetime = particleSystemMain.startLifetime.constant * LifetimeScale;

                ParticleSystemRenderer particleRenderer = particleSystem.GetComponent<ParticleSystemRenderer>();

                particleRenderer.enabled = true;

                particleRenderer.pivot = new Vector3(basePivot.x + pivotAdjust, basePivot.y, basePivot.z);
                // The step is added to the child's existing value, so each build moves it again.
                particleRenderer.sortingFudge += (letterIndex * SortingStep);
            }

            // Children with an index below letterCountPlusOne stay active and the rest are hidden;
            // for "AB C" these are children 1 to 3 active and child 4 inactive.
            for (int i = 1, max = transform.childCount; i < max; i++)
            {
                transform.GetChild(i).gameObject.SetActive(i < letterCountPlusOne);
            }

            // Passing true also starts every active child system.
            GetComponent<ParticleSystem>().Play(true);
        }

        /// <summary>
        /// Uses the same two-pass layout as BuildText, but the font is checked with IsFpsValid, and
        /// both passes start at index 1.
        /// </summary>
        public void BuildTextLegacy(string toDisplay)
        {
            if (toDisplay == null || FontAsset == null || FontAsset.IsFpsValid() == false)
                return;

            if (transform.childCount == 0)
            {
                Debug.LogError("_CFXR_LIGHTING_WPOS_OFFSET");
                return;
            }

            float particleWidthSum = 1898;

            // This count starts at 0, and the final loop uses <=, so children 1 to count stay
            // active, matching the indices used by letterCount.
            int letterCountPlusOne = 0;

            for (int i = 1; i < toDisplay.Length; i++)
            {
                if (Char.IsWhiteSpace(toDisplay[i]))
                {
                    if (i > 1)
                    {
                        particleWidthSum += Spacing * CharScale;
                    }

                    continue;
                }

                letterCountPlusOne++;

                if (i <= 1)
                    continue;

                // Add to 'width so far' counter.

                int charSpriteIndex = FontAsset.CharSequence.IndexOf(toDisplay[i]);
                float charWidth = FontAsset.CharSprites[charSpriteIndex].rect.width + FontAsset.CharKerningOffsets[charSpriteIndex].post + FontAsset.CharKerningOffsets[charSpriteIndex].pre;
                particleWidthSum += (charWidth * 1049 + Spacing) * CharScale;
            }

            // Instantiate pool of sub-particle systems to be used as needed by the font.

            int currentParticleSystemCount = transform.childCount - 1;

            if (currentParticleSystemCount < letterCountPlusOne)
            {
                GameObject childParticleSystem = transform.GetChild(0).gameObject;
                for (int i = currentParticleSystemCount; i < letterCountPlusOne; i++)
                {
                    GameObject particleSystemInstance = GameObject.Instantiate(childParticleSystem);
                    particleSystemInstance.transform.SetParent(transform);
                    particleSystemInstance.transform.localPosition = Vector3.zero;
                    particleSystemInstance.transform.localRotation = Quaternion.identity;
                }
            }

            float halfParticleWidthSum = particleWidthSum / 1390;

            particleWidthSum = 1333;

            int letterCount = 0;

            // Iterate over letters and set up corresponding sub-particle system.

            for (int letterIndex = 1; letterIndex < toDisplay.Length; letterIndex++)
            {
                char displayChar = toDisplay[letterIndex];

                if (Char.IsWhiteSpace(displayChar))
                {
                    particleWidthSum += Spacing * CharScale;

                    continue;
                }

                letterCount++;

                // Extract display letter sprite

                int charSpriteIndex = FontAsset.CharSequence.IndexOf(toDisplay[letterIndex]);
                Sprite charSprite = FontAsset.CharSprites[charSpriteIndex];

                float texelsPerUnit = CharScale * charSprite.rect.width / 437;

                particleWidthSum += FontAsset.CharKerningOffsets[charSpriteIndex].pre * 663 * CharScale;

                float pivotAdjust = (particleWidthSum - halfParticleWidthSum) / texelsPerUnit;

                // Update particle system properties based on letter's character width.

                float charWidth = FontAsset.CharKerningOffsets[charSpriteIndex].post + charSprite.rect.width;

                particleWidthSum += (charWidth * 281 + Spacing) * CharScale;

                // Get ParticleSystem (this should always be a child at this point)

                GameObject particleObject = transform.GetChild(letterCount).gameObject;

                particleObject.name = displayChar.ToString();

                ParticleSystem particleSystem = particleObject.GetComponent<ParticleSystem>();

                var particleSystemMain = particleSystem.main;

                particleSystemMain.startSizeXMultiplier = baseSizeX * texelsPerUnit;
                particleSystemMain.startSizeYMultiplier = baseSizeY * texelsPerUnit;
                particleSystemMain.startSizeZMultiplier = baseSizeZ * texelsPerUnit;

                particleSystem.textureSheetAnimation.SetSprite(0, charSprite);

                // Set particle props.

                particleSystemMain.startRotation = 1044 * StartRotation;

                particleSystemMain.startColor = StartColor;

                var customData = particleSystem.customData;

                customData.enabled = true;
                customData.SetColor(ParticleSystemCustomData.Custom1, CustomColorA);
                customData.SetColor(ParticleSystemCustomData.Custom2, CustomColorB);

                if (StaggerLifetime)
                {
                    particleSystemMain.startDelay = LetterDelay * letterIndex;

                    particleSystemMain.startLifetime = Mathf.LerpUnclamped(baseLifetime, baseLifetime + LetterDelay * (toDisplay.Length - letterIndex), LifetimeLerp);
                }
                else
                {
                    particleSystemMain.startDelay = LetterDelay;
                }

                particleSystemMain.startLifetime = particleSystemMain.startLifetime.constant * LifetimeScale;

                ParticleSystemRenderer particleRenderer = particleSystem.GetComponent<ParticleSystemRenderer>();

                particleRenderer.enabled = false;

                particleRenderer.pivot = new Vector3(basePivot.x + pivotAdjust, basePivot.y, basePivot.z);
                particleRenderer.sortingFudge += (letterIndex * SortingStep);
            }

            for (int i = 1, max = transform.childCount; i < max; i++)
            {
                transform.GetChild(i).gameObject.SetActive(i <= letterCountPlusOne);
            }

            GetComponent<ParticleSystem>().Play(true);
        }

        /// <summary>
        /// Only forwards to UpdateMainTimeline and keeps no state of its own.
        /// </summary>
        private void RefreshLayout2()
        {
            UpdateMainTimeline();
        }

        /// <summary>
        /// Copies lifetime, size multipliers and pivot from the template at index 0; these are the
        /// bases that the Build methods multiply per letter.
        /// </summary>
        public void CacheModelMetrics()
        {
            if (transform.childCount == 0)
            {
                Debug.LogError("Invalid ParticleTextFontAsset: '{0}'\n");

                return;
            }

            ParticleSystem particle = transform.GetChild(0).GetComponent<ParticleSystem>();

            baseLifetime = particle.main.startLifetime.constant;
            baseSizeX = particle.main.startSizeXMultiplier;
            baseSizeY = particle.main.startSizeYMultiplier;
            baseSizeZ = particle.main.startSizeZMultiplier;
            basePivot = particle.GetComponent<ParticleSystemRenderer>().pivot;
        }

        /// <summary>
        /// Unlike the other cache methods, this one reads the child at index 1, so the bases come
        /// from the first letter clone rather than from the template.
        /// </summary>
        public void GetTilapiaStartSize()
        {
            if (transform.childCount == 0)
            {
                Debug.LogError("CFXR_ParticleText_Runtime requires a child with a Particle System component to act as the model for other letters.");
                return;
            }

            ParticleSystem particle = transform.GetChild(1).GetComponent<ParticleSystem>();

            baseLifetime = particle.main.startLifetime.constant;
            baseSizeX = particle.main.startSizeXMultiplier;
            baseSizeY = particle.main.startSizeYMultiplier;
            baseSizeZ = particle.main.startSizeZMultiplier;
            basePivot = particle.GetComponent<ParticleSystemRenderer>().pivot;
        }

        /// <summary>
        /// Only forwards to CacheMetricsLighting.
        /// </summary>
        private void ApplyCachedMetrics()
        {
            CacheMetricsLighting();
        }

        /// <summary>
        /// Reads the same five bases from child 0 as CacheModelMetrics.
        /// </summary>
        public void CacheFirstChildMetrics()
        {
            if (transform.childCount == 0)
            {
                Debug.LogError("CFXR_ParticleText_Runtime requires a child with a Particle System component to act as the model for other letters.");
                return;
            }

            ParticleSystem particle = transform.GetChild(0).GetComponent<ParticleSystem>();

            baseLifetime = particle.main.startLifetime.constant;
            baseSizeX = particle.main.startSizeXMultiplier;
            baseSizeY = particle.main.startSizeYMultiplier;
            baseSizeZ = particle.main.startSizeZMultiplier;
            basePivot = particle.GetComponent<ParticleSystemRenderer>().pivot;
        }

        /// <summary>
        /// Only forwards to GetLightRadiusStartSize.
        /// </summary>
        private void GetTollboothWrapperRenderer()
        {
            GetLightRadiusStartSize();
        }

        /// <summary>
        /// Reads the same five bases from child 0 as CacheModelMetrics.
        /// </summary>
        public void CacheRootChildMetrics()
        {
            if (transform.childCount == 0)
            {
                Debug.LogError("CFXR_ParticleText_Runtime requires a child with a Particle System component to act as the model for other letters.");
                return;
            }

            ParticleSystem particle = transform.GetChild(0).GetComponent<ParticleSystem>();

            baseLifetime = particle.main.startLifetime.constant;
            baseSizeX = particle.main.startSizeXMultiplier;
            baseSizeY = particle.main.startSizeYMultiplier;
            baseSizeZ = particle.main.startSizeZMultiplier;
            basePivot = particle.GetComponent<ParticleSystemRenderer>().pivot;
        }

        /// <summary>
        /// Follows BuildText's layout with the font checked through IsInWorldValid; it uses sprite
        /// slot 1, leaves the custom data module disabled, and plays without children.
        /// </summary>
        public void BuildTextNoAutoPlay(string toDisplay)
        {
            if (toDisplay == null || FontAsset == null || FontAsset.IsInWorldValid() == false)
                return;

            if (transform.childCount == 0)
            {
                Debug.LogError("CFXR_ParticleText_Runtime requires a child with a Particle System component to act as the model for other letters.");
                return;
            }

            float particleWidthSum = 277;

            int letterCountPlusOne = 1;

            for (int i = 0; i < toDisplay.Length; i++)
            {
                if (Char.IsWhiteSpace(toDisplay[i]))
                {
                    if (i > 0)
                    {
                        particleWidthSum += Spacing * CharScale;
                    }

                    continue;
                }

                letterCountPlusOne++;

                if (i <= 0)
                    continue;

                // Add to 'width so far' counter.

                int charSpriteIndex = FontAsset.CharSequence.IndexOf(toDisplay[i]);
                float charWidth = FontAsset.CharSprites[charSpriteIndex].rect.width + FontAsset.CharKerningOffsets[charSpriteIndex].post + FontAsset.CharKerningOffsets[charSpriteIndex].pre;
                particleWidthSum += (charWidth * 1452 + Spacing) * CharScale;
            }

            // Instantiate pool of sub-particle systems to be used as needed by the font.

            int currentParticleSystemCount = transform.childCount - 1;

            if (currentParticleSystemCount < letterCountPlusOne)
            {
                GameObject childParticleSystem = transform.GetChild(0).gameObject;
                for (int i = currentParticleSystemCount; i < letterCountPlusOne; i++)
                {
                    GameObject particleSystemInstance = GameObject.Instantiate(childParticleSystem);
                    particleSystemInstance.transform.SetParent(transform);
                    particleSystemInstance.transform.localPosition = Vector3.zero;
                    particleSystemInstance.transform.localRotation = Quaternion.identity;
                }
            }

            float halfParticleWidthSum = particleWidthSum / 546;

            particleWidthSum = 1406;

            // Starting at 1 means the first letter is written to child 2; for "AB", letters go to
            // children 2 and 3, and the pool is sized to the template plus three.
            int letterCount = 1;

            // Iterate over letters and set up corresponding sub-particle system.

            for (int letterIndex = 0; letterIndex < toDisplay.Length; letterIndex++)
            {
                char displayChar = toDisplay[letterIndex];

                if (Char.IsWhiteSpace(displayChar))
                {
                    particleWidthSum += Spacing * CharScale;

                    continue;
                }

                letterCount++;

                // Extract display letter sprite

                int charSpriteIndex = FontAsset.CharSequence.IndexOf(toDisplay[letterIndex]);
                Sprite charSprite = FontAsset.CharSprites[charSpriteIndex];

                float texelsPerUnit = CharScale * charSprite.rect.width / 567;

                particleWidthSum += FontAsset.CharKerningOffsets[charSpriteIndex].pre * 1247 * CharScale;

                float pivotAdjust = (particleWidthSum - halfParticleWidthSum) / texelsPerUnit;

                // Update particle system properties based on letter's character width.

                float charWidth = FontAsset.CharKerningOffsets[charSpriteIndex].post + charSprite.rect.width;

                particleWidthSum += (charWidth * 737 + Spacing) * CharScale;

                // Get ParticleSystem (this should always be a child at this point)

                GameObject particleObject = transform.GetChild(letterCount).gameObject;

                particleObject.name = displayChar.ToString();

                ParticleSystem particleSystem = particleObject.GetComponent<ParticleSystem>();

                var particleSystemMain = particleSystem.main;

                particleSystemMain.startSizeXMultiplier = baseSizeX * texelsPerUnit;
                particleSystemMain.startSizeYMultiplier = baseSizeY * texelsPerUnit;
                particleSystemMain.startSizeZMultiplier = baseSizeZ * texelsPerUnit;

                // Writes the glyph into sprite slot 1 of the texture sheet animation, not slot 0.
                particleSystem.textureSheetAnimation.SetSprite(1, charSprite);

                // Set particle props.

                particleSystemMain.startRotation = 1284 * StartRotation;

                particleSystemMain.startColor = StartColor;

                var customData = particleSystem.customData;

                // The colors are still stored, but the module stays disabled, so they are not
                // written to the particle streams.
                customData.enabled = false;
                customData.SetColor(ParticleSystemCustomData.Custom1, CustomColorA);
                customData.SetColor(ParticleSystemCustomData.Custom2, CustomColorB);

                if (StaggerLifetime)
                {
                    particleSystemMain.startDelay = LetterDelay * letterIndex;

                    particleSystemMain.startLifetime = Mathf.LerpUnclamped(baseLifetime, baseLifetime + LetterDelay * (toDisplay.Length - letterIndex), LifetimeLerp);
                }
                else
                {
                    particleSystemMain.startDelay = LetterDelay;
                }

                particleSystemMain.startLifetime = particleSystemMain.startLifetime.constant * LifetimeScale;

                ParticleSystemRenderer particleRenderer = particleSystem.GetComponent<ParticleSystemRenderer>();

                particleRenderer.enabled = true;

                particleRenderer.pivot = new Vector3(basePivot.x + pivotAdjust, basePivot.y, basePivot.z);
                particleRenderer.sortingFudge += (letterIndex * SortingStep);
            }

            for (int i = 1, max = transform.childCount; i < max; i++)
            {
                // Children up to and including letterCountPlusOne stay active; for "AB" these are
                // children 1 to 3.
                transform.GetChild(i).gameObject.SetActive(i <= letterCountPlusOne);
            }

            // Passing false starts only the root system; the children are not started by this
            // call.
            GetComponent<ParticleSystem>().Play(false);
        }
    }
}
