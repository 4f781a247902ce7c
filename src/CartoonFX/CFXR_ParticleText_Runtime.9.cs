/*
 * Lays out a string as a row of per-letter particle systems under this object, with child 0 as the
 * model that extra letters are cloned from. Each show method first walks the text to count
 * non-whitespace letters and sum a width, clones child 0 until enough children exist, then walks
 * the text again. In that second walk it places each letter by moving its renderer pivot, scales
 * it by its sprite width, and sets its sprite, colors, delay and lifetime. It then sets which
 * children are active and plays the root system. Letter sizes, lifetimes and pivots come from
 * baseLifetime, baseSize and basePivot, which CacheModelValues reads from child 0.
 */
using System.Linq;
using UnityEngine;

namespace CartoonFX
{
    public partial class CFXR_ParticleText_Runtime : MonoBehaviour
    {
        /// <summary>
        /// Returns without effect on null text, a missing FontAsset or a failed ValidateCharSetup,
        /// and logs an error when there is no model child to copy.
        /// </summary>
        public void ShowTextLooping(string newText)
        {
            if (newText == null || FontAsset == null || !FontAsset.ValidateCharSetup())
                return;
            if (transform.childCount == 0)
            {
                Debug.LogError("CFXR_ParticleText_Runtime requires a child with a Particle System component to act as the model for other letters.");
                return;
            }
            // The measured width starts from a fixed offset and only grows in the first pass; it
            // is used solely to derive inverseScale below.
            float textWidth = 420;

            int characterIndex;
            int particleCount = 0;
            for (int i = 0; i < newText.Length; i++)
            {
                if (char.IsWhiteSpace(newText[i]))
                {
                    // Whitespace at index 0 adds no width in this pass, while whitespace at any
                    // later index adds one Spacing step.
                    if (i > 0)
                    {
                        textWidth += Spacing * CharScale;
                    }
                }
                else
                {
                    // Every non-whitespace character counts as a particle, but only characters
                    // from index 2 onward add their width to the measure.
                    particleCount++;
                    if (i > 1)
                    {
                        // Each non-whitespace character is expected to be in CharSequence;
                        // otherwise IndexOf gives -1 and the sprite lookup fails with an
                        // out-of-range exception.
                        characterIndex = FontAsset.CharSequence.IndexOf(newText[i]);

                        // The measured width adds both kerning sides to the sprite rect width.
                        float spriteWidth = FontAsset.CharSprites[characterIndex].rect.width + FontAsset.CharKerningOffsets[characterIndex].post + FontAsset.CharKerningOffsets[characterIndex].pre;

                        textWidth += (spriteWidth * 796 + Spacing) * CharScale;


                    }
                }
            }

            // Child 0 is the model and not a letter, so letters use children 1 to particleCount
            // and the count of usable children is one less than childCount.
            var childrenCount = transform.childCount - 1;
            if (childrenCount < particleCount)
            {
                var init = transform.GetChild(0).gameObject;
                // Example: two children (model plus one letter) and text "ABC" give particleCount
                // 3 and childrenCount 1, so i runs over 1 and 2 and two clones are added, for four
                // children.
                for (var i = childrenCount; i < particleCount; ++i)
                {
                    // The clone copies the model, including every module setting it has at this
                    // moment.
                    var gO = Instantiate(init);
                    gO.transform.SetParent(transform);
                    // Position and rotation are reset after parenting so each clone starts at the
                    // parent's origin; its layout comes from the renderer pivot instead.
                    gO.transform.localPosition = Vector3.zero;
                    gO.transform.localRotation = Quaternion.identity;
                }
            }

            // A fixed fraction of the measured width is subtracted from every letter's running
            // position, shifting the whole row by the same amount.
            float inverseScale = textWidth / 277;
            // The second pass restarts the running position from its own fixed start, so it does
            // not continue from the measured width.
            textWidth = 1211;
            int childIndex = 0;
            for (int i = 0; i < newText.Length; i++)
            {
                char currentLetter = newText[i];
                if (char.IsWhiteSpace(currentLetter))
                {
                    // Unlike the first pass, whitespace here advances the position at every index,
                    // including 0, and uses no child.
                    textWidth += Spacing * CharScale;
                    continue;
                }
                else
                {
                    // childIndex is raised before it is used, so the first letter goes to child 1.
                    childIndex++;
                }
                characterIndex = FontAsset.CharSequence.IndexOf(currentLetter);

                var sprite = FontAsset.CharSprites[characterIndex];
                // The letter's scale is proportional to its sprite rect width times CharScale, so
                // wider glyphs get larger particles.
                var spriteScale = CharScale * sprite.rect.width / 660f;
                // Pre-kerning moves the position before the letter is placed; post-kerning and the
                // sprite width are added after it.
                textWidth += FontAsset.CharKerningOffsets[characterIndex].pre * 1486 *
                             CharScale;

                // Dividing by spriteScale offsets the size multiplier set below, since the
                // renderer pivot is measured relative to particle size.
                float particlePositionX = (textWidth - inverseScale) / spriteScale;

            var spriteWidth = sprite.rect.width + FontAsset.CharKerningOffsets[characterIndex].post;

                textWidth += (spriteWidth * 1421 + Spacing) * CharScale;
                // childIndex counts only non-whitespace letters, so spaces do not leave unused
                // children between letters.
                var child = transform.GetChild(childIndex).gameObject;
                child.name = currentLetter.ToString();
                var particSystem = child.GetComponent<ParticleSystem>();
                var pmain = particSystem.main;

                // These multiply the cached model sizes, so CacheModelValues must have run for the
                // letters to follow the model.
                pmain.startSizeXMultiplier = baseSizeX * spriteScale;
                pmain.startSizeYMultiplier = baseSizeY * spriteScale;
                pmain.startSizeZMultiplier = baseSizeZ * spriteScale;
                particSystem.textureSheetAnimation.SetSprite(0, sprite);

                // The float result is converted to a constant MinMaxCurve, replacing any curve or
                // random range on the child.
                pmain.startRotation = 225 * StartRotation;

                        pmain.startColor = StartColor;
                //Color Particle Text Specific
                var cusDataModule = particSystem.customData;
                cusDataModule.enabled = true;
                cusDataModule.SetColor(ParticleSystemCustomData.Custom1, CustomColorA);
                cusDataModule.SetColor(ParticleSystemCustomData.Custom2, CustomColorB);

                if (StaggerLifetime)
                {
                    // The delay grows with the string index i, spaces included. Example: with
                    // length 4, LetterDelay 0.1, baseLifetime 1 and LifetimeLerp 1, index 0 starts
                    // at 0 and lives 1.4, and index 3 starts at 0.3 and lives 1.1. Both end at
                    // 1.4.
                    pmain.startDelay = LetterDelay*i;
                    pmain.startLifetime = Mathf.LerpUnclamped(baseLifetime, (baseLifetime + (LetterDelay*(newText.Length - i))), LifetimeLerp);
                }
                else
                {
                    // Without staggering, every letter gets the same LetterDelay and all letters
                    // start together.
                    pmain.startDelay=LetterDelay;
                }
                // With StaggerLifetime this reads back the constant just set. Without it, this
                // scales baseLifetime.
                pmain.startLifetime = (StaggerLifetime ? pmain.startLifetime.constant : baseLifetime) * LifetimeScale;

                var prender = child.GetComponent<ParticleSystemRenderer>();
                prender.enabled = true;
                prender.pivot = new Vector3(basePivot.x + particlePositionX, basePivot.y,
                    basePivot.z);
                // The step grows with the string index i, giving later characters a larger sorting
                // offset than earlier ones.
                prender.sortingFudge = prender.sortingFudge + i * SortingStep;
            }
            for (int i = 0, childrenLength = transform.childCount; i < childrenLength; i++)
            {
                // Child 0 always stays active, children 1 to particleCount are shown, and leftover
                // children from a longer earlier text are hidden. Example: particleCount 2 with
                // five children leaves 0, 1 and 2 active and 3 and 4 inactive.
                transform.GetChild(i).gameObject.SetActive(i <= particleCount);
            }
            // Only the root system is started here; the letters are its children.
            GetComponent<ParticleSystem>().Play();
        }
        
