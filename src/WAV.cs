using System;

/// <summary>
/// Reads a RIFF/WAVE file held in memory: its channel count, sample rate and 16-bit PCM samples
/// as floats in [-1, 1]. LeftChannel holds the first channel and StereoChannel the samples of a
/// two-channel file interleaved left, right.
/// </summary>
public class WAV
{
    public float[] LeftChannel { get; private set; }
    public float[] StereoChannel { get; private set; }
    public int ChannelCount { get; private set; }
    public int SampleCount { get; private set; }
    public int Frequency { get; private set; }

    public WAV(byte[] wav)
    {
        // The chunks after "RIFF", its size and "WAVE" start at byte 12
        int pos = 12;
        while (pos + 8 <= wav.Length)
        {
            string chunkId = System.Text.Encoding.ASCII.GetString(wav, pos, 4);
            int chunkSize = BitConverter.ToInt32(wav, pos + 4);
            pos += 8;
            if (chunkId == "fmt ")
            {
                ChannelCount = BitConverter.ToInt16(wav, pos + 2);
                Frequency = BitConverter.ToInt32(wav, pos + 4);
            }
            else if (chunkId == "data")
            {
                int sampleTotal = Math.Min(chunkSize, wav.Length - pos) / 2;
                SampleCount = sampleTotal / ChannelCount;
                LeftChannel = new float[SampleCount];
                if (ChannelCount == 2)
                {
                    StereoChannel = new float[SampleCount * 2];
                }
                for (int i = 0; i < SampleCount * ChannelCount; i++)
                {
                    float sample = BitConverter.ToInt16(wav, pos + i * 2) / 32768f;
                    if (i % ChannelCount == 0)
                    {
                        LeftChannel[i / ChannelCount] = sample;
                    }
                    if (ChannelCount == 2)
                    {
                        StereoChannel[i] = sample;
                    }
                }
                return;
            }
            // Chunks are padded to an even size
            pos += chunkSize + (chunkSize & 1);
        }
    }
}
