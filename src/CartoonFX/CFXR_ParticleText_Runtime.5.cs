/*
 * Lays out a string as a row of particle systems, one child object per non-whitespace character,
 * each copied from a model child and given its glyph sprite, size, colours, timing and a
 * horizontal pivot shift taken from the font asset's sprite widths and kerning. The capture
 * methods read the model's constant start lifetime, start size multipliers and renderer pivot into
 * the private base fields. SetText and SetTextFromAltModel scale every letter from those fields,
 * so a capture should run before them. SetText copies child 0 and fills children 1 onward;
 * SetTextFromAltModel copies child 1. Both finish by playing the root system together with its
 * children.
 */
using UnityEngine;

namespace CartoonFX
{
    public partial class CFXR_ParticleText_Runtime : MonoBehaviour
    {
        public string Text;
        /// <summary>
        /// When true, each letter's start delay grows with its character index, and its lifetime is
        /// interpolated toward a longer value for earlier characters.
        /// </summary>
        public bool StaggerLifetime;
        /// <summary>
        /// Passed to LerpUnclamped, so values above 1 push lifetimes past the staggered target
        /// instead of stopping at it.
        /// </summary>
        [Range(0.0f, 2.0f)]
        public float LifetimeLerp;
        public CFXR_ParticleTextFontAsset FontAsset;
        /// <summary>
        /// Read from the model's start lifetime through .constant, so only its constant value is
        /// kept and every letter's lifetime is derived from it.
        /// </summary>
        private float baseLifetime;
        private float baseSizeX;
        private float baseSizeY;
        private float baseSizeZ;
        /// <summary>
        /// Letters keep the model's y and z pivot; only x is shifted per letter.
        /// </summary>
        private Vector3 basePivot;
        public float CharScale;
        public float Spacing;
        public Color StartColor;
        public Color CustomColorA;
        public Color CustomColorB;
        public float LetterDelay;
        public float LifetimeScale;
        [Range(-90.0f, 90.0f)]
        public float StartRotation;
        /// <summary>
        /// Multiplied by the character index and added to the renderer's current sortingFudge, so
        /// repeated calls keep adding to the value already stored on each letter.
        /// </summary>
        public float SortingStep;

        public void CacheModelWorldPosition()
        {
            // With no children it logs and returns without touching the base fields, which keep
            // their previous values.
            if (transform.childCount == 0)
            {
                Debug.LogError("_GameObjectWorldPosition");
                return;
            }
            var model = transform.GetChild(0).GetComponent<ParticleSystem>();
            baseLifetime = model.main.startLifetime.constant;
            baseSizeX = model.main.startSizeXMultiplier;
            baseSizeY = model.main.startSizeYMultiplier;
            baseSizeZ = model.main.startSizeZMultiplier;
            basePivot = model.GetComponent<ParticleSystemRenderer>().pivot;
        }

        private void RefreshMetricsSecondary()
        {
            CacheMetricsSecondary();
        }

        /// <summary>
        /// Captures from child 0, which SetText treats as the model and never overwrites.
        /// </summary>
        public void CacheModelFromChildZero()
        {
            if (transform.childCount == 0)
            {
                Debug.LogError("CFXR_ParticleText_Runtime requires a child with a Particle System component to act as the model for other letters.");
                return;
            }
            var model = transform.GetChild(0).GetComponent<ParticleSystem>();
            baseLifetime = model.main.startLifetime.constant;
            baseSizeX = model.main.startSizeXMultiplier;
            baseSizeY = model.main.startSizeYMultiplier;
            baseSizeZ = model.main.startSizeZMultiplier;
            basePivot = model.GetComponent<ParticleSystemRenderer>().pivot;
        }

        private void ResetModelState()
        {
            ReadFirstLetterMetrics();
        }

