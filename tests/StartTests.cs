/*
 * Covers startup and low-level helpers. These include the JsonHelper array round trip, file
 * creation on first start with an encrypted account code, and recovery from a corrupt code. WAV
 * parsing and MP3 decoding through NAudioPlayer are also tested. AccountParts needs a loaded
 * FileSystemManager; it decrypts the stored accountCode and splits its fields on '|'.
 */
using System;
using System.IO;
using NAudio.Utils;
using NAudio.Wave;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class StartTests
{
    /// <summary>
    /// Serializable so JsonUtility, under JsonHelper, writes its public fields.
    /// </summary>
    [Serializable]
    private class Item
    {
        public string Song;
        public float Speed;
    }

    private static string[] AccountParts(Host host)
    {
        string code = JsonUtility.FromJson<UserSettings>(host.Read("Playlists", "settings.json")).accountCode;
        return Host.Find<FileSystemManager>().Decrypt(code).Split('|');
    }

    [Fact]
    public void JsonHelperRoundTripsAnArrayAndReadsNothingAsEmpty()
    {
        // B's Speed stays at its default 0.
        string json = JsonHelper.ToJson(new[] { new Item { Song = "A", Speed = 1.5f }, new Item { Song = "B" } });
        Item[] items = JsonHelper.getJsonArray<Item>(json);
        Assert.Equal(new[] { "A", "B" }, new[] { items[0].Song, items[1].Song });
        Assert.Equal(1.5f, items[0].Speed);
        // Empty input yields an empty array rather than null.
        Assert.Empty(JsonHelper.getJsonArray<Item>(""));
        // The pretty-print flag still yields text that starts with "[" and parses back.
        string pretty = JsonHelper.ToJson(new[] { new Item { Song = "A" } }, true);
        Assert.StartsWith("[", pretty);
        Assert.Equal("A", JsonHelper.getJsonArray<Item>(pretty)[0].Song);
    }

    [Fact]
    public void FirstStartMakesTheFilesAndOpensSettingsWithAFreeAccount()
    {
        using (Host host = new Host())
        {
            host.Run();
            Assert.Equal("settings", SceneManager.GetActiveScene().name);
            Assert.Equal("[]", host.Read("Playlists", "playlists.txt"));
            string[] parts = AccountParts(host);
            // Four fields: the first is the device id and the last the account kind.
            Assert.Equal(4, parts.Length);
            Assert.Equal(SystemInfo.deviceUniqueIdentifier, parts[0]);
            Assert.Equal("free", parts[3]);
            Assert.Contains("FREE ACCOUNT", Host.Find<FileSystemManager>().accountDisplay.text);
        }
    }

    [Fact]
    public void ABrokenAccountCodeEndsAsAFreeAccountAndAnExpiredOneShowsTheUpgradeButton()
    {
        using (Host host = new Host())
        {
            host.Run();
            string settings = host.Read("Playlists", "settings.json");
            string code = JsonUtility.FromJson<UserSettings>(settings).accountCode;
            // Only the code is replaced in the raw text, so the other settings survive.
            File.WriteAllText(host.Path("Playlists", "settings.json"), settings.Replace(code, "not-a-code"));
            // The next load logs the failure and writes a free account back.
            Assert.Contains("Failed to decrypt account data", host.Run("load tracks", "wait 0.1"));
            Assert.Equal("free", AccountParts(host)[3]);
            Assert.Contains("FREE ACCOUNT", Host.Find<FileSystemManager>().accountDisplay.text);
            host.Run("load playlists", "wait 0.1");
            Assert.Contains("FREE ACCOUNT", Host.Find<FileSystemManager>().accountDisplay.text);
            Assert.True(Host.Find<Navigation>().upGrade.gameObject.activeSelf);
        }
    }

    [Fact]
    public void WavReadsStereoAndMonoSamples()
    {
        MemoryStream stereo = new MemoryStream();
        // The writer is disposed before reading so the wav header is complete. IgnoreDisposeStream
        // keeps that disposal from closing the MemoryStream.
        using (WaveFileWriter writer = new WaveFileWriter(new IgnoreDisposeStream(stereo), new WaveFormat(22050, 16, 2)))
        {
            // Samples interleave left and right, so four samples make two frames, and the left
            // channel is 0.5 and 1.
            writer.WriteSample(0.5f);
            writer.WriteSample(-0.25f);
            writer.WriteSample(1f);
            writer.WriteSample(0f);
        }
        WAV wav = new WAV(stereo.ToArray());
        Assert.Equal(2, wav.ChannelCount);
        Assert.Equal(22050, wav.Frequency);
        Assert.Equal(2, wav.SampleCount);
        Assert.Equal(new[] { 0.5f, -0.25f, 1f, 0f }, wav.StereoChannel, new FloatComparer());
        Assert.Equal(new[] { 0.5f, 1f }, wav.LeftChannel, new FloatComparer());

        // Host.Wav writes mono; 4000 samples for 0.5 s means a rate of 8000 Hz.
        string mono = Host.Wav(Path.GetTempFileName(), 0.5f);
        WAV monoWav = new WAV(File.ReadAllBytes(mono));
        File.Delete(mono);
        Assert.Equal(1, monoWav.ChannelCount);
        Assert.Equal(4000, monoWav.LeftChannel.Length);
        // Mono data fills only LeftChannel.
        Assert.Null(monoWav.StereoChannel);
    }

    [Fact]
    public void FromMp3DataDecodesStereoAndMonoMp3ToClipsOfTheirSound()
    {
        // 0.3 s of a 440 Hz sine, stereo at 44.1 kHz, and of a 1000 Hz sine, mono at 22.05 kHz, made by lame
        AssertSine(NAudioPlayer.FromMp3Data(File.ReadAllBytes(DataFile("stereo-440.mp3"))), 2, 44100, 440);
        AssertSine(NAudioPlayer.FromMp3Data(File.ReadAllBytes(DataFile("mono-1000.mp3"))), 1, 22050, 1000);
    }

    private static string DataFile(string name)
    {
        return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", name);
    }

    /// <summary>
    /// Checks channels, rate and length, then counts the sine's cycles to confirm the decoded
    /// sound. Expected counts are 0.3 × 440 = 132 and 0.3 × 1000 = 300, each ± 5.
    /// </summary>
    private static void AssertSine(AudioClip clip, int channels, int rate, int frequency)
    {
        Assert.Equal(channels, clip.channels);
        Assert.Equal(rate, clip.frequency);
        // The encoder adds its delay and pads the last frame: under three frames in all
        Assert.InRange(clip.samples, (int)(0.3 * rate), (int)(0.3 * rate) + 3 * 1152);
        // The sine's cycles in the first channel, each a rise from below -0.1 to above 0.1
        int cycles = 0;
        bool low = false;
        // Stepping by the channel count reads only the first channel of interleaved data.
        for (int i = 0; i < clip.data.Length; i += channels)
        {
            // The ±0.1 band means small wobbles around zero never count as a cycle.
            if (clip.data[i] < -0.1f)
            {
                low = true;
            }
            else if (low && clip.data[i] > 0.1f)
            {
                cycles++;
                low = false;
            }
        }
        Assert.InRange(cycles, 0.3 * frequency - 5, 0.3 * frequency + 5);
    }

    private class FloatComparer : System.Collections.Generic.IEqualityComparer<float>
    {
        /// <summary>
        /// The tolerance allows for 16-bit rounding of the written samples.
        /// </summary>
        public bool Equals(float a, float b) => Math.Abs(a - b) < 0.001f;
        /// <summary>
        /// A constant hash keeps equal-within-tolerance values in the same bucket.
        /// </summary>
        public int GetHashCode(float f) => 0;
    }
}
