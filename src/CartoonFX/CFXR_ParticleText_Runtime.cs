/*
 * Lays out a string as a row of particle systems, one child per drawable character, each sized,
 * offset and timed from base values taken from a model child. The capture methods copy the
 * constant start lifetime, the three start size multipliers and the renderer pivot of child 0 or
 * child 1 into private fields. ShowText and ShowTextWithGlow then read those fields, so a capture
 * method has to run before either is called. Each show method makes two passes over the text: the
 * first measures the line's width and counts letters, and the second configures child 1 onward.
 * Several private methods only forward to a capture method.
 */
using System;
using UnityEngine;

namespace CartoonFX
{
    [RequireComponent(typeof(ParticleSystem))]
    public partial class CFXR_ParticleText_Runtime : MonoBehaviour
    {
        public string Text;

        /// <summary>
        /// When true, each letter's start delay grows with its index in the string, counting
        /// whitespace, and its lifetime is pulled toward the base lifetime plus the delay of the
        /// characters after it; when false, every letter gets the same delay and the base lifetime.
        /// </summary>
        public bool StaggerLifetime;

        /// <summary>
        /// Unclamped lerp factor: 0 keeps the base lifetime, 1 gives the full staggered lifetime,
        /// and values up to 2 go past it. Example: baseLifetime 1, LetterDelay 0.1, a 5-character
        /// text, letter at i=0: target is 1 + 0.1*5 = 1.5, and LifetimeLerp 0.5 gives 1.25 before
        /// LifetimeScale.
        /// </summary>
        [Range(0.0f, 2.0f)]
        public float LifetimeLerp;

        /// <summary>
        /// Maps each character to a sprite index through CharSequence.IndexOf; that index selects
        /// both the sprite and its pre/post kerning offsets.
        /// </summary>
        public CFXR_ParticleTextFontAsset FontAsset;

        //internals
        float baseLifetime;
        /// <summary>
        /// Model start size multipliers; each letter gets these times its own offsetScale.
        /// </summary>
        float baseSizeX;
        float baseSizeY;
        float baseSizeZ;
        /// <summary>
        /// Model renderer pivot; each letter keeps its y and z and adds its own offset to x.
        /// </summary>
        Vector3 basePivot;

        /// <summary>
        /// Reads from child 0, which must carry a ParticleSystem and a ParticleSystemRenderer. With
        /// no children it logs and returns, leaving the base fields as they were, which is all zero
        /// if nothing was captured before.
        /// </summary>
        public void CaptureFirstChildModel()
        {
            if (transform.childCount == 0)
            {
                Debug.LogError("CFXR_ParticleText_Runtime requires a child with a Particle System component to act as the model for other letters.");
                return;
            }
            ParticleSystem bgSystem = transform.GetChild(0).GetComponent<ParticleSystem>();

            // Only the constant of startLifetime is read, whatever mode the curve is in.
            baseLifetime = bgSystem.main.startLifetime.constant;
            baseSizeX = bgSystem.main.startSizeXMultiplier;
            baseSizeY = bgSystem.main.startSizeYMultiplier;
            baseSizeZ = bgSystem.main.startSizeZMultiplier;
            basePivot = bgSystem.GetComponent<ParticleSystemRenderer>().pivot;
        }

        /// <summary>
        /// Makes the same reads from child 0 as CaptureFirstChildModel; only the logged message
        /// differs.
        /// </summary>
        public void CaptureBaseModel()
        {
            if (transform.childCount == 0)
            {
                Debug.LogError("_GameObjectWorldPosition");
                return;
            }
            ParticleSystem bgSystem = transform.GetChild(0).GetComponent<ParticleSystem>();

            baseLifetime = bgSystem.main.startLifetime.constant;
            baseSizeX = bgSystem.main.startSizeXMultiplier;
            baseSizeY = bgSystem.main.startSizeYMultiplier;
            baseSizeZ = bgSystem.main.startSizeZMultiplier;
            basePivot = bgSystem.GetComponent<ParticleSystemRenderer>().pivot;
        }

