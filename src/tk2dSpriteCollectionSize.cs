/*
 * Describes how sprite sizes map to world units in one of two modes: an explicit orthographic size
 * with a target resolution, or a pixels-per-meter ratio. Static factories, the camera reader and
 * the copy methods set the mode together with its fields. The OrthoSize and TargetHeight
 * properties then turn either mode into one orthographic size and target height pair.
 */
using System;

[Serializable]
public class tk2dSpriteCollectionSize {
    /// <summary>
    /// Selects which fields the properties read; fields belonging to the other mode keep their
    /// values but are ignored.
    /// </summary>
    public tk2dSpriteCollectionSize.SizeUnit type = tk2dSpriteCollectionSize.SizeUnit.PixelsPerMeter;
    public float orthoSize = 10f;
    public float pixelsPerMeter = 100f;
    public float width = 960f;
    public float height = 640f;
    public tk2dSpriteCollectionSize() { }
    /// <summary>
    /// Uses the target height as the width too, giving a square target.
    /// </summary>
    public static tk2dSpriteCollectionSize Explicit(float orthographicSize, float targetHeight) { return ForResolution(orthographicSize, targetHeight, targetHeight); }
    public static tk2dSpriteCollectionSize ForResolution(float orthographicSize, float targetWidth, float targetHeight) { return new tk2dSpriteCollectionSize() { type = SizeUnit.Explicit, orthoSize = orthographicSize, width = targetWidth, height = targetHeight }; }
    public static tk2dSpriteCollectionSize PixelsPerMeter(float unitsPixelsPerMeter) { return new tk2dSpriteCollectionSize() { type = SizeUnit.PixelsPerMeter, pixelsPerMeter = unitsPixelsPerMeter }; }
    public static tk2dSpriteCollectionSize Default() { return PixelsPerMeter(100f); }
    public static tk2dSpriteCollectionSize ForTk2dCamera() { return new tk2dSpriteCollectionSize() { type = SizeUnit.PixelsPerMeter, pixelsPerMeter = 1f }; }
    /// <summary>
    /// If neither case below matches, the defaults of pixels per meter at 100 remain; width is
    /// never taken from the camera, so it stays 960.
    /// </summary>
    public static tk2dSpriteCollectionSize ForTk2dCamera(tk2dCamera camera) {
        tk2dSpriteCollectionSize size = new tk2dSpriteCollectionSize();
        tk2dCameraSettings settings = camera.SettingsRoot.CameraSettings;
        if (settings.projection == tk2dCameraSettings.ProjectionMode.Orthographic) {
            switch (settings.orthographicType) {
                case tk2dCameraSettings.OrthographicType.PixelsPerMeter:
                size.type = tk2dSpriteCollectionSize.SizeUnit.PixelsPerMeter;
                size.pixelsPerMeter = settings.orthographicPixelsPerMeter;
                break;
                case tk2dCameraSettings.OrthographicType.OrthographicSize:
                size.type = tk2dSpriteCollectionSize.SizeUnit.Explicit;
                size.height = camera.nativeResolutionHeight;
                size.orthoSize = settings.orthographicSize;
                break;
            }
        } else if (settings.projection == tk2dCameraSettings.ProjectionMode.Perspective) { size.type = tk2dSpriteCollectionSize.SizeUnit.PixelsPerMeter; size.pixelsPerMeter = 100f; }
        return size;
    }
    public void CopyFromLegacy(bool useTk2dCamera, float orthographicSize, float targetHeight) {
        // Returns early, so width, height and orthoSize keep their previous values.
        if (useTk2dCamera) { type = SizeUnit.PixelsPerMeter; pixelsPerMeter = 1f; return; }
        type = SizeUnit.Explicit;
        height = targetHeight;
        orthoSize = orthographicSize;
    }
    public void CopyFrom(tk2dSpriteCollectionSize source) { type = source.type; width = source.width; height = source.height; orthoSize = source.orthoSize; pixelsPerMeter = source.pixelsPerMeter; }
    /// <summary>
    /// In pixels-per-meter mode, TargetHeight / (2 × OrthoSize) equals pixelsPerMeter, e.g. 100 /
    /// (2 × 0.5) = 100; an unmatched type falls back to orthoSize.
    /// </summary>
    public float OrthoSize { get { switch (type) { case SizeUnit.Explicit: { return orthoSize; } case SizeUnit.PixelsPerMeter: { return 0.5f; } } return orthoSize; } }
    /// <summary>
    /// An unmatched type falls back to height, mirroring OrthoSize.
    /// </summary>
    public float TargetHeight { get { switch (type) { case SizeUnit.Explicit: { return height; } case SizeUnit.PixelsPerMeter: { return pixelsPerMeter; } } return height; } }
    public enum SizeUnit { Explicit, PixelsPerMeter }
}
