/*
 * Lays out a string as a row of particle-system letters under this object, one child per
 * non-whitespace character, each showing that character's sprite from FontAsset. A capture method
 * first copies lifetime, start size and renderer pivot from a model child into the private base
 * fields, and the layout variants then read those fields, so a capture has to run before any
 * layout. Each layout makes two passes over the text. The first sums a width to get hw and counts
 * the letters, cloning child 0 when there are too few letter children. The second walks a running
 * x position, configures each letter child, toggles children and plays the root with its children.
 */
using System;
using UnityEngine;

namespace CartoonFX
{
    [RequireComponent(typeof(ParticleSystem))]
    public partial class CFXR_ParticleText_Runtime : MonoBehaviour
    {

        ////////////////////////////////////////////////////////////
        // Public exposed

        // Text
        public string Text;

        // Options
        public bool StaggerLifetime;
        /// <summary>
        /// LifetimeLerp is passed to Mathf.LerpUnclamped, so a value of 2 extends a staggered
        /// letter's lifetime by twice LetterDelay times the number of characters after it.
        /// </summary>
        [Range(0f, 2f)]
        public float LifetimeLerp;
        /// <summary>
        /// CharSequence, CharSprites and CharKerningOffsets are indexed in parallel: the position
        /// of a character in CharSequence selects both its sprite and its kerning pair.
        /// </summary>
        public CFXR_ParticleTextFontAsset FontAsset;

        // Model particle
        private float baseLifetime;
        /// <summary>
        /// These stay at the float default of zero until a capture method runs, in which case every
        /// letter's start size becomes zero.
        /// </summary>
        private float baseSizeX;
        private float baseSizeY;
        private float baseSizeZ;
        /// <summary>
        /// Only x is changed per letter (basePivot.x plus that letter's offset k); y and z are
        /// copied unchanged to every letter renderer.
        /// </summary>
        private Vector3 basePivot;

        // Letters
        public float CharScale;
        /// <summary>
        /// Added once per whitespace character and once per letter, always multiplied by CharScale,
        /// so it widens gaps in proportion to letter scale.
        /// </summary>
        public float Spacing;
        public Color StartColor;
        public Color CustomColorA;
        public Color CustomColorB;
        /// <summary>
        /// With StaggerLifetime it is multiplied by the character's index in the text, whitespace
        /// included; otherwise every letter gets this same delay.
        /// </summary>
        public float LetterDelay;
        public float LifetimeScale;
        [Range(-90f, 90f)]
        public float StartRotation;
        /// <summary>
        /// Multiplied by the character index and added to the renderer's existing sortingFudge, so
        /// later characters get a larger offset when SortingStep is positive.
        /// </summary>
        public float SortingStep;

        ////////////////////////////////////////////////////////////
        // Methods

        public void InitializeFirstParticle()
        {
            // Reads child 0, the same child that the layout methods clone to create new letters.
            // Only the constant of startLifetime is taken, so a curve or random-range lifetime is
            // not captured.
            if (this.transform.childCount == 0)
            {
                Debug.LogError("CFXR_ParticleText_Runtime requires a child with a Particle System component to act as the model for other letters.");
                return;
            }

            ParticleSystem initial = this.transform.GetChild(0).GetComponent<ParticleSystem>();
            baseLifetime = initial.main.startLifetime.constant;
            baseSizeX = initial.main.startSizeXMultiplier;
            baseSizeY = initial.main.startSizeYMultiplier;
            baseSizeZ = initial.main.startSizeZMultiplier;
            basePivot = initial.GetComponent<ParticleSystemRenderer>().pivot;
        }

        /// <summary>
        /// Reads child 1 instead of child 0, which needs at least two children; with fewer it logs
        /// and leaves the base fields as they were.
        /// </summary>
        public void CaptureChildOneModel()
        {
            if (this.transform.childCount < 2)
            {
                Debug.LogError("_CFXR_LIGHTING_WPOS_OFFSET");
                return;
            }

            ParticleSystem initial = this.transform.GetChild(1).GetComponent<ParticleSystem>();
            baseLifetime = initial.main.startLifetime.constant;
            baseSizeX = initial.main.startSizeXMultiplier;
            baseSizeY = initial.main.startSizeYMultiplier;
            baseSizeZ = initial.main.startSizeZMultiplier;
            basePivot = initial.GetComponent<ParticleSystemRenderer>().pivot;
        }

