/*
 * Drives the playlist screen through scripted Host runs and checks both the files under Playlists
 * and the rows the PlaylistManager shows. The helpers first lay out track folders, the playlist
 * index and per-playlist files on disk. Each test then loads the playlists scene and clicks,
 * drags, sets fields or calls methods. playlists.txt holds entries of name, plID and time, and
 * each id N has its own playlist-N.txt of Song/Duration pairs. Several tests run "load playlists"
 * again in one Host, so the fresh scene starts from the files the earlier run left. The free
 * account's limits show up as hidden rows, the limit text and a list's maxItems of ten.
 */
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI.Extensions;
using Xunit;

public class PlaylistsTests
{
    /// <summary>A track folder as the tracks scene makes it: audio, lyrics.txt, SD/SongDetails.txt.</summary>
    private static void Track(Host host, string name, float seconds = 1)
    {
        // Creating the SD subfolder also creates the track folder itself, so the wav and text
        // writes below find their parent directory.
        Directory.CreateDirectory(host.Path(name, "SD"));
        // The length in seconds becomes the track duration the screen sums. For example, Alpha at
        // 2.5 plus Beta at 2.2 gives 4.7, which is shown as 00:04.
        Host.Wav(host.Path(name, name + ".wav"), seconds);
        File.WriteAllText(host.Path(name, "lyrics.txt"), "la la");
        File.WriteAllText(host.Path(name, "SD", "SongDetails.txt"), "[{\"Speed\":120,\"DoubleSpace\":\"True\",\"trackVolume\":1}]");
    }

    /// <summary>Writes Playlists/NAME with the content.</summary>
    private static void Write(Host host, string name, string content)
    {
        Directory.CreateDirectory(host.Path("Playlists"));
        File.WriteAllText(host.Path("Playlists", name), content);
    }

    private static string Entry(string name, int id)
    {
        // Built by plain concatenation with no escaping, so a caller passes an already escaped
        // name such as Jazz \"Live\"; time is always "0".
        return "{\"playlist\":\"" + name + "\",\"plID\":" + id + ",\"time\":\"0\"}";
    }

    private static string Songs(params string[] songs)
    {
        // Every song gets Duration 1 whatever its wav length. The exact spacing matters because
        // one test compares a rewritten file to this text byte for byte.
        return "[" + string.Join(",", songs.Select(s => "{\"Song\":\"" + s + "\", \"Duration\":1}")) + "]";
    }

    /// <summary>The texts of a list's rows, in order.</summary>
    private static string[] Rows(GameObject list)
    {
        // Takes the first TextMeshProUGUI under each direct child, counting inactive ones, so a
        // row with hidden text still appears.
        return list.transform.Cast<Transform>().Select(t => t.GetComponentInChildren<TextMeshProUGUI>(true).text).ToArray();
    }

    /// <summary>
    /// Calls Host.Find on every access, so after another "load playlists" it reaches the instance
    /// in the newly loaded scene.
    /// </summary>
    private static PlaylistManager Manager => Host.Find<PlaylistManager>();

    [Fact]
    public void AFreeAccountSeesTwoOfThreePlaylistsWithTheLimitTextAndCannotReorderThem()
    {
        using (Host host = new Host())
        {
            Write(host, "playlists.txt", "[" + Entry("Rock", 1) + "," + Entry("Jazz", 2) + "," + Entry("Pop", 3) + "]");
            // Three entries exist but the drag targets the second row. The output must show that a
            // free account cannot reorder.
            string output = host.Run("load playlists", "wait 1.2", "drag PlayListItem#2 playlistPanel 0");
            // Pop, the third entry, gets no row on a free account.
            Assert.Equal(new[] { "Rock", "Jazz" }, Rows(Manager.playlistPanel));
            Assert.False(Manager.addPlaylistButton.activeSelf);
            Assert.True(Manager.limitText.activeSelf);
            Assert.Contains("The element can't be dragged.", output);
        }
    }