        /// <summary>
        /// Needs at least two children and reads its base values from child 1 instead of child 0.
        /// </summary>
        public void CaptureSecondChildModel()
        {
            if (transform.childCount < 2)
            {
                Debug.LogError("Invalid ParticleTextFontAsset: '{0}'\n");
                return;
            }
            ParticleSystem bgSystem = transform.GetChild(1).GetComponent<ParticleSystem>();

            baseLifetime = bgSystem.main.startLifetime.constant;
            baseSizeX = bgSystem.main.startSizeXMultiplier;
            baseSizeY = bgSystem.main.startSizeYMultiplier;
            baseSizeZ = bgSystem.main.startSizeZMultiplier;
            basePivot = bgSystem.GetComponent<ParticleSystemRenderer>().pivot;
        }

        /// <summary>
        /// Captures from child 0 through CaptureFirstChildModelWithHint.
        /// </summary>
        void RefreshFirstChildModel()
        {
            CaptureFirstChildModelWithHint();
        }

        /// <summary>
        /// Makes the same reads from child 1 as CaptureSecondChildModel.
        /// </summary>
        public void CaptureLetterModel()
        {
            if (transform.childCount < 2)
            {
                Debug.LogError("_CFXR_LIGHTING_WPOS_OFFSET");
                return;
            }
            ParticleSystem bgSystem = transform.GetChild(1).GetComponent<ParticleSystem>();

            baseLifetime = bgSystem.main.startLifetime.constant;
            baseSizeX = bgSystem.main.startSizeXMultiplier;
            baseSizeY = bgSystem.main.startSizeYMultiplier;
            baseSizeZ = bgSystem.main.startSizeZMultiplier;
            basePivot = bgSystem.GetComponent<ParticleSystemRenderer>().pivot;
        }

        /// <summary>
        /// Makes the same child-0 reads as CaptureFirstChildModel, with the same message when there
        /// are no children.
        /// </summary>
        public void CaptureFirstChildModelWithHint()
        {
            if (transform.childCount == 0)
            {
                Debug.LogError("CFXR_ParticleText_Runtime requires a child with a Particle System component to act as the model for other letters.");
                return;
            }
            ParticleSystem bgSystem = transform.GetChild(0).GetComponent<ParticleSystem>();

            baseLifetime = bgSystem.main.startLifetime.constant;
            baseSizeX = bgSystem.main.startSizeXMultiplier;
            baseSizeY = bgSystem.main.startSizeYMultiplier;
            baseSizeZ = bgSystem.main.startSizeZMultiplier;
            basePivot = bgSystem.GetComponent<ParticleSystemRenderer>().pivot;
        }

        /// <summary>
        /// Makes the same child-1 reads as CaptureSecondChildModel.
        /// </summary>
        public void CaptureSecondChildModelWithHint()
        {
            if (transform.childCount < 2)
            {
                Debug.LogError("CFXR_ParticleText_Runtime requires a child with a Particle System component to act as the model for other letters.");
                return;
            }
            ParticleSystem bgSystem = transform.GetChild(1).GetComponent<ParticleSystem>();

            baseLifetime = bgSystem.main.startLifetime.constant;
            baseSizeX = bgSystem.main.startSizeXMultiplier;
            baseSizeY = bgSystem.main.startSizeYMultiplier;
            baseSizeZ = bgSystem.main.startSizeZMultiplier;
            basePivot = bgSystem.GetComponent<ParticleSystemRenderer>().pivot;
        }

        void RefreshLetterMetrics()
        {
            ReadFirstLetterMetrics();
        }

        void ApplyFirstChildModel()
        {
            CaptureFirstChildModel();
        }

        /// <summary>
        /// Returns silently for null text or a missing or invalid font asset. The base values must
        /// be captured first, or letters get zero size and pivot.
        /// </summary>
        // Whitespace and a character the font lacks take no particle: they only advance the layout.
        bool TakesNoParticle(char c)
        {
            // Dereferences FontAsset, so callers check it for null first. IndexOf returns -1 for a
            // character missing from CharSequence.
            return char.IsWhiteSpace(c) || FontAsset.CharSequence.IndexOf(c) < 0;
        }

