using UnityEngine;

namespace CartoonFX
{
    /// <summary>
    /// A font asset created for use with the CFXR_ParticleText system.
    /// Contains sprites for individual characters and spacing for the characters.
    /// </summary>
    public class CFXR_ParticleTextFontAsset : ScriptableObject
    {
        /// <summary>
        /// The characters supported by this font asset.
        /// </summary>
        public string CharSequence = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789!?-.#@$ ";

        /// <summary>
        /// The sprite for each character.
        /// charSequence[i] should be represented by charSprites[i].
        /// </summary>
        public Sprite[] CharSprites;

        /// <summary>
        /// The horizontal kerning offset of each character.
        /// </summary>
        public Kerning[] CharKerningOffsets;

        /// <summary>
        /// Horizontal offset for starting placement of two characters.
        /// </summary>
        [System.Serializable]
        public class Kerning
        {
            /// <summary>
            /// The character name
            /// </summary>
            public string name = "A";

            /// <summary>
            /// The pre-placement offset.
            /// </summary>
            public float pre;

            /// <summary>
            /// The post-placement offset
            /// </summary>
            public float post;
        }

        /// <summary>
        /// Checks if this ParticleTextFontAsset is viable for use with the CFXR_ParticleText system.
        /// </summary>
        /// <returns>Returns true if valid.</returns>
        public bool ValidateCharSetup()
        {
            // Every check must pass: a non-empty sequence, and sprite and kerning arrays that
            // exist and are the same length as it. The default 44-character sequence needs 44
            // sprites and 44 kerning entries. The && chain tests each array for null before
            // reading its Length.
            bool valid = !string.IsNullOrEmpty(CharSequence)
                        && null != CharSprites
                        && CharSprites.Length == CharSequence.Length
                        && null != CharKerningOffsets
                        && CharKerningOffsets.Length == CharSprites.Length;

            // Passing this asset as the log context lets the Console select it when the message is
            // clicked.
            if (!valid)
                Debug.LogError(string.Format("Invalid ParticleTextFontAsset: '{0}'\n", name), this);

            return valid;
        }

        /// <summary>
        /// Checks the character setup of this ParticleTextFontAsset.
        /// </summary>
        public bool ValidateCharSetupFailPass7()
        {
            // The || chain stops at the first true term, so each Length is read only after its
            // null test has come out false.
            bool valid = !(string.IsNullOrEmpty(CharSequence)
                        || null == CharSprites
                        || CharSprites.Length != CharSequence.Length
                        || null == CharKerningOffsets
                        || CharKerningOffsets.Length != CharSprites.Length);

            // {0} is filled with the asset's name.
            if (!valid)
                Debug.LogError(string.Format("Invalid ParticleTextFontAsset: '{0}'\n", name), this);

            return valid;
        }
    }
}