    [Fact]
    public void AddPlaylistPutsACleanedNameFirstWithAnEmptyFileAndRefusesAnEmptyName()
    {
        using (Host host = new Host())
        {
            // Steps in order: a spaces-only name is refused; a name with quotes, a slash and "!"
            // is saved cleaned with id 1; "Road-Trip" is saved with id 2; "Third" is cancelled and
            // never written.
            string output = host.Run("load playlists", "wait 1.2", "call PlaylistManager.NewPlaylist",
                "set PlaylistManager.playlistNameInput.text   ", "call PlaylistManager.AddPlaylist",
                "set PlaylistManager.playlistNameInput.text My \"Best\"/Songs!", "call PlaylistManager.AddPlaylist",
                "call PlaylistManager.NewPlaylist", "set PlaylistManager.playlistNameInput.text Road-Trip", "call PlaylistManager.AddPlaylist",
                "call PlaylistManager.NewPlaylist", "set PlaylistManager.playlistNameInput.text Third", "call PlaylistManager.CancelPlaylist");
            Assert.Contains("Playlist name cannot be empty.", output);
            // Newest comes first in the index: RoadTrip (2) before My BestSongs (1). The cleaning
            // removed quotes, the slash, "!" and the hyphen but kept the space.
            Assert.Equal("[" + Entry("RoadTrip", 2) + "," + Entry("My BestSongs", 1) + "]", host.Read("Playlists", "playlists.txt"));
            Assert.Equal("[]", host.Read("Playlists", "playlist-1.txt"));
            Assert.Equal("[]", host.Read("Playlists", "playlist-2.txt"));
            // Cancel hides the popup by zero alpha and no raycast blocking, and empties the name
            // field.
            Assert.Equal(0, Manager.popup.alpha);
            Assert.False(Manager.popup.blocksRaycasts);
            Assert.Equal("", Manager.playlistNameInput.text);
            Assert.Equal(new[] { "RoadTrip", "My BestSongs" }, Rows(Manager.playlistPanel));
        }
    }

    [Fact]
    public void RenamingAPlaylistSavesTheNewNameAndCancelKeepsIt()
    {
        using (Host host = new Host())
        {
            // Only the edited one of two playlists of the same name is renamed, and a quote is escaped
            Write(host, "playlists.txt", "[" + Entry("Old", 1) + "," + Entry("Old", 2) + "]");
            // The second edit is cancelled, so "Other" is never saved and the row goes back to
            // showing its text rather than the field.
            host.Run("load playlists", "wait 1.2", "click PlayListItem.editButton",
                "set PlayListItem.playlistNameField.text New \"One\"", "click PlayListItem.saveButton",
                "click PlayListItem.editButton", "set PlayListItem.playlistNameField.text Other", "click PlayListItem.cancelButton");
            // The file keeps the quotes escaped as \" while the row text below shows them plain.
            Assert.Equal("[" + Entry("New \\\"One\\\"", 1) + "," + Entry("Old", 2) + "]", host.Read("Playlists", "playlists.txt"));
            PlayListItem item = Host.Find<PlayListItem>();
            Assert.Equal("New \"One\"", item.playlistNameTxt.text);
            Assert.True(item.playlistNameTxt.gameObject.activeSelf);
            Assert.False(item.playlistNameField.gameObject.activeSelf);
        }
    }

    [Fact]
    public void DeletingAPlaylistRemovesItsFileAndEntry()
    {
        using (Host host = new Host())
        {
            // The second name is stored already escaped; after the delete rewrites the index, it
            // must still parse back to Jazz "Live".
            Write(host, "playlists.txt", "[" + Entry("Rock", 1) + "," + Entry("Jazz \\\"Live\\\"", 2) + "]");
            Write(host, "playlist-1.txt", "[]");
            Write(host, "playlist-2.txt", "[]");
            // PlayListItem#1 here is the Rock row, whose id 1 names playlist-1.txt, the file
            // expected to vanish.
            host.Run("load playlists", "wait 1.2", "click PlayListItem#1.deleteButton", "wait 0.1");
            Assert.False(File.Exists(host.Path("Playlists", "playlist-1.txt")));
            Assert.True(File.Exists(host.Path("Playlists", "playlist-2.txt")));
            // Read back through JsonHelper so the check is on the unescaped name rather than on
            // the raw JSON text.
            Assert.Equal(new[] { "Jazz \"Live\"" }, JsonHelper.getJsonArray<PlayListItem.PlayLists>(host.Read("Playlists", "playlists.txt")).Select(p => p.playlist));
            Assert.Equal(new[] { "Jazz \"Live\"" }, Rows(Manager.playlistPanel));
        }
    }

