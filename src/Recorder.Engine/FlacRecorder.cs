/*
 * Encodes queued PCM into a FLAC file through FlakeWriter, using 16-bit samples at the given rate
 * and channel count. The constructor builds the writer and starts the background thread. Stop
 * waits for that thread before closing the writer, so all queued data is written first.
 */
using CUETools.Codecs;
using CUETools.Codecs.FLAKE;
using System.IO;

namespace RecorderEngine
{
    public class FlacRecorder : BaseRecorder
    {
        private readonly FlakeWriter flacWriter;
        private readonly AudioPCMConfig pcmConfig;

        public override int Length
        {
            get => flacWriter.TotalSize / 1024;
        }

        public FlacRecorder(string filename, int sampleRate, int channelCount, int mp3Bitrate) : base(filename)
        {
            pcmConfig = new AudioPCMConfig(16, channelCount, sampleRate);
            var setting = new FlakeWriterSettings
            {
                EncoderMode = "5",
                PCM = pcmConfig
            };
            // The output path keeps the given name, but its extension becomes .flac.
            flacWriter = new FlakeWriter(Path.ChangeExtension(filename, ".flac"), null, setting);
            flacWriter.Settings.Padding = 1;
            flacWriter.DoSeekTable = false;

            Start();
        }

        public override void Stop()
        {
            base.Stop();
            flacWriter.Close();
        }

        protected override void EncodeData(byte[] pcmdata)
        {
            // The sample count per channel is bytes / (2 × channels): e.g. 4096 bytes of stereo
            // data give 1024 samples.
            var buffer = new AudioBuffer(pcmConfig, pcmdata, pcmdata.Length / (2 * pcmConfig.ChannelCount));
            flacWriter.Write(buffer);
        }

        public override void Dispose()
        {
            Stop();
            base.Dispose();
        }
    }
}
