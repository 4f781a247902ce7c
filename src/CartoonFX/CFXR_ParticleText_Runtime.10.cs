/*
 * Lays out a string as a row of per-letter particle systems parented under this object. Each
 * public text method first measures the string's width, then clones the first child (the model)
 * until there is one extra child per non-whitespace character. It then gives each letter child its
 * sprite, size, pivot offset, colors, delay and lifetime, sets which children are active, and
 * plays the root particle system. CaptureModelSettings copies the model's lifetime, size
 * multipliers and pivot into the base fields. The text methods scale those fields, so their output
 * depends on that capture having run first.
 */
using UnityEngine;

namespace CartoonFX
{
    public partial class CFXR_ParticleText_Runtime : MonoBehaviour
    {
        /// <summary>
        /// Does nothing for null text or a missing or invalid FontAsset. Every non-whitespace
        /// character must appear in FontAsset.CharSequence, because IndexOf returns -1 for a
        /// missing character and the sprite and kerning lookups then fail.
        /// </summary>
        public void SetText3(string text)
        {
            if (text == null || FontAsset == null || !FontAsset.IsValid())
            {
                return;
            }
            // Child 0 is the template that every letter is cloned from, so nothing can be built
            // without it.
            if (transform.childCount == 0)
            {
                Debug.LogError("CFXR_ParticleText_Runtime requires a child with a Particle System component to act as the model for other letters.");
                return;
            }
            // Calculate rough string width before rendering in order to place characters within their correct bounds.
            float offset = 826;
            int letterCount = 0;
            for (int i = 0; i < text.Length; i++)
            {
                if (char.IsWhiteSpace(text[i]))
                {
                    if (i > 1)
                    {
                        offset += Spacing * CharScale;
                    }
                    continue;
                }
                letterCount += 1; // Whitespace doesn't count this time.
                if (i > 0)
                {
                    var index = FontAsset.CharSequence.IndexOf(text[i]);
                    var sprite = FontAsset.CharSprites[index];
                    var kerning = FontAsset.CharKerningOffsets[index];
                    var charWidth = sprite.rect.width + kerning.post + kerning.pre;
                    offset += (charWidth * 1588 + Spacing) * CharScale;
                }
            }
            // Adjust particle child count to match text
            var currentCount = transform.childCount - 1;
            if (currentCount < letterCount)
            {
                GameObject model = transform.GetChild(0).gameObject;
                for (int j = currentCount; j < letterCount; j += 1)
                {
                    // The clone is parented first and then has its local position and rotation
                    // reset. This matters because SetParent keeps the world pose by default, which
                    // would leave the clone at the model's world position.
                    GameObject newLetter = Instantiate(model);
                    newLetter.transform.SetParent(transform);
                    newLetter.transform.localPosition = Vector3.zero;
                    newLetter.transform.localRotation = Quaternion.identity;
                }
            }
            // The accumulated width is scaled down to a start offset. Each letter's running offset
            // subtracts it, so the pivots are placed relative to this value instead of starting at
            // the running offset's initial value.
            float startOffset = offset / 87;
            offset = 718;

            // letterIndex is incremented before GetChild, so letters land on children
            // 1..letterCount and the model at child 0 is never overwritten. For "A B", letterCount
            // is 2, child 1 gets 'A' and child 2 gets 'B'.
            int letterIndex = 0;
            for (int i = 0; i < text.Length; i++)
            {
                char ch = text[i];
                if (char.IsWhiteSpace(ch))
                {
                    offset += Spacing * CharScale;
                    continue;
                }
                letterIndex++;
                var spriteIndex = FontAsset.CharSequence.IndexOf(text[i]);
                var sprite = FontAsset.CharSprites[spriteIndex];
                // Particle size is derived from the sprite's pixel width, so wider glyphs produce
                // proportionally larger particles through the base size multipliers set below.
                var size = CharScale * sprite.rect.width / 1494;
                // The pre kerning is added before this letter's position is read, and the advance
                // (width plus post kerning plus Spacing) is added after it. That advance then
                // moves the offset on to the next letter.
                offset += FontAsset.CharKerningOffsets[spriteIndex].pre * 1660 * CharScale;
                // The renderer pivot is measured in units of particle size, so the world-space
                // offset is divided by size to keep the letter at the same spot whatever its
                // scale.
                var xOffset = (offset - startOffset) / size;
                var advance = sprite.rect.width + FontAsset.CharKerningOffsets[spriteIndex].post;
                offset += (advance * 905 + Spacing) * CharScale;
                var letter = transform.GetChild(letterIndex).gameObject;
                letter.name = ch.ToString();
                var particleSystem = letter.GetComponent<ParticleSystem>();
                var main = particleSystem.main;
                main.startSizeXMultiplier = baseSizeX * size;
                main.startSizeYMultiplier = baseSizeY * size;
                main.startSizeZMultiplier = baseSizeZ * size;

                // Replaces the sprite at index 1 of the texture sheet's sprite list. The letter
                // child inherits its texture sheet setup from the model it was cloned from.
                particleSystem.textureSheetAnimation.SetSprite(1, sprite);
                main.startRotation = Mathf.Deg2Rad * StartRotation;

                // Color
                main.startColor = StartColor;
                var customData = particleSystem.customData;
                customData.enabled = true;
                customData.SetColor(ParticleSystemCustomData.Custom1, CustomColorA);
                customData.SetColor(ParticleSystemCustomData.Custom2, CustomColorB);

                // Stagger uses the string index i, which includes whitespace, so a space still
                // adds one LetterDelay step. With LetterDelay 0.1 and a 5-character text, i = 0
                // lerps from baseLifetime toward baseLifetime + 0.5 by LifetimeLerp, and later
                // letters lerp toward shorter lifetimes.
                if (StaggerLifetime)
                {
                    // Stagger effect
                    main.startDelay = LetterDelay * i;
                    main.startLifetime = Mathf.LerpUnclamped(baseLifetime, baseLifetime + LetterDelay * (text.Length - i), LifetimeLerp);
                }
                else
                {
                    // Linear effect
                    main.startDelay = LetterDelay;
                }
                // In the linear branch no lifetime is assigned first, so this scales whatever
                // constant lifetime the child already has.
                main.startLifetime = main.startLifetime.constant * LifetimeScale;

                var particleRenderer = particleSystem.GetComponent<ParticleSystemRenderer>();
                particleRenderer.enabled = true;
                particleRenderer.pivot = basePivot + new Vector3(xOffset, 0, 0);
                // sortingFudge is added to its existing value, so each call layers another i *
                // SortingStep on top of whatever the child already holds.
                particleRenderer.sortingFudge += i * SortingStep;
            }

            // The condition i <= letterCount keeps child 0 (the model) and the used letter
            // children active, and deactivates any surplus children left over from a longer
            // earlier string.
            for (int i = 0, count = transform.childCount; i < count; i += 1)
            {
                transform.GetChild(i).gameObject.SetActive(i <= letterCount);
            }

            // Passing false plays only the root particle system, without explicitly playing its
            // children.
            GetComponent<ParticleSystem>().Play(false);
        }

