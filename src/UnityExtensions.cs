/*
 * Static extension methods cover logging, Resources loading, vector and grid math, rich-text and
 * string parsing, weighted random picks, delayed and tweened callbacks, UI component lookup,
 * reflection, localization, sound and an enum-indexed value table. Most methods stand alone, but
 * several share static state. timeRecords is one key space for throttling and timing, splitCache
 * keeps split token lists for the token matchers, and weightBuffer is cleared and refilled by
 * every weighted pick. The coroutine helpers hand their iterators to SharedRunner and return them,
 * and the parsing helpers all go through SplitTrimmed and the converting ReadOr. The shared
 * collections are plain static fields with no locking.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

// ReSharper disable once CheckNamespace
public static class UnityExtensions
{
    /// <summary>
    /// Gates only the Debug.Log output in Log; during play mode the DebugConsole copy is sent
    /// whatever this flag holds.
    /// </summary>
    private static bool logEnabled = true;
    /// <summary>
    /// Shared zero-length result that SplitTrimmed returns for null or empty input, so every such
    /// call receives the same array instance and nothing may be written into it.
    /// </summary>
    private static readonly string[] EmptyStrings = new string[0];
    /// <summary>
    /// One key space shared by IsThrottled, RecordTime, BeginTiming and LogElapsed, holding
    /// Time.realtimeSinceStartup stamps; using the same key for throttling and for timing makes
    /// each overwrite the other's stamp.
    /// </summary>
    private static Dictionary<string, float> timeRecords = new Dictionary<string, float>(16);
    /// <summary>
    /// Keys seen by AddOnce; entries stay until ClearOnceKeys empties the whole set.
    /// </summary>
    private static HashSet<string> onceKeys = new HashSet<string>();
    /// <summary>
    /// Maps a raw string to its SplitTrimmed result, filled by ContainsAnyToken and
    /// ContainsAllTokens and never cleared in this class; the key is the string alone, not the
    /// separator it was split with.
    /// </summary>
    private static Hashtable splitCache = new Hashtable(256);
    /// <summary>
    /// Scratch list of running weight totals reused by every PickWeighted overload and by
    /// PickWeightedIndex; each call clears and refills it, so its contents mean something only
    /// inside one call.
    /// </summary>
    private static List<int> weightBuffer = new List<int>(128);

    #region Debug

    /// <summary>
    /// 带颜色的Log
    /// </summary>
    public static void Log(this object tipText, Color color = default, string prefix = "")
    {
        if (logEnabled)
        {
            // A color with alpha at or below 0.01, including the default all-zero Color, means no
            // color, so the message is logged plain without a color tag.
            if (color.a > 0.01f)
            {
                // ToHexString yields eight hex digits in RRGGBBAA order, which the rich-text color
                // tag accepts; Color.red becomes "<color=#ff0000ff>".
                Debug.Log(string.Format("<color=#{0}>{1}{2}</color>", ToHexString(color), prefix, tipText));
            }
            else
            {
                Debug.Log(string.Format("{0}{1}", prefix, tipText));
            }
        }

        // The DebugConsole copy is sent only while playing, and it receives the prefix joined to
        // the text, or the raw object when the prefix is empty.
        if (Application.isPlaying)
        {
            CommonCode.DebugConsole.log(IsEmpty(prefix) ? tipText : prefix + tipText, color);
        }
    }

    #endregion

    #region File

    /// <summary>
    /// 加载Resources文件并转为指定类型，转换失败则为null
    /// </summary>
    public static T LoadResource<T>(this string path, string folder = null, bool reserved = false) where T : Object
    {
        // The folder is concatenated directly, so it must end with a slash: folder "audio/snd/"
        // and path "hit" load "audio/snd/hit". Resources.Load returns null when nothing of type T
        // sits at that path.
        return Resources.Load<T>(HasText(folder) ? folder + path : path);
    }

    /// <summary>
    /// 加载Resources中的Texture2D
    /// </summary>
    public static Texture2D GetTexture(this string path, string folder = null, bool reserved = false)
    {
        // Same lookup and folder rule as LoadResource, with T fixed to Texture2D.
        return LoadResource<Texture2D>(path, folder, reserved);
    }

    /// <summary>
    /// 加载Resources中的AudioClip
    /// </summary>
    public static AudioClip GetAudioClip(this string path, string folder = null, bool reserved = false)
    {
        // Same lookup and folder rule as LoadResource, with T fixed to AudioClip.
        return LoadResource<AudioClip>(path, folder, reserved);
    }

    #endregion

    #region Vector3&&Vector2

    /// <summary>
    /// 按角度旋转Vector2并返回
    /// </summary>
    public static Vector2 Rotate(this Vector2 vector, float angle)
    {
        // Multiplying by this constant turns degrees into radians; positive angles rotate
        // counterclockwise, so (1, 0) rotated by 90 gives about (0, 1).
        angle *= 0.017453292f;
        var cos = Math.Cos(angle);
        var sin = Math.Sin(angle);
        // Standard 2D rotation matrix, worked out in double and narrowed back to float for the
        // result.
        var x = vector.x * cos - vector.y * sin;
        var y = vector.x * sin + vector.y * cos;
        return new Vector2((float)x, (float)y);
    }

    /// <summary>
    /// 在XY平面按角度旋转Vector3
    /// </summary>
    public static Vector3 RotateAroundZ(this Vector3 vector, float angle)
    {
        // Same rotation as Rotate, applied to x and y while z passes through unchanged.
        angle *= 0.017453292f;
        var cos = Math.Cos(angle);
        var sin = Math.Sin(angle);
        var x = vector.x * cos - vector.y * sin;
        var y = vector.x * sin + vector.y * cos;
        return new Vector3((float)x, (float)y, vector.z);
    }

    /// <summary>
    /// 在XZ平面按角度旋转Vector3
    /// </summary>
    public static Vector3 RotateAroundY(this Vector3 vector, float angle)
    {
        angle *= 0.017453292f;
        var cos = Math.Cos(angle);
        var sin = Math.Sin(angle);
        // In the XZ plane x' = x·cos − z·sin and z' = x·sin + z·cos, with y kept; (1, 0, 0)
        // rotated by 90 gives about (0, 0, 1).
        var x = vector.x * cos - vector.z * sin;
        var z = vector.x * sin + vector.z * cos;
        return new Vector3((float)x, vector.y, (float)z);
    }

    /// <summary>
    /// 在YZ平面按角度旋转Vector3
    /// </summary>
    public static Vector3 RotateAroundX(this Vector3 vector, float angle)
    {
        angle *= 0.017453292f;
        var cos = Math.Cos(angle);
        var sin = Math.Sin(angle);
        // Here z plays the first axis and y the second: (0, 0, 1) rotated by 90 gives about (0, 1,
        // 0), with x kept.
        var z = vector.z * cos - vector.y * sin;
        var y = vector.z * sin + vector.y * cos;
        return new Vector3(vector.x, (float)y, (float)z);
    }

    /// <summary>
    /// 按需将各分量取反
    /// </summary>
    public static Vector3 NegateComponents(this Vector3 vector, bool negateX, bool negateY, bool negateZ)
    {
        return new Vector3(negateX ? -vector.x : vector.x,
                           negateY ? -vector.y : vector.y,
                           negateZ ? -vector.z : vector.z);
    }

    /// <summary>
    /// 将Vector3规范到上下左右4方向
    /// </summary>
    public static Vector3 SnapToDirection(this Vector3 direction)
    {
        // Zeroing z makes the snap consider only the XY projection of the direction.
        direction.z = 0;
        // Vector3.Angle is unsigned in 0..180, so it can tell right from left but not up from
        // down; the sign of y settles that further down.
        var angle = Vector3.Angle(direction, Vector3.right);

        if (angle < 45f)
            return Vector3.right;

        if (angle > 135f)
            return Vector3.left;

        // Angles from 45 to 135 inclusive reach this point, so exact diagonals snap vertically:
        // (1, 1) is exactly 45 degrees and gives up, (1, -1) gives down.
        if (direction.y > 0)
            return Vector3.up;

        return Vector3.down;
    }

    /// <summary>
    /// 将Vector3转为格子坐标
    /// </summary>
    public static (int, int) ToGridCell(this Vector3 position, float cellWidth, float cellHeight = -1)
    {
        // Any negative height, including the default −1, makes the cells square.
        if (cellHeight < 0)
            cellHeight = cellWidth;

        // The int cast truncates toward zero rather than flooring. With width 100 the point (250,
        // 130) is cell (2, 1), but x = −50 also maps to column 0, the same column as x = 50.
        var column = (int)(position.x / cellWidth);
        var row = (int)(position.y / cellHeight);

        return (column, row);
    }

    /// <summary>
    /// 将Vector2转为格子坐标
    /// </summary>
    public static (int, int) ToGridCell(this Vector2 position, float cellWidth, float cellHeight = -1)
    {
        if (cellHeight < 0)
            cellHeight = cellWidth;

        // Same mapping as the Vector3 overload, without a z component to ignore.
        var column = (int)(position.x / cellWidth);
        var row = (int)(position.y / cellHeight);

        return (column, row);
    }

    /// <summary>
    /// 依据格子坐标返回格子中心的 Vector2
    /// </summary>
    public static Vector2 FromGridCell(this (int, int) cell, float cellWidth, float cellHeight = -1)
    {
        if (cellHeight < 0)
            cellHeight = cellWidth;

        // Adding 0.5 moves to the cell center: cell (2, 1) with width 100 gives (250, 150), which
        // ToGridCell maps back to (2, 1) for non-negative positions.
        var x = (cell.Item1 + 0.5f) * cellWidth;
        var y = (cell.Item2 + 0.5f) * cellHeight;

        return new Vector2(x, y);
    }

    /// <summary>
    /// 射线是否与三角形相交，相交时输出交点
    /// </summary>
    public static bool RayIntersectsTriangle(this Vector3 origin, Vector3 direction, Vector3 vertex0, Vector3 vertex1, Vector3 vertex2, ref Vector3 hitPoint)
    {
        // Möller–Trumbore test: the two edges from vertex0 and their cross products with the
        // direction set up a solve for the barycentric u, v and the distance along the ray.
        var edge1 = vertex1 - vertex0;
        var edge2 = vertex2 - vertex0;
        var pVector = Vector3.Cross(direction, edge2);
        var determinant = Vector3.Dot(edge1, pVector);

        // A determinant within ±Epsilon means the ray runs parallel to the triangle's plane and
        // has no single crossing; the sign is not tested, so both faces of the triangle count.
        if (determinant > -Mathf.Epsilon && determinant < Mathf.Epsilon)
            return false;

        var inverse = 1f / determinant;
        var tVector = origin - vertex0;
        // u is the barycentric weight of vertex1; outside [0, 1] the crossing lies off the
        // triangle.
        var u = Vector3.Dot(tVector, pVector) * inverse;

        if (u < 0f || u > 1f)
            return false;

        var qVector = Vector3.Cross(tVector, edge1);
        var v = Vector3.Dot(direction, qVector) * inverse;

        // v weights vertex2, and u + v above 1 puts the point beyond the edge from vertex1 to
        // vertex2.
        if (v < 0f || u + v > 1f)
            return false;

        // The point is built from the barycentric weights and written before the distance test
        // below, so hitPoint changes whenever u and v pass, even when the method then returns
        // false.
        hitPoint = vertex0 + u * edge1 + v * edge2;

        // This product is the distance along direction, measured in multiples of its length; only
        // a positive distance counts, so triangles behind the origin are rejected.
        if (Vector3.Dot(edge2, qVector) * inverse > Mathf.Epsilon)
            return true;

        return false;
    }

    #endregion

    #region Color

    /// <summary>
    /// 将Color转为十六进制字符串
    /// </summary>
    public static string ToHexString(this Color color)
    {
        // Each channel is scaled to 0..255 and truncated, not rounded: 0.5 becomes 127, written
        // "7f". A channel above 1 exceeds 255 and produces more than two hex digits.
        var r = (int)(color.r * 255f);
        var g = (int)(color.g * 255f);
        var b = (int)(color.b * 255f);
        var a = (int)(color.a * 255f);

        return $"{r:x2}{g:x2}{b:x2}{a:x2}";
    }

    /// <summary>
    /// 从string中获取Color
    /// </summary>
    public static Color ToColor(this string text)
    {
        // Null or empty text returns white without attempting to parse.
        if (IsEmpty(text))
        {
            return Color.white;
        }

        var color = Color.white;
        // TryParseHtmlString reads forms such as "#RRGGBB", "#RRGGBBAA" or color names; its bool
        // result is not checked, so the returned color is whatever the call leaves in its out
        // argument.
        ColorUtility.TryParseHtmlString(text, out color);

        return color;
    }

    #endregion

    #region String using RichText

    /// <summary>
    /// 设置Text大小
    /// </summary>
    public static string ToRichText(this string text, int size)
    {
        return $"<size={size}>{text}</size>";
    }

    /// <summary>
    /// 设置Text颜色
    /// </summary>
    public static string ToRichText(this string text, Color color, int size = 0)
    {
        // A size below 1, including the default 0, leaves out the size tag; otherwise the size tag
        // wraps the color tag.
        return size < 1
                   ? $"<color=#{ToHexString(color)}>{text}</color>"
                   : $"<size={size}><color=#{ToHexString(color)}>{text}</color></size>";
    }

    /// <summary>
    ///  <seealso cref="ToRichText(string, Color, int)" />
    /// </summary>
    public static string ToRichText(this string text, string hexColor, int size = 0)
    {
        // hexColor goes in without a leading '#' because the tag supplies one; passing "#ff0000"
        // would produce "##ff0000".
        return size < 1
                   ? $"<color=#{hexColor}>{text}</color>"
                   : $"<size={size}><color=#{hexColor}>{text}</color></size>";
    }

    /// <summary>
    /// 左侧补齐到指定宽度，非ASCII字符按两格计算
    /// </summary>
    public static string PadLeftWide(this string text, int width, char padChar = ' ')
    {
        // Every char above 127 adds one to wideCount and the target width shrinks by that count,
        // so such chars take two columns: "ab" at width 6 gets 4 pads, two CJK chars at width 6
        // get 2 pads, filling 2 + 2×2 = 6 columns.
        var wideCount = 0;

        for (var i = 0; i < text.Length; i++)
        {
            if (text[i] > 127)
                wideCount += 1;
        }

        // PadLeft leaves the text as it is when the reduced width is not larger than its length,
        // and throws ArgumentOutOfRangeException when the reduced width falls below zero.
        return text.PadLeft(width - wideCount, padChar);
    }

    /// <summary>
    /// 右侧补齐到指定宽度，非ASCII字符按两格计算
    /// </summary>
    public static string PadRightWide(this string text, int width, char padChar = ' ')
    {
        // Same column counting as PadLeftWide, with the pads added on the right.
        var wideCount = 0;

        for (var i = 0; i < text.Length; i++)
        {
            if (text[i] > 127)
                wideCount += 1;
        }

        return text.PadRight(width - wideCount, padChar);
    }

    /// <summary>
    /// 将 string 与 Params（泛型） 结合返回字符串
    /// </summary>
    public static string FormatWith<T>(this string format, params T[] args)
    {
        // string.Format takes its arguments as objects, so value-type elements of T are boxed one
        // by one.
        switch (args.Length)
        {
            // Counts of zero or above nine all land here and format the literal "error" as
            // argument 0, so "{0}" yields "error" and a format that refers to {1} throws
            // FormatException.
            default:
                return string.Format(format, "error");

            case 1:
                return string.Format(format, args[0]);

            case 2:
                return string.Format(format, args[0], args[1]);

            case 3:
                return string.Format(format, args[0], args[1], args[2]);

            case 4:
                return string.Format(format, args[0], args[1], args[2], args[3]);

            case 5:
                return string.Format(format, args[0], args[1], args[2], args[3], args[4]);

            case 6:
                return string.Format(format, args[0], args[1], args[2], args[3], args[4], args[5]);

            case 7:
                return string.Format(format, args[0], args[1], args[2], args[3], args[4], args[5], args[6]);

            case 8:
                return string.Format(format, args[0], args[1], args[2], args[3], args[4], args[5], args[6], args[7]);

            case 9:
                return string.Format(format, args[0], args[1], args[2], args[3], args[4], args[5], args[6], args[7], args[8]);
        }
    }

    #endregion

    #region IEnumerator

    /// <summary>
    /// 延迟几帧
    /// </summary>
    public static IEnumerator DelayFrames(this int delay, Action func)
    {
        // The iterator is handed to SharedRunner.StartRoutine before it is returned; the caller
        // gets that same object, already being driven, as a handle rather than something to start
        // again.
        var routine = FrameDelayIterator(delay, func);
        SharedRunner.StartRoutine(routine);
        return routine;
    }

    private static IEnumerator FrameDelayIterator(int delay, Action func)
    {
        // Zero or negative frames still wait for the end of the current frame instead of calling
        // func at once.
        if (delay <= 0)
        {
            yield return new WaitForEndOfFrame();
        }
        else
        {
            // Each yield null lets one frame pass, so a delay of 3 calls func on the third frame
            // after the start.
            while (delay > 0)
            {
                delay--;
                yield return null;
            }
        }

        func();
    }

    /// <summary>
    /// 延迟几秒
    /// </summary>
    public static IEnumerator DelaySeconds(this float delay, Action func)
    {
        // Same start-and-return pattern as DelayFrames.
        var routine = SecondsDelayIterator(delay, func);
        SharedRunner.StartRoutine(routine);
        return routine;
    }

    private static IEnumerator SecondsDelayIterator(float delay, Action func)
    {
        // WaitForSeconds counts scaled time, so it stretches with Time.timeScale and never
        // finishes while the scale is 0; DelaySecondsUnscaled is the variant that ignores the
        // scale.
        yield return new WaitForSeconds(delay);
        func();
    }

    /// <summary>
    /// 延迟几秒,Unscaled时间
    /// </summary>
    public static IEnumerator DelaySecondsUnscaled(this float delay, Action func)
    {
        // Same start-and-return pattern as DelayFrames.
        var routine = UnscaledDelayIterator(delay, func);
        SharedRunner.StartRoutine(routine);
        return routine;
    }

    private static IEnumerator UnscaledDelayIterator(float delay, Action func)
    {
        // The countdown uses unscaledDeltaTime, so it keeps going while Time.timeScale is 0. A
        // delay of 0 or less calls func on the first step without waiting a frame; 0.5 s at 60
        // frames per second passes after about 30 frames.
        while (delay > 0f)
        {
            delay -= Time.unscaledDeltaTime;
            yield return null;
        }

        func();
    }

    /// <summary>
    /// 等待几秒,Unscaled时间
    /// </summary>
    public static IEnumerator WaitUnscaled(this float wait)
    {
        // Unlike the other helpers this one is not started here; it runs only when yielded from
        // another coroutine, as in yield return 2f.WaitUnscaled().
        while (wait > 0f)
        {
            wait -= Time.unscaledDeltaTime;
            yield return null;
        }
    }

    /// <summary>
    /// 在指定时长内从起始值过渡到目标值,Unscaled时间
    /// </summary>
    public static IEnumerator TweenValue(this float from, float to, Action<float> onChange, float duration, AnimationCurve curve = null, Action onEnd = null)
    {
        // Started on SharedRunner and returned, like the delay helpers.
        var routine = TweenIterator(from, to, onChange, duration, curve, onEnd);
        SharedRunner.StartRoutine(routine);
        return routine;
    }

    private static IEnumerator TweenIterator(float from, float to, Action<float> onChange, float duration, AnimationCurve curve, Action onEnd)
    {
        var elapsed = 0f;
        // One frame is skipped before timing begins, so the first onChange call arrives on the
        // second step.
        yield return null;

        // step turns elapsed seconds into progress from 0 to 1. For a duration of 0 or less the
        // loop below never runs and only the final value is delivered.
        var step = duration > 0f ? 1f / duration : 0.0001f;

        while (elapsed < duration)
        {
            elapsed += Time.unscaledDeltaTime;

            if (onChange != null)
            {
                // Progress can pass 1 on the last loop frame when elapsed overshoots; Mathf.Lerp
                // clamps t to [0, 1], while a curve is evaluated at the overshoot as its wrap mode
                // decides. From 0 to 10 over 2 s, elapsed 0.5 gives progress 0.25 and value 2.5
                // without a curve.
                var progress = elapsed * step;

                if (curve != null)
                    onChange(Mathf.Lerp(from, to, curve.Evaluate(progress)));
                else
                    onChange(Mathf.Lerp(from, to, progress));
            }

            yield return null;
        }

        // After the loop the value at progress exactly 1 is sent once more, so listeners finish on
        // to, or on the curve's value at 1, whatever the frame timing was.
        if (onChange != null)
        {
            if (curve != null)
                onChange(Mathf.Lerp(from, to, curve.Evaluate(1f)));
            else
                onChange(Mathf.Lerp(from, to, 1f));
        }

        // onEnd runs only after that final value has been delivered.
        onEnd?.Invoke();
    }

    #endregion

    #region List&&Array

    /// <summary>
    /// 返回ArrayList随机一个值，为null则返回null
    /// </summary>
    public static object RandomElement(this ArrayList list)
    {
        if (list == null || list.Count == 0)
            return null;

        // Unity's int Random.Range excludes the upper bound, so index lies in [0, Count).
        var index = Random.Range(0, list.Count);
        return list[index];
    }

    /// <summary>
    /// 返回List随机一个值，若0项则返回传入值或传入值默认
    /// </summary>
    public static T RandomElement<T>(this List<T> list, T defaultValue = default)
    {
        // A null list and an empty list both return defaultValue.
        if (list == null)
            return defaultValue;

        if (list.Count == 0)
            return defaultValue;

        var index = Random.Range(0, list.Count);
        return list[index];
    }

    /// <summary>
    /// 返回Array随机一个值，若0项则返回传入值或传入值默认
    /// </summary>
    public static T RandomElement<T>(this T[] array, T defaultValue = default)
    {
        if (array == null)
            return defaultValue;

        if (array.Length == 0)
            return defaultValue;

        var index = Random.Range(0, array.Length);
        return array[index];
    }

    /// <summary>
    /// 将值插入List的随机位置，List为空则直接添加
    /// </summary>
    public static void InsertRandom<T>(this List<T> list, T value)
    {
        // An empty list has only one position, so the value is simply added.
        if (list.Count < 1)
        {
            list.Add(value);

            return;
        }

        // Using Count + 1 as the exclusive bound lets the value land after the last element too,
        // so each of the Count + 1 positions is equally likely.
        var index = Random.Range(0, list.Count + 1);
        list.Insert(index, value);
    }

    /// <summary>
    /// 以 行*宽+列 的方式读取Array，越界返回默认值
    /// </summary>
    public static T GetAt<T>(this T[] array, int column, int row, int width)
    {
        // An empty array returns default(T) before any index is computed.
        if (array.Length == 0)
            return default;

        // Only the flattened index is checked, not column against width: with width 4, (5, 0)
        // reads index 5, the same cell as (1, 1), and a negative column can reach into the
        // previous row.
        var index = column + row * width;

        if (index < 0 || index >= array.Length)
            return default;

        return array[index];
    }

    /// <summary>
    /// 以 行*宽+列 的方式设置Array的值
    /// </summary>
    public static void SetAt<T>(this T[] array, int column, int row, int width, T value)
    {
        // No bounds check here; an index outside the array throws IndexOutOfRangeException.
        var index = column + row * width;
        array[index] = value;
    }

    /// <summary>
    /// 返回List指定index的值，越界则返回传入的默认值
    /// </summary>
    public static T ReadOr<T>(this List<T> list, int index, T defaultValue = default)
    {
        if (index < 0 || index >= list.Count)
            return defaultValue;

        return list[index];
    }

    /// <summary>
    /// 返回Array指定index的值，越界则返回传入的默认值
    /// </summary>
    public static T ReadOr<T>(this T[] array, int index, T defaultValue = default)
    {
        if (index < 0 || index >= array.Length)
            return defaultValue;

        return array[index];
    }

    /// <summary>
    /// 遍历 LinkedList 并返回第一个满足条件的值，找不到则返回默认数据类型的值
    /// </summary>
    public static T FindFirst<T>(this LinkedList<T> list, Func<T, bool> predicate)
    {
        // Nodes are visited from first to last; with no match default(T) is returned, which for a
        // reference type looks the same as a matching null.
        foreach (var item in list)
        {
            if (predicate(item))
                return item;
        }

        return default;
    }

    /// <summary>
    /// 遍历 Array 并返回第一个满足条件的值，找不到则返回默认数据类型的值
    /// </summary>
    public static T FindFirst<T>(this T[] array, Func<T, bool> predicate)
    {
        if (array.Length < 1)
            return default;

        foreach (var item in array)
        {
            if (predicate(item))
                return item;
        }

        return default;
    }

    /// <summary>
    /// 遍历 Array 并返回满足条件的值，找不到则返回 null
    /// </summary>
    public static List<T> SelectWhere<T>(this T[] array, Func<T, bool> predicate)
    {
        // Both an empty input and no matches yield null, never an empty list, so callers must
        // check for null before iterating.
        if (array.Length < 1)
            return null;

        var result = new List<T>();

        foreach (var item in array)
        {
            if (predicate(item))
                result.Add(item);
        }

        return result.Count > 0 ? result : null;
    }

    /// <summary>
    /// 遍历 List 并返回满足条件的值，找不到则返回 null
    /// </summary>
    public static List<T> SelectWhere<T>(this List<T> list, Func<T, bool> predicate)
    {
        // Same null-for-nothing rule as the array overload.
        if (list.Count < 1)
            return null;

        var result = new List<T>();

        foreach (var item in list)
        {
            if (predicate(item))
                result.Add(item);
        }

        return result.Count > 0 ? result : null;
    }

    /// <summary>
    /// 将Array内第一个匹配的值和序数返回，找不到则序数为-1
    /// </summary>
    public static (T, int) FindWithIndex<T>(this T[] array, Func<T, bool> predicate)
    {
        // The index −1 tells "not found" apart from a match whose value happens to be default.
        if (array.Length < 1)
            return (default, -1);

        for (var i = 0; i < array.Length; i++)
        {
            if (predicate(array[i]) == false)
                continue;

            return (array[i], i);
        }

        return (default, -1);
    }

    /// <summary>
    /// 返回排序后的新Array
    /// </summary>
    public static T[] SortedCopy<T>(this T[] array, Comparison<T> comparison = null)
    {
        // Copying into a List leaves the input array untouched; with no comparison the default
        // comparer is used, which throws InvalidOperationException when T has no IComparable
        // implementation.
        var list = new List<T>(array);

        if (comparison != null)
            list.Sort(comparison);
        else
            list.Sort();

        return list.ToArray();
    }

    /// <summary>
    /// 连接两个Array并返回新Array
    /// </summary>
    public static T[] ConcatArrays<T>(this T[] array, T[] other)
    {
        // The result holds array's elements first, then other's, in their original order.
        var result = new T[array.Length + other.Length];
        array.CopyTo(result, 0);
        other.CopyTo(result, array.Length);

        return result;
    }

    /// <summary>
    /// 在Array尾部添加成员，并返回新Array
    /// </summary>
    public static T[] Append<T>(this T[] array, T value)
    {
        var length = array.Length;
        // Array.Resize makes a new array and rebinds only the local parameter, so the caller's
        // variable still refers to the old array; the returned array must be kept, as in arr =
        // arr.Append(x).
        Array.Resize(ref array, array.Length + 1);
        array[length] = value;

        return array;
    }

    /// <summary>
    /// Array中是否包含指定值
    /// </summary>
    public static bool ContainsItem<T>(this T[] array, T value)
    {
        foreach (var item in array)
        {
            // The static object.Equals copes with null on either side and uses T's Equals
            // override; value types are boxed for each comparison.
            if (Equals(item, value))
                return true;
        }

        return false;
    }

    #endregion

    #region Weighted random

    /// <summary>
    /// 按权重随机返回一项，权重小于等于0的项不会被选中
    /// </summary>
    public static T PickWeighted<T>(this T[] array, int minWeight = 0) where T : IIndexed
    {
        // An empty array returns default(T) before touching weightBuffer.
        if (array.Length < 1)
            return default;

        var total = 0;
        weightBuffer.Clear();

        foreach (var item in array)
        {
            // Weights come from GetIndex, raised to at least minWeight; a minWeight of 1 makes
            // every item selectable, while the default 0 keeps items at or below 0 out.
            var weight = Max(item.GetIndex(), minWeight);

            // weightBuffer holds running totals in item order: weights [3, 0, 2] give [3, −1, 5]
            // and a total of 5.
            if (weight > 0)
            {
                total += weight;
                weightBuffer.Add(total);
            }
            else
            {
                // −1 can never exceed a roll, which is at least 0, so this slot is passed over by
                // the search.
                weightBuffer.Add(-1);
            }
        }

        // The roll lies in [0, total); with the totals above, rolls 0 to 2 pick index 0 and rolls
        // 3 to 4 pick index 2.
        var roll = Random.Range(0, total);

        for (var i = 0; i < array.Length; i++)
        {
            // The first running total greater than the roll wins, so each item's chance is its
            // weight over total. With no positive weight the total is 0, the roll is 0, no total
            // exceeds it, and default is returned.
            if (roll < weightBuffer[i])
                return array[i];
        }

        return default;
    }

    /// <summary>
    /// 按权重随机返回一项，权重小于等于0的项不会被选中
    /// </summary>
    public static T PickWeighted<T>(this List<T> list, int minWeight = 0) where T : IIndexed
    {
        // Same cumulative scheme as the array overload, reading the weights from the list.
        if (list.Count < 1)
            return default;

        var total = 0;
        weightBuffer.Clear();

        foreach (var item in list)
        {
            var weight = Max(item.GetIndex(), minWeight);

            if (weight > 0)
            {
                total += weight;
                weightBuffer.Add(total);
            }
            else
            {
                weightBuffer.Add(-1);
            }
        }

        var roll = Random.Range(0, total);

        for (var i = 0; i < list.Count; i++)
        {
            if (roll < weightBuffer[i])
                return list[i];
        }

        return default;
    }

    /// <summary>
    /// 按元组中的权重随机返回一项
    /// </summary>
    public static (T, int) PickWeighted<T>(this List<(T, int)> list, int minWeight = 0)
    {
        if (list.Count < 1)
            return default;

        var total = 0;
        weightBuffer.Clear();

        foreach (var item in list)
        {
            // The weight is the tuple's second item, and the whole tuple, weight included, is what
            // gets returned.
            var weight = Max(item.Item2, minWeight);

            if (weight > 0)
            {
                total += weight;
                weightBuffer.Add(total);
            }
            else
            {
                weightBuffer.Add(-1);
            }
        }

        var roll = Random.Range(0, total);

        for (var i = 0; i < list.Count; i++)
        {
            if (roll < weightBuffer[i])
                return list[i];
        }

        // Returns (default(T), 0) when nothing could be picked.
        return default;
    }

    /// <summary>
    /// 按元组中的权重随机返回一项
    /// </summary>
    public static (T, int) PickWeighted<T>(this (T, int)[] array, int minWeight = 0)
    {
        if (array.Length < 1)
            return default;

        var total = 0;
        weightBuffer.Clear();

        foreach (var item in array)
        {
            // Same cumulative scheme as the list-of-tuples overload, over an array.
            var weight = Max(item.Item2, minWeight);

            if (weight > 0)
            {
                total += weight;
                weightBuffer.Add(total);
            }
            else
            {
                weightBuffer.Add(-1);
            }
        }

        var roll = Random.Range(0, total);

        for (var i = 0; i < array.Length; i++)
        {
            if (roll < weightBuffer[i])
                return array[i];
        }

        return default;
    }

    /// <summary>
    /// 按权重数组随机返回序数
    /// </summary>
    public static int PickWeightedIndex(this int[] weights)
    {
        // An empty array returns 0, which is also the result when no weight is positive, so a 0
        // alone doesn't show that index 0 was picked.
        if (weights.Length < 1)
            return 0;

        var total = 0;
        weightBuffer.Clear();

        // There is no minWeight here, so weights at or below 0 are never picked: [0, 1, 3] gives
        // totals [−1, 1, 4], roll 0 picks index 1 and rolls 1 to 3 pick index 2.
        foreach (var weight in weights)
        {
            if (weight > 0)
            {
                total += weight;
                weightBuffer.Add(total);
            }
            else
            {
                weightBuffer.Add(-1);
            }
        }

        var roll = Random.Range(0, total);

        for (var i = 0; i < weights.Length; i++)
        {
            if (roll < weightBuffer[i])
                return i;
        }

        return 0;
    }

    #endregion

    #region Dictionary

    /// <summary>
    /// 返回key值，若类型不匹配则尝试转换，转换失败返回传入的默认值
    /// </summary>
    public static T ReadOr<T>(this IDictionary dictionary, object key, T defaultValue)
    {
        // A null dictionary returns defaultValue without a lookup.
        if (dictionary == null)
            return defaultValue;

        // For a Hashtable a missing key reads as null, which takes the Empty branch below; casting
        // null to a value type throws, that is caught, and defaultValue comes back.
        var value = dictionary[key];

        if (value is T)
        {
            return (T)value;
        }

        // GetTypeCode returns Empty for null and Object for anything outside the primitive types
        // and string, and those values are only cast, never converted.
        var code = Convert.GetTypeCode(value);

        try
        {
            switch (code)
            {
                case TypeCode.Empty:
                case TypeCode.Object:
                    return (T)value;
            }

            // Primitives and strings are converted to the runtime type of defaultValue: a stored
            // "12" with default 0 becomes 12, a stored 3.7 becomes 4 because Convert rounds. A
            // null default for a reference T throws here and is caught.
            return (T)Convert.ChangeType(value, defaultValue.GetType());
        }
        catch
        {
            // Any exception from the cast or the conversion gives back defaultValue.
            return defaultValue;
        }
    }

    /// <summary>
    /// 添加
    /// </summary>
    public static void SetEntry(this IDictionary dictionary, object key, object value)
    {
        if (dictionary == null)
            return;

        // The indexer adds a new key or replaces the value of an existing one.
        dictionary[key] = value;
    }

    #endregion

    #region string Utility

    /// <summary>
    /// 提取第一个区分符之前的字符串，如果该字符串没有区分符，则返回整个字符串
    /// </summary>
    public static string SubstringBefore(this string text, char separator)
    {
        // "a.b.c" with '.' gives "a"; a separator at index 0 gives an empty string.
        var index = text.IndexOf(separator);

        if (index == -1)
            return text;

        return text.Substring(0, index);
    }

    /// <summary>
    /// The text after the first separator, or the whole text when it has none.
    /// </summary>
    public static string SubstringAfter(this string text, char separator)
    {
        // "a.b.c" with '.' gives "b.c".
        var index = text.IndexOf(separator);

        if (index == -1)
            return text;

        return text.Substring(index + 1);
    }

    /// <summary>
    /// 提取第一个区分符与最后一个区分符之间的字符串，区分符不足两个时返回整个字符串
    /// </summary>
    public static string SubstringBetween(this string text, char separator)
    {
        // "a|b|c" gives "b" and "a|b|c|d" gives "b|c", since only the first and the last separator
        // count.
        var first = text.IndexOf(separator);

        if (first == -1)
            return text;

        var last = text.LastIndexOf(separator);

        // A separator at the very end returns the whole text, so "a|b|" comes back unchanged
        // rather than as "b".
        if (last == -1 || last + 1 == text.Length)
            return text;

        // With exactly one separator there is nothing between two of them, so the whole text is
        // returned.
        if (first == last)
            return text;

        return text.Substring(first + 1, last - first - 1);
    }

    /// <summary>
    /// 提取最后一个区分符之后的字符串，如果该字符串没有区分符，则返回整个字符串
    /// </summary>
    public static string SubstringAfterLast(this string text, char separator)
    {
        // "a/b/c" with '/' gives "c".
        var last = text.LastIndexOf(separator);

        if (last == -1)
            return text;

        // A trailing separator leaves nothing after it, so the result is an empty string.
        if (last + 1 == text.Length)
            return "";

        return text.Substring(last + 1);
    }

    /// <summary>
    /// 以第一个区分符分为两部分，如果该字符串没有区分符，第一部分返回字符串，第二部分返回null
    /// </summary>
    public static (string, string) SplitFirst(this string text, char separator)
    {
        // "k=v=w" with '=' gives ("k", "v=w"); without a separator the second part is null, not an
        // empty string.
        var index = text.IndexOf(separator);

        return index == -1
                   ? (text, null)
                   : (text.Substring(0, index), text.Substring(index + 1));
    }

    /// <summary>
    /// 将string使用给定的区分符分离，并去掉各项两端空白
    /// </summary>
    public static string[] SplitTrimmed(this string text, char separator)
    {
        if (IsEmpty(text))
        {
            return EmptyStrings;
        }

        // The whole text is trimmed before splitting; empty parts between adjacent separators
        // stay, so "a,,b" gives ["a", "", "b"].
        var parts = text.Trim().Split(separator);

        for (var i = 0; i < parts.Length; i++)
        {
            parts[i] = parts[i].Trim();
        }

        return parts;
    }

    /// <summary>
    /// 将 "名称%权重" 格式的string分离为名称与权重，权重至少为1
    /// </summary>
    public static (string, int)[] ParseWeighted(this string text, char separator)
    {
        // Each part is one "name%weight" entry: "sword%3, shield" with ',' gives [("sword", 3),
        // ("shield", 1)].
        var parts = text.Split(separator);
        var result = new (string, int)[parts.Length];

        for (var i = 0; i < parts.Length; i++)
        {
            // Only the whole part is trimmed, so "sword %3" keeps the name "sword " with its
            // trailing space.
            var split = parts[i].Trim().Split('%');
            // With a string[] and T given as int, this binds to the converting object[] ReadOr, so
            // "3" becomes 3 and a missing or non-numeric weight falls back to 1; Max then raises 0
            // or negatives to 1.
            result[i] = (split[0], Max(ReadOr<int>(split, 1, 1), 1));
        }

        return result;
    }

    /// <summary>
    /// 将 "名称%权重" 格式的Array分离为名称与权重，权重至少为1
    /// </summary>
    public static (string, int)[] ParseWeighted(this string[] lines)
    {
        // Same parsing as the string overload, one array element per entry.
        var result = new (string, int)[lines.Length];

        for (var i = 0; i < lines.Length; i++)
        {
            var split = lines[i].Trim().Split('%');

            result[i] = (split[0], Max(ReadOr<int>(split, 1, 1), 1));
        }

        return result;
    }

    /// <summary>
    /// 将string强制转为 <see cref="Hashtable"/> 
    /// </summary>
    public static Hashtable ParseTable(this string text)
    {
        // Entries are separated by commas, as in "hp=10, name=Bob".
        return ParseTable(SplitTrimmed(text, ','));
    }

    /// <summary>
    /// char 是否在区间[0-9]
    /// </summary>
    public static bool IsDigit(this char c)
    {
        // Only the ASCII digits 0 to 9 count, unlike char.IsDigit, which also accepts digits from
        // other scripts.
        switch (c)
        {
            case '0':
            case '1':
            case '2':
            case '3':
            case '4':
            case '5':
            case '6':
            case '7':
            case '8':
            case '9': return true;

            default:  return false;
        }
    }

    /// <summary>
    /// 将 <see cref="string"/> Array 强制转为 <see cref="Hashtable"/> 
    /// </summary>
    public static Hashtable ParseTable(this string[] lines)
    {
        // Builds JSON object text from "key=value" lines and lets ResourceLoader.FromJson turn it
        // into the table: ["hp=10", "name=Bob", "rate=-0.5"] becomes
        // {"hp":10,"name":"Bob","rate":-0.5}.
        var builder = new StringBuilder();
        builder.Append('{');

        foreach (var s in lines)
        {
            // Only the first two pieces around '=' are used, so "a=b=c" reads the value "b".
            var arr = s.Trim().Split('=');

            // A line without '=' is skipped and adds no key.
            if (arr.Length < 2)
                continue;

            var sKey = arr[0].Trim();
            var sVal = arr[1].Trim();

            builder.Append('"').Append(sKey).Append('"').Append(':');

            if (sVal.Length > 0)
            {
                switch (sVal[0])
                {
                    case '-':
                    case '0':
                    case '1':
                    case '2':
                    case '3':
                    case '4':
                    case '5':
                    case '6':
                    case '7':
                    case '8':
                    case '9':
                        // A value starting with '-' or a digit is written bare as a JSON number
                        // only if it also ends with a digit; "10" and "-0.5" stay numbers, while
                        // "10px" is quoted.
                        if (sVal[sVal.Length - 1].IsDigit())
                            builder.Append(sVal.Trim());
                        else
                            builder.Append('"').Append(sVal).Append('"');

                        break;

                    default:
                        builder.Append('"').Append(sVal).Append('"');

                        break;
                }
            }
            else
            {
                // A key with an empty value maps to the empty string.
                builder.Append('"').Append('"');
            }

            if (s != lines[lines.Length - 1])
                builder.Append(',');
        }

        builder.Append('}');

        return ResourceLoader.FromJson<Hashtable>(builder.ToString(), false);
    }

    /// <summary>
    /// 将 <see cref="Hashtable"/> 强制转为 <see cref="string"/> 
    /// </summary>
    public static string ToTableString(this Hashtable table)
    {
        // Entries are written as "key = value," in the Hashtable's enumeration order, which is not
        // defined.
        var builder = new StringBuilder();

        foreach (DictionaryEntry d in table)
            builder.Append(string.Format("{0} = {1},", d.Key, d.Value));

        // Drops the trailing comma; an empty table gives an empty string.
        if (builder.Length > 0)
            builder.Remove(builder.Length - 1, 1);

        return builder.ToString();
    }

    /// <summary>
    /// 将 <see cref="Hashtable"/> 逐行转为 <see cref="string"/>，Array值展开显示
    /// </summary>
    public static string ToDebugString(this Hashtable table)
    {
        var builder = new StringBuilder();

        foreach (DictionaryEntry d in table)
        {
            builder.Append(d.Key).Append('=');

            // Array values are listed inside brackets, each followed by a comma, as in
            // "ids=[1,2,]"; every entry ends with a newline.
            if (d.Value is Array)
            {
                builder.Append('[');

                foreach (var e in d.Value as Array)
                    builder.Append(e).Append(',');

                builder.Append(']');
            }
            else
            {
                builder.Append(d.Value);
            }

            builder.Append('\n');
        }

        return builder.ToString();
    }

    /// <summary>
    /// 以区分符拆分两个string，tokens中任一项被text中某项包含则返回true
    /// </summary>
    public static bool ContainsAnyToken(this string text, string tokens, char separator = ' ')
    {
        // Both strings are looked up in splitCache first; a string is split only once and that
        // array is reused on later calls, whatever separator those calls pass.
        var words = splitCache[text] as string[];
        var keys = splitCache[tokens] as string[];

        if (words == null)
        {
            words = SplitTrimmed(text, separator);
            splitCache[text] = words;
        }

        if (keys == null)
        {
            keys = SplitTrimmed(tokens, separator);
            splitCache[tokens] = keys;
        }

        // Matching is by substring inside each word: "red big sword" with tokens "sw blue" is true
        // because "sword" contains "sw". An empty token from doubled separators matches any word,
        // and with no tokens the result is false.
        for (var i = 0; i < keys.Length; i++)
        {
            var key = keys[i];

            foreach (var word in words)
            {
                if (word.Contains(key))
                    return true;
            }
        }

        return false;
    }

    /// <summary>
    /// 以区分符拆分两个string，tokens中每一项都被text中某项包含则返回true
    /// </summary>
    public static bool ContainsAllTokens(this string text, string tokens, char separator = ' ')
    {
        var words = splitCache[text] as string[];
        var keys = splitCache[tokens] as string[];

        if (words == null)
        {
            words = SplitTrimmed(text, separator);
            splitCache[text] = words;
        }

        if (keys == null)
        {
            keys = SplitTrimmed(tokens, separator);
            splitCache[tokens] = keys;
        }

        // Every token must appear inside at least one word, and different tokens may match the
        // same word; with no tokens the loop is skipped and the result is true.
        for (var i = 0; i < keys.Length; i++)
        {
            var key = keys[i];
            var found = false;

            foreach (var word in words)
            {
                if (word.Contains(key))
                {
                    found = true;
                    break;
                }
            }

            if (!found)
                return false;
        }

        return true;
    }

    /// <summary>
    /// string 是否为null或空
    /// </summary>
    public static bool IsEmpty(this string text)
    {
        // Extension methods are static calls, so this works on a null receiver and reports it as
        // empty.
        if (text == null)
            return true;

        if (text.Length < 1)
            return true;

        return false;
    }

    /// <summary>
    /// string 是否有内容
    /// </summary>
    public static bool HasText(this string text)
    {
        // The exact inverse of IsEmpty, also callable on a null receiver.
        if (text == null)
            return false;

        if (text.Length < 1)
            return false;

        return true;
    }

    /// <summary>
    /// Array 是否有内容
    /// </summary>
    public static bool HasItems<T>(this T[] array)
    {
        // A null array counts as having no items.
        if (array == null || array.Length < 1)
            return false;

        return true;
    }

    /// <summary>
    /// Array 是否为null或空
    /// </summary>
    public static bool IsEmpty<T>(this T[] array)
    {
        if (array == null || array.Length < 1)
            return true;

        return false;
    }

    public static string ConvertText(this string text)
    {
        // Returns whatever ResourceLoader.Encrypt produces for the text.
        return ResourceLoader.Encrypt(text);
    }

    public static string RestoreText(this string text)
    {
        // Returns whatever ResourceLoader.Decrypt produces for the text.
        return ResourceLoader.Decrypt(text);
    }

    #endregion

    #region Other

    /// <summary>
    /// 返回index处的值，若类型不匹配则尝试转换，越界或转换失败返回传入的默认值
    /// </summary>
    public static T ReadOr<T>(this object[] array, int index, T defaultValue)
    {
        // Same conversion rules as the dictionary ReadOr, with an index out of range also
        // returning the default; string[] arrays reach this overload through array covariance.
        if (index < 0 || index >= array.Length)
            return defaultValue;

        var value = array[index];

        if (value is T)
        {
            return (T)value;
        }

        // Null and non-primitive values are only cast; primitives and strings are converted below.
        var typeCode = Convert.GetTypeCode(value);

        try
        {
            switch (typeCode)
            {
                case TypeCode.Empty:
                case TypeCode.Object:
                    return (T)value;
            }

            return (T)Convert.ChangeType(value, defaultValue.GetType());
        }
        catch
        {
            return defaultValue;
        }
    }

    /// <summary>
    /// 距上次记录未超过间隔则返回true，否则记录当前时间并返回false
    /// </summary>
    public static bool IsThrottled(this string key, float interval = 1f)
    {
        // A key never recorded is treated as stamped an hour before startup, so its first call is
        // not throttled for any interval shorter than that hour plus the time since startup.
        if (!timeRecords.TryGetValue(key, out var lastTime))
            lastTime = -3600;

        // Throttled calls don't refresh the stamp, so the window runs from the last unthrottled
        // call: with interval 1, calls at 5.0, 5.4 and 6.1 return false, true, false.
        if (Time.realtimeSinceStartup - lastTime < interval)
        {
            return true;
        }
        else
        {
            timeRecords[key] = Time.realtimeSinceStartup;

            return false;
        }
    }

    /// <summary>
    /// 记录时间
    /// </summary>
    public static void RecordTime(this string key)
    {
        // Stamping a key here makes a following IsThrottled with that key return true until the
        // interval passes.
        timeRecords[key] = Time.realtimeSinceStartup;
    }

    /// <summary>
    /// 清空记录数据
    /// </summary>
    public static void ClearTimeRecords()
    {
        // Clears the stamps for throttling and timing together, since they share one dictionary.
        timeRecords.Clear();
    }

    /// <summary>
    /// 只添加一次
    /// </summary>
    public static bool AddOnce(this string key)
    {
        // HashSet.Add returns true only when the key is new, so the first call for a key gives
        // true and later ones false until the set is cleared.
        return onceKeys.Add(key);
    }

    /// <summary>
    /// 清空只添加一次的记录
    /// </summary>
    public static void ClearOnceKeys(this string key)
    {
        // Empties the whole set; the receiver key does not limit what is removed.
        onceKeys.Clear();
    }

    /// <summary>
    /// 枚举值转为位标志，超过31返回0
    /// </summary>
    public static int ToFlag(this Enum value)
    {
        // Convert.ToInt32 reads the enum's underlying value: value 3 gives 1 << 3 = 8, and value
        // 31 gives the sign bit, int.MinValue.
        var number = Convert.ToInt32(value);

        if (number > 31)
            return 0;

        return 1 << number;
    }

    /// <summary>
    /// 开始计时
    /// </summary>
    public static void BeginTiming(this string key)
    {
        // Writes the same dictionary IsThrottled reads, so the key space is shared.
        timeRecords[key] = Time.realtimeSinceStartup;
    }

    /// <summary>
    /// 输出自开始计时以来的耗时
    /// </summary>
    public static void LogElapsed(this string key)
    {
        // An unknown key leaves start at 0, so the logged figure is the time since startup.
        timeRecords.TryGetValue(key, out var start);
        // Logged without color, showing the elapsed seconds with eight decimals.
        Log(string.Format("{0} cost : {1:#0.00000000}", key, Time.realtimeSinceStartup - start));
    }

    #endregion

    #region Math

    public static int Round(this float value)
    {
        // Mathf.RoundToInt sends halves to the even neighbour: 2.5 gives 2 and 3.5 gives 4.
        return Mathf.RoundToInt(value);
    }

    public static int Ceil(this float value)
    {
        return Mathf.CeilToInt(value);
    }

    public static int FloorToInt(this float value)
    {
        return Mathf.FloorToInt(value);
    }

    public static float Floor(this float value)
    {
        return Mathf.Floor(value);
    }

    /// <summary>
    /// 返回较大值
    /// </summary>
    public static float Max(this float value, float other)
    {
        return Mathf.Max(value, other);
    }

    /// <summary>
    /// 返回较大值
    /// </summary>
    public static double Max(this double value, double other)
    {
        // A NaN value fails the comparison and yields other: Max(NaN, 1) gives 1. A NaN other
        // is returned as NaN.
        if (!(value > other))
            return other;

        return value;
    }

    /// <summary>
    /// 返回较小值
    /// </summary>
    public static float Min(this float value, float other)
    {
        return Mathf.Min(value, other);
    }

    /// <summary>
    /// 返回较小值
    /// </summary>
    public static double Min(this double value, double other)
    {
        // Mirrors the double Max: a NaN value returns other, and a NaN other is returned as NaN.
        if (!(value < other))
            return other;

        return value;
    }

    public static float Clamp(this float value, float min, float max)
    {
        return Mathf.Clamp(value, min, max);
    }

    public static double Clamp(this double value, double min, double max)
    {
        // The lower bound is applied first and the upper last, so when min exceeds max the result
        // is max: Clamp(5, 10, 3) gives 3. A NaN value fails the first test and becomes min.
        value = value > min ? value : min;
        value = value < max ? value : max;

        return value;
    }

    /// <summary>
    /// 超过上限返回下限，低于下限返回上限
    /// </summary>
    public static float Wrap(this float value, float min, float max)
    {
        // Not modular: any overshoot snaps to the opposite bound and the excess is dropped; in [0,
        // 10], both 11 and 25 become 0, and −0.1 becomes 10.
        if (value > max)
            return min;

        if (value < min)
            return max;

        return value;
    }

    /// <summary>
    /// 超过上限返回下限，低于下限返回上限
    /// </summary>
    public static double Wrap(this double value, double min, double max)
    {
        // Same snapping rule as the float Wrap.
        if (value > max)
            return min;

        if (value < min)
            return max;

        return value;
    }

    public static int Lerp(this int from, int to, float t)
    {
        // The scaled difference is truncated toward zero and t is not clamped: Lerp(0, 10, 0.55)
        // gives 5 and Lerp(0, 10, 2) gives 20.
        return from + (int)((to - from) * t);
    }

    public static float Lerp(this float from, float to, float t)
    {
        // Unlike Mathf.Lerp, t is not clamped, so t outside [0, 1] extrapolates past the ends.
        return from + (to - from) * t;
    }

    public static double Lerp(this double from, double to, double t)
    {
        return from + (to - from) * t;
    }

    /// <summary>
    /// 返回较大值
    /// </summary>
    public static int Max(this int value, int other)
    {
        return Mathf.Max(value, other);
    }

    /// <summary>
    /// 返回较小值
    /// </summary>
    public static int Min(this int value, int other)
    {
        return Mathf.Min(value, other);
    }

    /// <summary>
    /// 返回较大值
    /// </summary>
    public static long Max(this long value, long other)
    {
        if (value <= other)
            return other;

        return value;
    }

    /// <summary>
    /// 返回较小值
    /// </summary>
    public static long Min(this long value, long other)
    {
        if (value >= other)
            return other;

        return value;
    }

    public static int Clamp(this int value, int min, int max)
    {
        return Mathf.Clamp(value, min, max);
    }

    /// <summary>
    /// 超过上限返回下限，低于下限返回上限
    /// </summary>
    public static int Wrap(this int value, int min, int max)
    {
        // In [1, 3], 4 becomes 1 and 0 becomes 3.
        if (value > max)
            return min;

        if (value < min)
            return max;

        return value;
    }

    /// <summary>
    /// 返回 [-value, value] 范围内的随机数
    /// </summary>
    public static float ScaleVector(this float value)
    {
        // Unity's float Random.Range includes both ends, so value 2 yields any float from −2 to 2.
        return Random.Range(-value, value);
    }

    /// <summary>
    /// 返回 [value, max] 范围内的随机数
    /// </summary>
    public static float ScaleVector(this float value, float max)
    {
        return Random.Range(value, max);
    }

    /// <summary>
    /// 返回 [-value, value) 范围内的随机数
    /// </summary>
    public static int ScaleVector(this int value)
    {
        // Unity's int Random.Range excludes its upper end: 3 yields −3 to 2, and 0 always yields
        // 0.
        return Random.Range(-value, value);
    }

    /// <summary>
    /// 返回 [value, max) 范围内的随机数
    /// </summary>
    public static int ScaleVector(this int value, int max)
    {
        return Random.Range(value, max);
    }

    public static float Abs(this float value)
    {
        return Mathf.Abs(value);
    }

    public static int Abs(this int value)
    {
        return Mathf.Abs(value);
    }

    /// <summary>
    /// 返回小数部分
    /// </summary>
    public static float Fraction(this float value)
    {
        // Built on Floor, so negatives give a positive fraction: −1.25 gives 0.75.
        return value - Floor(value);
    }

    #endregion

    #region Deep copy T

    /// <summary>
    /// 通过序列化实现深拷贝
    /// </summary>
    public static T DeepCopy<T>(this T source)
    {
        // BinaryFormatter needs every object in the graph to be of a [Serializable] type,
        // otherwise Serialize throws SerializationException; the result shares no references with
        // the source.
        using (var ms = new MemoryStream())
        {
            var bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();

            bf.Serialize(ms, source);
            // The stream is rewound so Deserialize reads from the bytes just written.
            ms.Position = 0;

            return (T)bf.Deserialize(ms);
        }
    }

    #endregion

    #region Instantiate

    /// <summary>
    /// GameObject.Instantiate
    /// </summary>
    public static GameObject Spawn(this GameObject prefab)
    {
        return Object.Instantiate(prefab);
    }

    /// <summary>
    /// GameObject.Instantiate
    /// </summary>
    public static GameObject Spawn(this GameObject prefab, Vector3 position)
    {
        // Quaternion.identity replaces the prefab's own root rotation.
        return Object.Instantiate(prefab, position, Quaternion.identity);
    }

    /// <summary>
    /// GameObject.Instantiate
    /// </summary>
    public static T Spawn<T>(this GameObject prefab)
    {
        // GetComponent returns null when the clone lacks T, but the clone is created anyway and
        // stays in the scene.
        return Object.Instantiate(prefab).GetComponent<T>();
    }

    /// <summary>
    /// GameObject.Instantiate
    /// </summary>
    public static T Spawn<T>(this GameObject prefab, Vector3 position)
    {
        return Object.Instantiate(prefab, position,
                                  Quaternion.identity).GetComponent<T>();
    }

    #endregion

    #region Graphic

    /// <summary>
    /// 向Graphic所在物体发送消息，无接收者时忽略
    /// </summary>
    public static void SendUpdateMessage(this Graphic graphic)
    {
        // SendMessage calls the named method on every MonoBehaviour of the Graphic's GameObject
        // that has one; DontRequireReceiver keeps it silent when none does.
        graphic.SendMessage("ijiijjjjjiijjiijijjjjiiijijjiijjijjjjjjijiijiji", SendMessageOptions.DontRequireReceiver);
    }

    #endregion

    #region Transform

    /// <summary>
    /// 依路径查找
    /// </summary>
    public static GameObject FindChild(this GameObject gameObject, string path)
    {
        // Transform.Find takes a slash-separated path relative to this object and also finds
        // inactive children.
        var child = gameObject.transform.Find(path);

        // Unity's bool conversion treats a missing or destroyed Transform as false.
        return child ? child.gameObject : null;
    }

    /// <summary>
    /// 依路径查找，并获取指定组件
    /// </summary>
    public static T FindComponent<T>(this Transform transform, string path) where T : Component
    {
        var child = transform.Find(path);
        // For a Component type default is null, so a missing child and a missing component look
        // the same.
        return child ? child.GetComponent<T>() : default;
    }

    #endregion

    #region Text

    /// <summary>
    /// 获取 <see cref="Text"/>，有路径时按路径查找子物体
    /// </summary>
    public static Text GetText(this Component component, string path = "")
    {
        // A non-empty path searches a child, an empty path reads from the component's own object,
        // and a null path throws on Length.
        return path.Length > 0
                   ? component.transform.FindComponent<Text>(path)
                   : component.GetComponent<Text>();
    }

    /// <summary>
    /// 获取 <see cref="Text"/>，有路径时按路径查找子物体
    /// </summary>
    public static Text GetText(this GameObject gameObject, string path = "")
    {
        // Same lookup rule as the Component overload, starting from the GameObject.
        return path.Length > 0
                   ? gameObject.transform.FindComponent<Text>(path)
                   : gameObject.GetComponent<Text>();
    }

    #endregion

    #region Image

    /// <summary>
    /// 获取 <see cref="Image"/>，有路径时按路径查找子物体
    /// </summary>
    public static Image GetImage(this Component component, string path = "")
    {
        // Same path rule as GetText, looking for an Image.
        return path.Length > 0
                   ? component.transform.FindComponent<Image>(path)
                   : component.GetComponent<Image>();
    }

    /// <summary>
    /// 获取 <see cref="Image"/>，有路径时按路径查找子物体
    /// </summary>
    public static Image GetImage(this GameObject gameObject, string path = "")
    {
        return path.Length > 0
                   ? gameObject.transform.FindComponent<Image>(path)
                   : gameObject.GetComponent<Image>();
    }

    /// <summary>
    /// 获取 <see cref="RawImage"/>，有路径时按路径查找子物体
    /// </summary>
    public static RawImage GetRawImage(this Component component, string path = "")
    {
        // Same path rule as GetText, looking for a RawImage.
        return path.Length > 0
                   ? component.transform.FindComponent<RawImage>(path)
                   : component.GetComponent<RawImage>();
    }

    /// <summary>
    /// 获取 <see cref="RawImage"/>，有路径时按路径查找子物体
    /// </summary>
    public static RawImage GetRawImage(this GameObject gameObject, string path = "")
    {
        return path.Length > 0
                   ? gameObject.transform.FindComponent<RawImage>(path)
                   : gameObject.GetComponent<RawImage>();
    }

    #endregion

    #region Color

    /// <summary>
    /// 将Transform及其子级Graphic颜色改变
    /// </summary>
    public static void SetGraphicsColor(this Transform transform, Color color)
    {
        // GetComponentsInChildren includes the transform's own object and, by default, skips
        // inactive children.
        foreach (var item in transform.GetComponentsInChildren<Graphic>())
        {
            item.color = color;
        }
    }

    #endregion

    #region Tween

    /// <summary>
    /// 将指定GameObject上Tween组件动画播放
    /// </summary>
    /// <param name="gameObject"></param>
    /// <param name="forceEnable">是否强制开始</param>
    public static void ReplayTweens(this GameObject gameObject, bool forceEnable = false)
    {
        // Only Tween components on this exact object are replayed, not those on its children;
        // forceEnable switches each one on first.
        foreach (var item in gameObject.GetComponents<CommonCode.Tween>())
        {
            if (forceEnable)
                item.enabled = true;

            item.replay();
        }
    }

    /// <summary>
    /// 将指定Component上Tween组件动画播放
    /// </summary>
    /// <param name="component"></param>
    /// <param name="forceEnable">是否强制开始</param>
    public static void ReplayTweens(this Component component, bool forceEnable = false)
    {
        // Same replay rule as the GameObject overload, on the component's object.
        foreach (var item in component.GetComponents<CommonCode.Tween>())
        {
            if (forceEnable)
                item.enabled = true;

            item.replay();
        }
    }

    #endregion

    #region TableKV

    /// <summary>
    /// 根据KEY获取数据
    /// </summary>
    public static T FindKeyVal<T>(this CommonCode.KeyVal<T>[] array, string key, T defaultValue = default)
    {
        // Keys are compared ordinally with ==, the first match wins, and no match returns
        // defaultValue.
        if (array.Length == 0) return defaultValue;

        foreach (var d in array)
        {
            if (d._key == key) return d._val;
        }

        return defaultValue;
    }

    /// <summary>
    /// 根据序数获取数据
    /// </summary>
    public static T FindKeyVal<T>(this CommonCode.KeyVal<T>[] array, int index = 0, T defaultValue = default)
    {
        // The index form is bounds-checked and returns defaultValue outside the array.
        if (index >= 0 && index < array.Length)
            return array[index]._val;

        return defaultValue;
    }

    /// <summary>
    /// 根据KEY获取数据
    /// </summary>
    public static T FindKeyVal<T>(this CommonCode.KeyRef<T>[] array, string key, T defaultValue = default)
    {
        // Same key search as the KeyVal overload.
        if (array.Length == 0) return defaultValue;

        foreach (var d in array)
        {
            if (d._key == key) return d._val;
        }

        return defaultValue;
    }

    /// <summary>
    /// 根据序数获取数据
    /// </summary>
    public static T FindKeyVal<T>(this CommonCode.KeyRef<T>[] array, int index = 0, T defaultValue = default)
    {
        // Same bounds-checked index read as the KeyVal overload.
        if (index >= 0 && index < array.Length)
            return array[index]._val;

        return defaultValue;
    }

    #endregion

    #region GenericType

    /// <summary>
    /// 强制类型转换，失败返回传入的默认值
    /// </summary>
    public static T CastTo<T>(this object value, T defaultValue = default)
    {
        try
        {
            // Same conversion path as ReadOr: null and non-primitive values are only cast,
            // primitives and strings go through Convert.ChangeType to defaultValue's runtime type,
            // and any exception returns defaultValue.
            var code = Convert.GetTypeCode(value);

            switch (code)
            {
                case TypeCode.Empty:
                case TypeCode.Object:
                    return (T)value;
            }

            // A string "7" with default 0 converts to 7.
            return (T)Convert.ChangeType(value, defaultValue.GetType());
        }
        catch
        {
            return defaultValue;
        }
    }

    #endregion

    #region Action

    public static void ForEach(this int count, Action<int> action)
    {
        // A count of 0 or below runs the action no times.
        for (var a = 0; a < count; a++)
        {
            action(a);
        }
    }

    public static void ForEach<T>(this T[] array, Action<T, int> action)
    {
        // A null array is ignored instead of throwing.
        if (array == null)
        {
            return;
        }

        for (var a = 0; a < array.Length; a++)
        {
            action(array[a], a);
        }
    }

    #endregion

    #region Reflection

    /// <summary>
    /// 沿继承链查找字段并取值，找不到返回null
    /// </summary>
    public static object GetFieldValue(this object target, string fieldName)
    {
        FieldInfo field = null;

        // The walk up BaseType is needed because GetField with NonPublic doesn't return private
        // fields declared in a base class; the most derived declaration wins.
        for (var type = target.GetType(); type != null; type = type.BaseType)
        {
            field = type.GetField(fieldName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

            if (field != null)
                break;
        }

        // A missing field returns null, the same as a field that holds null.
        if (field == null)
            return null;

        return field.GetValue(target);
    }

    /// <summary>
    /// 沿继承链查找字段并赋值
    /// </summary>
    public static void SetFieldValue(this object target, string fieldName, object value)
    {
        FieldInfo field = null;

        for (var type = target.GetType(); type != null; type = type.BaseType)
        {
            field = type.GetField(fieldName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

            if (field != null)
                break;
        }

        // A missing field is a silent no-op; for a struct passed in, only the boxed copy is
        // changed, not the caller's variable.
        if (field == null)
            return;

        field.SetValue(target, value);
    }

    /// <summary>
    /// 沿继承链查找属性并取值，找不到返回null
    /// </summary>
    public static object GetPropertyValue(this object target, string propertyName)
    {
        PropertyInfo property = null;

        // Same base-type walk as GetFieldValue, for properties.
        for (var type = target.GetType(); type != null; type = type.BaseType)
        {
            property = type.GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

            if (property != null)
                break;
        }

        // A missing property returns null, the same as a property whose value is null.
        if (property == null)
            return null;

        return property.GetValue(target, null);
    }

    /// <summary>
    /// 沿继承链查找属性并赋值
    /// </summary>
    public static void SetPropertyValue(this object target, string propertyName, object value)
    {
        PropertyInfo property = null;

        for (var type = target.GetType(); type != null; type = type.BaseType)
        {
            property = type.GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

            if (property != null)
                break;
        }

        if (property == null)
            return;

        // A property without a setter makes SetValue throw ArgumentException.
        property.SetValue(target, value, null);
    }

    #endregion

    #region Localization

    public static string Localize(this string key)
    {
        // The lookup itself is done by CommonCode.LangPack.GetLang.
        return CommonCode.LangPack.GetLang(key);
    }

    /// <summary>
    /// 设置文本，字体不为空且不同时替换字体
    /// </summary>
    public static void SetText(this Text text, string value, Font font = null)
    {
        // The font is replaced only when given and different, so repeated calls with the same font
        // don't reassign it.
        if (font != null && text.font != font)
        {
            text.font = font;
        }

        text.text = value;
    }

    /// <summary>
    /// 设置本地化文本，字体不为空且不同时替换字体
    /// </summary>
    public static void SetLocalizedText(this Text text, string key, Font font = null)
    {
        // Same font rule as SetText; the shown text is the localized value of key.
        if (font != null && text.font != font)
        {
            text.font = font;
        }

        text.text = Localize(key);
    }

    public static string LocalizeDesc(this string key)
    {
        // "sword" is looked up as "sword_desc".
        return Localize(key + "_desc");
    }

    public static string LocalizeName(this string key)
    {
        // "sword" is looked up as "sword_name".
        return Localize(key + "_name");
    }

    #endregion

    #region Runner

    public static bool HasKey(this string key)
    {
        // The answer comes from SharedRunner.HasKey.
        return SharedRunner.HasKey(key);
    }

    public static void Schedule(this string key, Func<bool> func, float delay = -1f)
    {
        // The default delay of −1 is passed on as it stands.
        SharedRunner.RunWhile(key, func, delay);
    }

    public static void Cancel(this string key)
    {
        // Stopping is done by SharedRunner.StopKeyed.
        SharedRunner.StopKeyed(key);
    }

    public static void CancelAllContaining(this string text)
    {
        // Stopping by text is done by SharedRunner.StopAllContaining.
        SharedRunner.StopAllContaining(text);
    }

    #endregion

    #region Sound

    public static void PlayAmbient(this string name)
    {
        // Ambient clips load from "audio/amb/" plus the name.
        var clip = GetAudioClip(name, "audio/amb/", false);
        CommonCode.SoundManager.Instance.playAmbSnd(clip);
    }

    public static void PlaySound(this AudioClip clip, float delay = -1f, float volume = 1f)
    {
        CommonCode.SoundManager.Instance.playSnd(clip, delay, volume);
    }

    /// <summary>
    /// 先在音效目录查找，找不到再到语音目录查找
    /// </summary>
    public static void PlaySound(this string name, float delay = -1f, float volume = 1f)
    {
        // A null or empty name plays nothing and skips both loads.
        if (IsEmpty(name))
            return;

        // The sound folder is tried first and the "audio/cv/" folder second; if both miss, a null
        // clip is still passed to playSnd.
        var clip = GetAudioClip(name, "audio/snd/", false);

        if (clip == null)
            clip = GetAudioClip(name, "audio/cv/", false);

        CommonCode.SoundManager.Instance.playSnd(clip, delay, volume);
    }

    #endregion

    #region Mod values

    public static float GetModValue<E>(this object[] values, E index, float defaultValue) where E : struct
    {
        // An enum's GetHashCode gives its underlying value for an int-based enum, so a member with
        // value 2 uses slot 2; slots line up only when the values run 0 to n−1.
        var slot = index.GetHashCode();

        // Numeric slots hold a RefVal<float> box rather than a bare float; any other content, null
        // included, returns defaultValue.
        if (values[slot] is CommonCode.RefVal<float> value)
            return value._val;

        return defaultValue;
    }

    public static int GetModValue<E>(this object[] values, E index, int defaultValue) where E : struct
    {
        var slot = index.GetHashCode();

        // The stored float is truncated toward zero: 2.9 gives 2 and −2.9 gives −2.
        if (values[slot] is CommonCode.RefVal<float> value)
            return (int)value._val;

        return defaultValue;
    }

    public static void SetModValue<E>(this object[] values, E index, float value) where E : struct
    {
        var slot = index.GetHashCode();

        // An existing box is updated in place, so anyone holding that RefVal sees the new value;
        // only an empty or non-numeric slot gets a new box, replacing a string there.
        if (!(values[slot] is CommonCode.RefVal<float> current))
        {
            values[slot] = new CommonCode.RefVal<float>(value);

            return;
        }

        current._val = value;
    }

    public static string GetModValue<E>(this object[] values, E index, string defaultValue) where E : struct
    {
        var slot = index.GetHashCode();

        // Only a string slot counts; a numeric box returns defaultValue.
        if (values[slot] is string value)
            return value;

        return defaultValue;
    }

    public static void SetModValue<E>(this object[] values, E index, string value) where E : struct
    {
        var slot = index.GetHashCode();
        // Overwrites whatever the slot holds, a numeric box included.
        values[slot] = value;
    }

    /// <summary>
    /// 将数值复制到目标，长度不一致时输出提示
    /// </summary>
    public static void CopyModValues(this object[] source, object[] target)
    {
        // Mismatched lengths log a message and copy nothing.
        if (source.Length != target.Length)
        {
            Log("copy len not match");

            return;
        }

        for (var i = 0; i < source.Length; i++)
        {
            var item = source[i];

            // Nulls and strings are copied as references.
            if (item == null || item is string)
            {
                target[i] = item;
            }
            else
            {
                // Any other item is taken as a RefVal<float>; the target's existing box is updated
                // in place so references to it stay valid, otherwise a new box is made, so source
                // and target never share one.
                var value = item as CommonCode.RefVal<float>;

                if (target[i] is CommonCode.RefVal<float> existing)
                    existing._val = value._val;
                else
                    target[i] = new CommonCode.RefVal<float>(value._val);
            }
        }
    }

    public static string[] ToStringArray(this object[] values)
    {
        var result = new string[values.Length];

        for (var i = 0; i < values.Length; i++)
        {
            // Numeric boxes print their float, and null slots become empty strings.
            if (values[i] is CommonCode.RefVal<float> value)
                result[i] = value._val.ToString();
            else
                result[i] = values[i]?.ToString() ?? "";
        }

        return result;
    }

    public static object[] ParseModTable<E>(this string text) where E : struct
    {
        // Entries are separated by commas, as in "speed=1.5, name=fast".
        return ParseModTable<E>(SplitTrimmed(text, ','));
    }

    /// <summary>
    /// 解析 "枚举名=值" 形式的数据，数字存为 float，其余存为 string
    /// </summary>
    public static object[] ParseModTable<E>(this string[] lines) where E : struct
    {
        var key = default(E);
        // One slot per declared member of E; the slot each value lands in comes from SetModValue.
        var values = new object[EnumCount(key)];

        for (var i = 0; i < lines.Length; i++)
        {
            var parts = lines[i].Trim().Split('=');

            // Lines without '=' are skipped and leave their slot untouched.
            if (parts.Length < 2)
                continue;

            var name = parts[0].Trim();
            var text = parts[1].Trim();

            // An unknown name is logged by ParseEnum and yields default(E), so its value goes into
            // that member's slot.
            key = ParseEnum<E>(name);

            // An empty value leaves the slot as it was, null for a fresh table.
            if (text.Length > 0)
            {
                switch (text[0])
                {
                    case '-':
                    case '0':
                    case '1':
                    case '2':
                    case '3':
                    case '4':
                    case '5':
                    case '6':
                    case '7':
                    case '8':
                    case '9':
                        // A leading '-' or digit marks a number, and a failed parse such as "-abc"
                        // stores 0. With an enum {speed, name}, "speed=1.5, name=fast" gives
                        // [RefVal 1.5, "fast"].
                        float.TryParse(text, out var number);
                        SetModValue(values, key, number);

                        break;

                    default:
                        SetModValue(values, key, text);

                        break;
                }
            }
        }

        return values;
    }

    public static void LogModTable<E>(this object[] values) where E : struct
    {
        var builder = new StringBuilder();

        for (var i = 0; i < values.Length; i++)
        {
            // Unboxing the boxed int as E works when E's underlying type is int; each line reads
            // "name = value".
            var key = (E)(object)i;
            builder.Append(key).Append(" = ").Append(values[i]).Append('\n');
        }

        // Removes the final newline before logging.
        builder.Remove(builder.Length - 1, 1);
        Log(builder.ToString());
    }

    public static E ParseEnum<E>(this string text, string context = "") where E : struct
    {
        try
        {
            // Enum.Parse is case-sensitive and also accepts numeric strings; on failure the text,
            // the type name and the context are logged in red and default(E) is returned.
            return (E)Enum.Parse(typeof(E), text);
        }
        catch
        {
            Log(string.Format("can't cast {0} to {1}\n({2})", text, typeof(E).Name, context), Color.red);

            return default;
        }
    }

    public static int EnumCount<E>(this E value) where E : struct
    {
        // Counts the declared members through Enum.GetValues, members sharing a value included.
        return Enum.GetValues(value.GetType()).Length;
    }

    #endregion

    /// <summary>
    /// Forwards to the array PickWeighted with the same minWeight rule.
    /// </summary>
    public static T ijjjijijijjijijjiijjjiiiijjjijjjiiiijijiijijjji<T>(this T[] array, int minWeight = 0) where T : IIndexed
    {
        return PickWeighted(array, minWeight);
    }

    /// <summary>
    /// Forwards to the list PickWeighted with the same minWeight rule.
    /// </summary>
    public static T ijjjijijijjijijjiijjjiiiijjjijjjiiiijijiijijjji<T>(this List<T> list, int minWeight = 0) where T : IIndexed
    {
        return PickWeighted(list, minWeight);
    }

    /// <summary>
    /// Forwards to the PickWeighted overload for a list of tuples.
    /// </summary>
    public static (T, int) ijjjijijijjijijjiijjjiiiijjjijjjiiiijijiijijjji<T>(this List<(T, int)> list, int minWeight = 0)
    {
        return PickWeighted(list, minWeight);
    }

    /// <summary>
    /// Forwards to the PickWeighted overload for an array of tuples.
    /// </summary>
    public static (T, int) ijjjijijijjijijjiijjjiiiijjjijjjiiiijijiijijjji<T>(this (T, int)[] array, int minWeight = 0)
    {
        return PickWeighted(array, minWeight);
    }

    /// <summary>
    /// Forwards to DeepCopy, with its serialization requirements.
    /// </summary>
    public static T ijjjijijjiijjjijjjiiijijjjijjijjjjiiiijiijjijji<T>(this T source)
    {
        return DeepCopy(source);
    }

    /// <summary>
    /// Forwards to the int Min.
    /// </summary>
    public static int ijjijjjijjiiijijiiijijiiiiijijjiiiiijjjjiiiijji(this int value, int other)
    {
        return Min(value, other);
    }

    /// <summary>
    /// Forwards to the float Min.
    /// </summary>
    public static float ijjijjjijjiiijijiiijijiiiiijijjiiiiijjjjiiiijji(this float value, float other)
    {
        return Min(value, other);
    }

    /// <summary>
    /// Forwards to the int Clamp.
    /// </summary>
    public static int ijjjjijijijijjiiijjjjijijjjjiijjijiijjiiijijiji(this int value, int min, int max)
    {
        return Clamp(value, min, max);
    }

    /// <summary>
    /// Forwards to the float Clamp.
    /// </summary>
    public static float ijjjjijijijijjiiijjjjijijjjjiijjijiijjiiijijiji(this float value, float min, float max)
    {
        return Clamp(value, min, max);
    }

    /// <summary>
    /// Forwards to Log with the same color and prefix rules.
    /// </summary>
    public static void jijjjijijiiijijijjiiiijijiiiiijjijjjijiiiijjjji(this object tipText, Color color = default, string prefix = "")
    {
        Log(tipText, color, prefix);
    }

    /// <summary>
    /// Forwards to PickWeightedIndex, returning 0 on empty or all non-positive weights.
    /// </summary>
    public static int jjjiijjjijjiijjjiiiijjijiiijiiijiiiijijiiijijji(this int[] weights)
    {
        return PickWeightedIndex(weights);
    }
}
