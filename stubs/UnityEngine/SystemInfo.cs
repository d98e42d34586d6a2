// Stand-in for Unity's SystemInfo: this machine's cores and memory; a fixed device id and model.
using System;

namespace UnityEngine
{
    public static class SystemInfo
    {
        public static int processorCount { get { return Environment.ProcessorCount; } }
        public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }
        /// <summary>
        /// Unlike Unity, the graphics, model, frequency and unique-id values are fixed, not read
        /// from the device.
        /// </summary>
        public static int graphicsMemorySize { get { return 1024; } }
        public static string deviceModel { get { return "Host"; } }
        public static string graphicsDeviceName { get { return "None"; } }
        public static string graphicsDeviceVendor { get { return "None"; } }
        public static int processorFrequency { get { return 0; } }
        public static string deviceName { get { return Environment.MachineName; } }
        public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
        public static string deviceUniqueIdentifier { get { return "host-device-0001"; } }
    }
}
