/*
 * Lays out a string as one particle system per letter under this object: child 0 is the model that
 * gets cloned, and children 1 onward are set up, one per drawn letter, with sprite, size, pivot
 * offset, rotation, colors, delay and lifetime. The metrics readers copy lifetime, start-size
 * multipliers and renderer pivot from a model child into the base fields, and the three text
 * methods scale from those fields, so the fields must hold the model's values before a text method
 * runs. Each text method makes two passes over the string: the first counts letters and sums
 * widths to get an offset, and the second places each letter relative to that offset. Surplus
 * children are then hidden and the root system is played.
 */
using System;
using UnityEngine;

namespace CartoonFX
{
    public partial class CFXR_ParticleText_Runtime : MonoBehaviour
    {
        /// <summary>
        /// Multiplies every layout advance and the per-letter scale; with the default Spacing of
        /// 0.44, a skipped character advances the layout by 0.44 at CharScale 1 and by 0.88 at
        /// CharScale 2.
        /// </summary>
        public float CharScale = 1;
        /// <summary>
        /// Added, times CharScale, for each character that takes no particle and after each
        /// letter's width.
        /// </summary>
        public float Spacing = 0.44f;
        /// <summary>
        /// Written unchanged to every letter's start color, while the two custom colors go to the
        /// Custom1 and Custom2 custom data streams.
        /// </summary>
        public Color StartColor = new Color(0, 0, 0, 1);
        public Color CustomColorA = new Color(1, 1, 1, 1);
        public Color CustomColorB = new Color(0, 0, 1, 1);
        /// <summary>
        /// With StaggerLifetime, each letter's delay grows by this much per string index; otherwise
        /// every letter waits exactly this long.
        /// </summary>
        public float LetterDelay = 0.05f;
        /// <summary>
        /// Final factor on each letter's lifetime, applied after the staggered or plain value is
        /// chosen.
        /// </summary>
        public float LifetimeScale = 1;
        /// <summary>
        /// Multiplied by a fixed factor before it becomes each letter's start rotation; the
        /// attribute limits only the inspector slider, not values set from code.
        /// </summary>
        [Range(-90, 90)]
        public float StartRotation = -5;
        /// <summary>
        /// Multiplied by the string index and added to the renderer's existing sorting fudge; with
        /// 0.1, the letter at index 3 gets 0.3 more than it had.
        /// </summary>
        public float SortingStep = 0.1f;

        void RefreshFirstLetter()
        {
            // Delegates entirely to CaptureSecondChildModel.
            CaptureSecondChildModel();
        }

        /// <summary>
        /// Copies child 0's constant start lifetime, its three start-size multipliers and its
        /// renderer pivot into the base fields; with no children it logs and leaves those fields as
        /// they were.
        /// </summary>
        public void ReadFirstLetterMetrics()
        {
            if (transform.childCount == 0)
            {
                Debug.LogError("_GameObjectWorldPosition");
                return;
            }

            ParticleSystem model = transform.GetChild(0).GetComponent<ParticleSystem>();
            baseLifetime = model.main.startLifetime.constant;
            baseSizeX = model.main.startSizeXMultiplier;
            baseSizeY = model.main.startSizeYMultiplier;
            baseSizeZ = model.main.startSizeZMultiplier;
            basePivot = model.GetComponent<ParticleSystemRenderer>().pivot;
        }

        /// <summary>
        /// Does the same reads as ReadFirstLetterMetrics but from child 1, so it needs at least two
        /// children; with fewer it logs and returns.
        /// </summary>
        public void ReadSecondLetterMetrics()
        {
            if (transform.childCount < 2)
            {
                Debug.LogError("CFXR_ParticleText_Runtime requires a child with a Particle System component to act as the model for other letters.");
                return;
            }

            ParticleSystem model = transform.GetChild(1).GetComponent<ParticleSystem>();
            baseLifetime = model.main.startLifetime.constant;
            baseSizeX = model.main.startSizeXMultiplier;
            baseSizeY = model.main.startSizeYMultiplier;
            baseSizeZ = model.main.startSizeZMultiplier;
            basePivot = model.GetComponent<ParticleSystemRenderer>().pivot;
        }