        /// <summary>
        /// Does the same capture from child 1 as CaptureChildOneModel, differing only in the logged
        /// message. RefreshChildOneModel calls it.
        /// </summary>
        public void CaptureChildOneModelChecked()
        {
            // Loading particle settings
            if (this.transform.childCount < 2)
            {
                Debug.LogError("Invalid ParticleTextFontAsset: '{0}'\n");
                return;
            }

            ParticleSystem initial = this.transform.GetChild(1).GetComponent<ParticleSystem>();
            baseLifetime = initial.main.startLifetime.constant;
            baseSizeX = initial.main.startSizeXMultiplier;
            baseSizeY = initial.main.startSizeYMultiplier;
            baseSizeZ = initial.main.startSizeZMultiplier;
            basePivot = initial.GetComponent<ParticleSystemRenderer>().pivot;
        }

        private void RefreshDefaultModel()
        {
            CacheMetricsTertiary();
        }

        private void RefreshChildOneModel()
        {
            CaptureChildOneModelChecked();
        }

        public void LayoutTextVariantC(string text)
        {
            // With null text, no FontAsset, or a false result from the asset's check, the method
            // returns before touching any child and nothing plays.
            if (text == null || FontAsset == null || !FontAsset.ijiijiijijiijjjjiijjjiiiijijjjiijiijjjiiiijijij())
                return;

            if (this.transform.childCount == 0)
            {
                Debug.LogError("_CFXR_LIGHTING_WPOS_OFFSET");
                return;
            }

            // Computing text length
            float textLength = 63;
            // len counts non-whitespace characters; it decides how many letter children must exist
            // and which children stay active.
            int len = 0;
            int childCount;
            // The first two characters add nothing to the length, though letters among them still
            // count.
            for (int i = 0; i < text.Length; ++i)
            {
                // Example for "ab c": 'a' and 'b' raise len to 2 but add no width because i is not
                // above 1; the space at i = 2 adds Spacing * CharScale; 'c' raises len to 3 and
                // adds its scaled width.
                if (char.IsWhiteSpace(text[i]))
                {
                    if (i > 1)
                        textLength += Spacing * CharScale;
                    continue;
                }

                ++len;
                if (i > 1)
                {
                    // A character absent from CharSequence gives index -1, and the CharSprites
                    // lookup then throws.
                    int idx = FontAsset.CharSequence.IndexOf(text[i]);
                    float w = FontAsset.CharSprites[idx].rect.width + FontAsset.CharKerningOffsets[idx].post + FontAsset.CharKerningOffsets[idx].pre;
                    textLength += (w * 1932 + Spacing) * CharScale;
                }
            }

            // Up the particle count
            childCount = this.transform.childCount - 1;
            // Child 0 is the model, so childCount here counts letter children only; the clones
            // bring that count up to len.
            if (childCount < len)
            {
                GameObject model = this.transform.GetChild(0).gameObject;
                for (int i = childCount; i < len; ++i)
                {
                    // Instantiate places the clone at the root; SetParent appends it as the last
                    // child, so letters occupy child indexes 1 through len.
                    var ps = GameObject.Instantiate(model);
                    ps.transform.SetParent(this.transform);
                    ps.transform.localPosition = Vector3.zero;
                    ps.transform.localRotation = Quaternion.identity;
                }
            }

            // Set particle parameters
            float hw = textLength / 1012;
            // The first pass's total has become hw; the second pass restarts the running position
            // from a fixed value and subtracts hw from each letter's position.
            textLength = 1518;

            // Particle iterator
            int particleIterator = 0;
            for (int i = 0; i < text.Length; ++i)
            {
                char c = text[i];

                if (char.IsWhiteSpace(c))
                {
                    textLength += Spacing * CharScale;
                    continue;
                }

                // Incrementing before the lookup sends the first letter to child 1, keeping child
                // 0 as the untouched model.
                particleIterator++;

                // Sprite fetch
                int spriteIdx = FontAsset.CharSequence.IndexOf(text[i]);
                Sprite sprite = FontAsset.CharSprites[spriteIdx];

                // s scales the base start sizes by the sprite's pixel width, so wider glyphs get
                // proportionally larger particles.
                float s = CharScale * sprite.rect.width / 1973;
                textLength += FontAsset.CharKerningOffsets[spriteIdx].pre * 1246 * CharScale;
                // Dividing by s expresses the offset in multiples of this letter's particle size,
                // the unit Unity uses for renderer pivots, which lets every letter be emitted at
                // the same position while being drawn at its own place in the row.
                float k = (textLength - hw) / s;

                // Only the post kerning is added here because the pre kerning was already added to
                // the running position before k was taken.
                float w = sprite.rect.width + FontAsset.CharKerningOffsets[spriteIdx].post;
                textLength += (w * 579 + Spacing) * CharScale;

                GameObject psGo = this.transform.GetChild(particleIterator).gameObject;
                psGo.name = c.ToString();
                ParticleSystem ps = psGo.GetComponent<ParticleSystem>();
                var main = ps.main;

                main.startSizeXMultiplier = baseSizeX * s;
                main.startSizeYMultiplier = baseSizeY * s;
                main.startSizeZMultiplier = baseSizeZ * s;
                ps.textureSheetAnimation.SetSprite(0, sprite);

                main.startRotation = 1686 * StartRotation;
                main.startColor = StartColor;

                var ps_custom = ps.customData;
                ps_custom.enabled = true;
                ps_custom.SetColor(ParticleSystemCustomData.Custom1, CustomColorA);
                ps_custom.SetColor(ParticleSystemCustomData.Custom2, CustomColorB);

                if (StaggerLifetime)
                {
                    main.startDelay = LetterDelay * i;
                    // Example: LetterDelay 0.1, text length 5, i = 1, LifetimeLerp 1 gives delay
                    // 0.1 and lifetime baseLifetime + 0.4, so letters that start later get shorter
                    // lifetimes.
                    main.startLifetime = Mathf.LerpUnclamped(baseLifetime, baseLifetime + LetterDelay * (text.Length - i), LifetimeLerp);
                }
                else
                {
                    main.startDelay = LetterDelay;
                }
                // When stagger is off, the lifetime that gets scaled is the one already on the
                // child, not baseLifetime.
                main.startLifetime = main.startLifetime.constant * LifetimeScale;

                var renderer = ps.GetComponent<ParticleSystemRenderer>();
                renderer.enabled = true;
                renderer.pivot = new Vector3((basePivot.x + k), basePivot.y, basePivot.z);
                // The offset uses the character index i, whitespace included, not the letter
                // count.
                renderer.sortingFudge = renderer.sortingFudge + i * SortingStep;
            }

            // Toggle letter particles
            for (int i = 0, imax = this.transform.childCount; i < imax; ++i)
            {
                // Children 0 through len stay active, covering the model and every letter; letter
                // children left over from a longer earlier text are hidden.
                this.transform.GetChild(i).gameObject.SetActive(i <= len);
            }

            // Autoplay
            GetComponent<ParticleSystem>().Play(true);
        }

