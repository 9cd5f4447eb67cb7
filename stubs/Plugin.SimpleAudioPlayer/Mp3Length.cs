// Stand-in helper for Plugin.SimpleAudioPlayer: estimates an MP3 clip's length so IsPlaying can end.
using System;

namespace Plugin.SimpleAudioPlayer
{
    static class Mp3Length
    {
        // Kbit/s for MPEG-1 and MPEG-2/2.5 Layer III, by the header's bitrate index.
        static readonly int[] Mpeg1 = { 0, 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320 };
        static readonly int[] Mpeg2 = { 0, 8, 16, 24, 32, 40, 48, 56, 64, 80, 96, 112, 128, 144, 160 };

        /// <summary>Length from the first frame's bitrate (constant bitrate assumed); zero if it is not an MP3.</summary>
        public static TimeSpan Of(byte[] data)
        {
            int i = 0;
            // An ID3v2 tag: "ID3", version, flags, then a 4-byte size of 7 bits each.
            if (data.Length >= 10 && data[0] == 'I' && data[1] == 'D' && data[2] == '3')
                i = 10 + (data[6] << 21 | data[7] << 14 | data[8] << 7 | data[9]);
            for (; i + 4 <= data.Length; i++)
            {
                if (data[i] != 0xFF || (data[i + 1] & 0xE0) != 0xE0)
                    continue;
                int version = (data[i + 1] >> 3) & 3;      // 3 = MPEG-1
                int layer = (data[i + 1] >> 1) & 3;        // 1 = Layer III
                int index = data[i + 2] >> 4;
                if (version == 1 || layer != 1 || index == 0 || index == 15)
                    continue;
                int kbps = (version == 3 ? Mpeg1 : Mpeg2)[index];
                return TimeSpan.FromSeconds((data.Length - i) * 8.0 / (kbps * 1000));
            }
            return TimeSpan.Zero;
        }
    }
}
