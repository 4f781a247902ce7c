// Stand-in for UnityEngine.SystemInfo: the machine's facts as the .NET runtime knows them.
using System;

namespace UnityEngine
{
    public enum DeviceType { Unknown, Handheld, Console, Desktop }

    public static class SystemInfo
    {
        public static int processorCount => Environment.ProcessorCount;
        public static string deviceUniqueIdentifier => "standin-" + Environment.MachineName;
        public static string deviceName => Environment.MachineName;
        public static string deviceModel => "StandIn";
        public static DeviceType deviceType => DeviceType.Desktop;
        public static string operatingSystem => Environment.OSVersion.ToString();
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
        /// <summary>
        /// A fixed value, not the graphics memory of the device.
        /// </summary>
        public static int graphicsMemorySize => 1024;
        public static string graphicsDeviceName => "StandIn";
        public static bool supportsImageEffects => true;
        public static bool supportsRenderTextures => true;
        public static int maxTextureSize => 16384;
    }
}