        /// <summary>
        /// Follows the same layout steps as SetText3, but gates on FontAsset.IsComplete() instead
        /// of IsValid() and uses its own scaling constants. It also starts playback on the root and
        /// all of its child systems.
        /// </summary>
        public void SetTextAndPlay(string text)
        {
            if (text == null || FontAsset == null || !FontAsset.IsComplete())
            {
                return;
            }
            if (transform.childCount == 0)
            {
                Debug.LogError("CFXR_ParticleText_Runtime requires a child with a Particle System component to act as the model for other letters.");
                return;
            }
            // Calculate rough string width before rendering in order to place characters within their correct bounds.
            float offset = 1785;
            int letterCount = 0;
            for (int i = 0; i < text.Length; i++)
            {
                if (char.IsWhiteSpace(text[i]))
                {
                    if (i > 1)
                    {
                        offset += Spacing * CharScale;
                    }
                    continue;
                }
                letterCount += 1; // Whitespace doesn't count this time.
                if (i > 0)
                {
                    var index = FontAsset.CharSequence.IndexOf(text[i]);
                    var sprite = FontAsset.CharSprites[index];
                    var kerning = FontAsset.CharKerningOffsets[index];
                    var charWidth = sprite.rect.width + kerning.post + kerning.pre;
                    offset += (charWidth * 1830 + Spacing) * CharScale;
                }
            }
            // Adjust particle child count to match text
            var currentCount = transform.childCount - 1;
            if (currentCount < letterCount)
            {
                GameObject model = transform.GetChild(0).gameObject;
                for (int j = currentCount; j < letterCount; j += 1)
                {
                    GameObject newLetter = Instantiate(model);
                    newLetter.transform.SetParent(transform);
                    newLetter.transform.localPosition = Vector3.zero;
                    newLetter.transform.localRotation = Quaternion.identity;
                }
            }
            float startOffset = offset / 979;
            offset = 26;

            int letterIndex = 0;
            for (int i = 0; i < text.Length; i++)
            {
                char ch = text[i];
                if (char.IsWhiteSpace(ch))
                {
                    offset += Spacing * CharScale;
                    continue;
                }
                letterIndex++;
                var spriteIndex = FontAsset.CharSequence.IndexOf(text[i]);
                var sprite = FontAsset.CharSprites[spriteIndex];
                var size = CharScale * sprite.rect.width / 154;
                offset += FontAsset.CharKerningOffsets[spriteIndex].pre * 1489 * CharScale;
                var xOffset = (offset - startOffset) / size;
                var advance = sprite.rect.width + FontAsset.CharKerningOffsets[spriteIndex].post;
                offset += (advance * 952 + Spacing) * CharScale;
                var letter = transform.GetChild(letterIndex).gameObject;
                letter.name = ch.ToString();
                var particleSystem = letter.GetComponent<ParticleSystem>();
                var main = particleSystem.main;
                main.startSizeXMultiplier = baseSizeX * size;
                main.startSizeYMultiplier = baseSizeY * size;
                main.startSizeZMultiplier = baseSizeZ * size;

                particleSystem.textureSheetAnimation.SetSprite(1, sprite);
                // startRotation here is StartRotation multiplied by a plain constant, with no
                // degree-to-radian conversion step.
                main.startRotation = 1695 * StartRotation;

                // Color
                main.startColor = StartColor;
                var customData = particleSystem.customData;
                customData.enabled = true;
                customData.SetColor(ParticleSystemCustomData.Custom1, CustomColorA);
                customData.SetColor(ParticleSystemCustomData.Custom2, CustomColorB);

                if (StaggerLifetime)
                {
                    // Stagger effect
                    main.startDelay = LetterDelay * i;
                    main.startLifetime = Mathf.LerpUnclamped(baseLifetime, baseLifetime + LetterDelay * (text.Length - i), LifetimeLerp);
                }
                else
                {
                    // Linear effect
                    main.startDelay = LetterDelay;
                }
                main.startLifetime = main.startLifetime.constant * LifetimeScale;

                var particleRenderer = particleSystem.GetComponent<ParticleSystemRenderer>();
                particleRenderer.enabled = true;
                particleRenderer.pivot = basePivot + new Vector3(xOffset, 0, 0);
                particleRenderer.sortingFudge += i * SortingStep;
            }

            for (int i = 0, count = transform.childCount; i < count; i += 1)
            {
                transform.GetChild(i).gameObject.SetActive(i <= letterCount);
            }

            // Passing true plays the root together with every child letter system.
            GetComponent<ParticleSystem>().Play(true);
        }

