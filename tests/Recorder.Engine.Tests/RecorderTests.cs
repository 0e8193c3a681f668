/*
 * Feeds synthetic 16-bit samples through Mp3Recorder and FlacRecorder, disposes each recorder and
 * checks the file it wrote, including that Length equals the file size in whole kilobytes. FLAC
 * files are checked through the frame count in their STREAMINFO block.
 */
using System.Buffers.Binary;
using Xunit;

namespace RecorderEngine.Tests;

public class RecorderTests
{
    private static short[] Pcm(int samples) => Enumerable.Range(0, samples).Select(i => (short)(i * 97)).ToArray();

    private static long FlacFrames(string path)
    {
        var file = File.ReadAllBytes(path);
        Assert.Equal("fLaC"u8.ToArray(), file[..4]);
        // STREAMINFO follows the 4-byte marker and the 4-byte block header, and the low 36 bits of
        // bytes 18 to 25 hold the number of frames per channel.
        return BinaryPrimitives.ReadInt64BigEndian(file.AsSpan(18)) & 0xFFFFFFFFF;
    }

    [Fact]
    public void Mp3RecorderRecordsAllBuffers()
    {
        var path = Path.GetTempFileName();
        var recorder = new Mp3Recorder(path, 44100, 2, 128);
        for (int i = 0; i < 20; i++)
            recorder.AddPcmData(Pcm(8820));
        recorder.Dispose();

        var file = File.ReadAllBytes(path);
        Assert.Equal(0xFF, file[0]);
        // 20 buffers of 8820 stereo samples make 2 seconds of audio, which at 128 kbps is about
        // 32000 bytes.
        Assert.InRange(file.Length, 31000, 33500);
        Assert.Equal(file.Length / 1024, recorder.Length);
    }

    [Fact]
    public void FlacRecorderRecordsAllBuffersToFlac()
    {
        var path = Path.GetTempFileName();
        var recorder = new FlacRecorder(path, 44100, 2, 0);
        for (int i = 0; i < 10; i++)
            recorder.AddPcmData(Pcm(8192));
        recorder.Stop();
        recorder.Dispose();

        path = Path.ChangeExtension(path, ".flac");
        // 10 buffers of 8192 interleaved samples over 2 channels give 40960 frames.
        Assert.Equal(40960, FlacFrames(path));
        Assert.Equal(new FileInfo(path).Length / 1024, recorder.Length);
    }

    [Fact]
    public void FailedBufferIsLoggedAsWarning()
    {
        var error = new StringWriter();
        Console.SetError(error);
        var path = Path.GetTempFileName();
        var recorder = new FlacRecorder(path, 44100, 1, 0);
        recorder.AddPcmData(Pcm(1000));
        recorder.AddPcmData(null);
        recorder.AddPcmData(Pcm(1000));
        recorder.Dispose();

        Assert.Contains("Warning", error.ToString());
        // Only the two 1000-sample mono buffers reach the file, so recording goes on past the
        // failed one.
        Assert.Equal(2000, FlacFrames(Path.ChangeExtension(path, ".flac")));
    }
}
