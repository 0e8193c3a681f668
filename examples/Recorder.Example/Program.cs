// Records a 16-bit PCM WAV to MP3 or FLAC: IN.wav OUT.mp3 [kbps] | OUT.flac
using NAudio.Wave;
using RecorderEngine;

using var reader = new WaveFileReader(args[0]);
var format = reader.WaveFormat;
// Any output name not ending in .flac is written as MP3, at the bitrate given as the third
// argument or 128 by default.
BaseRecorder recorder = args[1].EndsWith(".flac")
    ? new FlacRecorder(args[1], format.SampleRate, format.Channels, 0)
    : new Mp3Recorder(args[1], format.SampleRate, format.Channels, args.Length > 2 ? int.Parse(args[2]) : 128);
var bytes = new byte[format.ConvertLatencyToByteSize(100)];
int read;
while ((read = reader.Read(bytes, 0, bytes.Length)) > 0)
{
    // Each short takes two bytes of the 100 ms chunk, so read / 2 samples take all the bytes that
    // were read.
    var pcm = new short[read / 2];
    Buffer.BlockCopy(bytes, 0, pcm, 0, read);
    recorder.AddPcmData(pcm);
}
recorder.Dispose();
Console.WriteLine($"{args[1]}: {recorder.Length} KB");