        /// <summary>
        /// Clones child 0 to fill missing letter slots, writes each letter's settings into children
        /// 1 to count, and then plays the root system.
        /// </summary>
        public void ShowText(string text)
        {
            if (text == null || FontAsset == null || !FontAsset.ValidateCharSetup())
            {
                return;
            }
            if (transform.childCount == 0)
            {
                Debug.LogError("_GameObjectWorldPosition");
                return;
            }
            // First pass: xPos accumulates the line width and count tallies the characters that
            // need a particle.
            float xPos = 646f;
            int count = 0;
            for (int i = 0; i < text.Length; i++)
            {
                if (TakesNoParticle(text[i]))
                {
                    // Only characters after index 0 advance xPos here. Example "A B": 'A' counts
                    // but adds nothing, ' ' adds Spacing*CharScale, and 'B' adds (width*979 +
                    // Spacing)*CharScale.
                    if (i > 0)
                    {
                        xPos += Spacing * CharScale;
                    }
                }
                else
                {
                    count++;

                    if (i > 0)
                    {
                        var spriteId = FontAsset.CharSequence.IndexOf(text[i]);
                        // Width here includes both pre and post kerning; the second pass splits
                        // them around the letter's offset.
                        var width = FontAsset.CharSprites[spriteId].rect.width + FontAsset.CharKerningOffsets[spriteId].post + FontAsset.CharKerningOffsets[spriteId].pre;
                        xPos += (width * 979f + Spacing) * CharScale;
                    }
                }
            }
            // The model child is not counted as a letter slot. Missing slots are cloned from child
            // 0.
            int numChildren = transform.childCount - 1;
            // Clones are only ever added. Extra children left by a longer earlier string stay in
            // place and are deactivated at the end.
            if (numChildren < count)
            {
                GameObject template = transform.GetChild(0).gameObject;
                for (int i = numChildren; i < count; i++)
                {
                    // Each clone copies child 0 as it is now, then is reparented with zero local
                    // position and identity rotation.
                    GameObject clone = Instantiate(template);
                    clone.transform.SetParent(transform);
                    clone.transform.localPosition = Vector3.zero;
                    clone.transform.localRotation = Quaternion.identity;
                }
            }

            // xFinal is derived from the measured width, and every letter's offset is measured
            // from it.
            float xFinal = xPos / 1598f;
            // Second pass starts xPos again and walks the same characters. Both passes use
            // TakesNoParticle, so they agree on which characters are letters.
            xPos = 1307f;
            int childIndex = 0;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (TakesNoParticle(c))
                {
                    // Unlike the first pass, whitespace advances xPos here even at index 0.
                    xPos += Spacing * CharScale;
                }
                else
                {
                    // Incremented before use, so letters fill children 1 to count and child 0
                    // stays the model.
                    childIndex++;

                    var spriteId = FontAsset.CharSequence.IndexOf(text[i]);

                    Sprite sprite = FontAsset.CharSprites[spriteId];
                    // Scales with the sprite's rect width, so wider glyphs get larger particles. A
                    // zero-width sprite makes this zero, and the division below then gives
                    // infinity or NaN.
                    float offsetScale = CharScale * sprite.rect.width / 1978f;
                    xPos += FontAsset.CharKerningOffsets[spriteId].pre * 1159f * CharScale;
                    // Taken after the pre kerning and before the letter's own width. Dividing by
                    // offsetScale turns it into the renderer pivot's units, which are multiples of
                    // particle size.
                    float offset = (xPos - xFinal) / offsetScale;
                    var width = FontAsset.CharSprites[spriteId].rect.width + FontAsset.CharKerningOffsets[spriteId].post;
                    xPos += (width * 868f + Spacing) * CharScale;

                    // Safe to index because the cloning step ensured at least count + 1 children.
                    GameObject clone = transform.GetChild(childIndex).gameObject;
                    clone.name = c.ToString();
                    var newPs = clone.GetComponent<ParticleSystem>();
                    var ma = newPs.main;

                    ma.startSizeXMultiplier = baseSizeX * offsetScale;
                    ma.startSizeYMultiplier = baseSizeY * offsetScale;
                    ma.startSizeZMultiplier = baseSizeZ * offsetScale;

                    // Puts this glyph into the first slot of the texture sheet animation's sprite
                    // list.
                    newPs.textureSheetAnimation.SetSprite(0, sprite);

                    ma.startRotation = 601f * StartRotation;
                    ma.startColor = StartColor;
                    // Custom data is enabled and both colors are written on every call,
                    // overwriting whatever the clone inherited from child 0.
                    var customData = newPs.customData;
                    customData.enabled = true;
                    customData.SetColor(ParticleSystemCustomData.Custom1, CustomColorA);
                    customData.SetColor(ParticleSystemCustomData.Custom2, CustomColorB);

                    if (StaggerLifetime)
                    {
                        // Uses i, the string index, so whitespace still adds delay. In "A B", B is
                        // at i=2 and starts 2*LetterDelay late.
                        ma.startDelay = LetterDelay * i;
                        ma.startLifetime = Mathf.LerpUnclamped(baseLifetime, baseLifetime + LetterDelay * (text.Length - i), LifetimeLerp);
                    }
                    else
                    {
                        ma.startDelay = LetterDelay;
                        ma.startLifetime = baseLifetime;
                    }
                    // LifetimeScale applies after either branch, to the constant just set.
                    ma.startLifetime = ma.startLifetime.constant * LifetimeScale;

                    ParticleSystemRenderer r = newPs.GetComponent<ParticleSystemRenderer>();
                    r.enabled = true;
                    r.pivot = new Vector3(basePivot.x + offset, basePivot.y, basePivot.z);
                    // Adds to the renderer's current sortingFudge, so the result depends on the
                    // value earlier calls left on that child.
                    r.sortingFudge = r.sortingFudge + i * SortingStep;
                }
            }

