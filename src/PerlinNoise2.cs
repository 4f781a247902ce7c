/*
 * Samples Perlin noise at the seed plus the scaled coordinates. SymmetricNoise centers the result
 * on zero, giving roughly -1..1 at amplitude 2, while PositiveNoise spans roughly 0..amplitude.
 */
using UnityEngine;

public static class PerlinNoise2
{
    public static float SymmetricNoise(float x, float y, float seed, float scale = 0.05f, float amplitude = 2f)
    {
        return (UnityEngine.Mathf.PerlinNoise(seed + x * scale, seed + y * scale) - 0.5f) * amplitude;
    }


    public static float PositiveNoise(float x, float y, float seed, float scale = 0.05f, float amplitude = 1f)
    {
        return UnityEngine.Mathf.PerlinNoise(seed + x * scale, seed + y * scale) * amplitude;
    }
}
