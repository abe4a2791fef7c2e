/*
 * Drives the track list, upload, rename, lyrics, formatting and import features through Host
 * scripts, then checks the rows and files they leave behind. Each test builds track folders,
 * playlist JSON or zip files in a fresh Host's data folder with the helpers below. It runs scripts
 * through Run, which starts each one with "load tracks" and "wait 0.1". It then reads rows from
 * the TrackListingManager components and files from disk. Many expectations are worked examples of
 * how an input name is rewritten into a folder or file name.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using UnityEngine;
using Xunit;

public class TracksTests
{
    /// <summary>
    /// Reads the trackName text of each TrackListingManager that Engine.SceneComponents returns.
    /// Sorting lets assertions ignore row order, while sorted=false keeps the returned order so Row
    /// can turn a position into an address.
    /// </summary>
    private static string[] Rows(bool sorted = true)
    {
        var rows = Engine.SceneComponents(true).OfType<TrackListingManager>().Select(t => t.trackName.text);
        return (sorted ? rows.OrderBy(n => n) : rows).ToArray();
    }

    /// <summary>
    /// Returns Host.Run's output text, which tests search for logged messages.
    /// </summary>
    private static string Run(Host host, params string[] lines)
    {
        return host.Run(new[] { "load tracks", "wait 0.1" }.Concat(lines).ToArray());
    }

    /// <summary>"TrackListingManager#n" of a track's row.</summary>
    private static string Row(Host host, string name)
    {
        // Runs the two-line prefix alone so the rows reflect the folders as they are now.
        Run(host);
        // Builds a 1-based address from the unsorted position. With rows "With" then "Without",
        // "Without" is at index 1 and yields "TrackListingManager#2". A missing name gives index
        // -1 and so "#0".
        return "TrackListingManager#" + (Array.IndexOf(Rows(false), name) + 1);
    }

    /// <summary>
    /// Lists file names only, without paths or subfolders, so a track folder compares to an exact
    /// array and SD is not counted.
    /// </summary>
    private static string[] Files(string dir)
    {
        return Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(f => f).ToArray();
    }

    private static void Track(Host host, string name, string lyrics = null)
    {
        // Creating SD also creates the track folder. The WAV takes the track's own name, and
        // lyrics.txt is written only when lyrics are passed.
        Directory.CreateDirectory(host.Path(name, "SD"));
        Host.Wav(host.Path(name, name + ".wav"), 0.2f);
        if (lyrics != null)
        {
            File.WriteAllText(host.Path(name, "lyrics.txt"), lyrics);
        }
    }

    /// <summary>
    /// Lets JSON be written with single quotes inside C# strings. Every apostrophe becomes a double
    /// quote, so text with a real apostrophe must not pass through here.
    /// </summary>
    private static string Q(string json)
    {
        return json.Replace('\'', '"');
    }

    private static void Playlists(Host host, string file, string json)
    {
        File.WriteAllText(Directory.CreateDirectory(host.Path("Playlists")).FullName + "/" + file, Q(json));
    }

    /// <summary>Input files go in Playlists/in, which the list never shows.</summary>
    private static string In(Host host, string name)
    {
        return Path.Combine(Directory.CreateDirectory(host.Path("Playlists", "in")).FullName, name);
    }

    /// <summary>
    /// Takes alternating relative path and text arguments, so an odd count indexes past the end. It
    /// writes them under a new random folder in Playlists/in and zips that folder's contents with
    /// paths relative to it, e.g. "Songs/One/lyrics.txt". The unzipped folder stays beside the
    /// returned ".zip" path.
    /// </summary>
    private static string Zip(Host host, params string[] pathsAndTexts)
    {
        string dir = In(host, Path.GetRandomFileName());
        for (int i = 0; i < pathsAndTexts.Length; i += 2)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(dir, pathsAndTexts[i])));
            File.WriteAllText(Path.Combine(dir, pathsAndTexts[i]), Q(pathsAndTexts[i + 1]));
        }
        ZipFile.CreateFromDirectory(dir, dir + ".zip");
        return dir + ".zip";
    }

    /// <summary>
    /// Searching "ALPHA" keeps only "Alpha Song", so matching ignores case. A search with no match
    /// followed by GetSongs brings every row back and leaves the reset button inactive.
    /// </summary>
    [Fact]
    public void TheListShowsTrackFoldersAndSearchIgnoresCase()
    {
        using (Host host = new Host())
        {
            Track(host, "Alpha Song");
            Track(host, "beta");
            Run(host, "set TracksManager.searchInputField.text ALPHA", "call TracksManager.SearchTracks");
            Assert.Equal(new[] { "Alpha Song" }, Rows());
            Run(host, "set TracksManager.searchInputField.text zzz", "call TracksManager.SearchTracks", "call TracksManager.GetSongs");
            Assert.Equal(new[] { "Alpha Song", "beta" }, Rows());
            Assert.False(Host.Find<TracksManager>().resetButton.activeSelf);
        }
    }

    [Fact]
    public void AddedTracksArePendingThenCopiedAndCleaned()
    {
        using (Host host = new Host())
        {
            // The underscores and apostrophes are there to be cleaned; the folders expected below
            // are "Don t Stop" and "Rock n Roll".
            string one = Host.Wav(In(host, "Don't_Stop.wav"), 0.2f);
            string two = Host.Wav(In(host, "Rock_n'Roll.wav"), 0.2f);
            // The line after each AddTracks call is its file choice, with paths joined by "|". The
            // overlay is checked as active 0.5 after copying starts and inactive 2 later. The
            // final AddTracks gets an empty choice.
            string output = Run(host, "call TracksManager.AddTracks", one + "|" + two, "show TracksManager.uploadPanel",
                "call TracksManager.CopyFileToFolder", "wait 0.5", "show TracksManager.sanatizingOverLay", "wait 2", "show TracksManager.sanatizingOverLay",
                "call TracksManager.AddTracks", one, "call TracksManager.ClearTrackListDisplay", "call TracksManager.AddTracks", "");
            Assert.Contains("fileName text=\"Don't_Stop\"\n    uploadListing(Clone)\n      fileName text=\"Rock_n'Roll\"", output);
            Assert.Contains("  sanatizingOverLay\n", output);
            Assert.Contains("  sanatizingOverLay (inactive)\n", output);
            Assert.Contains("No files selected.", output);
            // A copied track's folder holds the renamed audio and a lyrics.txt.
            Assert.Equal(new[] { "Don t Stop.wav", "lyrics.txt" }, Files(host.Path("Don t Stop")));
            Assert.Equal(Q("[{'Speed':120,'DoubleSpace':'True','trackVolume':1}]"), host.Read("Rock n Roll", "SD", "SongDetails.txt"));
            Assert.Equal(new[] { "Don t Stop", "Rock n Roll" }, Rows());
            // After ClearTrackListDisplay the upload panel has no children left.
            Assert.Equal(0, Host.Find<TracksManager>().uploadPanel.transform.childCount);
        }
    }

    [Fact]
    public void ABlankTrackGetsItsFolderAndRow()
    {
        using (Host host = new Host())
        {
            // The blank track gets a fixed folder name, an empty lyrics.txt and a SongDetails file
            // in SD.
            Run(host, "call TracksManager.AddBlankTrack");
            Assert.Equal("", host.Read("01 Blank Track (EDIT NOW)", "lyrics.txt"));
            Assert.True(File.Exists(host.Path("01 Blank Track (EDIT NOW)", "SD", "SongDetails.txt")));
            Assert.Equal(new[] { "01 Blank Track (EDIT NOW)" }, Rows());
        }
    }

    [Fact]
    public void CleanupRemovesLooseAudioOnly()
    {
        using (Host host = new Host())
        {
            Track(host, "Kept");
            Host.Wav(host.Path("loose.wav"), 0.1f);
            File.WriteAllText(host.Path("loose.mp3"), "");
            File.WriteAllText(host.Path("notes.txt"), "");
            // Only the .wav and .mp3 files directly in the data folder are expected to go.
            // notes.txt stays, and audio inside a track folder is kept; Files lists no folders, so
            // "Kept" never appears there.
            Run(host, "call TracksManager.CleanupUnusedFiles");
            Assert.Equal(new[] { "notes.txt" }, Files(host.Data));
            Assert.True(File.Exists(host.Path("Kept", "Kept.wav")));
        }
    }

    [Fact]
    public void RenamingCleansTheInputAndPlaylistsFollow()
    {
        using (Host host = new Host())
        {
            Track(host, "Intro");
            Playlists(host, "playlist-1.txt", "[{'Song':'Intro'},{'Song':'Intro 2'}]");
            Playlists(host, "playlists.txt", "[{'playlist':'Intro','plID':1,'time':'0'}]");
            string r = "TrackListingManager";
            // With one track there is a single TrackListingManager, so its bare name addresses the
            // row. "Big: Intro!" is cleaned to "Big Intro" by dropping the colon and the
            // exclamation mark, and the field then shows the cleaned name.
            Run(host, $"click {r}.editButton", $"set {r}.inputField.text Big: Intro!", $"click {r}.saveButton");
            Assert.Equal("Big Intro", Host.Find<TrackListingManager>().inputField.text);
            Assert.False(Directory.Exists(host.Path("Intro")));
            // Only song entries equal to the old name are renamed; "Intro 2" stays.
            Assert.Equal(Q("[{'Song':'Big Intro'},{'Song':'Intro 2'}]"), host.Read("Playlists", "playlist-1.txt"));
            // playlists.txt is untouched even though one of its playlists is also called "Intro".
            Assert.Equal(Q("[{'playlist':'Intro','plID':1,'time':'0'}]"), host.Read("Playlists", "playlists.txt"));
            Run(host, $"click {r}.editButton", $"set {r}.inputField.text Other", $"click {r}.cancelEditButton");
            Assert.Equal(new[] { "Big Intro" }, Rows());
        }
    }

    [Fact]
    public void DeletingATrackRemovesItsFolderAndRow()
    {
        using (Host host = new Host())
        {
            Track(host, "Gone");
            Run(host, "click TrackListingManager.deleteButton");
            Assert.False(Directory.Exists(host.Path("Gone")));
            Assert.Empty(Rows());
        }
    }

    [Fact]
    public void ReplacingAudioOnTheDesktopAndOnAPhone()
    {
        using (Host host = new Host())
        {
            Track(host, "Song", "words");
            string click = "click TrackListingManager.replaceTrackButton";
            // The line after the first click is the chosen file. The second click gets an empty
            // choice and logs "No file selected.".
            string output = Run(host, click, Host.Wav(In(host, "New_Take#1.wav"), 0.3f), click, "");
            Assert.Contains("No file selected.", output);
            // "New_Take#1.wav" is stored as "New Take 1.wav": the underscore becomes a space and
            // "#" is dropped. The old Song.wav is gone, while lyrics.txt stays.
            Assert.Equal(new[] { "lyrics.txt", "New Take 1.wav" }, Files(host.Path("Song")));
            Environment.SetEnvironmentVariable("RUNTIME_PLATFORM", "Android");
            string call = "call TrackListingManager.ReplaceTrackForMobile";
            // Each mobile call is followed by one answer line. The "n" run ends in the permission
            // message, a path replaces the audio, and the empty line ends in "No file selected.".
            output = Run(host, call, "n", call, "y", call, Host.Wav(In(host, "Phone-Take.wav"), 0.3f), call, "");
            Assert.Contains("Permission not granted for file access.", output);
            Assert.Contains("No file selected.", output);
            // "Phone-Take.wav" keeps its hyphen and replaces the earlier audio rather than joining
            // it.
            Assert.Equal(new[] { "lyrics.txt", "Phone-Take.wav" }, Files(host.Path("Song")));
        }
    }

    [Fact]
    public void LyricsAreEditedEvenWithoutATextFile()
    {
        using (Host host = new Host())
        {
            Track(host, "With", "old words");
            Track(host, "Without");
            string with = Row(host, "With"), without = Row(host, "Without");
            // The "\\n" puts a backslash and "n" into the script, and the saved file is expected
            // to hold a real newline. Cancelling after typing "Dropped" keeps the saved text.
            // Opening a track with no lyrics.txt shows a placeholder.
            Run(host, $"call {with}.EditFile", "set LyricsEditor.lyricsInputField.text New\\nwords", "call LyricsEditor.SaveLyrics",
                $"call {with}.EditFile", "set LyricsEditor.lyricsInputField.text Dropped", "call LyricsEditor.Cancel", $"call {without}.EditFile");
            Assert.Equal("New\nwords", host.Read("With", "lyrics.txt"));
            TMPro.TMP_InputField field = Host.Find<LyricsEditor>().lyricsInputField;
            Assert.Equal("Add your lyrics here.", field.text);
            // Saving for "Without" creates its lyrics.txt. LoadLyrics receives "Sung Title", after
            // which the title shows "Title", and ReceiveUpdatedLyrics replaces the field text with
            // "Typed". None of these later calls saves, so "With" keeps its earlier lyrics.
            string output = Run(host, $"call {without}.EditFile", "set LyricsEditor.lyricsInputField.text Fresh", "call LyricsEditor.SaveLyrics", $"call {with}.EditFile",
                "call LyricsEditor.LoadLyrics Sung Title", "call LyricsEditor.ReceiveUpdatedLyrics Typed", "call LyricsEditor.OpenKeyboard", "call LyricsEditor.RefreshField", "wait 0.3");
            Assert.Equal("Fresh", host.Read("Without", "lyrics.txt"));
            Assert.Equal("New\nwords", host.Read("With", "lyrics.txt"));
            field = Host.Find<LyricsEditor>().lyricsInputField;
            Assert.Equal(new[] { "Typed", "Title" }, new[] { field.text, Host.Find<LyricsEditor>().trackName.text });
            Assert.False(field.richText);
            Assert.True(field.enabled);
            // "turning off lyrics" must appear exactly twice in this script's output, and
            // OpenKeyboard must report that the native editor is iOS-only.
            Assert.Equal(2, output.Split('\n').Count(l => l == "turning off lyrics"));
            Assert.Contains("Native text editor only available on iOS.", output);
        }
    }

    [Fact]
    public void BoldItalicAndColourWrapTheSelection()
    {
        using (Host host = new Host())
        {
            Track(host, "Song", "Hello there friend");
            // A selection counts the shown characters, which the tags already added are not
            string select = "set MyWysiwyg.inputField.selection";
            // The first bold click has no selection and adds nothing. In "Hello there friend", 0
            // to 5 is "Hello". Anchor 12 with focus 6 is a backwards selection of "there " (6 to
            // 12), and 12 to 18 is "friend".
            Run(host, "call TrackListingManager.EditFile", "click MyWysiwyg.boldButton",
                select + "AnchorPosition 0", select + "FocusPosition 5", "click MyWysiwyg.boldButton",
                select + "AnchorPosition 12", select + "FocusPosition 6", "click MyWysiwyg.italicButton",
                select + "AnchorPosition 12", select + "FocusPosition 18", "click MyWysiwyg.colorButton", "call LyricsEditor.SaveLyrics");
            Assert.Equal("<b>Hello</b> <i>there </i><color=#FF0000>friend</color>", host.Read("Song", "lyrics.txt"));
        }
    }

    [Fact]
    public void ABackupZipBringsTracksAndOldPlaylists()
    {
        using (Host host = new Host())
        {
            Track(host, "Clash");
            Playlists(host, "playlists.txt", "[{'playlist':'Mine','plID':3,'time':'0'}]");
            string wrong = Zip(host, "Songs/One/lyrics.txt", "x");
            // The backup layout puts tracks under "Tracks Go In Here" and playlists under "DO NOT
            // REMOVE - Playlists". The wrong zip lacks the playlists folder.
            string backup = Zip(host, "Tracks Go In Here/Clash/lyrics.txt", "imported", "Tracks Go In Here/New One/lyrics.txt", "",
                "DO NOT REMOVE - Playlists/playlists.txt", "[{'playlist':'Gig','plID':1}]",
                "DO NOT REMOVE - Playlists/playlist-1.txt", "[{'Song':'Clash'},{'Song':'New One'}]");
            string output = Run(host, "call AudioImporter.StartImportProcess", backup, "wait 1", "call AudioImporter.StartImportProcess", wrong, "wait 0.1");
            // The imported "Clash" meets the existing track and lands as "Clash 2".
            Assert.Equal("imported", host.Read("Clash 2", "lyrics.txt"));
            // The highest local id is 3, so imported plID 1 becomes 4. playlist-1.txt is saved as
            // playlist-4.txt, with its "Clash" entry renamed to match.
            Assert.Equal(Q("[{'Song':'Clash 2'},{'Song':'New One'}]"), host.Read("Playlists", "playlist-4.txt"));
            // The imported playlist is appended with "OLD " before its name and a time of '0'.
            Assert.Equal(Q("[{'playlist':'Mine','plID':3,'time':'0'},{'playlist':'OLD Gig','plID':4,'time':'0'}]"), host.Read("Playlists", "playlists.txt"));
            Assert.Equal(new[] { "Clash", "Clash 2", "New One" }, Rows());
            Assert.Contains("Error: Missing 'DO NOT REMOVE - Playlists' folder in the extracted ZIP.", output);
            // No "import_*" working folder is left after either import.
            Assert.Empty(Directory.GetDirectories(host.Data, "import_*"));
        }
    }

    [Fact]
    public void TrackFoldersAreImportedCleanedAndUnique()
    {
        using (Host host = new Host())
        {
            string source = In(host, "src");
            // "Dup?" cleans to "Dup", which clashes and becomes "Dup 2". " Spaced " is trimmed.
            // "Rock & Roll!!" loses "&" and "!" but keeps both spaces. "Ωμέγα" keeps no character
            // and falls back to "Track".
            foreach (string name in new[] { "Dup", "Dup?", " Spaced ", "Rock & Roll!!", "Ωμέγα" })
            {
                Directory.CreateDirectory(Path.Combine(source, name));
            }
            // Here "My_Song (v2).wav" is expected as "MySong v2.wav". The underscore and brackets
            // are dropped, unlike AddTracks, which turns an underscore into a space.
            Host.Wav(Path.Combine(source, "Rock & Roll!!", "My_Song (v2).wav"), 0.1f);
            string output = Run(host, $"call ImportManager.ProcessImportedFiles {source} {host.Data}",
                $"call ImportManager.ProcessImportedFiles {source}-missing {host.Data}", "call TracksManager.GetSongs");
            Assert.Equal(new[] { "Dup", "Dup 2", "Rock  Roll", "Spaced", "Track" }, Rows());
            Assert.True(File.Exists(host.Path("Rock  Roll", "MySong v2.wav")));
            Assert.Contains("Source folder does not exist: " + source + "-missing", output);
        }
    }

    [Fact]
    public void NamesThatClashAreKept()
    {
        using (Host host = new Host())
        {
            Track(host, "A B");
            Track(host, "Other");
            // "A_B.wav" cleans to "A B", an existing track, so the copy logs a sanitize error and
            // "A B" stays a single row.
            string output = Run(host, "call TracksManager.AddTracks", Host.Wav(In(host, "A_B.wav"), 0.1f), "call TracksManager.CopyFileToFolder", "wait 2");
            Assert.Contains("Error: Failed to sanitize folder", output);
            string row = Row(host, "Other");
            // Renaming "Other" to an existing name fails, and so does "!!!", which cleans to
            // nothing. Each failure logs "Rename failed.", and "Other" keeps its folder and audio.
            output = Run(host, $"click {row}.editButton", $"set {row}.inputField.text A B", $"click {row}.saveButton",
                $"click {row}.editButton", $"set {row}.inputField.text !!!", $"click {row}.saveButton");
            Assert.Equal(2, output.Split('\n').Count(l => l.Contains("Rename failed.")));
            Assert.Single(Rows(), "A B");
            Assert.Contains("Other", Rows());
            Assert.True(File.Exists(host.Path("Other", "Other.wav")));
        }
    }

    [Fact]
    public void TheZipPlaylistMergeSkipsMissingFilesAndNumbersOn()
    {
        using (Host host = new Host())
        {
            Track(host, "Clash");
            Track(host, "Clash 2");
            Playlists(host, "playlists.txt", "[{'playlist':'A','plID':7},{'playlist':'B','plID':2}]");
            string backup = Zip(host, "Tracks Go In Here/Clash/lyrics.txt", "",
                "DO NOT REMOVE - Playlists/playlists.txt", "[{'playlist':'Lost','plID':1},{'playlist':'Kept','plID':2}]",
                "DO NOT REMOVE - Playlists/playlist-2.txt", "[{'Song':'Clash'},{'Song':'Clash Remix'}]");
            // "Lost" has no playlist-1.txt in the archive. "Clash" now meets two existing tracks,
            // so it lands as "Clash 3".
            string output = Run(host, "call AudioImporter.StartImportProcess", backup, "wait 1");
            Assert.Contains("Missing playlist file:", output);
            Assert.True(Directory.Exists(host.Path("Clash 3")));
            // The expected ids leave 8 unused: the highest local id is 7, "Lost" is skipped for
            // its missing file, and "Kept" still gets 9. "Clash Remix" matches no track and stays
            // as it is.
            Assert.Equal(Q("[{'Song':'Clash 3'},{'Song':'Clash Remix'}]"), host.Read("Playlists", "playlist-9.txt"));
            Assert.EndsWith(Q("{'playlist':'OLD Kept','plID':9,'time':'0'}]"), host.Read("Playlists", "playlists.txt"));
        }
    }
}
