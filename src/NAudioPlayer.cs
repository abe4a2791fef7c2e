using System;
using System.IO;
using UnityEngine;
using NAudio.Wave;

public static class NAudioPlayer
{
    public static AudioClip FromMp3Data(byte[] data)
    {
        // Load the data into a stream
        MemoryStream mp3Stream = new MemoryStream(data);
        // Convert the data in the stream to PCM and then to WAV format
        WaveStream pcmStream = WaveFormatConversionStream.CreatePcmStream(new Mp3FileReader(mp3Stream));
        byte[] wavData = AudioMemStream(pcmStream).ToArray();
        WAV wav = new WAV(wavData);

        AudioClip audioClip;
        // Check if the WAV file is stereo or mono
        if (wav.ChannelCount == 2)
        {
            // If it's stereo, we need two channels
            audioClip = AudioClip.Create("Audio File Name", wav.SampleCount, 2, wav.Frequency, false);
            audioClip.SetData(wav.StereoChannel, 0);
        }
        else
        {
            // If it's mono, we only need one channel
            audioClip = AudioClip.Create("Audio File Name", wav.SampleCount, 1, wav.Frequency, false);
            audioClip.SetData(wav.LeftChannel, 0);
        }

        return audioClip;
    }

    private static MemoryStream AudioMemStream(WaveStream waveStream)
    {
        MemoryStream outputStream = new MemoryStream();
        using (WaveFileWriter waveFileWriter = new WaveFileWriter(outputStream, waveStream.WaveFormat))
        {
            byte[] bytes = new byte[waveStream.Length];
            waveStream.Position = 0;
            int read = waveStream.Read(bytes, 0, Convert.ToInt32(waveStream.Length));
            waveFileWriter.Write(bytes, 0, read);
            waveFileWriter.Flush();
        }
        return outputStream;
    }
}