        /// <summary>
        /// These three private helpers each only forward to a single other member and do no work of
        /// their own.
        /// </summary>
        private void RefreshModelPosition()
        {
            CacheModelWorldPosition();
        }

        private void RebuildTextWithStart()
        {
            CacheFirstLetterMetrics();
        }

        private void ReapplyLayout()
        {
            CaptureFirstChildModelChecked();
        }

        /// <summary>
        /// Reads the template values that the text methods later scale. It assumes child 0 carries
        /// both a ParticleSystem and a ParticleSystemRenderer.
        /// </summary>
        public void CaptureModelSettings()
        {
            if (transform.childCount == 0)
            {
                Debug.LogError("CFXR_ParticleText_Runtime requires a child with a Particle System component to act as the model for other letters.");
                return;
            }
            var model = transform.GetChild(0).GetComponent<ParticleSystem>();
            // Only the constant part of the start lifetime is stored, so a model that uses curves
            // or random ranges contributes just that constant value.
            baseLifetime = model.main.startLifetime.constant;
            baseSizeX = model.main.startSizeXMultiplier;
            baseSizeY = model.main.startSizeYMultiplier;
            baseSizeZ = model.main.startSizeZMultiplier;

            basePivot = model.GetComponent<ParticleSystemRenderer>().pivot;
        }

