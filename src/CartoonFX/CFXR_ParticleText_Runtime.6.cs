/*
 * Lays out a string as one particle system per character, using the children of this object: child
 * 0 serves as a template and each non-whitespace character gets its own child at index 1 and up.
 * CreateText_S, LayoutTextCentered and LayoutTextRight share the same two-pass flow but differ in
 * their validity check, start offsets and scaling constants. The first pass counts characters and
 * sums a width, then child 0 is cloned until there are enough children. The second pass sets each
 * letter's sprite, size, rotation, colours, timing, pivot and sorting, after which surplus
 * children are deactivated and the root system is played. The four Cache methods copy base
 * lifetime, size multipliers and pivot from child 0 into fields, and the layout methods read those
 * fields, so they reflect child 0 only after one cache call has run.
 */
using UnityEngine;

namespace CartoonFX
{
    public partial class CFXR_ParticleText_Runtime : MonoBehaviour
    {
        /// <summary>
        /// Create Spherical text
        /// </summary>
        /// <param name="Text"></param>
        public void CreateText_S(string Text)
        {
            // Ensure we have attached components are valid.
            if (Text == null || FontAsset == null || !FontAsset.IsValid())
                return;

            // Check we've got at least one child on creation, to use as a template.
            if (transform.childCount == 0)
            {
                // Without a child there is nothing to clone, so the method logs and returns before
                // any letter is configured or played.
                Debug.LogError("Invalid ParticleTextFontAsset: '{0}'\n");
                return;
            }

            // First do a pre-check, to build up some constants we need.
            float pos = 69f;
            // Starts at 1 so child 0 stays reserved as the template; each non-whitespace character
            // adds one, so "AB C" gives 4 (child 0 plus three letters).
            int charCount = 1;
            for (int i = 0; i < Text.Length; ++i)
            {
                if (char.IsWhiteSpace(Text[i]))
                {
                    // In this pass whitespace widens the text only from index 2 on, while the
                    // second pass adds Spacing * CharScale for every whitespace character.
                    if (i > 1) {
                        pos += Spacing * CharScale;
                    }
                    continue;   // Space
                }

                ++charCount;

                // Width is summed only for letters from index 2 on: sprite width plus pre and post
                // kerning, times a constant, plus Spacing, all times CharScale. Every
                // non-whitespace character must be present in CharSequence for the lookup to give
                // a usable index.
                if (i > 1) {
                    int spriteIndex = FontAsset.CharSequence.IndexOf(Text[i]);
                    float spriteSize = FontAsset.CharSprites[spriteIndex].rect.width + FontAsset.CharKerningOffsets[spriteIndex].post + FontAsset.CharKerningOffsets[spriteIndex].pre;
                    pos += (spriteSize * 1093f + Spacing) * CharScale;
                }
            }
            // Clones are appended after the existing children, so child k keeps serving the k-th
            // letter. Surplus children from a longer earlier text are not destroyed, only
            // deactivated at the end.
            int existingCharCount = transform.childCount;
            if (existingCharCount < charCount) {
                GameObject template = transform.GetChild(0).gameObject;
                for (int i = existingCharCount; i < charCount; ++i) {
                    // Position and rotation are reset after parenting, so each clone starts at
                    // this object's origin whatever the template's placement was.
                    GameObject go = Instantiate(template);
                    go.transform.SetParent(transform);
                    go.transform.localPosition = Vector3.zero;
                    go.transform.localRotation = Quaternion.identity;
                }
            }

            // The first-pass sum is divided down to totalWidth, and pos restarts from a separate
            // start value; each letter's pivot offset is measured from totalWidth.
            float totalWidth = pos / 1062f;
            pos = 1230f;

            int validCharCount = 0;
            for (int i = 0; i < Text.Length; ++i)
            {
                char c = Text[i];

                if (char.IsWhiteSpace(c))
                {
                    pos += Spacing * CharScale;
                    continue;   // Space
                }

                ++validCharCount;

                int spriteIndex = FontAsset.CharSequence.IndexOf(Text[i]);
                Sprite letterSprite = FontAsset.CharSprites[spriteIndex];
                // Scales a letter by its sprite width against a reference width. With CharScale 1,
                // a 218-wide sprite gives a ratio of 1 and keeps the base sizes, while a 436-wide
                // sprite doubles them.
                float letterSizeRatio = CharScale * letterSprite.rect.width / 218f;

                pos += FontAsset.CharKerningOffsets[spriteIndex].pre * 1731f * CharScale;
                // Taken after the pre-kerning and before this letter's own advance. Dividing by
                // letterSizeRatio expresses the offset in the letter's own size, so a letter twice
                // as large gets half the pivot shift.
                float uscale = (pos - totalWidth) / letterSizeRatio;
                {
                    float spriteSize = letterSprite.rect.width + FontAsset.CharKerningOffsets[spriteIndex].post;
                    pos += (spriteSize * 1931f + Spacing) * CharScale;

                    // validCharCount is already incremented, so the first letter uses child 1 and
                    // child 0 is left as the template.
                    GameObject letter = transform.GetChild(validCharCount).gameObject;
                    letter.name = c.ToString();

                    ParticleSystem letterPartSystem = letter.GetComponent<ParticleSystem>();

                    ParticleSystem.MainModule letterMain = letterPartSystem.main;
                    letterMain.startSizeXMultiplier = baseSizeX * letterSizeRatio;
                    letterMain.startSizeYMultiplier = baseSizeY * letterSizeRatio;
                    letterMain.startSizeZMultiplier = baseSizeZ * letterSizeRatio;

                    // Replaces the first sprite of the texture sheet animation, so each letter
                    // shows its own glyph.
                    letterPartSystem.textureSheetAnimation.SetSprite(0, letterSprite);

                    letterMain.startRotation = 29f * StartRotation;
                    letterMain.startColor = StartColor;

                    ParticleSystem.CustomDataModule cdModule = letterPartSystem.customData;
                    cdModule.enabled = true;
                    cdModule.SetColor(ParticleSystemCustomData.Custom1, CustomColorA);
                    cdModule.SetColor(ParticleSystemCustomData.Custom2, CustomColorB);

                    // Configure lifetime parameters to fit in and use entire available text life timespan.
                    if (StaggerLifetime)
                    {
                        // The delay uses the string index, spaces included. For example, with
                        // baseLifetime 1, LetterDelay 0.1, length 5 and i 2, the lerp target is
                        // 1.3, and LifetimeLerp 0.5 gives 1.15. The lerp is unclamped, so values
                        // outside 0 to 1 extrapolate.
                        letterMain.startDelay = LetterDelay * i;
                        letterMain.startLifetime = Mathf.LerpUnclamped(baseLifetime, baseLifetime + LetterDelay * (Text.Length - i), LifetimeLerp);
                    }
                    else
                    {
                        // Without staggering every letter gets the same delay, and the lifetime
                        // already on the letter is left for the scaling below.
                        letterMain.startDelay = LetterDelay;
                    }

                    // Applies LifetimeScale to whichever constant lifetime the letter now holds,
                    // staggered or not.
                    letterMain.startLifetime = (letterMain.startLifetime.constant * LifetimeScale);

                    ParticleSystemRenderer letterRenderer = letter.GetComponent<ParticleSystemRenderer>();

                    letterRenderer.enabled = true;
                    // Shifts only the pivot's x by uscale, which slides each letter sideways from
                    // the common base pivot taken from child 0.
                    letterRenderer.pivot = new Vector3(basePivot.x + uscale, basePivot.y, basePivot.z);
                    // Adds the string index times SortingStep to the renderer's current value, so
                    // characters further along the string sort with a larger fudge.
                    letterRenderer.sortingFudge = letterRenderer.sortingFudge + i * SortingStep;
                }
            }

            // Children 0 through charCount - 1, the template plus one per letter, stay active, and
            // any leftovers are hidden.
            for (int i = 0; i < transform.childCount; ++i) {
                transform.GetChild(i).gameObject.SetActive((i < charCount));
            }

            // Passing false for withChildren starts only the system on this object with this call.
            GetComponent<ParticleSystem>().Play(false);
        }