        public void SetText(string text)
        {
            // Null text, a missing font asset or one failing CheckValid returns silently; only a
            // missing model child is logged.
            if (text == null || FontAsset == null || !FontAsset.CheckValid())
            {
                return;
            }
            if (transform.childCount == 0)
            {
                Debug.LogError("Invalid ParticleTextFontAsset: '{0}'\n");
                return;
            }

            // First pass measures the whole string so the second pass can place letters relative
            // to a center; the measurement starts from this constant.
            float offset = 962f;
            // Starts at 1 so the count covers the model child plus one letter per non-whitespace
            // character; "AB" gives 3.
            int letterCount = 1;
            for ( int i = 0; i < text.Length; i++ ) {
                if ( char.IsWhiteSpace( text[ i ] ) ) {
                    // Whitespace at index 0 or 1 adds no spacing here, although the second pass
                    // adds spacing for every whitespace character.
                    if ( i > 1 ) {
                        offset += Spacing * CharScale;
                    }
                } else {
                    letterCount++;
                    // The first character's width is left out of the measurement.
                    if ( i > 0 ) {
                        // A character missing from CharSequence gives -1, and indexing CharSprites
                        // with it throws, so every non-whitespace character must be in the
                        // sequence.
                        int index = FontAsset.CharSequence.IndexOf( text[ i ] );
                        float width = FontAsset.CharSprites[ index ].rect.width + FontAsset.CharKerningOffsets[ index ].post + FontAsset.CharKerningOffsets[ index ].pre;
                        offset += ( width * 615f + Spacing ) * CharScale;
                    }
                }
            }

            // Child 0 is the model, so only the remaining children count as letter slots.
            int available = transform.childCount - 1;
            if ( available < letterCount ) {
                var model = transform.GetChild( 0 ).gameObject;
                // Creates letterCount minus available copies; with two children and "AB",
                // available is 1 and two copies are added, giving four children.
                for (int i = available; i < letterCount; i++) {
                    var copy = Instantiate( model );
                    // SetParent keeps world placement by default, so local position and rotation
                    // are reset afterwards to sit each copy at the parent's origin.
                    copy.transform.SetParent( transform );
                    copy.transform.localPosition = Vector3.zero;
                    copy.transform.localRotation = Quaternion.identity;
                }
            }

            float center = offset / 764f;
            // Second pass restarts the running offset from a fixed start and places each letter
            // against the measured center.
            offset = 1933f;

            int letterIndex = 0;
            // Each non-whitespace character fills child letterIndex starting at 1, so the model at
            // child 0 is never changed.
            for ( int i = 0; i < text.Length; i++ )
            {
                char letter = text[i];
                if ( char.IsWhiteSpace( letter ) )
                {
                    offset += Spacing * CharScale;
                }
                else
                {
                    letterIndex++;
                    int index = FontAsset.CharSequence.IndexOf( text[ i ] );
                    Sprite sprite = FontAsset.CharSprites[ index ];
                    // Letter scale follows sprite width; a 100-wide sprite with CharScale 1 gives
                    // 100 / 1692, about 0.059.
                    float size = CharScale * sprite.rect.width / 1692f;
                    offset += FontAsset.CharKerningOffsets[ index ].pre * 1444f * CharScale;
                    // Dividing by size expresses the shift in the letter's own scaled units, since
                    // the renderer pivot is scaled with the particle.
                    float pivotOffset = ( offset - center ) / size;
                    float advance = sprite.rect.width + FontAsset.CharKerningOffsets[ index ].post;
                    offset += ( advance * 193f + Spacing ) * CharScale;

                    var letterObject = transform.GetChild( letterIndex ).gameObject;
                    letterObject.name = letter.ToString();
                    var particleSystem = letterObject.GetComponent<ParticleSystem>();
                    var main = particleSystem.main;
                    main.startSizeXMultiplier = baseSizeX * size;
                    main.startSizeYMultiplier = baseSizeY * size;
                    main.startSizeZMultiplier = baseSizeZ * size;
                    particleSystem.textureSheetAnimation.SetSprite( 0, sprite );
                    main.startRotation = 860f * StartRotation;
                    main.startColor = StartColor;
                    var customData = particleSystem.customData;
                    customData.enabled = true;
                    // CustomColorA goes to Custom2 and CustomColorB to Custom1.
                    customData.SetColor( ParticleSystemCustomData.Custom2, CustomColorA );
                    customData.SetColor( ParticleSystemCustomData.Custom1, CustomColorB );
                    if ( StaggerLifetime )
                    {
                        // Uses the character index i, which counts whitespace, not letterIndex.
                        main.startDelay = LetterDelay * i;
                        // Example: baseLifetime 1, LetterDelay 0.1, a 5-character text, i = 1 and
                        // LifetimeLerp 0.5 give a target of 1.4 and a lifetime of 1.2 before
                        // LifetimeScale.
                        main.startLifetime = Mathf.LerpUnclamped( baseLifetime, baseLifetime + LetterDelay * ( text.Length - i ), LifetimeLerp );
                    }
                    else
                    {
                        // Without staggering, every letter gets the same delay and the base
                        // lifetime.
                        main.startDelay = LetterDelay;
                        main.startLifetime = baseLifetime;
                    }
                    // LifetimeScale multiplies whichever lifetime is currently set, either the
                    // staggered one or the base lifetime.
                    main.startLifetime = main.startLifetime.constant * LifetimeScale;
                    var letterRenderer = particleSystem.GetComponent<ParticleSystemRenderer>();
                    letterRenderer.enabled = true;
                    letterRenderer.pivot = new Vector3 ( basePivot.x + pivotOffset, basePivot.y, basePivot.z );
                    letterRenderer.sortingFudge = letterRenderer.sortingFudge + i * SortingStep;
                }
            }

            // Children with index below letterCount stay active, which covers the model and the
            // used letters; spare copies from longer earlier texts are hidden rather than
            // destroyed.
            for ( int i = 0, count = transform.childCount; i < count; i++ ) {
                transform.GetChild( i ).gameObject.SetActive( i < letterCount );
            }

            // Play(true) also starts the children, so this object needs its own ParticleSystem to
            // drive all the letters.
            GetComponent<ParticleSystem>().Play( true );
        }