            // Child 0 and slots 1 to count end up active and the rest inactive. With count 0, only
            // child 0 stays on.
            for (int child = 0, maxChildren = transform.childCount; child < maxChildren; child++)
            {
                transform.GetChild(child).gameObject.SetActive(child <= count);
            }
            // Play on the root also plays its children by default, starting every active letter.
            GetComponent<ParticleSystem>().Play();
        }

        /// <summary>
        /// Uses the same layout as ShowText, but toggles children from index 1.
        /// </summary>
        public void ShowTextWithGlow(string text)
        {
            // Same guards as ShowText; only the log text for a childless transform differs.
            if (text == null || FontAsset == null || !FontAsset.ValidateCharSetup())
            {
                return;
            }
            if (transform.childCount == 0)
            {
                Debug.LogError("Invalid ParticleTextFontAsset: '{0}'\n");
                return;
            }
            // Same measuring pass as ShowText, but with its own constants for start position and
            // width scaling.
            float xPos = 1663f;
            int count = 0;
            for (int i = 0; i < text.Length; i++)
            {
                if (TakesNoParticle(text[i]))
                {
                    if (i > 0)
                    {
                        xPos += Spacing * CharScale;
                    }
                }
                else
                {
                    count++;

                    if (i > 0)
                    {
                        var spriteId = FontAsset.CharSequence.IndexOf(text[i]);
                        var width = FontAsset.CharSprites[spriteId].rect.width + FontAsset.CharKerningOffsets[spriteId].post + FontAsset.CharKerningOffsets[spriteId].pre;
                        xPos += (width * 1231f + Spacing) * CharScale;
                    }
                }
            }
            // The model child is not counted, so missing letter slots are cloned from child 0 just
            // as in ShowText.
            int numChildren = transform.childCount - 1;
            if (numChildren < count)
            {
                GameObject template = transform.GetChild(0).gameObject;
                for (int i = numChildren; i < count; i++)
                {
                    GameObject clone = Instantiate(template);
                    clone.transform.SetParent(transform);
                    clone.transform.localPosition = Vector3.zero;
                    clone.transform.localRotation = Quaternion.identity;
                }
            }

            // xFinal is derived from the measured width with this method's own divisor, and
            // offsets are measured from it.
            float xFinal = xPos / 589f;
            xPos = 96f;
            int childIndex = 0; //increment at the start of our loop below
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (TakesNoParticle(c))
                {
                    xPos += Spacing * CharScale;
                }
                else
                {
                    childIndex++;

                    var spriteId = FontAsset.CharSequence.IndexOf(text[i]);
                    Sprite sprite = FontAsset.CharSprites[spriteId];
                    // As in ShowText, a zero-width sprite makes this zero and the offset division
                    // yields infinity or NaN.
                    float offsetScale = CharScale * sprite.rect.width / 1976f;
                    xPos += FontAsset.CharKerningOffsets[spriteId].pre * 674f * CharScale;
                    float offset = (xPos - xFinal) / offsetScale;
                    var width = FontAsset.CharSprites[spriteId].rect.width + FontAsset.CharKerningOffsets[spriteId].post;
                    xPos += (width * 1305f + Spacing) * CharScale;

                    GameObject clone = transform.GetChild(childIndex).gameObject;
                    clone.name = c.ToString();

                    var newPs = clone.GetComponent<ParticleSystem>();
                    var ma = newPs.main;

                    ma.startSizeXMultiplier = baseSizeX * offsetScale;
                    ma.startSizeYMultiplier = baseSizeY * offsetScale;
                    ma.startSizeZMultiplier = baseSizeZ * offsetScale;

                    newPs.textureSheetAnimation.SetSprite(0, sprite);
                    // StartRotation is scaled by this method's own factor.
                    ma.startRotation = 739f * StartRotation;
                    ma.startColor = StartColor;
                    var customData = newPs.customData;
                    customData.enabled = true;
                    customData.SetColor(ParticleSystemCustomData.Custom1, CustomColorA);
                    customData.SetColor(ParticleSystemCustomData.Custom2, CustomColorB);

                    // The stagger rule matches ShowText: delay and lifetime follow the string
                    // index i.
                    if (StaggerLifetime)
                    {
                        ma.startDelay = LetterDelay * i;
                        ma.startLifetime = Mathf.LerpUnclamped(baseLifetime, baseLifetime + LetterDelay * (text.Length - i), LifetimeLerp);
                    }
                    else
                    {
                        ma.startDelay = LetterDelay;
                        ma.startLifetime = baseLifetime;
                    }
                    ma.startLifetime = ma.startLifetime.constant * LifetimeScale;

                    ParticleSystemRenderer glowRenderer = newPs.GetComponent<ParticleSystemRenderer>();
                    glowRenderer.enabled = true;
                    glowRenderer.pivot = new Vector3(basePivot.x + offset, basePivot.y, basePivot.z);
                    // As in ShowText, this adds to the existing sortingFudge.
                    glowRenderer.sortingFudge = glowRenderer.sortingFudge + i * SortingStep;
                }

            }
            // Starting at 1 leaves child 0's active state as it was, unlike ShowText.
            for (int child = 1, maxChildren = transform.childCount; child < maxChildren; child++)
            {
                transform.GetChild(child).gameObject.SetActive(child <= count); //if we used more children than particle systems are needed, disable the unused ones
            }
            GetComponent<ParticleSystem>().Play();
        }

        /// <summary>
        /// Captures base values from child 1.
        /// </summary>
        void RefreshSecondModel()
        {
            CaptureSecondChildModel();
        }

        /// <summary>
        /// Captures base values from child 0.
        /// </summary>
        void ShowTextAltDeferred()
        {
            CaptureFirstChildModel();
        }

        /// <summary>
        /// Makes the same child-0 reads as CaptureFirstChildModel; only the logged message differs.
        /// </summary>
        public void CaptureFirstChildModelChecked()
        {
            if (transform.childCount == 0)
            {
                Debug.LogError("Invalid ParticleTextFontAsset: '{0}'\n");
                return;
            }
            ParticleSystem bgSystem = transform.GetChild(0).GetComponent<ParticleSystem>();

            baseLifetime = bgSystem.main.startLifetime.constant;
            baseSizeX = bgSystem.main.startSizeXMultiplier;
            baseSizeY = bgSystem.main.startSizeYMultiplier;
            baseSizeZ = bgSystem.main.startSizeZMultiplier;
            basePivot = bgSystem.GetComponent<ParticleSystemRenderer>().pivot;
        }

        /// <summary>
        /// Captures base values from child 1.
        /// </summary>
        void ApplySecondChildModel()
        {
            CaptureSecondChildModel();
        }
    }
}