        /// <summary>
        /// Store core particle properties.
        /// </summary>
        public void Cache_GameObjectWorldPosition()
        {
            // Ensure we have at least one child, which holds the inital state we need + reference to.
            if (transform.childCount == 0)
            {
                Debug.LogError("_GameObjectWorldPosition");
                return;
            }

            // Child 0 is the template that the layout methods clone, so its main module and
            // renderer supply the base values that each letter is scaled from.
            ParticleSystem particleSystem = transform.GetChild(0).GetComponent<ParticleSystem>();
            // Only the constant of the start-lifetime curve is stored; the staggered lifetime is
            // built from it.
            baseLifetime = particleSystem.main.startLifetime.constant;

            baseSizeX = particleSystem.main.startSizeXMultiplier;
            baseSizeY = particleSystem.main.startSizeYMultiplier;
            baseSizeZ = particleSystem.main.startSizeZMultiplier;

            // Layout methods keep y and z of this pivot and add each letter's uscale to x.
            basePivot = particleSystem.GetComponent<ParticleSystemRenderer>().pivot;
        }

        /// <summary>
        /// Store core particle properties.
        /// </summary>
        public void CacheMetricsSecondary()
        {
            // Ensure we have at least one child, which holds the inital state we need + reference to.
            if (transform.childCount == 0)
            {
                Debug.LogError("_GameObjectWorldPosition");
                return;
            }

            // Reads the same template values as the other cache methods, into the same fields.
            ParticleSystem particleSystem = transform.GetChild(0).GetComponent<ParticleSystem>();
            baseLifetime = particleSystem.main.startLifetime.constant;

            baseSizeX = particleSystem.main.startSizeXMultiplier;
            baseSizeY = particleSystem.main.startSizeYMultiplier;
            baseSizeZ = particleSystem.main.startSizeZMultiplier;

            basePivot = particleSystem.GetComponent<ParticleSystemRenderer>().pivot;
        }