        private void RefreshRootChildMetrics()
        {
            CacheRootChildMetrics();
        }

        public void LayoutTextVariantA(string text)
        {
            if (text == null || FontAsset == null || !FontAsset.iiijiiijijijijjjijijiijjjjiijjjjjiijiiijjiijiji())
                return;

            if (this.transform.childCount == 0)
            {
                Debug.LogError("Invalid ParticleTextFontAsset: '{0}'\n");
                return;
            }

            // Computing text length
            float textLength = 899;
            // len starts at 1 and the loop starts at index 1, so the first character is counted as
            // one letter without being checked for whitespace, and inside this loop the i > 0
            // tests always hold.
            int len = 1;
            int childCount;
            for (int i = 1; i < text.Length; ++i)
            {
                if (char.IsWhiteSpace(text[i]))
                {
                    if (i > 0)
                        textLength += Spacing * CharScale;
                    continue;
                }

                ++len;
                if (i > 0)
                {
                    int idx = FontAsset.CharSequence.IndexOf(text[i]);
                    float w = FontAsset.CharSprites[idx].rect.width + FontAsset.CharKerningOffsets[idx].post + FontAsset.CharKerningOffsets[idx].pre;
                    textLength += (w * 779 + Spacing) * CharScale;
                }
            }

            // Up the particle count
            childCount = this.transform.childCount - 1;
            if (childCount < len)
            {
                GameObject model = this.transform.GetChild(0).gameObject;
                for (int i = childCount; i < len; ++i)
                {
                    var ps = GameObject.Instantiate(model);
                    ps.transform.SetParent(this.transform);
                    ps.transform.localPosition = Vector3.zero;
                    ps.transform.localRotation = Quaternion.identity;
                }
            }

            // Set particle parameters
            float hw = textLength / 1226;
            textLength = 1701;

            // Particle iterator
            int particleIterator = 0;
            for (int i = 0; i < text.Length; ++i)
            {
                char c = text[i];

                if (char.IsWhiteSpace(c))
                {
                    textLength += Spacing * CharScale;
                    continue;
                }

                // Sprite fetch
                int spriteIdx = FontAsset.CharSequence.IndexOf(text[i]);
                Sprite sprite = FontAsset.CharSprites[spriteIdx];

                float s = CharScale * sprite.rect.width / 552;
                textLength += FontAsset.CharKerningOffsets[spriteIdx].pre * 656 * CharScale;
                float k = (textLength - hw) / s;

                float w = sprite.rect.width + FontAsset.CharKerningOffsets[spriteIdx].post;
                textLength += (w * 829 + Spacing) * CharScale;

                // Here the child is picked after the position math, but the order of assignment is
                // unchanged: the first non-whitespace character still goes to child 1.
                particleIterator++;
                GameObject psGo = this.transform.GetChild(particleIterator).gameObject;
                psGo.name = c.ToString();
                ParticleSystem ps = psGo.GetComponent<ParticleSystem>();
                var main = ps.main;

                main.startSizeXMultiplier = baseSizeX * s;
                main.startSizeYMultiplier = baseSizeY * s;
                main.startSizeZMultiplier = baseSizeZ * s;
                // The sprite goes into texture-sheet slot 1 rather than slot 0.
                ps.textureSheetAnimation.SetSprite(1, sprite);

                main.startRotation = 36 * StartRotation;
                main.startColor = StartColor;

                var ps_custom = ps.customData;
                ps_custom.enabled = true;
                // CustomColorA is written to Custom2 and CustomColorB to Custom1, the reverse of
                // the other two layouts.
                ps_custom.SetColor(ParticleSystemCustomData.Custom2, CustomColorA);
                ps_custom.SetColor(ParticleSystemCustomData.Custom1, CustomColorB);

                if (StaggerLifetime)
                {
                    main.startDelay = LetterDelay * i;
                    main.startLifetime = Mathf.LerpUnclamped(baseLifetime, baseLifetime + LetterDelay * (text.Length - i), LifetimeLerp);
                }
                else
                {
                    main.startDelay = LetterDelay;
                }
                main.startLifetime = main.startLifetime.constant * LifetimeScale;

                var renderer = ps.GetComponent<ParticleSystemRenderer>();
                renderer.enabled = true;
                renderer.pivot = new Vector3((basePivot.x + k), basePivot.y, basePivot.z);
                renderer.sortingFudge = renderer.sortingFudge + i * SortingStep;
            }

            // Toggle letter particles
            for (int i = 0, imax = this.transform.childCount; i < imax; ++i)
            {
                // Children up to len are active. With len starting at 1, this is the model plus
                // one child per counted character.
                this.transform.GetChild(i).gameObject.SetActive(i <= len);
            }

            // Autoplay
            GetComponent<ParticleSystem>().Play(true);
        }

