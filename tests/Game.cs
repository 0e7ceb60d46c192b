using System;
using System.IO;
using Microsoft.DirectX.Direct3D;

namespace TacticalView.Tests
{
    static class Game
    {
        /// <summary>A device, with the working folder at the repo root, where the game finds sosu/.</summary>
        public static Device Device()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "sosu"))) dir = Path.GetDirectoryName(dir);
            Directory.SetCurrentDirectory(dir);

            return new Device(0, DeviceType.Hardware, null, CreateFlags.SoftwareVertexProcessing);
        }
    }
}