    [Fact]
    public void OpeningAPlaylistShowsItsTracksTimeAndCounterAndSearchFiltersTheOthers()
    {
        using (Host host = new Host())
        {
            Track(host, "Alpha", 2.5f);
            Track(host, "Beta", 2.2f);
            Track(host, "Cello");
            Track(host, "Drums");
            Write(host, "playlists.txt", "[" + Entry("Rock", 1) + "]");
            // Gone has no track folder, so it is left out of the shown playlist although the file
            // lists it.
            Write(host, "playlist-1.txt", Songs("Beta", "Gone", "Alpha"));
            host.Run("load playlists", "wait 1.2", "click PlayListItem.viewButton", "wait 0.1");
            // The file's order is kept: Beta before Alpha.
            Assert.Equal(new[] { "Beta", "Alpha" }, Rows(Manager.actualPlaylist));
            Assert.Equal("\uf2f2 : 00:04", Manager.timer.text);
            // Only the two existing tracks count toward the "of 10" cap.
            Assert.Equal("TRACKS: 2 <color=yellow>of 10</color>", Manager.trackCounter.text);
            Assert.Equal("Rock", Manager.playlistName.text);
            // The available list holds only tracks not in the playlist; its order is not checked,
            // hence the sort.
            Assert.Equal(new[] { "Cello", "Drums" }, Rows(Manager.availableList).OrderBy(n => n));

            // Each phase reloads the scene so earlier search state is gone. The lowercase-free
            // query CEL still matches Cello.
            host.Run("load playlists", "wait 1.2", "click PlayListItem.viewButton", "set PlaylistManager.mySearchBox.text CEL",
                "call PlaylistManager.Search", "wait 0.1");
            Assert.Equal(new[] { "Cello" }, Rows(Manager.availableList));
            Assert.True(Manager.resetButton.activeSelf);
            host.Run("load playlists", "wait 1.2", "click PlayListItem.viewButton", "set PlaylistManager.mySearchBox.text CEL",
                "call PlaylistManager.Search", "call PlaylistManager.ResetSearch", "wait 0.1");
            // Reset brings back both available tracks and hides its own button.
            Assert.Equal(2, Rows(Manager.availableList).Length);
            Assert.False(Manager.resetButton.activeSelf);
        }
    }

    [Fact]
    public void DraggingTracksInWithinAndOutRewritesThePlaylistFileInTheShownOrder()
    {
        // On a device whose decimal separator is a comma, the durations keep JSON's '.'
        using (Host host = new Host("de-DE"))
        {
            Track(host, "A");
            Track(host, "B");
            // C's 2.5 s must be saved as 2.5, not 2,5, under the German culture.
            Track(host, "C", 2.5f);
            Write(host, "playlists.txt", "[" + Entry("Mix", 1) + "]");
            Write(host, "playlist-1.txt", Songs("A", "B"));
            // The drag moves the only available track, C, into the open playlist at index 1,
            // between A and B.
            host.Run("load playlists", "wait 1.2", "click PlayListItem.viewButton", "wait 0.1",
                "drag PlayListTrack#1 actualPlaylist 1", "wait 0.1");
            // The file is rewritten in the shown order with C's real 2.5 s. The timer gives 1 +
            // 2.5 + 1 = 4.5 s, shown as 00:04.
            Assert.Equal("[{\"Song\":\"A\", \"Duration\":1},{\"Song\":\"C\", \"Duration\":2.5},{\"Song\":\"B\", \"Duration\":1}]", host.Read("Playlists", "playlist-1.txt"));
            Assert.Equal("TRACKS: 3 <color=yellow>of 10</color>", Manager.trackCounter.text);
            Assert.Equal("\uf2f2 : 00:04", Manager.timer.text);

            // Starting from A, C, B, one move within the playlist and one drag back to the
            // available list leave the file as B then A, matching Songs exactly.
            host.Run("load playlists", "wait 1.2", "click PlayListItem.viewButton", "wait 0.1",
                "drag PlayListTrack#1 actualPlaylist 2", "wait 0.1", "drag PlayListTrack#1 availableList 0", "wait 0.1");
            Assert.Equal(Songs("B", "A"), host.Read("Playlists", "playlist-1.txt"));
            Assert.Equal(new[] { "C" }, Rows(Manager.availableList));
        }
    }

    [Fact]
    public void GetListShowsThePlaylistsHoldingATrackAndClosePanelHidesIt()
    {
        using (Host host = new Host())
        {
            Track(host, "A");
            Track(host, "B");
            Write(host, "playlists.txt", "[" + Entry("Rock", 1) + "," + Entry("Jazz", 2) + "]");
            Write(host, "playlist-1.txt", Songs("A"));
            Write(host, "playlist-2.txt", Songs("A"));
            // Asks the second track row, A, which playlists hold it; both files list A.
            host.Run("load playlists", "wait 1.2", "click PlayListItem.viewButton", "wait 0.1", "call PlayListTrack#2.getList");
            PresentIist panel = Host.Find<PresentIist>();
            Assert.True(panel.gameObject.activeSelf);
            // The format is the name in bold, then one bullet line per playlist in index order,
            // each ending with " \n".
            Assert.Equal("<b>A:</b> \n• Rock \n• Jazz \n", panel.listText.text);

            host.Run("load playlists", "wait 1.2", "click PlayListItem.viewButton", "wait 0.1", "call PlayListTrack#1.getList");
            // A track in no playlist gets a plain message instead of bullets.
            Assert.Equal("B\n is not in any list", Host.Find<PresentIist>().listText.text);
            host.Run("load playlists", "wait 1.2", "click PlayListItem.viewButton", "wait 0.1", "call PlayListTrack#1.getList", "call PresentIist.ClosePanel");
            Assert.False(Host.Find<PresentIist>().gameObject.activeSelf);
        }
    }