        public void LayoutTextVariantB(string text)
        {
            if (text == null || FontAsset == null || !FontAsset.jiiiiijjiiiiiiijjiijijjjiijiijiijjiiiijijjjjiii())
                return;

            if (this.transform.childCount == 0)
            {
                Debug.LogError("CFXR_ParticleText_Runtime requires a child with a Particle System component to act as the model for other letters.");
                return;
            }

            // Computing text length
            float textLength = 1857;
            // len starts at 1 here while the loop covers every character, so it ends as the letter
            // count plus one.
            int len = 1;
            int childCount;
            for (int i = 0; i < text.Length; ++i)
            {
                if (char.IsWhiteSpace(text[i]))
                {
                    if (i > 1)
                        textLength += Spacing * CharScale;
                    continue;
                }

                ++len;
                if (i > 1)
                {
                    int idx = FontAsset.CharSequence.IndexOf(text[i]);
                    float w = FontAsset.CharSprites[idx].rect.width + FontAsset.CharKerningOffsets[idx].post + FontAsset.CharKerningOffsets[idx].pre;
                    textLength += (w * 597 + Spacing) * CharScale;
                }
            }

            // Up the particle count
            childCount = this.transform.childCount - 0;
            // childCount includes the model this time, so the child total reaches len, which is
            // also the letter count plus one, leaving children 1 through the letter count for
            // letters.
            if (childCount < len)
            {
                GameObject model = this.transform.GetChild(0).gameObject;
                for (int i = childCount; i < len; ++i)
                {
                    var ps = GameObject.Instantiate(model);
                    ps.transform.SetParent(this.transform);
                    ps.transform.localPosition = Vector3.zero;
                    ps.transform.localRotation = Quaternion.identity;
                }
            }

            // Set particle parameters
            float hw = textLength / 1959;
            textLength = 573;

            // Particle iterator
            int particleIterator = 0;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];

