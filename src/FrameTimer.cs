/*
 * Tracks a frame delta that ignores Time.timeScale: call Initialize once, then Tick every frame
 * before reading DeltaTime.
 */
using UnityEngine;

public static class FrameTimer
{
    private static double lastRealTime = 0;
    private static float deltaTime = 0.016666668f;
    
    public static float DeltaTime => deltaTime;
    
    public static void Initialize()
    {
        lastRealTime = Time.realtimeSinceStartup;
        deltaTime = Time.maximumDeltaTime;
    }
    
    public static void Tick()
    {
        float realTime = Time.realtimeSinceStartup;
        // Dividing by a near-zero scale would blow up, so the real elapsed time is used instead,
        // capped at 0.0667 s.
        if (Time.timeScale < 0.001f)
        {
            deltaTime = Mathf.Min(0.06666667f, (float)(realTime - lastRealTime));
        }
        else
        {
            deltaTime = Time.deltaTime / Time.timeScale;
        }
        lastRealTime = realTime;
    }
}