        void RefreshSecondLetter()
        {
            // Delegates entirely to CaptureFirstChildModel.
            CaptureFirstChildModel();
        }

        /// <summary>
        /// Returns without a message on null text, a missing font asset or a failed
        /// ValidateCharSetup; an empty string still runs through, hides every letter child and
        /// plays the root.
        /// </summary>
        public void ApplyTextAlternate(string text)
        {
            if (text == null || FontAsset == null || !FontAsset.ValidateCharSetup())
                return;
            // Child 0 is needed as the clone source and is never given a letter itself.
            if (transform.childCount == 0)
            {
                Debug.LogError("Invalid ParticleTextFontAsset: '{0}'\n");
                return;
            }

            // Get layout for text
            float textLayout = 680;
            // Counting starts at 0, and every letter of the font adds one. Whitespace and a
            // character the font lacks only advance the layout and never take a particle.
            int currentPaticleIndex = 0;
            // The i > 0 checks below test the string index, not the letter count, so in a text
            // that opens with a space the first letter does add its width.
            for (int i = 0; i < text.Length; ++i)
            {
                char chr = text[i];
                if (TakesNoParticle(chr))
                {
                    if (i > 0)
                        textLayout += Spacing * CharScale;
                    continue;
                }

                currentPaticleIndex += 1;
                // The character at index 0 adds no width in this pass.
                if (i > 0)
                {
                    int indexSprite = FontAsset.CharSequence.IndexOf(text[i]);
                    // This pass adds width plus both kerning offsets in one step, while the second
                    // pass splits them: pre is added before the letter's position is taken, and
                    // width plus post after it.
                    float sizeNextChar = FontAsset.CharSprites[indexSprite].rect.width + FontAsset.CharKerningOffsets[indexSprite].post + FontAsset.CharKerningOffsets[indexSprite].pre;
                    textLayout += (sizeNextChar * 118 + Spacing) * CharScale;
                }
            }

            // Add extra children if needed
            int currentChildCount = transform.childCount - 1;
            // The count excludes the model at index 0. Clones are appended to the end of the child
            // list, so afterwards children 1 through the letter count exist; when enough already
            // exist, nothing is created and surplus children are only hidden later.
            if (currentChildCount < currentPaticleIndex)
            {
                // Each clone copies child 0 in its current state.
                GameObject modelGo = transform.GetChild(0).gameObject;
                for (int i = currentChildCount; i < currentPaticleIndex; ++i)
                {
                    // copy model
                    GameObject go = Instantiate(modelGo);
                    // SetParent keeps world placement by default, so local position and rotation
                    // are reset right after; each letter's offset comes from the renderer pivot,
                    // not the transform.
                    go.transform.SetParent(transform);
                    go.transform.localPosition = Vector3.zero;
                    go.transform.localRotation = Quaternion.identity;
                }
            }

            // Compute start position
            float posZ = textLayout / 1197;

            // posZ is a fixed fraction of the first pass total and is subtracted from every letter
            // position below, so a longer text moves all letters further toward negative x; the
            // running layout then restarts from its own base.
            textLayout = 779;
            // Starts at 0 and is incremented before use, so the first letter configures child 1
            // and letter k configures child k.
            int currIndex = 0;
            for (int i = 0; i < text.Length; ++i)
            {
                char chr = text[i];
                if (TakesNoParticle(chr))
                {
                    // Unlike the first pass, this pass adds spacing even at index 0.
                    textLayout += Spacing * CharScale;
                    continue;
                }

                currIndex += 1;

                // Compute scale and position
                int indexSprite = FontAsset.CharSequence.IndexOf(text[i]);
                Sprite sprite = FontAsset.CharSprites[indexSprite];
                // Scale is proportional to both CharScale and the sprite's pixel width, so at the
                // same CharScale a sprite twice as wide gets twice the scale.
                float scale = CharScale * sprite.rect.width / 1774;

                // Pre-kerning is added before this letter's pivot is computed, so it shifts the
                // letter itself; post-kerning, added afterwards, only shifts the letters that
                // follow.
                textLayout += (FontAsset.CharKerningOffsets[indexSprite].pre * 1820 * CharScale);

                // The offset is divided by scale, the same factor the start size is multiplied by
                // below, because the renderer pivot is measured in multiples of particle size.
                float posCharX = (textLayout - posZ) / scale;

                float sizeNextChar = sprite.rect.width + FontAsset.CharKerningOffsets[indexSprite].post;
                textLayout += (sizeNextChar * 630 + Spacing) * CharScale;

                // Set up gameobject
                GameObject go = transform.GetChild(currIndex).gameObject;
                // Every call renames each used letter child to its character.
                go.name = chr.ToString();

                ParticleSystem ps = go.GetComponent<ParticleSystem>();
                ParticleSystem.MainModule psMain = ps.main;
                psMain.startSizeXMultiplier = baseSizeX * scale;
                psMain.startSizeYMultiplier = baseSizeY * scale;
                psMain.startSizeZMultiplier = baseSizeZ * scale;
                ps.textureSheetAnimation.SetSprite(0, sprite);
                // StartRotation is scaled by a fixed factor here, and each text method uses its
                // own factor.
                psMain.startRotation = 297 * StartRotation;

                // Update color
                psMain.startColor = StartColor;
                ParticleSystem.CustomDataModule psCustom = ps.customData;
                // Custom data is switched on for every letter, whatever the model had.
                psCustom.enabled = true;
                psCustom.SetColor(ParticleSystemCustomData.Custom1, CustomColorA);
                psCustom.SetColor(ParticleSystemCustomData.Custom2, CustomColorB);

                // Example with LetterDelay 0.05 and a 5-character text: the letter at index 2
                // waits 0.1 and, at LifetimeLerp 1, lives baseLifetime + 0.15, while index 4 waits
                // 0.2 and lives baseLifetime + 0.05, so every letter ends at the same time.
                // LifetimeLerp is not clamped, so values outside 0 to 1 extrapolate.
                if (StaggerLifetime)
                {
                    psMain.startDelay = LetterDelay * i;
                    psMain.startLifetime = Mathf.LerpUnclamped(baseLifetime, baseLifetime + LetterDelay * (text.Length - i), LifetimeLerp);
                }
                else
                {
                    psMain.startDelay = LetterDelay;
                    psMain.startLifetime = baseLifetime;
                }
                // Reading .constant back works because both branches just assigned a single value.
                psMain.startLifetime = psMain.startLifetime.constant * LifetimeScale;

                ParticleSystemRenderer psr = ps.GetComponent<ParticleSystemRenderer>();
                // Renderers are enabled explicitly on every used letter.
                psr.enabled = true;
                psr.pivot = new Vector3(basePivot.x + posCharX, basePivot.y, basePivot.z);
                // This adds to the fudge already on the renderer instead of setting it, so
                // repeated calls on the same children keep raising it.
                psr.sortingFudge = psr.sortingFudge + i * SortingStep;
            }

            // Starts at 1, so the model child keeps its active state; with 3 letters and 5
            // children, children 1 to 3 are active and child 4 is hidden.
            for (int i = 1, c = transform.childCount; i < c; ++i)
            {
                transform.GetChild(i).gameObject.SetActive(i <= currentPaticleIndex);
            }

            // Play
            GetComponent<ParticleSystem>().Play();
        }

