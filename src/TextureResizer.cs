/*
 * Resizes a Texture2D in place by nearest or bilinear sampling, with the destination rows split
 * across threads. ThreadedScale puts the source pixels, the output buffer and the ratios in static
 * fields. It starts one thread per extra core, runs the last slice itself, and waits until every
 * worker has raised the mutex-guarded finishCount before writing the result back. Because all this
 * state is static, resize calls must not overlap.
 */
using System.Threading;
using UnityEngine;

public static class TextureResizer
{
    private static Color[] texColors;
    private static Color[] newColors;
    private static int sourceWidth;
    private static float ratioX;
    private static float ratioY;
    private static int targetWidth;
    private static int finishCount;

    private static Mutex mutex;

    public static void ResizeNearest(Texture2D tex, int newWidth, int newHeight)
    {
        ThreadedScale(tex, newWidth, newHeight, false);
    }

    public static void ResizeBilinear(Texture2D tex, int newWidth, int newHeight)
    {
        ThreadedScale(tex, newWidth, newHeight, true);
    }

    private static void ThreadedScale(Texture2D tex, int newWidth, int newHeight, bool useBilinear)
    {
        texColors = tex.GetPixels();
        newColors = new Color[newWidth * newHeight];
        if (useBilinear)
        {
            // The ratio is (width-1)/newWidth, so sample positions stay below the last source
            // index and xFloor+1 stays in range. For example, width 5 to 8 gives 0.5, and x 7
            // samples 3.5, between pixels 3 and 4.
            ratioX = 1f / ((float) newWidth / (tex.width - 1));
            ratioY = 1f / ((float) newHeight / (tex.height - 1));
        }
        else
        {
            // The ratio is width/newWidth: 8 to 4 gives 2, so target x 3 reads source x 6.
            ratioX = (float) tex.width / newWidth;
            ratioY = (float) tex.height / newHeight;
        }
        sourceWidth = tex.width;
        targetWidth = newWidth;
        // There are never more threads than rows, so each slice has at least one row.
        int cores = UnityEngine.Mathf.Min(UnityEngine.SystemInfo.processorCount, newHeight);
        int slice = newHeight / cores;
        finishCount = 0;
        if (mutex == null)
            mutex = new Mutex(false);
        if (cores > 1)
        {
            int i = 0;
            ThreadData threadData;
            for (i = 0; i < cores - 1; i++)
            {
                threadData = new ThreadData(slice * i, slice * (i + 1));
                new Thread(useBilinear ? new ParameterizedThreadStart(BilinearWorker) : new ParameterizedThreadStart(NearestWorker)).Start(threadData);
            }
            // The final slice runs on the calling thread and ends at newHeight, so it takes the
            // leftover rows. Height 10 on 4 cores gives 2-row slices and a last slice of rows 6 to
            // 9.
            threadData = new ThreadData(slice * i, newHeight);
            if (useBilinear)
                BilinearWorker(threadData);
            else
                NearestWorker(threadData);
            // The calling thread's own worker also increments the counter, so cores increments are
            // expected in all.
            while (finishCount < cores)
            {
                Thread.Sleep(1);
            }
        }
        else
        {
            ThreadData threadData = new ThreadData(0, newHeight);
            if (useBilinear)
                BilinearWorker(threadData);
            else
                NearestWorker(threadData);
        }
        // The pixels were read before this because resizing does not keep the old contents; Apply
        // then uploads the new pixels.
        tex.Resize(newWidth, newHeight);
        tex.SetPixels(newColors);
        tex.Apply();
    }

    public static void BilinearWorker(object obj)
    {
        ThreadData threadData = (ThreadData) obj;
        for (int y = threadData.Start2; y < threadData.End; y++)
        {
            // y1 and y2 are the offsets of the two source rows around the sample, and yw is the
            // start of this output row in newColors.
            int yFloor = (int) UnityEngine.Mathf.Floor(y * ratioY);
            int y1 = yFloor * sourceWidth;
            int y2 = (yFloor + 1) * sourceWidth;
            int yw = y * targetWidth;
            for (int x = 0; x < targetWidth; x++)
            {
                int xFloor = (int) UnityEngine.Mathf.Floor(x * ratioX);
                float xLerp = x * ratioX - xFloor;
                // Blends horizontally on both rows, then vertically by the fractional part of y.
                newColors[yw + x] = ColorLerpUnclamped(ColorLerpUnclamped(texColors[y1 + xFloor], texColors[y1 + xFloor + 1], xLerp), ColorLerpUnclamped(texColors[y2 + xFloor], texColors[y2 + xFloor + 1], xLerp), y * ratioY - yFloor);
            }
        }
        // Each worker marks itself done under the mutex, so concurrent increments are not lost.
        mutex.WaitOne();
        finishCount++;
        mutex.ReleaseMutex();
    }
    public static void NearestWorker(object obj)
    {
        ThreadData threadData = (ThreadData) obj;
        for (int y = threadData.Start2; y < threadData.End; y++)
        {
            // Truncation picks the source row; thisY plus ratioX*x is truncated again to get the
            // pixel index.
            int thisY = (int) (ratioY * y) * sourceWidth;
            int yw = y * targetWidth;
            for (int x = 0; x < targetWidth; x++)
            {
                newColors[yw + x] = texColors[(int) (thisY + ratioX * x)];
            }
        }
        mutex.WaitOne();
        finishCount++;
        mutex.ReleaseMutex();
    }

    /// <summary>
    /// A per-channel lerp that clamps neither value nor the result.
    /// </summary>
    private static Color ColorLerpUnclamped(Color from, Color to, float value)
    {
        return new Color(from.r + (to.r - from.r) * value, from.g + (to.g - from.g) * value, from.b + (to.b - from.b) * value, from.a + (to.a - from.a) * value);
    }

    /// <summary>
    /// The half-open output row range [Start2, End) that one worker handles.
    /// </summary>
    public class ThreadData
    {
        public int Start2;
        public int End;

        public ThreadData(int start, int end)
        {
            Start2 = start;
            End = end;
        }
    }
}