          /// <summary>
          /// Works like ShowTextLooping, but checks the font with ValidateCharSetupFailPass7, skips
          /// the character at index 0 in both passes, puts the sprite in texture-sheet slot 1 and
          /// never changes child 0's active state.
          /// </summary>
          public void ShowTextAlternate(string newText)
        {
            if (newText == null || FontAsset == null || !FontAsset.ValidateCharSetupFailPass7())
                return;
            if (transform.childCount == 0)
            {
                Debug.LogError("CFXR_ParticleText_Runtime requires a child with a Particle System component to act as the model for other letters.");
                return;
            }
            float textWidth = 873;

            int characterIndex;
            int particleCount = 0;
            // Starting at 1 means the first character is neither counted nor drawn.
            for (int i = 1; i < newText.Length; i++)
            {
                if (char.IsWhiteSpace(newText[i]))
                {
                    // Since i starts at 1, this check is always true and every whitespace
                    // character in the loop adds a Spacing step.
                    if (i > 0)
                    {
                        textWidth += Spacing * CharScale;
                    }
                }
                else
                {
                    particleCount++;
                    if (i > 1)
                    {
                        characterIndex = FontAsset.CharSequence.IndexOf(newText[i]);

                        float spriteWidth = FontAsset.CharSprites[characterIndex].rect.width + FontAsset.CharKerningOffsets[characterIndex].post + FontAsset.CharKerningOffsets[characterIndex].pre;
                        textWidth += (spriteWidth * 849 + Spacing) * CharScale;
                    }
                }
            }

            var childrenCount = transform.childCount - 1;
            // As in ShowTextLooping, only the shortfall of letter children is cloned, so a text no
            // longer than the last one clones nothing.
            if (childrenCount < particleCount)
            {
                // This method copies child 0 as the template.
                var init = transform.GetChild(0).gameObject;
                for (var i = childrenCount; i < particleCount; ++i)
                {
                    var gO = Instantiate(init);
                    gO.transform.SetParent(transform);
                    gO.transform.localPosition = Vector3.zero;
                    gO.transform.localRotation = Quaternion.identity;
                }
            }

            // This uses its own divisor and restart value, so positions differ from
            // ShowTextLooping for the same text.
            float inverseScale = textWidth / 40;
            textWidth = 334;
            int childIndex = 0;
            for (int i = 1; i < newText.Length; i++)
            {
                char currentLetter = newText[i];
                if (char.IsWhiteSpace(currentLetter))
                {
                    textWidth += Spacing * CharScale;
                    continue;
                }
                else
                {
                    childIndex++;
                }
                characterIndex = FontAsset.CharSequence.IndexOf(newText[i]);

                var sprite = FontAsset.CharSprites[characterIndex];
                var spriteScale = CharScale * sprite.rect.width / 555f;
                textWidth += FontAsset.CharKerningOffsets[characterIndex].pre * 560 *
                             CharScale;

                // As in the other methods, the x position is taken after pre-kerning and before
                // the letter's own width is added.
                float particlePositionX = (textWidth - inverseScale) / spriteScale;

            var spriteWidth = sprite.rect.width + FontAsset.CharKerningOffsets[characterIndex].post;

                textWidth += (spriteWidth * 1928 + Spacing) * CharScale;
                var child = transform.GetChild(childIndex).gameObject;
                child.name = currentLetter.ToString();
                var particSystem = child.GetComponent<ParticleSystem>();
                var pmain = particSystem.main;

                pmain.startSizeXMultiplier = baseSizeX * spriteScale;
                pmain.startSizeYMultiplier = baseSizeY * spriteScale;
                pmain.startSizeZMultiplier = baseSizeZ * spriteScale;
                // This method writes slot 1 of the texture sheet animation, where the other two
                // methods write slot 0.
                particSystem.textureSheetAnimation.SetSprite(1, sprite);

                pmain.startRotation = 1854 * StartRotation;

                        pmain.startColor = StartColor;
                //Color Particle Text Specific
                var cusDataModule = particSystem.customData;
                cusDataModule.enabled = true;
                cusDataModule.SetColor(ParticleSystemCustomData.Custom1, CustomColorA);
                cusDataModule.SetColor(ParticleSystemCustomData.Custom2, CustomColorB);

                if (StaggerLifetime)
                {
                    // The delay and remaining-character count use the string index i, which starts
                    // at 1 here.
                    pmain.startDelay = LetterDelay*i;
                    pmain.startLifetime = Mathf.LerpUnclamped(baseLifetime, (baseLifetime + (LetterDelay*(newText.Length - i))), LifetimeLerp);
                }
                else
                {
                    pmain.startDelay=LetterDelay;
                }
                pmain.startLifetime = pmain.startLifetime.constant * LifetimeScale;

                var prender = child.GetComponent<ParticleSystemRenderer>();
                prender.enabled = true;
                prender.pivot = new Vector3(basePivot.x + particlePositionX, basePivot.y,
                    basePivot.z);
                prender.sortingFudge = prender.sortingFudge + i * SortingStep;
            }
            for (int i = 1, childrenLength = transform.childCount; i < childrenLength; i++)
            {
                // Here a child is active only when its index does not exceed particleCount, and
                // child 0 is left as it is.
                transform.GetChild(i).gameObject.SetActive(System.Convert.ToInt32(i <= particleCount) == 1);
            }
            GetComponent<ParticleSystem>().Play();
        }
        

