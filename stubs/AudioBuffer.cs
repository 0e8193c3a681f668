// Stand-ins for CUETools.Codecs types (not served here).
namespace CUETools.Codecs;

public record AudioPCMConfig(int BitsPerSample, int ChannelCount, int SampleRate);

public record AudioBuffer(AudioPCMConfig PCM, byte[] Bytes, int Length);