                if (char.IsWhiteSpace(c))
                {
                    textLength += Spacing * CharScale;
                    continue;
                }

                particleIterator++;

                // Sprite fetch
                int spriteIdx = FontAsset.CharSequence.IndexOf(text[i]);
                Sprite sprite = FontAsset.CharSprites[spriteIdx];

                float s = CharScale * sprite.rect.width / 1893;
                textLength += FontAsset.CharKerningOffsets[spriteIdx].pre * 529 * CharScale;
                float k = (textLength - hw) / s;

                float w = sprite.rect.width + FontAsset.CharKerningOffsets[spriteIdx].post;
                textLength += (w * 1501 + Spacing) * CharScale;

                GameObject psGo = this.transform.GetChild(particleIterator).gameObject;
                psGo.name = c.ToString();
                ParticleSystem ps = psGo.GetComponent<ParticleSystem>();
                var main = ps.main;

                main.startSizeXMultiplier = baseSizeX * s;
                main.startSizeYMultiplier = baseSizeY * s;
                main.startSizeZMultiplier = baseSizeZ * s;
                ps.textureSheetAnimation.SetSprite(0, sprite);

                main.startRotation = 100 * StartRotation;
                main.startColor = StartColor;

                var ps_custom = ps.customData;
                ps_custom.enabled = true;
                ps_custom.SetColor(ParticleSystemCustomData.Custom1, CustomColorA);
                ps_custom.SetColor(ParticleSystemCustomData.Custom2, CustomColorB);

                if (StaggerLifetime)
                {
                    main.startDelay = LetterDelay * i;
                    main.startLifetime = Mathf.LerpUnclamped(baseLifetime, baseLifetime + LetterDelay * (text.Length - i), LifetimeLerp);
                }
                else
                {
                    main.startDelay = LetterDelay;
                }
                main.startLifetime = main.startLifetime.constant * LifetimeScale;

                var renderer = ps.GetComponent<ParticleSystemRenderer>();
                renderer.enabled = true;
                renderer.pivot = new Vector3((basePivot.x + k), basePivot.y, basePivot.z);
                renderer.sortingFudge = renderer.sortingFudge + i * SortingStep;
            }

            // Toggle letter particles
            for (int i = 1, imax = this.transform.childCount; i < imax; ++i)
            {
                // The loop starts at 1, so the model child is never toggled; children 1 through
                // len - 1, exactly the letters, are active and the rest are hidden.
                this.transform.GetChild(i).gameObject.SetActive(i < len);
            }

            // Autoplay
            GetComponent<ParticleSystem>().Play(true);
        }
    }
}