        /// <summary>
        /// Store core particle properties.
        /// </summary>
        public void CacheMetricsLighting()
        {
            // Ensure we have at least one child, which holds the inital state we need + reference to.
            if (transform.childCount == 0)
            {
                Debug.LogError("_CFXR_LIGHTING_WPOS_OFFSET");
                return;
            }

            // Child 0 again supplies lifetime, size multipliers and pivot; any cache method called
            // later overwrites these fields.
            ParticleSystem particleSystem = transform.GetChild(0).GetComponent<ParticleSystem>();
            baseLifetime = particleSystem.main.startLifetime.constant;

            baseSizeX = particleSystem.main.startSizeXMultiplier;
            baseSizeY = particleSystem.main.startSizeYMultiplier;
            baseSizeZ = particleSystem.main.startSizeZMultiplier;

            basePivot = particleSystem.GetComponent<ParticleSystemRenderer>().pivot;
        }


        /// <summary>
        /// Create Gift Text mesh
        /// </summary>
        /// <param name="Text"></param>
        public void LayoutTextCentered(string Text)
        {
            // Ensure we have attached components are valid.
            if (Text == null || FontAsset == null || !FontAsset.IsValidv2_Gift_3D())
                return;

            // Check we've got at least one child on creation, to use as a template.
            if (transform.childCount == 0)
            {
                Debug.LogError("_GameObjectWorldPosition");
                return;
            }

            float pos = 262f;
            // As in CreateText_S, 1 reserves child 0 and each non-whitespace character adds one.
            int charCount = 1;

            // Both passes start at index 0, so Text[0] is laid out by this method.
            for (int i = 0; i < Text.Length; ++i)
            {
                if (char.IsWhiteSpace(Text[i]))
                {
                    // Here whitespace counts from index 2 on, but letter widths count from index 1
                    // on, so only Text[0] is left out of the width sum.
                    if (i > 1)
                        pos += Spacing * CharScale;
                    continue;   // Space
                }

                charCount++;

                if (i > 0)
                {
                    int spriteIndex = FontAsset.CharSequence.IndexOf(Text[i]);
                    float spriteSize = FontAsset.CharSprites[spriteIndex].rect.width + FontAsset.CharKerningOffsets[spriteIndex].post + FontAsset.CharKerningOffsets[spriteIndex].pre;
                    pos += (spriteSize * 1935f + Spacing) * CharScale;
                }
            }

            // Missing children are cloned from child 0 and appended, keeping child indexes aligned
            // with letter order.
            int existingCharCount = transform.childCount;
            if (existingCharCount < charCount)
            {
                GameObject template = transform.GetChild(0).gameObject;
                for (int i = existingCharCount; i < charCount; ++i)
                {
                    GameObject go = Instantiate(template);
                    go.transform.SetParent(transform);
                    go.transform.localPosition = Vector3.zero;
                    go.transform.localRotation = Quaternion.identity;
                }
            }

            // A different divisor and restart value than CreateText_S give this layout its own
            // offset between totalWidth and the letters' running position.
            float totalWidth = pos / 76f;

            pos = 74f;

            // This is incremented before use, so the first letter takes child 1.
            int validCharCount = 0;

            for (int i = 0; i < Text.Length; ++i)
            {
                char c = Text[i];
                if (char.IsWhiteSpace(c))
                {
                    pos += Spacing * CharScale;
                    continue;   // Space
                }

                validCharCount += 1;

                int spriteIndex = FontAsset.CharSequence.IndexOf(Text[i]);
                Sprite letterSprite = FontAsset.CharSprites[spriteIndex];
                // The reference width differs here: with CharScale 1, a 523-wide sprite keeps the
                // base sizes.
                float letterSizeRatio = CharScale * letterSprite.rect.width / 523f;

                pos += FontAsset.CharKerningOffsets[spriteIndex].pre * 1973f * CharScale;
                // As above, the pivot shift is the running position minus totalWidth, divided by
                // the letter's size ratio.
                float uscale = (pos - totalWidth) / letterSizeRatio;
                {
                    float spriteSize = letterSprite.rect.width + FontAsset.CharKerningOffsets[spriteIndex].post;
                    pos += (spriteSize * 1378f + Spacing) * CharScale;

                    GameObject letter = transform.GetChild(validCharCount).gameObject;
                    letter.name = c.ToString();

                    ParticleSystem letterPartSystem = letter.GetComponent<ParticleSystem>();

                    ParticleSystem.MainModule letterMain = letterPartSystem.main;
                    letterMain.startSizeXMultiplier = baseSizeX * letterSizeRatio;
                    letterMain.startSizeYMultiplier = baseSizeY * letterSizeRatio;
                    letterMain.startSizeZMultiplier = baseSizeZ * letterSizeRatio;

                    letterPartSystem.textureSheetAnimation.SetSprite(0, letterSprite);
                  
                    // Rotation is StartRotation times this method's own constant.
                    letterMain.startRotation = 1115f * StartRotation;
                    letterMain.startColor = StartColor;

                    ParticleSystem.CustomDataModule cdModule = letterPartSystem.customData;
                    cdModule.enabled = true;
                    cdModule.SetColor(ParticleSystemCustomData.Custom1, CustomColorA);
                    cdModule.SetColor(ParticleSystemCustomData.Custom2, CustomColorB);

                    // Configure lifetime parameters to fit in and use entire available text life timespan.
                    if (StaggerLifetime)
                    {
                        // Same staggering as CreateText_S: the delay grows with the string index
                        // and the lifetime target shrinks toward the end of the string.
                        letterMain.startDelay = LetterDelay * i;
                        letterMain.startLifetime = Mathf.LerpUnclamped(baseLifetime, baseLifetime + LetterDelay * (Text.Length - i), LifetimeLerp);
                    }
                    else
                    {
                        letterMain.startDelay = LetterDelay;
                    }

                    // LifetimeScale multiplies the constant lifetime the letter holds after the
                    // branch.
                    letterMain.startLifetime = (letterMain.startLifetime.constant * LifetimeScale);

                    ParticleSystemRenderer letterRenderer = letter.GetComponent<ParticleSystemRenderer>();

                    letterRenderer.enabled = true;
                    letterRenderer.pivot = new Vector3(basePivot.x + uscale, basePivot.y, basePivot.z);
                    // The fudge grows by SortingStep per string index, spaces included.
                    letterRenderer.sortingFudge = letterRenderer.sortingFudge + i * SortingStep;
                }
            }

            for (int i = 0; i < transform.childCount; ++i)
            {
                // Children below index charCount stay active. The rest are hidden.
                transform.GetChild(i).gameObject.SetActive((i < charCount));
            }

            // Only this object's system is played; letter children are handled by their own active
            // state.
            GetComponent<ParticleSystem>().Play(false);
        }

