using UnityEngine;

[System.Serializable]
/// <summary>
/// Description of a per resolution camera override.
/// This class defines a resolution it matches the criteria on
/// And what the camera proceeds to do if the conditions are met
/// </summary>
public class tk2dCameraResolutionOverride {
    /// <summary>
    /// The different modes we can pick override candidates from
    /// </summary>
    public enum MatchMode
    {
        /// <summary>
        /// We're matching this to an exact resoluton
        /// </summary>
        Resolution,
        /// <summary>
        /// We're matching this to an aspect ratio
        /// </summary>
        AspectRatio,
        /// <summary>
        /// Matches to everything
        /// </summary>
        Wildcard,              
    }	
        
    /// <summary>
    /// Scaling modes you can be in
    /// </summary>
    public enum AutoScaleMode
    {
        /// <summary>
        /// Apply no automatic scaling
        /// </summary>
        None,
         /// <summary>
        /// Scale to fit width
        /// </summary>
        FitWidth,
        /// <summary>
        /// Scale to fit height
        /// </summary>
        FitHeight,
        /// <summary>
        /// Scale to fit smallest dimension
        /// </summary>
        FitVisible,
        /// <summary>
        /// Directly stretch to screen size
        /// </summary>
        StretchToFit,
        /// <summary>
        /// Fit to the closest multiple of two of the unit size
        /// </summary>
        ClosestMultipleOfTwo,
        /// <summary>
        /// Expand to ensure pixel perfect scaling
        /// </summary>
        PixelPerfect,
        /// <summary>
        /// Resize to fill a screen of matching aspect ratio
        /// </summary>
        Fill,        
    }
    
    /// <summary>
    /// Ways the camera will fit itself to the screen
    /// </summary>
    public enum FitMode 
    {
        /// <summary>
        /// Only adjust the camera's orthographic size
        /// </summary>
        Constant,
        /// <summary>
        /// Adjust the orthographic size of the camera, and position so (0,0) is in the center of the screen
        /// </summary>
        Center
    };

    /// <summary>
    /// The default override is the wildcard override
    /// </summary>
    public static tk2dCameraResolutionOverride DefaultOverride
    {
        // A new instance is built on every read, so callers can edit the result without affecting
        // other users.
        get { return new tk2dCameraResolutionOverride() { name = "Override", matchBy = MatchMode.Wildcard, autoScaleMode = AutoScaleMode.FitVisible, fitMode = FitMode.Center }; }
    }

    public string name;

    public MatchMode matchBy;
    public float aspectRatioNumerator = 4.0f;
    public float aspectRatioDenominator = 3.0f;
    public int width;
    public int height;

    public AutoScaleMode autoScaleMode;
    public FitMode fitMode;
    public float scale = 1.0f;
    public Vector2 offsetPixels = new Vector2(0.0f, 0.0f);

    public bool Match( int pixelWidth, int pixelHeight )
    {
        switch (matchBy)
        {
            case MatchMode.Wildcard: return true;
            case MatchMode.Resolution: return pixelWidth == width && pixelHeight == height;
            // Compares height/width scaled by the numerator against the denominator, within 0.05.
            // For example, 1024x768 gives 768/1024 * 4 = 3.0, which matches 4:3. A zero width
            // gives infinity or NaN, so it never matches.
            case MatchMode.AspectRatio: return Mathf.Abs((float)pixelHeight / pixelWidth * aspectRatioNumerator - aspectRatioDenominator) < 0.05f;
        }

        // Any matchBy value outside the three known modes never matches.
        return false;
    }

    public void Upgrade( int version )
    {
        if (version == 0)
        {
            // Version 0 data is upgraded here. Width and height both -1 or both 0 become a
            // wildcard; any other pair becomes an exact resolution match. Other versions are left
            // unchanged.
            matchBy = ((width == -1 && height == -1) || (width == 0 && height == 0)) ? MatchMode.Wildcard : MatchMode.Resolution;
        }
    }
}
