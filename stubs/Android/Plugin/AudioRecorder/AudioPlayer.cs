// Stand-in of the library Plugin.AudioRecorder: AudioPlayer plays a sound file on the phone's speaker (reported on the device output).
using System;
using System.IO;

namespace Plugin.AudioRecorder
{
    public class AudioPlayer
    {
        public event EventHandler FinishedPlaying;

        /// <summary>
        /// Reports <c>sound: &lt;file name&gt;</c> and raises FinishedPlaying on the main thread once
        /// the file's length (read from a WAV header; 0 otherwise) has passed.
        /// </summary>
        public void Play(string pathToAudioFile)
        {
            if (!File.Exists(pathToAudioFile))
                throw new FileNotFoundException("audio file not found", pathToAudioFile);
            StandIn.Device.Report("sound", Path.GetFileName(pathToAudioFile));
            StandIn.Device.PostDelayed(() => FinishedPlaying?.Invoke(this, EventArgs.Empty), WavLengthMs(pathToAudioFile));
        }

        private static long WavLengthMs(string path)
        {
            try
            {
                using var reader = new BinaryReader(File.OpenRead(path));
                if (reader.BaseStream.Length < 44)
                    return 0;
                var header = reader.ReadBytes(44);
                if (header[0] != 'R' || header[1] != 'I' || header[2] != 'F' || header[3] != 'F' || header[8] != 'W' || header[9] != 'A' || header[10] != 'V' || header[11] != 'E')
                    return 0;
                var bytesPerSecond = BitConverter.ToInt32(header, 28);
                return bytesPerSecond <= 0 ? 0 : (reader.BaseStream.Length - 44) * 1000 / bytesPerSecond;
            }
            catch (IOException)
            {
                return 0;
            }
        }
    }
}