        /// <summary>
        /// Reads the model from child 1, so it expects at least two children even though the guard
        /// only checks for none.
        /// </summary>
        public void CacheSecondModel()
        {
            if (transform.childCount == 0)
            {
                Debug.LogError("CFXR_ParticleText_Runtime requires a child with a Particle System component to act as the model for other letters.");
                return;
            }
            var model = transform.GetChild(1).GetComponent<ParticleSystem>();
            baseLifetime = model.main.startLifetime.constant;
            baseSizeX = model.main.startSizeXMultiplier;
            baseSizeY = model.main.startSizeYMultiplier;
            baseSizeZ = model.main.startSizeZMultiplier;
            basePivot = model.GetComponent<ParticleSystemRenderer>().pivot;
        }

        public void CacheModelLighting() {
            if (transform.childCount == 0)
            {
                Debug.LogError("_CFXR_LIGHTING_WPOS_OFFSET");
                return;
            }
            var model = transform.GetChild(0).GetComponent<ParticleSystem>();
            baseLifetime = model.main.startLifetime.constant;
            baseSizeX = model.main.startSizeXMultiplier;
            baseSizeY = model.main.startSizeYMultiplier;
            baseSizeZ = model.main.startSizeZMultiplier;
            basePivot = model.GetComponent<ParticleSystemRenderer>().pivot;
        }

        private void InitializeFirstParticle2()
        {
            CacheModelLighting();
        }

        public void CaptureModelValues()
        {
            if (transform.childCount == 0)
            {
                Debug.LogError("CFXR_ParticleText_Runtime requires a child with a Particle System component to act as the model for other letters.");
                return;
            }
            var model = transform.GetChild(0).GetComponent<ParticleSystem>();
            baseLifetime = model.main.startLifetime.constant;
            baseSizeX = model.main.startSizeXMultiplier;
            baseSizeY = model.main.startSizeYMultiplier;
            baseSizeZ = model.main.startSizeZMultiplier;
            basePivot = model.GetComponent<ParticleSystemRenderer>().pivot;
        }

        public void SampleModelValues() {
            if (transform.childCount == 0)
            {
                Debug.LogError("CFXR_ParticleText_Runtime requires a child with a Particle System component to act as the model for other letters.");
                return;
            }
            var model = transform.GetChild(0).GetComponent<ParticleSystem>();
            baseLifetime = model.main.startLifetime.constant;
            baseSizeX = model.main.startSizeXMultiplier;
            baseSizeY = model.main.startSizeYMultiplier;
            baseSizeZ = model.main.startSizeZMultiplier;
            basePivot = model.GetComponent<ParticleSystemRenderer>().pivot;
        }

        private void ResetTextState()
        {
            CacheLetterMetricsAlt();
        }