    [Fact]
    public void AddTrackToPlaylistLogsTheRunningTotal()
    {
        using (Host host = new Host())
        {
            Track(host, "A", 2.5f);
            Track(host, "B", 2.5f);
            // Each call takes a track folder path; no playlist is opened first.
            string output = host.Run("load playlists", "wait 0.1",
                "call PlaylistManager.AddTrackToPlaylist " + host.Path("A"), "call PlaylistManager.AddTrackToPlaylist " + host.Path("B"));
            // A running total: 2.5 s shows as 00:02 and then 5.0 s as 00:05, so seconds are cut,
            // not rounded.
            Assert.Contains("Total playlist time: 00:02", output);
            Assert.Contains("Total playlist time: 00:05", output);
            // Compared to two decimal places.
            Assert.Equal(5f, Manager.totalDuration, 2);
        }
    }

    [Fact]
    public void PlayingAPlaylistKeepsItsIdAndTitleAndOpensThePlayer()
    {
        using (Host host = new Host())
        {
            Write(host, "playlists.txt", "[" + Entry("Rock", 7) + "]");
            Write(host, "playlist-7.txt", "[]");
            // Play stores the id and title in PlayerPrefs and switches to the player scene.
            host.Run("load playlists", "wait 1.2", "click PlayListItem.playButton", "wait 0.1");
            Assert.Equal("player", SceneManager.GetActiveScene().name);
            Assert.Equal(7, PlayerPrefs.GetInt("playlistID"));
            Assert.Equal("Rock", PlayerPrefs.GetString("playlistTitle"));
        }
    }

    [Fact]
    public void AFreePlaylistShowsTenTracksTakesNoEleventhAndAWrongKindGoesBack()
    {
        using (Host host = new Host())
        {
            // The names run from T01 to T12, zero padded.
            string[] names = Enumerable.Range(1, 12).Select(i => "T" + i.ToString("00")).ToArray();
            foreach (string name in names)
            {
                Track(host, name);
            }
            Write(host, "playlists.txt", "[" + Entry("Full", 1) + "]");
            // The file lists eleven tracks, one over the free cap of ten. T12 is in no list.
            Write(host, "playlist-1.txt", Songs(names.Take(11).ToArray()));
            // The first drag tries to add an eleventh track to the full playlist. The second drops
            // a track on the playlist panel, a list of another kind.
            string output = host.Run("load playlists", "wait 1.2", "click PlayListItem.viewButton", "wait 0.1",
                "drag PlayListTrack#1 actualPlaylist 0", "drag PlayListTrack#1 playlistPanel 0", "wait 0.1");
            Assert.Contains("The list is full; the element goes back.", output);
            Assert.Contains("Item not allowed in this list. Returning to original list.", output);
            Assert.Equal(10, Host.Find<ReorderableList>(3).maxItems);
            Assert.Equal(names.Take(10), Rows(Manager.actualPlaylist));
            // T11 is named in the file, so it is kept out of the available list even though only
            // ten rows are shown.
            Assert.Equal(new[] { "T12" }, Rows(Manager.availableList));
            Assert.Equal(new[] { "Full" }, Rows(Manager.playlistPanel));
            // The drop saved the open playlist from the shown rows: the eleventh is gone from the file.
            Assert.Equal(Songs(names.Take(10).ToArray()), host.Read("Playlists", "playlist-1.txt"));
        }
    }

    [Fact]
    public void ANewPlaylistTakesTheHighestIdPlusOne()
    {
        using (Host host = new Host())
        {
            // The ids are 5 and 2, so the next is 5 + 1 = 6, not the count of entries plus one.
            Write(host, "playlists.txt", "[" + Entry("Five", 5) + "," + Entry("Two", 2) + "]");
            string output = host.Run("load playlists", "wait 1.2", "set PlaylistManager.playlistNameInput.text Six", "call PlaylistManager.AddPlaylist");
            Assert.Contains("added successfully with ID 6", output);
            Assert.Equal("[" + Entry("Six", 6) + "," + Entry("Five", 5) + "," + Entry("Two", 2) + "]", host.Read("Playlists", "playlists.txt"));
            // Three entries exist but a free account shows only the first two, with the limit text
            // on.
            Assert.Equal(new[] { "Six", "Five" }, Rows(Manager.playlistPanel));
            Assert.True(Manager.limitText.activeSelf);
        }
    }
}