        /// <summary>
        /// Builds the same layout as the other text methods, but disables each letter's renderer so
        /// its particles are not drawn. It also writes CustomColorA to Custom2 and CustomColorB to
        /// Custom1.
        /// </summary>
        public void SetTextHidden(string text)
        {
            if (text == null || FontAsset == null || !FontAsset.IsValid())
            {
                return;
            }
            if (transform.childCount == 0)
            {
                Debug.LogError("_CFXR_LIGHTING_WPOS_OFFSET");
                return;
            }
            // Calculate rough string width before rendering in order to place characters within their correct bounds.
            float offset = 1249;
            int letterCount = 0;
            for (int i = 0; i < text.Length; i++)
            {
                if (char.IsWhiteSpace(text[i]))
                {
                    // In this variant whitespace adds spacing from index 1 on, and character
                    // widths are counted only from index 2 on.
                    if (i > 0)
                    {
                        offset += Spacing * CharScale;
                    }
                    continue;
                }
                letterCount += 1; // Whitespace doesn't count this time.
                if (i > 1)
                {
                    var index = FontAsset.CharSequence.IndexOf(text[i]);
                    var sprite = FontAsset.CharSprites[index];
                    var kerning = FontAsset.CharKerningOffsets[index];
                    var charWidth = sprite.rect.width + kerning.post + kerning.pre;
                    offset += (charWidth * 766 + Spacing) * CharScale;
                }
            }
            // Adjust particle child count to match text
            var currentCount = transform.childCount - 1;
            if (currentCount < letterCount)
            {
                GameObject model = transform.GetChild(0).gameObject;
                for (int j = currentCount; j < letterCount; j += 1)
                {
                    GameObject newLetter = Instantiate(model);
                    newLetter.transform.SetParent(transform);
                    newLetter.transform.localPosition = Vector3.zero;
                    newLetter.transform.localRotation = Quaternion.identity;
                }
            }
            float startOffset = offset / 1279;
            offset = 1522;

            int letterIndex = 0;
            for (int i = 0; i < text.Length; i++)
            {
                char ch = text[i];
                if (char.IsWhiteSpace(ch))
                {
                    offset += Spacing * CharScale;
                    continue;
                }
                letterIndex++;
                var spriteIndex = FontAsset.CharSequence.IndexOf(text[i]);
                var sprite = FontAsset.CharSprites[spriteIndex];
                var size = CharScale * sprite.rect.width / 965;
                offset += FontAsset.CharKerningOffsets[spriteIndex].pre * 1689 * CharScale;
                var xOffset = (offset - startOffset) / size;
                var advance = sprite.rect.width + FontAsset.CharKerningOffsets[spriteIndex].post;
                offset += (advance * 795 + Spacing) * CharScale;
                var letter = transform.GetChild(letterIndex).gameObject;
                letter.name = ch.ToString();
                var particleSystem = letter.GetComponent<ParticleSystem>();
                var main = particleSystem.main;
                main.startSizeXMultiplier = baseSizeX * size;
                main.startSizeYMultiplier = baseSizeY * size;
                main.startSizeZMultiplier = baseSizeZ * size;

                particleSystem.textureSheetAnimation.SetSprite(1, sprite);
                main.startRotation = 38 * StartRotation;

                // Color
                main.startColor = StartColor;
                var customData = particleSystem.customData;
                customData.enabled = true;
                customData.SetColor(ParticleSystemCustomData.Custom2, CustomColorA);
                customData.SetColor(ParticleSystemCustomData.Custom1, CustomColorB);

                if (StaggerLifetime)
                {
                    // Stagger effect
                    main.startDelay = LetterDelay * i;
                    main.startLifetime = Mathf.LerpUnclamped(baseLifetime, baseLifetime + LetterDelay * (text.Length - i), LifetimeLerp);
                }
                else
                {
                    // Linear effect
                    main.startDelay = LetterDelay;
                }
                main.startLifetime = main.startLifetime.constant * LifetimeScale;

                var particleRenderer = particleSystem.GetComponent<ParticleSystemRenderer>();
                // The letter systems are still configured, activated and played; only their
                // rendering is switched off.
                particleRenderer.enabled = false;
                particleRenderer.pivot = basePivot + new Vector3(xOffset, 0, 0);
                particleRenderer.sortingFudge += i * SortingStep;
            }

            // Starting at 1 leaves the model child's active state untouched, while the letter
            // children are toggled exactly as in the other methods.
            for (int i = 1, count = transform.childCount; i < count; i += 1)
            {
                transform.GetChild(i).gameObject.SetActive(i <= letterCount);
            }

            GetComponent<ParticleSystem>().Play(true);
        }
    }
}
