/*
 * Gives each test its own folder in the temp directory, points PERSISTENT_DATA_PATH at it and sets
 * the current culture. Run feeds the given lines to Program.Run through a swapped Console.In and
 * returns what it wrote to Console.Out. The environment variables, the culture and the console are
 * shared by the whole process, so the assembly turns off parallel test runs. Dispose clears the
 * variables, restores the culture and deletes the folder.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Runs the example on a fresh data folder with typed commands, as a user runs it.</summary>
public sealed class Host : IDisposable
{
    /// <summary>
    /// A new GUID for each instance keeps each test's folder apart from folders left by other runs.
    /// </summary>
    public readonly string Data = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "prompter-test-" + Guid.NewGuid().ToString("N"));

    /// <summary>
    /// Captured at construction so that Dispose can put the culture back.
    /// </summary>
    private readonly CultureInfo oldCulture = CultureInfo.CurrentCulture;

    /// <summary>culture: the device's, e.g. "de-DE", whose decimal separator is a comma.</summary>
    public Host(string culture = null)
    {
        Directory.CreateDirectory(Data);
        Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", Data);
        CultureInfo.CurrentCulture = culture == null ? oldCulture : new CultureInfo(culture);
    }

    /// <summary>Starts the program, types the lines (commands and dialog answers) and returns what it printed.</summary>
    public string Run(params string[] lines)
    {
        TextReader oldIn = Console.In;
        TextWriter oldOut = Console.Out;
        StringWriter output = new StringWriter();
        try
        {
            // The lines are joined with \n and one more is added, so the last command is a
            // complete line; after it, ReadLine returns null.
            Console.SetIn(new StringReader(string.Join("\n", lines) + "\n"));
            Console.SetOut(output);
            Program.Run();
        }
        finally
        {
            Console.SetIn(oldIn);
            Console.SetOut(oldOut);
        }
        return output.ToString();
    }

    public string Path(params string[] parts)
    {
        return System.IO.Path.Combine(new[] { Data }.Concat(parts).ToArray());
    }

    public string Read(params string[] parts)
    {
        return File.ReadAllText(Path(parts));
    }

    /// <summary>
    /// n counts from 1: Find&lt;T&gt;(2) skips one match and takes the second. First throws
    /// InvalidOperationException when there are fewer than n matches.
    /// </summary>
    public static T Find<T>(int n = 1) where T : UnityEngine.Object
    {
        return Engine.SceneComponents(true).OfType<T>().Skip(n - 1).First();
    }

    /// <summary>A short 16-bit WAV file of silence.</summary>
    public static string Wav(string path, float seconds, int channels = 1, int rate = 8000)
    {
        // Frames are truncated before they are multiplied by channels, so the file holds only
        // whole frames. Wav(path, 2) at 8000 Hz mono gives 16000 samples, a 32000-byte data chunk
        // and a RIFF size of 32036.
        int samples = (int)(seconds * rate) * channels;
        using (BinaryWriter w = new BinaryWriter(File.Create(path)))
        {
            w.Write("RIFF".ToCharArray());
            w.Write(36 + samples * 2);
            w.Write("WAVEfmt ".ToCharArray());
            w.Write(16);
            w.Write((short)1);
            w.Write((short)channels);
            w.Write(rate);
            // Byte rate and block align for 16-bit samples: 16000 and 2 for mono at 8000 Hz.
            w.Write(rate * channels * 2);
            w.Write((short)(channels * 2));
            w.Write((short)16);
            w.Write("data".ToCharArray());
            w.Write(samples * 2);
            w.Write(new byte[samples * 2]);
        }
        return path;
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", null);
        Environment.SetEnvironmentVariable("RUNTIME_PLATFORM", null);
        Environment.SetEnvironmentVariable("WEB_SERVICES_URL", null);
        CultureInfo.CurrentCulture = oldCulture;
        // The recursive delete also removes every file the runs wrote.
        Directory.Delete(Data, true);
    }
}
