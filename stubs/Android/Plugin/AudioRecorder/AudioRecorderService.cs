// Stand-in of the library Plugin.AudioRecorder: AudioRecorderService records from the device's "microphone" (a short blank WAV file).
using System;
using System.IO;
using System.Threading.Tasks;

namespace Plugin.AudioRecorder
{
    public class AudioRecorderService
    {
        private const int SampleRate = 16000;
        private const int MaxSeconds = 60;

        private readonly object _gate = new object();
        private TaskCompletionSource<string> _recording;
        private DateTime _startedAt;
        private string _filePath;

        public bool StopRecordingOnSilence { get; set; } = true;
        public bool StopRecordingAfterTimeout { get; set; } = true;

        public bool IsRecording
        {
            get { lock (_gate) return _recording != null; }
        }

        /// <summary>
        /// Starts recording. The returned task completes once recording has started; the task it
        /// gives completes with the WAV file's path when the recording stops (StopRecording).
        /// Needs the RECORD_AUDIO permission.
        /// </summary>
        public Task<Task<string>> StartRecording()
        {
            if (!StandIn.Device.IsGranted("android.permission.RECORD_AUDIO"))
                return Task.FromException<Task<string>>(new Java.Lang.IllegalStateException("startRecording() called on an uninitialized AudioRecord."));
            lock (_gate)
            {
                if (_recording != null)
                    return Task.FromResult<Task<string>>(_recording.Task);
                _recording = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
                _startedAt = DateTime.UtcNow;
                StandIn.Device.Report("log", "microphone: recording");
                return Task.FromResult<Task<string>>(_recording.Task);
            }
        }

        /// <summary>Stops the recording and writes the file; the recording's task then completes with its path.</summary>
        public Task StopRecording(bool continueProcessing = true)
        {
            TaskCompletionSource<string> recording;
            TimeSpan length;
            lock (_gate)
            {
                recording = _recording;
                _recording = null;
                length = DateTime.UtcNow - _startedAt;
            }
            if (recording == null)
                return Task.CompletedTask;
            try
            {
                var path = WriteBlankWav(length);
                StandIn.Device.Report("log", $"microphone: stopped, {Path.GetFileName(path)} {length.TotalSeconds:0.0} s");
                recording.TrySetResult(continueProcessing ? path : null);
            }
            catch (Exception ex)
            {
                recording.TrySetException(ex);
            }
            return Task.CompletedTask;
        }

        public string GetAudioFilePath()
        {
            lock (_gate)
                return _filePath;
        }

        public Stream GetAudioFileStream()
        {
            var path = GetAudioFilePath();
            return path == null ? null : new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        }

        /// <summary>16 kHz 16-bit mono silence as long as the recording (at most a minute), in the app's cache folder.</summary>
        private string WriteBlankWav(TimeSpan length)
        {
            var folder = Path.Combine(StandIn.Device.DataDir ?? Path.GetTempPath(), "cache");
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, "recording.wav");
            var seconds = Math.Min(Math.Max(length.TotalSeconds, 0), MaxSeconds);
            var dataBytes = (int)(seconds * SampleRate) * 2;
            using (var writer = new BinaryWriter(File.Create(path)))
            {
                writer.Write("RIFF"u8.ToArray());
                writer.Write(36 + dataBytes);
                writer.Write("WAVE"u8.ToArray());
                writer.Write("fmt "u8.ToArray());
                writer.Write(16);
                writer.Write((short)1);            // PCM
                writer.Write((short)1);            // mono
                writer.Write(SampleRate);
                writer.Write(SampleRate * 2);      // bytes per second
                writer.Write((short)2);            // block align
                writer.Write((short)16);           // bits per sample
                writer.Write("data"u8.ToArray());
                writer.Write(dataBytes);
                writer.Write(new byte[dataBytes]);
            }
            lock (_gate)
                _filePath = path;
            return path;
        }
    }
}