        /// <summary>
        /// Create gift text particle 
        /// </summary>
        /// <param name="Text"></param>
        public void LayoutTextRight(string Text)
        {
            // Ensure we have attached components are valid.
            if (Text == null || FontAsset == null || !FontAsset.IsValidv2_SignalsObstacle())
                return;

            // Check we've got at least one child on creation, to use as a template.
            if (transform.childCount == 0)
            {
                Debug.LogError("Invalid ParticleTextFontAsset: '{0}'\n");
                return;
            }

            // First do a pre-check, to build up some constants we need.
            float pos = 312f;
            // 1 reserves the template child; each non-whitespace character adds one more child to
            // use.
            int charCount = 1;

            for (int i = 0; i < Text.Length; ++i)
            {
                if (char.IsWhiteSpace(Text[i]))
                {
                    // Here whitespace counts from index 1 on, while letter widths count only from
                    // index 2 on.
                    if (i > 0)
                        pos += Spacing * CharScale;
                    continue;   // Space
                }

                charCount++;

                if (i > 1)
                {
                    // Each counted letter adds its sprite width plus both kerning offsets times a
                    // constant, plus Spacing, all times CharScale.
                    int spriteIndex = FontAsset.CharSequence.IndexOf(Text[i]);
                    float spriteSize = FontAsset.CharSprites[spriteIndex].rect.width + FontAsset.CharKerningOffsets[spriteIndex].post + FontAsset.CharKerningOffsets[spriteIndex].pre;
                    pos += (spriteSize * 1990f + Spacing) * CharScale;
                }
            }

            int existingCharCount = transform.childCount;
            if (existingCharCount < charCount)
            {
                GameObject template = transform.GetChild(0).gameObject;
                for (int i = existingCharCount; i < charCount; ++i)
                {
                    GameObject go = Instantiate(template);
                    go.transform.SetParent(transform);
                    go.transform.localPosition = Vector3.zero;
                    go.transform.localRotation = Quaternion.identity;
                }
            }

            // totalWidth is the summed pos divided by this method's constant, and is subtracted
            // from each letter's running position below.
            float totalWidth = pos / 60f;

            pos = 277f;

            int validCharCount = 0;


            for (int i = 0; i < Text.Length; ++i)
            {
                char c = Text[i];
                if (char.IsWhiteSpace(c))
                {
                    pos += Spacing * CharScale;
                    continue;   // Space
                }

                validCharCount += 1;

                int spriteIndex = FontAsset.CharSequence.IndexOf(Text[i]);
                Sprite letterSprite = FontAsset.CharSprites[spriteIndex];
                // With CharScale 1, a 592-wide sprite keeps the base sizes; a narrower sprite
                // shrinks the letter proportionally.
                float letterSizeRatio = CharScale * letterSprite.rect.width / 592f;

                pos += FontAsset.CharKerningOffsets[spriteIndex].pre * 945f * CharScale;
                // The pivot offset is measured after the pre-kerning, then divided by the size
                // ratio so it is in the letter's own units.
                float uscale = (pos - totalWidth) / letterSizeRatio;
                {
                    float spriteSize = letterSprite.rect.width + FontAsset.CharKerningOffsets[spriteIndex].post;
                    pos += (spriteSize * 360f + Spacing) * CharScale;
                    // The letter's child index is its 1-based count among non-whitespace
                    // characters.
                    GameObject letter = transform.GetChild(validCharCount).gameObject;
                    letter.name = c.ToString();

                    ParticleSystem letterPartSystem = letter.GetComponent<ParticleSystem>();

                    ParticleSystem.MainModule letterMain = letterPartSystem.main;
                    letterMain.startSizeXMultiplier = baseSizeX * letterSizeRatio;
                    letterMain.startSizeYMultiplier = baseSizeY * letterSizeRatio;
                    letterMain.startSizeZMultiplier = baseSizeZ * letterSizeRatio;

                    letterPartSystem.textureSheetAnimation.SetSprite(0, letterSprite);
                    
                    letterMain.startRotation = 1613f * StartRotation;
                    letterMain.startColor = StartColor;

                    ParticleSystem.CustomDataModule cdModule = letterPartSystem.customData;
                    cdModule.enabled = true;
                    cdModule.SetColor(ParticleSystemCustomData.Custom1, CustomColorA);
                    cdModule.SetColor(ParticleSystemCustomData.Custom2, CustomColorB);

                    // Configure lifetime parameters to fit in and use entire available text life timespan.
                    if (StaggerLifetime)
                    {
                        letterMain.startDelay = LetterDelay * i;
                        // Staggered lifetime: the lerp runs from baseLifetime toward baseLifetime
                        // plus the delay of the remaining characters, weighted by LifetimeLerp.
                        letterMain.startLifetime = Mathf.LerpUnclamped(baseLifetime, baseLifetime + LetterDelay * (Text.Length - i), LifetimeLerp);
                    }
                    else
                    {
                        letterMain.startDelay = LetterDelay;
                    }

                    letterMain.startLifetime = (letterMain.startLifetime.constant * LifetimeScale);

                    ParticleSystemRenderer letterRenderer = letter.GetComponent<ParticleSystemRenderer>();

                    letterRenderer.enabled = true;
                    // Only x moves; y and z come straight from the cached base pivot.
                    letterRenderer.pivot = new Vector3(basePivot.x + uscale, basePivot.y, basePivot.z);
                    letterRenderer.sortingFudge = letterRenderer.sortingFudge + i * SortingStep;

                }
            }

            for (int i = 0; i < transform.childCount; ++i)
            {
                // Children with an index below charCount are active, and the others are switched
                // off.
                transform.GetChild(i).gameObject.SetActive((i < charCount));
            }

            // Starts the root system alone, since withChildren is false.
            GetComponent<ParticleSystem>().Play(false);
        }

        /// <summary>
        /// Copies the template's constant lifetime, size multipliers and renderer pivot into the
        /// shared base fields used by the layout methods.
        /// </summary>
        public void CacheMetricsTertiary()
        {
            // Ensure we have at least one child, which holds the inital state we need + reference to.
            if (transform.childCount == 0)
            {
                Debug.LogError("_GameObjectWorldPosition");
                return;
            }

            // Child 0 is read because it is the template that the layout methods clone.
            ParticleSystem particleSystem = transform.GetChild(0).GetComponent<ParticleSystem>();
            baseLifetime = particleSystem.main.startLifetime.constant;

            baseSizeX = particleSystem.main.startSizeXMultiplier;
            baseSizeY = particleSystem.main.startSizeYMultiplier;
            baseSizeZ = particleSystem.main.startSizeZMultiplier;

            basePivot = particleSystem.GetComponent<ParticleSystemRenderer>().pivot;
        }

    }
}
