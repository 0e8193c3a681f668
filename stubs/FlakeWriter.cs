// Stand-in for CUETools' FLAKE writer (not served here), encoding 16-bit PCM through libFLAC.
// Padding is not acted on; libFLAC writes no seek table.
using System.Runtime.InteropServices;

namespace CUETools.Codecs.FLAKE;

public class FlakeWriterSettings
{
    public string EncoderMode { get; set; }
    public AudioPCMConfig PCM { get; set; }
    public int Padding { get; set; }
}

public class FlakeWriter
{
    private delegate void ProgressCallback(IntPtr encoder, ulong bytes, ulong samples, uint frames, uint estimate, IntPtr data);

    private readonly ProgressCallback progress;
    private IntPtr encoder;

    public FlakeWriterSettings Settings { get; }
    public bool DoSeekTable { get; set; }
    public int TotalSize { get; private set; }

    /// <summary>
    /// The io stream is ignored here and the encoder always writes to path, whereas the CUETools
    /// writer writes to a stream when one is passed.
    /// </summary>
    public FlakeWriter(string path, Stream io, FlakeWriterSettings settings)
    {
        Settings = settings;
        encoder = FLAC__stream_encoder_new();
        FLAC__stream_encoder_set_channels(encoder, settings.PCM.ChannelCount);
        FLAC__stream_encoder_set_sample_rate(encoder, settings.PCM.SampleRate);
        FLAC__stream_encoder_set_compression_level(encoder, int.Parse(settings.EncoderMode));
        progress = (_, bytes, _, _, _, _) => TotalSize = (int)bytes;
        if (FLAC__stream_encoder_init_file(encoder, path, progress, IntPtr.Zero) != 0)
            throw new IOException(path);
    }

    public void Write(AudioBuffer buffer)
    {
        // Samples are always read as 16-bit little-endian values, whatever PCM.BitsPerSample says.
        var samples = new int[buffer.Length * buffer.PCM.ChannelCount];
        for (int i = 0; i < samples.Length; i++)
            samples[i] = BitConverter.ToInt16(buffer.Bytes, i * 2);
        if (!FLAC__stream_encoder_process_interleaved(encoder, samples, buffer.Length))
            throw new IOException("FLAC encoding failed");
    }

    public void Close()
    {
        if (encoder == IntPtr.Zero)
            return;

        FLAC__stream_encoder_finish(encoder);
        FLAC__stream_encoder_delete(encoder);
        encoder = IntPtr.Zero;
    }

    [DllImport("FLAC")] static extern IntPtr FLAC__stream_encoder_new();
    [DllImport("FLAC")] static extern bool FLAC__stream_encoder_set_channels(IntPtr encoder, int value);
    [DllImport("FLAC")] static extern bool FLAC__stream_encoder_set_sample_rate(IntPtr encoder, int value);
    [DllImport("FLAC")] static extern bool FLAC__stream_encoder_set_compression_level(IntPtr encoder, int value);
    [DllImport("FLAC")] static extern int FLAC__stream_encoder_init_file(IntPtr encoder, string path, ProgressCallback progress, IntPtr data);
    [DllImport("FLAC")] static extern bool FLAC__stream_encoder_process_interleaved(IntPtr encoder, int[] samples, int frames);
    [DllImport("FLAC")] static extern bool FLAC__stream_encoder_finish(IntPtr encoder);
    [DllImport("FLAC")] static extern void FLAC__stream_encoder_delete(IntPtr encoder);
}