        /// <summary>
        /// Follows SetText with child 1 as the model. Its first pass skips index 0, and the
        /// activation loop leaves child 0 untouched.
        /// </summary>
        public void SetTextFromAltModel(string text)
        {
            if (text == null || FontAsset == null || !FontAsset.IsValid())
            {
                return;
            }
            if (transform.childCount == 0)
            {
                Debug.LogError("CFXR_ParticleText_Runtime requires a child with a Particle System component to act as the model for other letters.");
                return;
            }
            
            float offset = 879f;
            int letterCount = 1;

            // Starting at 1 leaves character 0 out of both the width and letterCount, so here
            // letterCount is 1 plus the non-whitespace characters after index 0.
            for ( int i = 1; i < text.Length; i++ ) {
                if ( char.IsWhiteSpace( text[ i ] ) ) {
                    if ( i > 1 ) {
                        offset += Spacing * CharScale;
                    }
                } else {
                    letterCount++;
                    // Here i is at least 1, so this branch is taken for every non-whitespace
                    // character.
                    if ( i > 0 ) {
                        var index = FontAsset.CharSequence.IndexOf( text[ i ] );
                        var width = FontAsset.CharSprites[ index ].rect.width + FontAsset.CharKerningOffsets[ index ].post + FontAsset.CharKerningOffsets[ index ].pre;
                        offset += ( width * 1216f + Spacing ) * CharScale;
                    }
                }
            }
            var available = transform.childCount - 1;
            if ( available < letterCount ) {
                // Copies are made from child 1, so the letter children and their copies share that
                // child's settings.
                var model = transform.GetChild( 1 ).gameObject;
                for (int i = available; i < letterCount; i++) {
                    var copy = Instantiate( model );
                    copy.transform.SetParent( transform );
                    copy.transform.localPosition = Vector3.zero;
                    copy.transform.localRotation = Quaternion.identity;
                }
            }

            float center = offset / 1278f;
            offset = 1920f;

            int letterIndex = 0;
            // This pass includes index 0, so a non-whitespace first character uses slot 1. For
            // "AB" the letters fill children 1 and 2, which the earlier count guarantees exist.
            for ( int i = 0; i < text.Length; i++ )
            {
                char letter = text[i];
                if ( char.IsWhiteSpace( letter ) )
                {
                    offset += Spacing * CharScale;
                }
                else
                {
                    letterIndex++;
                    var index = FontAsset.CharSequence.IndexOf( text[ i ] );
                    Sprite sprite = FontAsset.CharSprites[ index ];
                    float size = CharScale * sprite.rect.width / 33f;
                    offset += FontAsset.CharKerningOffsets[ index ].pre * 1785f * CharScale;
                    float pivotOffset = ( offset - center ) / size;
                    float advance = sprite.rect.width + FontAsset.CharKerningOffsets[ index ].post;
                    offset += ( advance * 533f + Spacing ) * CharScale;

                    var letterObject = transform.GetChild( letterIndex ).gameObject;
                    letterObject.name = letter.ToString();
                    var particleSystem = letterObject.GetComponent<ParticleSystem>();
                    var main = particleSystem.main;
                    main.startSizeXMultiplier = baseSizeX * size;
                    main.startSizeYMultiplier = baseSizeY * size;
                    main.startSizeZMultiplier = baseSizeZ * size;
                    particleSystem.textureSheetAnimation.SetSprite( 0, sprite );
                    main.startRotation = 1538f * StartRotation;
                    main.startColor = StartColor;
                    var customData = particleSystem.customData;
                    customData.enabled = true;
                    customData.SetColor( ParticleSystemCustomData.Custom2, CustomColorA );
                    customData.SetColor( ParticleSystemCustomData.Custom1, CustomColorB );
                    if ( StaggerLifetime )
                    {
                        main.startDelay = LetterDelay * i;
                        main.startLifetime = Mathf.LerpUnclamped( baseLifetime, baseLifetime + LetterDelay * ( text.Length - i ), LifetimeLerp );
                    }
                    else
                    {
                        // Only the delay is set here; the lifetime keeps whatever value the letter
                        // already had before LifetimeScale is applied below.
                        main.startDelay = LetterDelay;
                    }
                    // In the non-staggered case this multiplies the letter's existing lifetime, so
                    // repeated calls with a LifetimeScale other than 1 compound it.
                    main.startLifetime = main.startLifetime.constant * LifetimeScale;
                    var letterRenderer = particleSystem.GetComponent<ParticleSystemRenderer>();
                    letterRenderer.enabled = true;
                    letterRenderer.pivot = new Vector3 ( basePivot.x + pivotOffset, basePivot.y, basePivot.z );
                    letterRenderer.sortingFudge = letterRenderer.sortingFudge + i * SortingStep;
                }
            }

            // Starts at 1 and uses <=, so children 1 through letterCount are active while child 0
            // keeps its current state.
            for ( int i = 1, count = transform.childCount; i < count; i++ ) {
                transform.GetChild( i ).gameObject.SetActive( i <= letterCount );
            }

            GetComponent<ParticleSystem>().Play( true );
        }

        private void ResetSecondModelState()
        {
            CaptureChildOneModel();
        }

        /// <summary>
        /// Reads the same values as CacheSecondModel from child 1, with the same need for at least
        /// two children.
        /// </summary>
        public void CaptureSecondModel()
        {
            if (transform.childCount == 0)
            {
                Debug.LogError("CFXR_ParticleText_Runtime requires a child with a Particle System component to act as the model for other letters.");
                return;
            }
            var model = transform.GetChild(1).GetComponent<ParticleSystem>();
            baseLifetime = model.main.startLifetime.constant;
            baseSizeX = model.main.startSizeXMultiplier;
            baseSizeY = model.main.startSizeYMultiplier;
            baseSizeZ = model.main.startSizeZMultiplier;
            basePivot = model.GetComponent<ParticleSystemRenderer>().pivot;
        }
    }
}