        void RefreshSecondLetterMetrics()
        {
            // Needs at least two children, because it reads child 1.
            ReadSecondLetterMetrics();
        }

        /// <summary>
        /// Uses the same two passes and child handling as ApplyTextAlternate, with its own fixed
        /// factors for width, offset, scale, kerning and rotation, and it plays the root with
        /// children included explicitly.
        /// </summary>
        public void ApplyTextVariant(string text)
        {
            if (text == null || FontAsset == null || !FontAsset.ValidateCharSetup())
                return;
            if (transform.childCount == 0)
            {
                Debug.LogError("Invalid ParticleTextFontAsset: '{0}'\n");
                return;
            }

            // Get layout for text
            float textLayout = 1701;
            int currentPaticleIndex = 0;
            for (int i = 0; i < text.Length; ++i)
            {
                char chr = text[i];
                if (TakesNoParticle(chr))
                {
                    if (i > 0)
                        textLayout += Spacing * CharScale;
                    continue;
                }

                currentPaticleIndex += 1;
                // Here too, a leading skipped character lets the first letter contribute its
                // width.
                if (i > 0)
                {
                    int indexSprite = FontAsset.CharSequence.IndexOf(text[i]);
                    float sizeNextChar = FontAsset.CharSprites[indexSprite].rect.width + FontAsset.CharKerningOffsets[indexSprite].post + FontAsset.CharKerningOffsets[indexSprite].pre;
                    textLayout += (sizeNextChar * 1513 + Spacing) * CharScale;
                }
            }

            // Add extra children if needed
            int currentChildCount = transform.childCount - 1;
            if (currentChildCount < currentPaticleIndex)
            {
                GameObject modelGo = transform.GetChild(0).gameObject;
                for (int i = currentChildCount; i < currentPaticleIndex; ++i)
                {
                    // copy model
                    GameObject go = Instantiate(modelGo);
                    go.transform.SetParent(transform);
                    go.transform.localPosition = Vector3.zero;
                    go.transform.localRotation = Quaternion.identity;
                }
            }

            // The divisor here differs from ApplyTextAlternate's, so the same text starts at a
            // different offset.
            float posZ = textLayout / 1512;

            textLayout = 1047;
            int currIndex = 0;
            for (int i = 0; i < text.Length; ++i)
            {
                char chr = text[i];
                if (TakesNoParticle(chr))
                {
                    textLayout += Spacing * CharScale;
                    continue;
                }

                currIndex += 1;

                // Compute scale and position
                int indexSprite = FontAsset.CharSequence.IndexOf(text[i]);
                Sprite sprite = FontAsset.CharSprites[indexSprite];
                float scale = CharScale * sprite.rect.width / 600;

                textLayout += (FontAsset.CharKerningOffsets[indexSprite].pre * 1330 * CharScale);

                // For a letter with zero pre-kerning, this is the running layout before the
                // letter's width is added, minus posZ, divided by scale.
                float posCharX = (textLayout - posZ) / scale;

                float sizeNextChar = sprite.rect.width + FontAsset.CharKerningOffsets[indexSprite].post;
                textLayout += (sizeNextChar * 361 + Spacing) * CharScale;

                // Set up gameobject
                GameObject go = transform.GetChild(currIndex).gameObject;
                go.name = chr.ToString();

                ParticleSystem ps = go.GetComponent<ParticleSystem>();
                ParticleSystem.MainModule psMain = ps.main;
                psMain.startSizeXMultiplier = baseSizeX * scale;
                psMain.startSizeYMultiplier = baseSizeY * scale;
                psMain.startSizeZMultiplier = baseSizeZ * scale;
                ps.textureSheetAnimation.SetSprite(0, sprite);
                psMain.startRotation = 1902 * StartRotation;

                // Update color
                psMain.startColor = StartColor;
                ParticleSystem.CustomDataModule psCustom = ps.customData;
                psCustom.enabled = true;
                psCustom.SetColor(ParticleSystemCustomData.Custom1, CustomColorA);
                psCustom.SetColor(ParticleSystemCustomData.Custom2, CustomColorB);

                if (StaggerLifetime)
                {
                    // i counts skipped characters too, so each space pushes every later letter's
                    // delay back by one more LetterDelay.
                    psMain.startDelay = LetterDelay * i;
                    psMain.startLifetime = Mathf.LerpUnclamped(baseLifetime, baseLifetime + LetterDelay * (text.Length - i), LifetimeLerp);
                }
                else
                {
                    psMain.startDelay = LetterDelay;
                    psMain.startLifetime = baseLifetime;
                }
                psMain.startLifetime = psMain.startLifetime.constant * LifetimeScale;

                ParticleSystemRenderer psr = ps.GetComponent<ParticleSystemRenderer>();
                psr.enabled = true;
                psr.pivot = new Vector3(basePivot.x + posCharX, basePivot.y, basePivot.z);
                // Because i is the string index here as well, the sorting fudge skips a step
                // wherever a space was.
                psr.sortingFudge = psr.sortingFudge + i * SortingStep;
            }

            for (int i = 1, c = transform.childCount; i < c; ++i)
            {
                // Child 0 keeps its state here; among the three text methods, only
                // ChangeTextAtZero's final loop also sets it.
                transform.GetChild(i).gameObject.SetActive(i <= currentPaticleIndex);
            }

            // Play
            GetComponent<ParticleSystem>().Play(true);
        }

