using System;
using System.IO;
using FENRELIX.Code.Platform;

namespace FENRELIX.Code.Network
{
    /// <summary>
    /// Plays back a recorded client session (a ".clientreplay" file in Root) in place of live
    /// network traffic. The file is a sequence of records: the milliseconds since the previous
    /// message (int32), the message size (int32), then the message bytes, little-endian.
    /// </summary>
    public static class ClientReplay
    {
        private static byte[] s_data;
        private static int s_position;

        /// <summary>
        /// The user data folder's Replays, made when missing.
        /// </summary>
        public static string Root { get { return Directory.CreateDirectory(Path.Combine(PlatformService.GetUserDataPath(), "Replays")).FullName; } }

        public static bool IsPlayback { get; private set; }

        /// <summary>
        /// Starts playing the file back; a file that cannot be read leaves playback off.
        /// </summary>
        public static void LoadPlayback(string fileName)
        {
            string path = Path.IsPathRooted(fileName) ? fileName : Path.Combine(Root, fileName);
            try
            {
                s_data = File.ReadAllBytes(path);
                s_position = 0;
                IsPlayback = true;
                Log.Info("Playing back {0}", path);
            }
            catch (Exception e)
            {
                Log.Error("Cannot play back {0}: {1}", path, e.Message);
                StopPlayback();
            }
        }

        /// <summary>
        /// Copies the next recorded message into msg, ready to read. Returns false, and ends
        /// playback, at the end of the recording or at a damaged record.
        /// </summary>
        public static bool Playback(ref NetworkMessage msg, out int deltaTime)
        {
            deltaTime = 0;
            if (!IsPlayback || s_position + 8 > s_data.Length)
            {
                StopPlayback();
                return false;
            }

            deltaTime = BitConverter.ToInt32(s_data, s_position);
            int size = BitConverter.ToInt32(s_data, s_position + 4);
            if (size < 0 || s_position + 8 + size > s_data.Length)
            {
                StopPlayback();
                return false;
            }

            if (msg.Data == null || msg.Data.Length < size)
            {
                msg.Data = new byte[size];
                msg.Capacity = size;
            }
            Buffer.BlockCopy(s_data, s_position + 8, msg.Data, 0, size);
            msg.Start = 0;
            msg.Size = size;
            msg.ReadCount = 0;
            s_position += 8 + size;
            return true;
        }

        private static void StopPlayback()
        {
            IsPlayback = false;
            s_data = null;
            s_position = 0;
        }
    }
}
