/*
 * Encodes queued PCM into an MP3 file through NAudio's LAME writer at the given bitrate. The
 * writer reports progress through an event, and the output byte count it reports feeds Length. The
 * constructor starts the background thread, and Stop drains that thread before closing the writer
 * and detaching the handler.
 */
using NAudio.Wave;
using NAudio.Lame;

namespace RecorderEngine
{
    public class Mp3Recorder : BaseRecorder
    {
        private readonly LameMP3FileWriter mp3writer;
        private long totalBytes;
        public override int Length
        {
            get => (int)(totalBytes / 1024);
        }

        public Mp3Recorder(string filename, int sampleRate, int channelCount, int mp3Bitrate) : base(filename)
        {
            mp3writer = new LameMP3FileWriter(filename, new WaveFormat(sampleRate, 16, channelCount), mp3Bitrate);
            mp3writer.OnProgress += Mp3writer_OnProgress;
            Start();
        }

        private void Mp3writer_OnProgress(object writer, long inputBytes, long outputBytes, bool finished)
        {
            // Keeps the output byte count from the latest progress report; Length divides it by
            // 1024, so 5000 bytes read as 4 KB.
            totalBytes = outputBytes;
        }

        public override void Stop()
        {
            base.Stop();
            mp3writer.Close();
            mp3writer.OnProgress -= Mp3writer_OnProgress;
        }

        protected override void EncodeData(byte[] pcmdata)
        {
            // The bytes are already little-endian 16-bit samples, which matches the wave format
            // given to the writer.
            mp3writer.Write(pcmdata, 0, pcmdata.Length);
        }

        public override void Dispose()
        {
            Stop();
            base.Dispose();
            mp3writer.Dispose();
        }
    }
}
