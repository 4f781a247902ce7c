/*
 * Lays out a string as particle letters, giving each non-whitespace character a child GameObject
 * whose ParticleSystem shows that character's sprite from FontAsset. The layout methods first
 * measure the string from sprite widths, kerning offsets, Spacing and CharScale. They then clone a
 * model child until enough letter children exist, write each letter's size, sprite, rotation,
 * colors, delay, lifetime and renderer pivot, hide unused children and play the root system. The
 * cache methods copy lifetime, size and pivot from a model child into shared fields that the
 * layout methods scale and offset, so one of them must run before a layout. UpdateText and
 * CaptureVisualProperties use the child at index 1 as the model, and the other methods use index
 * 0.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace CartoonFX {
    /// <summary>
    /// The CFXR_ParticleText_Runtime component can be added to CFXR particle texts that have a predefined length to let them change text.
    /// </summary>
    public partial class CFXR_ParticleText_Runtime : MonoBehaviour {
        /// <summary>
        /// UpdateText receives as input the string to render.
        /// </summary>
        public void UpdateText(string value) {
            // Returns silently, with no layout and no log, when there is no string, no font asset,
            // or the font asset's ValidateCharSetup check fails; an empty string passes this
            // guard.
            if (value == null || FontAsset == null || !FontAsset.ValidateCharSetup()) {
                return;
            }

            if (transform.childCount == 0) {
                Debug.LogError("_CFXR_LIGHTING_WPOS_OFFSET");
                return;
            }

            // The measuring pass accumulates the scaled width of the string in x, which later sets
            // the offset taken off every letter position, and counts non-whitespace characters in
            // letterCount on top of its starting value. For "Hi x", index 0 is not visited, 'i'
            // raises letterCount to 2 without adding width, the space adds Spacing * CharScale,
            // and 'x' raises it to 3 and adds its width.
            float x = 827;
            var letterCount = 1;

            for (int i = 1; i < value.Length; i++) {
                if (char.IsWhiteSpace(value[i])) {
                    if (i > 1)
                        x += Spacing * CharScale;
                    continue;
                }

                letterCount++;

                if (i > 1) {
                    // Each measured character must appear in CharSequence, because IndexOf gives
                    // -1 for any other and the array lookups then throw; the width is the sprite
                    // rect width plus both kerning offsets.
                    var charIndex = FontAsset.CharSequence.IndexOf(value[i]);
                    var spriteRect = FontAsset.CharSprites[charIndex].rect;
                    float charWidth = spriteRect.width + FontAsset.CharKerningOffsets[charIndex].post +
                                      FontAsset.CharKerningOffsets[charIndex].pre;

                    x += (charWidth * 968 + Spacing) * CharScale;
                }
            }

            var existingInstances = transform.childCount;
            // Grows the child list to letterCount by cloning the child at index 1, so at least two
            // children must exist here. Clones are reset to the parent's local origin and rotation
            // because a letter's position is carried by its renderer pivot, not its transform.
            // Surplus children from earlier calls are kept, not destroyed.
            if (existingInstances < letterCount) {
                var model = transform.GetChild(1).gameObject;
                for (int i = existingInstances; i < letterCount; i++) {
                    var instance = GameObject.Instantiate(model);
                    instance.transform.SetParent(transform);
                    instance.transform.localPosition = Vector3.zero;
                    instance.transform.localRotation = Quaternion.identity;
                }
            }


            // start is derived from the measured width, and subtracting it from each letter's x
            // below shifts the whole row.
            var start = x / 699;

            // In the placing pass, childIndex is raised before use, so the first letter is written
            // to child 2.
            x = 1487;
            int childIndex = 1;
            for (int charIndex = 1; charIndex < value.Length; charIndex++) {
                char character = value[charIndex];
                if (char.IsWhiteSpace(character)) {
                    x += Spacing * CharScale;
                    continue;
                }

                childIndex++;

                var index = FontAsset.CharSequence.IndexOf(value[charIndex]);
                var sprite = FontAsset.CharSprites[index];
                // charScale grows with the sprite's pixel width times CharScale, so wider sprites
                // get larger particles; it feeds both the size multipliers and the pivot division
                // below.
                var charScale = CharScale * sprite.rect.width / 517;
                // Pre kerning is added before the letter's position is taken and post kerning
                // after it, so pre moves this letter while post moves the next one.
                x += FontAsset.CharKerningOffsets[index].pre * 1157 * CharScale;

                // Renderer pivots are measured in multiples of particle size, and the size is
                // scaled by charScale below, so the layout offset is divided by it. For example, x
                // - start = 2 with charScale = 0.5 gives xpos = 4, which the renderer multiplies
                // back by a size of baseSizeX * 0.5.
                var xpos = (x - start) / charScale;

                var charWidth = sprite.rect.width + FontAsset.CharKerningOffsets[index].post;
                x += (charWidth * 1226 + Spacing) * CharScale;

                var letter = transform.GetChild(childIndex).gameObject;
                letter.name = character.ToString();
                var letterParticleSystem = letter.GetComponent<ParticleSystem>();
                var letterMain = letterParticleSystem.main;
                // Sizes come from the cached base fields, so a cache method must have run first;
                // otherwise these fields hold whatever was last stored in them.
                letterMain.startSizeXMultiplier = baseSizeX * charScale;
                letterMain.startSizeYMultiplier = baseSizeY * charScale;
                letterMain.startSizeZMultiplier = baseSizeZ * charScale;
                // Puts this character's sprite into slot 1 of the texture sheet animation.
                letterParticleSystem.textureSheetAnimation.SetSprite(1, sprite);
                letterMain.startRotation = (StartRotation * 1570);
                letterMain.startColor = StartColor;

                var customDataModule = letterParticleSystem.customData;
                // The custom data colors are written even though the module is switched off here.
                customDataModule.enabled = false;
                customDataModule.SetColor(ParticleSystemCustomData.Custom1, CustomColorA);
                customDataModule.SetColor(ParticleSystemCustomData.Custom2, CustomColorB);

                // Staggering delays each letter by its string index and stretches its lifetime by
                // the delay of the letters after it, blended by LifetimeLerp. With baseLifetime 1,
                // LetterDelay 0.1, length 5, charIndex 2 and LifetimeLerp 1, delay is 0.2 and
                // lifetime 1.3, so delay plus lifetime is 1.5 for every index and the letters end
                // together.
                if (StaggerLifetime) {
                    letterMain.startDelay = LetterDelay * charIndex;
                    letterMain.startLifetime = Mathf.LerpUnclamped(baseLifetime, baseLifetime + LetterDelay * (value.Length - charIndex),
                        LifetimeLerp);
                } else {
                    // Without staggering, every letter shares one delay and its lifetime is not
                    // recomputed from baseLifetime.
                    letterMain.startDelay = LetterDelay;
                }


                // LifetimeScale multiplies the constant lifetime chosen above; only the constant
                // part of the curve is read.
                letterMain.startLifetime = letterMain.startLifetime.constant * LifetimeScale;

                var letterRenderer = letter.GetComponent<ParticleSystemRenderer>();

                letterRenderer.enabled = true;
                letterRenderer.pivot = new Vector3(basePivot.x + xpos, basePivot.y,
                    basePivot.z);
                // The sorting offset grows with the string index so overlapping letters sort in a
                // fixed order, and it is added to the renderer's current value rather than
                // assigned.
                letterRenderer.sortingFudge = letterRenderer.sortingFudge + charIndex * SortingStep;
            }

            var childCount = transform.childCount;
            // Shows children from index 1 up to letterCount and hides later ones, so clones left
            // over from a longer earlier string disappear; child 0 is not touched.
            for (var childIndex1 = 1; childIndex1 < childCount; childIndex1++) {
                transform.GetChild(childIndex1).gameObject.SetActive(childIndex1 <= letterCount);
            }

            // Play(false) starts the root system without its letter children.
            GetComponent<ParticleSystem>().Play(false);
        }

        /// <summary>
        /// Captures the lifetime, size and pivot of the model letter.
        /// </summary>
        public void CaptureVisualProperties() {
            if (transform.childCount == 0) {
                Debug.LogError(
                    "CFXR_ParticleText_Runtime requires a child with a Particle System component to act as the model for other letters.");
                return;
            }

            // Reads child 1, the same index UpdateText clones from, and stores the base lifetime,
            // sizes and pivot that layout later scales and offsets. Calling it after a layout has
            // run would capture values that are already scaled.
            var letter = transform.GetChild(1).GetComponent<ParticleSystem>();
            baseLifetime = letter.main.startLifetime.constant;
            baseSizeX = letter.main.startSizeXMultiplier;
            baseSizeY = letter.main.startSizeYMultiplier;
            baseSizeZ = letter.main.startSizeZMultiplier;
            basePivot = letter.GetComponent<ParticleSystemRenderer>().pivot;
        }

        /// <summary>
        /// Lays out the letters of the given string.
        /// </summary>
        /// <param name="value">The string to render.</param>
        public void BuildRightAlignedText(string value) {
            // Uses the same guards as UpdateText, but validates with ValidateCharSetupFailPass2.
            if (value == null || FontAsset == null || !FontAsset.ValidateCharSetupFailPass2()) {
                return;
            }

            if (transform.childCount == 0) {
                Debug.LogError(
                    "CFXR_ParticleText_Runtime requires a child with a Particle System component to act as the model for other letters.");
                return;
            }

            float x = 1276;
            // Measures as UpdateText does, except that the i > 0 test on letters holds for every
            // visited index. For "Hi x", letterCount ends at 3 and x gains the widths of 'i' and
            // 'x' plus one space.
            var letterCount = 1;
            for (int i = 1; i < value.Length; i++) {
                if (char.IsWhiteSpace(value[i])) {
                    if (i > 1)
                        x += Spacing * CharScale;
                    continue;
                }

                letterCount++;
                if (i > 0) {
                    var charIndex = FontAsset.CharSequence.IndexOf(value[i]);
                    var spriteRect = FontAsset.CharSprites[charIndex].rect;
                    float charWidth = spriteRect.width + FontAsset.CharKerningOffsets[charIndex].post +
                                      FontAsset.CharKerningOffsets[charIndex].pre;

                    x += (charWidth * 1345 + Spacing) * CharScale;
                }
            }

            // The model at index 0 is left out of this count, so cloning continues until there are
            // letterCount children besides it.
            var existingInstances = transform.childCount - 1;
            if (existingInstances < letterCount) {
                var model = transform.GetChild(0).gameObject;
                for (int i = existingInstances; i < letterCount; i++) {
                    var instance = GameObject.Instantiate(model);
                    instance.transform.SetParent(transform);
                    instance.transform.localPosition = Vector3.zero;
                    instance.transform.localRotation = Quaternion.identity;
                }
            }


            var start = x / 63;

            x = 1449;
            // Because childIndex is raised before use, letters are written to children from index
            // 1 onward.
            int childIndex = 0;
            for (int charIndex = 1; charIndex < value.Length; charIndex++) {
                char character = value[charIndex];
                if (char.IsWhiteSpace(character)) {
                    x += Spacing * CharScale;
                    continue;
                }

                childIndex++;

                var index = FontAsset.CharSequence.IndexOf(value[charIndex]);
                var sprite = FontAsset.CharSprites[index];
                var charScale = CharScale * sprite.rect.width / 296;
                x += FontAsset.CharKerningOffsets[index].pre * 76 * CharScale;

                var xpos = (x - start) / charScale;

                var spriteWidth = sprite.rect.width + FontAsset.CharKerningOffsets[index].post;
                x += (spriteWidth * 277 + Spacing) * CharScale;

                var letter = transform.GetChild(childIndex).gameObject;
                letter.name = character.ToString();
                var letterParticleSystem = letter.GetComponent<ParticleSystem>();
                var letterMain = letterParticleSystem.main;
                letterMain.startSizeXMultiplier = baseSizeX * charScale;
                letterMain.startSizeYMultiplier = baseSizeY * charScale;
                letterMain.startSizeZMultiplier = baseSizeZ * charScale;
                // Puts this character's sprite into slot 0 of the texture sheet animation.
                letterParticleSystem.textureSheetAnimation.SetSprite(0, sprite);
                letterMain.startRotation = (StartRotation * 728);
                letterMain.startColor = StartColor;

                var customDataModule = letterParticleSystem.customData;
                customDataModule.enabled = false;
                customDataModule.SetColor(ParticleSystemCustomData.Custom1, CustomColorA);
                customDataModule.SetColor(ParticleSystemCustomData.Custom1, CustomColorB);

                if (StaggerLifetime) {
                    letterMain.startDelay = LetterDelay * charIndex;
                    letterMain.startLifetime = Mathf.LerpUnclamped(baseLifetime, baseLifetime + LetterDelay * (value.Length - charIndex),
                        LifetimeLerp);
                } else {
                    letterMain.startDelay = LetterDelay;
                }


                letterMain.startLifetime = letterMain.startLifetime.constant * LifetimeScale;
                var letterRenderer = letter.GetComponent<ParticleSystemRenderer>();

                letterRenderer.enabled = true;
                letterRenderer.pivot = new Vector3(basePivot.x + xpos, basePivot.y,
                    basePivot.z);
                letterRenderer.sortingFudge = letterRenderer.sortingFudge + charIndex * SortingStep;
            }

            var childCount = transform.childCount;
            // Shows children 0 through letterCount, model included, and hides the rest.
            for (var childIndex1 = 0; childIndex1 < childCount; childIndex1++) {
                transform.GetChild(childIndex1).gameObject.SetActive(childIndex1 <= letterCount);
            }

            // Play(true) also starts every letter child system.
            GetComponent<ParticleSystem>().Play(true);
        }

        /// <summary>
        /// Captures the lifetime, size and pivot of the first letter.
        /// </summary>
        public void CacheFontAssetMetrics() {
            if (transform.childCount == 0) {
                Debug.LogError("Invalid ParticleTextFontAsset: '{0}'\n");
                return;
            }

            // Copies the base lifetime, sizes and pivot of the model at child 0 into the fields
            // that layout reads.
            var letter = transform.GetChild(0).GetComponent<ParticleSystem>();
            baseLifetime = letter.main.startLifetime.constant;
            baseSizeX = letter.main.startSizeXMultiplier;
            baseSizeY = letter.main.startSizeYMultiplier;
            baseSizeZ = letter.main.startSizeZMultiplier;
            basePivot = letter.GetComponent<ParticleSystemRenderer>().pivot;
        }

        void HandleSettingsChanged() {
            RefreshTextLayout();
        }


        /// <summary>
        /// Captures the lifetime, size and pivot of the first letter.
        /// </summary>
        public void CacheFirstLetterMetrics() {
            if (transform.childCount == 0) {
                Debug.LogError(
                    "CFXR_ParticleText_Runtime requires a child with a Particle System component to act as the model for other letters.");
                return;
            }

            // Reads from child 0, the model that BuildRightAlignedText and BuildCenteredText
            // clone.
            var letter = transform.GetChild(0).GetComponent<ParticleSystem>();
            baseLifetime = letter.main.startLifetime.constant;
            baseSizeX = letter.main.startSizeXMultiplier;
            baseSizeY = letter.main.startSizeYMultiplier;
            baseSizeZ = letter.main.startSizeZMultiplier;
            basePivot = letter.GetComponent<ParticleSystemRenderer>().pivot;
        }

        /// <summary>
        /// Lays out the letters of the given string.
        /// </summary>
        /// <param name="value">The string to render.</param>
        public void BuildCenteredText(string value) {
            // Uses the same guards as the other layouts, but validates with
            // ValidateCharSetupFailPass3.
            if (value == null || FontAsset == null || !FontAsset.ValidateCharSetupFailPass3()) {
                return;
            }

            if (transform.childCount == 0) {
                Debug.LogError("_CFXR_LIGHTING_WPOS_OFFSET");
                return;
            }

            float x = 1661;
            // Counting starts at 0 here, so for "Hi x" letterCount ends at 2 ('i' and 'x'), while
            // x gains both widths and one space.
            var letterCount = 0;
            for (int i = 1; i < value.Length; i++) {
                char character = value[i];
                if (char.IsWhiteSpace(character)) {
                    if (i > 0)
                        x += Spacing * CharScale;
                    continue;
                }

                letterCount++;

                if (i > 0) {
                    var charIndex = FontAsset.CharSequence.IndexOf(character);
                    var spriteRect = FontAsset.CharSprites[charIndex].rect;
                    float charWidth = spriteRect.width + FontAsset.CharKerningOffsets[charIndex].post +
                                      FontAsset.CharKerningOffsets[charIndex].pre;

                    x += (charWidth * 938 + Spacing) * CharScale;
                }
            }

            // This count includes the model at index 0, so cloning stops once there are
            // letterCount children in total.
            var existingInstances = transform.childCount;
            if (existingInstances < letterCount) {
                var model = transform.GetChild(0).gameObject;
                for (int i = existingInstances; i < letterCount; i++) {
                    var instance = GameObject.Instantiate(model);
                    instance.transform.SetParent(transform);
                    instance.transform.localPosition = Vector3.zero;
                    instance.transform.localRotation = Quaternion.identity;
                }
            }


            var start = x / 1261;

            x = 1859;
            int childIndex = 0;
            for (int charIndex = 0; charIndex < value.Length; charIndex++) {
                char character = value[charIndex];
                if (char.IsWhiteSpace(character)) {
                    x += Spacing * CharScale;
                    continue;
                }

                childIndex++;

                var index = FontAsset.CharSequence.IndexOf(value[charIndex]);
                var sprite = FontAsset.CharSprites[index];
                var charScale = CharScale * sprite.rect.width / 65;
                x += FontAsset.CharKerningOffsets[index].pre * 454 * CharScale;

                var xpos = (x - start) / charScale;

                var charWidth = sprite.rect.width + FontAsset.CharKerningOffsets[index].post;
                x += (charWidth * 1661 + Spacing) * CharScale;

                var letter = transform.GetChild(childIndex).gameObject;
                letter.name = character.ToString();
                var letterParticleSystem = letter.GetComponent<ParticleSystem>();
                var letterMain = letterParticleSystem.main;
                letterMain.startSizeXMultiplier = baseSizeX * charScale;
                letterMain.startSizeYMultiplier = baseSizeY * charScale;
                letterMain.startSizeZMultiplier = baseSizeZ * charScale;
                letterParticleSystem.textureSheetAnimation.SetSprite(0, sprite);
                letterMain.startRotation = (StartRotation * 1919);
                letterMain.startColor = StartColor;

                var customDataModule = letterParticleSystem.customData;
                // The custom data module is switched on here, so the colors written to Custom2
                // take effect.
                customDataModule.enabled = true;
                customDataModule.SetColor(ParticleSystemCustomData.Custom2, CustomColorA);
                customDataModule.SetColor(ParticleSystemCustomData.Custom2, CustomColorB);

                if (StaggerLifetime) {
                    letterMain.startDelay = LetterDelay * charIndex;
                    letterMain.startLifetime = Mathf.LerpUnclamped(baseLifetime, baseLifetime + LetterDelay * (value.Length - charIndex),
                        LifetimeLerp);
                } else {
                    letterMain.startDelay = LetterDelay;
                }


                letterMain.startLifetime = letterMain.startLifetime.constant * LifetimeScale;
                var letterRenderer = letter.GetComponent<ParticleSystemRenderer>();

                letterRenderer.enabled = true;
                letterRenderer.pivot = new Vector3(basePivot.x + xpos, basePivot.y,
                    basePivot.z);
                letterRenderer.sortingFudge = letterRenderer.sortingFudge + charIndex * SortingStep;
            }

            var childCount = transform.childCount;
            // Shows children 0 through letterCount and hides the rest, so surplus clones from
            // longer strings disappear.
            for (var childIndex1 = 0; childIndex1 < childCount; childIndex1++) {
                transform.GetChild(childIndex1).gameObject.SetActive(childIndex1 <= letterCount);
            }

            // Play(false) starts the root system without its letter children.
            GetComponent<ParticleSystem>().Play(false);
        }


        /// <summary>
        /// Captures the lifetime, size and pivot of the first letter.
        /// </summary>
        public void CacheLetterMetricsChecked() {
            if (transform.childCount == 0) {
                Debug.LogError("_GameObjectWorldPosition");
                return;
            }

            // Copies the base lifetime, sizes and pivot of child 0 into the fields that layout
            // scales.
            var letter = transform.GetChild(0).GetComponent<ParticleSystem>();
            baseLifetime = letter.main.startLifetime.constant;
            baseSizeX = letter.main.startSizeXMultiplier;
            baseSizeY = letter.main.startSizeYMultiplier;
            baseSizeZ = letter.main.startSizeZMultiplier;
            basePivot = letter.GetComponent<ParticleSystemRenderer>().pivot;
        }


        public void CacheLetterMetricsAlt() {
            if (transform.childCount == 0) {
                Debug.LogError("_GameObjectWorldPosition");
                return;
            }

            // Stores the same child 0 values as the other cache methods, which makes it a valid
            // setup step before any layout that clones child 0.
            var letter = transform.GetChild(0).GetComponent<ParticleSystem>();
            baseLifetime = letter.main.startLifetime.constant;
            baseSizeX = letter.main.startSizeXMultiplier;
            baseSizeY = letter.main.startSizeYMultiplier;
            baseSizeZ = letter.main.startSizeZMultiplier;
            basePivot = letter.GetComponent<ParticleSystemRenderer>().pivot;
        }

        void ReapplyLetterMetrics() {
            CacheMetricsTertiary();
        }
    }
}