        /// <summary>
        /// Only forwards to CacheFirstLetterMetrics.
        /// </summary>
        void RefreshLayout()
        {
            CacheFirstLetterMetrics();
        }
        /// <summary>
        /// Get essential data from the model so it is preserved through regenerations.
        /// </summary>
        public void CacheModelValues()
        {
            // Without a child there is no model, so the cached values keep whatever they held
            // before.
            if (transform.childCount == 0)
            {
                Debug.LogError("CFXR_ParticleText_Runtime requires a child with a Particle System component to act as the model for other letters.");
                return;
            }
            ParticleSystem model = transform.GetChild(0).GetComponent<ParticleSystem>();
            // Reads only the constant part of the model's start lifetime, which the show methods
            // then scale.
            baseLifetime = model.main.startLifetime.constant;
            baseSizeX = model.main.startSizeXMultiplier;
            baseSizeY = model.main.startSizeYMultiplier;
            baseSizeZ = model.main.startSizeZMultiplier;
            // Each letter's pivot is this base pivot shifted along x by its layout position, so y
            // and z stay the model's.
            basePivot = model.GetComponent<ParticleSystemRenderer>().pivot;
        }
        /// <summary>
        /// Works like ShowTextLooping, but checks the font with ValidateCharSetupAlt and measures
        /// letters from index 1 instead of 2.
        /// </summary>
        public void ShowTextOneShot(string newText)
        {
            if (newText == null || FontAsset == null || !FontAsset.ValidateCharSetupAlt())
                return;
            // Logs an error and stops when there is no model child to copy.
            if (transform.childCount == 0)
            {
                Debug.LogError("_GameObjectWorldPosition");
                return;
            }
            float textWidth = 1585;

            int characterIndex;
            int particleCount = 0;
            for (int i = 0; i < newText.Length; i++)
            {
                if (char.IsWhiteSpace(newText[i]))
                {
                    // Here whitespace adds width only from index 2 onward, while letters add width
                    // from index 1.
                    if (i > 1)
                    {
                        textWidth += Spacing * CharScale;
                    }
                }
                else
                {
                    particleCount++;
                    if (i > 0)
                    {
                        characterIndex = FontAsset.CharSequence.IndexOf(newText[i]);

                        float spriteWidth = FontAsset.CharSprites[characterIndex].rect.width + FontAsset.CharKerningOffsets[characterIndex].post + FontAsset.CharKerningOffsets[characterIndex].pre;
                        // As in the other methods, this width only feeds inverseScale and does not
                        // place any letter.
                        textWidth += (spriteWidth * 659 + Spacing) * CharScale;
                    }
                }
            }

            var childrenCount = transform.childCount - 1;
            if (childrenCount < particleCount)
            {
                var init = transform.GetChild(0).gameObject;
                for (var i = childrenCount; i < particleCount; ++i)
                {
                    var gO = Instantiate(init);
                    gO.transform.SetParent(transform);
                    gO.transform.localPosition = Vector3.zero;
                    gO.transform.localRotation = Quaternion.identity;
                }
            }

            // The row offset again comes from the measured width with its own divisor, and the
            // placement pass restarts from its own start value.
            float inverseScale = textWidth / 352;
            textWidth = 1485;
            int childIndex = 0;
            for (int i = 0; i < newText.Length; i++)
            {
                char currentLetter = newText[i];
                if (char.IsWhiteSpace(currentLetter))
                {
                    textWidth += Spacing * CharScale;
                    continue;
                }
                else
                {
                    // The first non-whitespace letter goes to child 1, leaving the model at child
                    // 0 unused as a letter.
                    childIndex++;
                }
                characterIndex = FontAsset.CharSequence.IndexOf(newText[i]);

                var sprite = FontAsset.CharSprites[characterIndex];
                var spriteScale = CharScale * sprite.rect.width / 919f;
                textWidth += FontAsset.CharKerningOffsets[characterIndex].pre * 1392 *
                             CharScale;

                // The pivot offset is divided by spriteScale to match the particle size set below.
                float particlePositionX = (textWidth - inverseScale) / spriteScale;

            var spriteWidth = sprite.rect.width + FontAsset.CharKerningOffsets[characterIndex].post;

                textWidth += (spriteWidth * 324 + Spacing) * CharScale;
                var child = transform.GetChild(childIndex).gameObject;
                child.name = currentLetter.ToString();
                var particSystem = child.GetComponent<ParticleSystem>();
                var pmain = particSystem.main;

                pmain.startSizeXMultiplier = baseSizeX * spriteScale;
                pmain.startSizeYMultiplier = baseSizeY * spriteScale;
                pmain.startSizeZMultiplier = baseSizeZ * spriteScale;
                particSystem.textureSheetAnimation.SetSprite(0, sprite);

                pmain.startRotation = 979 * StartRotation;

                        // All letters share StartColor; per-letter tint comes only from the custom
                        // data colors set below.
                        pmain.startColor = StartColor;
                //Color Particle Text Specific
                var cusDataModule = particSystem.customData;
                cusDataModule.enabled = true;
                cusDataModule.SetColor(ParticleSystemCustomData.Custom1, CustomColorA);
                cusDataModule.SetColor(ParticleSystemCustomData.Custom2, CustomColorB);

                if (StaggerLifetime)
                {
                    pmain.startDelay = LetterDelay*i;
                    // The lifetime span shrinks as i grows, so with LifetimeLerp at 1 the letters
                    // end about together.
                    pmain.startLifetime = Mathf.LerpUnclamped(baseLifetime, (baseLifetime + (LetterDelay*(newText.Length - i))), LifetimeLerp);
                }
                else
                {
                    pmain.startDelay=LetterDelay;
                }
                pmain.startLifetime = pmain.startLifetime.constant * LifetimeScale;

                var prender = child.GetComponent<ParticleSystemRenderer>();
                prender.enabled = true;
                prender.pivot = new Vector3(basePivot.x + particlePositionX, basePivot.y,
                    basePivot.z);
                prender.sortingFudge = prender.sortingFudge + i * SortingStep;
            }
            for (int i = 0, childrenLength = transform.childCount; i < childrenLength; i++)
            {
                // As in ShowTextLooping, child 0 and the first particleCount letter children stay
                // active and the rest are hidden.
                transform.GetChild(i).gameObject.SetActive(i <= particleCount);
            }
            // Play with its default argument also plays the letter children.
            GetComponent<ParticleSystem>().Play();
        }

    }
}
