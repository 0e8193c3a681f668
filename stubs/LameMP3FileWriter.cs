// Stand-in for NAudio.Lame (not served here): what Mp3Recorder calls, encoding through libmp3lame.
using NAudio.Wave;
using System.Runtime.InteropServices;

namespace NAudio.Lame;

public class LameMP3FileWriter
{
    private readonly FileStream file;
    private readonly int channels;
    private IntPtr lame;
    private long inputBytes;

    public event Action<object, long, long, bool> OnProgress;

    /// <summary>
    /// The format's encoding and bit depth are not checked and input is always encoded as 16-bit
    /// PCM, while NAudio.Lame also accepts IEEE float input.
    /// </summary>
    public LameMP3FileWriter(string filename, WaveFormat format, int bitRate)
    {
        channels = format.Channels;
        lame = lame_init();
        lame_set_in_samplerate(lame, format.SampleRate);
        lame_set_num_channels(lame, channels);
        lame_set_brate(lame, bitRate);
        lame_set_bWriteVbrTag(lame, 0);
        lame_init_params(lame);
        file = File.Create(filename);
    }

    public void Write(byte[] buffer, int offset, int count)
    {
        var pcm = buffer[offset..(offset + count)];
        var mp3 = new byte[count + 7200];
        file.Write(mp3, 0, channels == 2
            ? lame_encode_buffer_interleaved(lame, pcm, count / 4, mp3, mp3.Length)
            : lame_encode_buffer(lame, pcm, pcm, count / 2, mp3, mp3.Length));
        inputBytes += count;
        OnProgress?.Invoke(this, inputBytes, file.Length, false);
    }

    public void Close()
    {
        if (lame == IntPtr.Zero)
            return;

        var mp3 = new byte[7200];
        file.Write(mp3, 0, lame_encode_flush(lame, mp3, mp3.Length));
        lame_close(lame);
        lame = IntPtr.Zero;
        OnProgress?.Invoke(this, inputBytes, file.Length, true);
        file.Close();
    }

    public void Dispose()
    {
        Close();
    }

    [DllImport("mp3lame")] static extern IntPtr lame_init();
    [DllImport("mp3lame")] static extern int lame_set_in_samplerate(IntPtr lame, int value);
    [DllImport("mp3lame")] static extern int lame_set_num_channels(IntPtr lame, int value);
    [DllImport("mp3lame")] static extern int lame_set_brate(IntPtr lame, int value);
    [DllImport("mp3lame")] static extern int lame_set_bWriteVbrTag(IntPtr lame, int value);
    [DllImport("mp3lame")] static extern int lame_init_params(IntPtr lame);
    [DllImport("mp3lame")] static extern int lame_encode_buffer(IntPtr lame, byte[] left, byte[] right, int samples, byte[] mp3, int size);
    [DllImport("mp3lame")] static extern int lame_encode_buffer_interleaved(IntPtr lame, byte[] pcm, int samples, byte[] mp3, int size);
    [DllImport("mp3lame")] static extern int lame_encode_flush(IntPtr lame, byte[] mp3, int size);
    [DllImport("mp3lame")] static extern int lame_close(IntPtr lame);
}