        /// <summary>
        /// Same two-pass layout; its last pass toggles the model child at index 0 too.
        /// </summary>
        public void ChangeTextAtZero(string text)
        {
            // After these guards, a text with no drawable letters still reaches the final loop and
            // the root Play.
            if (text == null || FontAsset == null || !FontAsset.ValidateCharSetup())
                return;
            if (transform.childCount == 0)
            {
                Debug.LogError("CFXR_ParticleText_Runtime requires a child with a Particle System component to act as the model for other letters.");
                return;
            }

            // Get layout for text
            float textLayout = 658;
            int currentPaticleIndex = 0;
            for (int i = 0; i < text.Length; ++i)
            {
                char chr = text[i];
                if (TakesNoParticle(chr))
                {
                    if (i > 0)
                        textLayout += Spacing * CharScale;
                    continue;
                }

                currentPaticleIndex += 1;
                if (i > 0)
                {
                    int indexSprite = FontAsset.CharSequence.IndexOf(text[i]);
                    float sizeNextChar = FontAsset.CharSprites[indexSprite].rect.width + FontAsset.CharKerningOffsets[indexSprite].post + FontAsset.CharKerningOffsets[indexSprite].pre;
                    textLayout += (sizeNextChar * 68 + Spacing) * CharScale;
                }
            }

            // Add extra children if needed
            int currentChildCount = transform.childCount - 1;
            if (currentChildCount < currentPaticleIndex)
            {
                GameObject modelGo = transform.GetChild(0).gameObject;
                // The loop continues from the current letter-child count, so existing clones are
                // reused and only the shortfall is created: 2 letter children and 5 letters give i
                // from 2 to 4, three clones.
                for (int i = currentChildCount; i < currentPaticleIndex; ++i)
                {
                    // copy model
                    GameObject go = Instantiate(modelGo);
                    go.transform.SetParent(transform);
                    go.transform.localPosition = Vector3.zero;
                    go.transform.localRotation = Quaternion.identity;
                }
            }

            // Compute start position
            float posZ = textLayout / 1649;

            // This is the base for the second pass, and every letter position is measured from it
            // minus posZ.
            textLayout = 1709;
            int currIndex = 0;
            for (int i = 0; i < text.Length; ++i)
            {
                char chr = text[i];
                if (TakesNoParticle(chr))
                {
                    textLayout += Spacing * CharScale;
                    continue;
                }

                currIndex += 1;

                // Compute scale and position
                int indexSprite = FontAsset.CharSequence.IndexOf(text[i]);
                Sprite sprite = FontAsset.CharSprites[indexSprite];
                float scale = CharScale * sprite.rect.width / 739;

                // Pre-kerning uses a different multiplier here than in the first pass's combined
                // sum, so the two passes need not reach the same total.
                textLayout += (FontAsset.CharKerningOffsets[indexSprite].pre * 552 * CharScale);

                float posCharX = (textLayout - posZ) / scale;

                float sizeNextChar = sprite.rect.width + FontAsset.CharKerningOffsets[indexSprite].post;
                textLayout += (sizeNextChar * 1453 + Spacing) * CharScale;

                // Set up gameobject
                GameObject go = transform.GetChild(currIndex).gameObject;
                go.name = chr.ToString();

                ParticleSystem ps = go.GetComponent<ParticleSystem>();
                ParticleSystem.MainModule psMain = ps.main;
                psMain.startSizeXMultiplier = baseSizeX * scale;
                psMain.startSizeYMultiplier = baseSizeY * scale;
                psMain.startSizeZMultiplier = baseSizeZ * scale;
                ps.textureSheetAnimation.SetSprite(0, sprite);
                psMain.startRotation = 840 * StartRotation;

                // Update color
                psMain.startColor = StartColor;
                ParticleSystem.CustomDataModule psCustom = ps.customData;
                psCustom.enabled = true;
                psCustom.SetColor(ParticleSystemCustomData.Custom1, CustomColorA);
                psCustom.SetColor(ParticleSystemCustomData.Custom2, CustomColorB);

                if (StaggerLifetime)
                {
                    psMain.startDelay = LetterDelay * i;
                    psMain.startLifetime = Mathf.LerpUnclamped(baseLifetime, baseLifetime + LetterDelay * (text.Length - i), LifetimeLerp);
                }
                else
                {
                    psMain.startDelay = LetterDelay;
                    psMain.startLifetime = baseLifetime;
                }
                psMain.startLifetime = psMain.startLifetime.constant * LifetimeScale;

                ParticleSystemRenderer psr = ps.GetComponent<ParticleSystemRenderer>();
                psr.enabled = true;
                psr.pivot = new Vector3(basePivot.x + posCharX, basePivot.y, basePivot.z);
                psr.sortingFudge = psr.sortingFudge + i * SortingStep;
            }

            // Disable unused particles
            for (int i = 0, c = transform.childCount; i < c; ++i)
            {
                // The test 0 <= count always holds, so the model child ends up active after every
                // call, alongside letter children 1 through the count.
                transform.GetChild(i).gameObject.SetActive(i <= currentPaticleIndex);
            }

            // Play
            GetComponent<ParticleSystem>().Play();
        }

        void RefreshChildOneModel()
        {
            // Delegates entirely to CaptureSecondChildModel.
            CaptureSecondChildModel();
        }

        /// <summary>
        /// Does the same reads as ReadFirstLetterMetrics: child 0's lifetime constant, start-size
        /// multipliers and pivot go into the base fields, and with no children it logs and keeps
        /// the old values.
        /// </summary>
        public void ReadModelMetrics()
        {
            if (transform.childCount == 0)
            {
                Debug.LogError("CFXR_ParticleText_Runtime requires a child with a Particle System component to act as the model for other letters.");
                return;
            }

            ParticleSystem model = transform.GetChild(0).GetComponent<ParticleSystem>();
            baseLifetime = model.main.startLifetime.constant;
            baseSizeX = model.main.startSizeXMultiplier;
            baseSizeY = model.main.startSizeYMultiplier;
            baseSizeZ = model.main.startSizeZMultiplier;
            basePivot = model.GetComponent<ParticleSystemRenderer>().pivot;
        }

        void RefreshLetters()
        {
            // Delegates entirely to CaptureFirstChildModel.
            CaptureFirstChildModel();
        }
    }
}
