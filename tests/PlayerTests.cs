/*
 * Drives the player end to end through Host. Each test builds a library of track folders and one
 * playlist, and opens the player by pressing the playlist's play button. It then types clicks, key
 * presses, waits and calls, and checks the printed output, the components left in the scene and
 * the files on disk. Every Play is a fresh Program.Run on the same data folder, so state passes
 * from one run to the next only through what the program saved. Settings rewrites settings.json
 * between runs to switch options before the player reads them.
 */
using System;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

public class PlayerTests
{
    /// <summary>
    /// Details every fixture track starts with. Tests compare saved files with this exact text, so
    /// its spacing and key order matter.
    /// </summary>
    private const string Details = "[{\"Speed\":120,\"DoubleSpace\":\"True\",\"trackVolume\":1}]";
    private const string SettingsFile = "Playlists/settings.json";
    private const string PlayPause = "click Player.playPauseButton";

    /// <summary>
    /// Buttons count from 1. Gone has no folder, so the buttons are One, Two and Silent, and
    /// Button(3) is Silent.
    /// </summary>
    private static string Button(int n) => "click playerTrack(Clone)#" + n;

    /// <summary>Tracks One (2 s, lyrics), Two (1.5 s, none), Silent (no audio); playlist "Gig":
    /// One, Gone (no folder), Two, Silent.</summary>
    private static Host Library(string culture = null)
    {
        Host host = new Host(culture);
        // The empty run first lets the program lay out its data folder. The writes into Playlists
        // below, and the read of settings.json in Settings, rely on that run.
        host.Run();
        Track(host, "One", 2f, "First line\nSecond line");
        Track(host, "Two", 1.5f, "");
        // seconds is 0, so Track writes no WAV for Silent; it gets only its folder, lyrics and
        // details.
        Track(host, "Silent", 0, "");
        File.WriteAllText(host.Path("Playlists", "playlists.txt"), "[{\"playlist\":\"Gig\",\"plID\":1,\"time\":\"0\"}]");
        File.WriteAllText(host.Path("Playlists", "playlist-1.txt"),
            "[{\"Song\":\"One\"},{\"Song\":\"Gone\"},{\"Song\":\"Two\"},{\"Song\":\"Silent\"}]");
        return host;
    }

    private static void Track(Host host, string name, float seconds, string lyrics)
    {
        Directory.CreateDirectory(host.Path(name, "SD"));
        if (seconds > 0)
        {
            Host.Wav(host.Path(name, name + ".wav"), seconds);
        }
        File.WriteAllText(host.Path(name, "lyrics.txt"), lyrics);
        File.WriteAllText(host.Path(name, "SD", "SongDetails.txt"), Details);
    }

    /// <summary>
    /// Reads settings.json, changes it and writes it back, so only the fields the action sets
    /// differ; the file is rewritten pretty-printed.
    /// </summary>
    private static void Settings(Host host, Action<UserSettings> change)
    {
        UserSettings settings = JsonUtility.FromJson<UserSettings>(host.Read(SettingsFile));
        change(settings);
        File.WriteAllText(host.Path(SettingsFile), JsonUtility.ToJson(settings, true));
    }

    /// <summary>Opens the player the user's way (the playlist's play button).</summary>
    private static string Play(Host host, params string[] lines)
    {
        // The extra lines are typed in the same run, after the playlist's play button is pressed.
        return host.Run(new[] { "load playlists", "wait 1.2", "click PlayListItem.playButton", "wait 0.2" }.Concat(lines).ToArray());
    }

    /// <summary>
    /// These look up the first such component in the scene left by the latest run, so read them
    /// only after Play.
    /// </summary>
    private static Player Player => Host.Find<Player>();

    private static AudioSource Audio => Host.Find<AudioSource>();

    [Fact]
    public void APlaylistGivesTrackButtonsAndAppliesTheSettings()
    {
        using (Host host = Library())
        {
            Settings(host, s => { s.FontIndex = 1; s.FontSize = 40; s.Theme = 1; s.masterVolume = 0.7f; s.autoPlay = true; s.autoNext = true; s.autoScroll = true; });
            Play(host);
            // Gone is in the playlist but is expected to get no button. FontIndex 1 is expected to
            // give the Bebas SDF font, and Theme 1 black lyrics.
            Assert.Equal(new[] { "One", "Two", "Silent" }, Player.trackButtons.Select(b => b.GetComponentInChildren<TextMeshProUGUI>().text));
            Assert.Equal("Gig", Player.playlistTitle.text);
            Assert.Equal(40, Player.lyricsDisplay.textComponent.fontSize);
            Assert.Equal("Bebas SDF", Player.lyricsDisplay.textComponent.font.name);
            Assert.Equal(Color.black, Player.lyricsDisplay.textComponent.color);
            Assert.Equal(0.7f, AudioListener.volume);
            Assert.True(Player.autoNextButton.isOn && Player.autoPlayButton.isOn && Player.autoScrollToggle.isOn);
        }
    }

    [Fact]
    public void ATrackButtonShowsItsLyricsAndLoadsItsAudio()
    {
        using (Host host = Library())
        {
            string output = Play(host, Button(1), "wait 0.1", "show Player.lyricsDisplay", "call Player.audioPlayer.clip.length.ToString",
                Button(2), "wait 0.1", "show Player.lyricsDisplay", Button(3), "wait 0.1");
            // The shown lyrics are expected to be the file's text with one line break before it
            // and four after it.
            Assert.Contains("input=\"\\nFirst line\\nSecond line\\n\\n\\n\\n\"", output);
            Assert.Contains("= 2\n", output);
            Assert.Contains("input=\"NO LYRICS FOR Two\"", output);
            Assert.Equal("NO LYRICS FOR Silent", Player.lyricsDisplay.text);
            // Silent has no audio file, yet it is expected to get a 300-second clip, an open BPM
            // panel and a default of 125 written to Silent/BPM/BPM.txt.
            Assert.Equal(300, Audio.clip.length);
            Assert.True(Player.BPMPanel.activeSelf);
            Assert.Equal("125", Player.BPMInputField.text);
            Assert.Equal("125", host.Read("Silent", "BPM", "BPM.txt"));
        }
    }

    [Fact]
    public void PlayPauseSeekAndStopFollowGameTime()
    {
        using (Host host = Library())
        {
            string output = Play(host, Button(1), "wait 0.1", PlayPause, "wait 1",
                PlayPause, "wait 0.5", "call Player.audioPlayer.time.ToString",
                "set Player.progressSlider.value 1.5", "call Player.SongSLiderTime", PlayPause, "wait 0.2");
            // One plays for 1 s, then stays paused for 0.5 s, so the printed time stays at 1.
            Assert.Matches(@"= 1(\.0\d*)?\n", output);
            Assert.True(Audio.isPlaying);
            // Seeking to 1.5 and playing for 0.2 s gives about 1.7. The fill bar follows time over
            // the 2 s length: 1.7 / 2 = 0.85 up to 1.8 / 2 = 0.9.
            Assert.InRange(Audio.time, 1.7f, 1.8f);
            Assert.InRange(Player.songProgressBar.fillAmount, 0.85f, 0.9f);
            Play(host, Button(1), "wait 0.1", PlayPause, "wait 0.5", "click Player.stopButton");
            Assert.False(Audio.isPlaying || Player.isPlaying);
            Assert.Equal(0, Audio.time);
            Assert.Equal(0, Player.progressSlider.value);
        }
    }

    [Fact]
    public void AutoNextLoadsTheNextTrackCountsDownAndPlaysIt()
    {
        using (Host host = Library())
        {
            Settings(host, s => { s.autoNext = true; s.autoPlay = true; s.IntroCounter = 2; });
            // Next moves from One to Two. Two's 1.5 s ends within the 1.5 s wait, so auto next
            // loads Silent and the intro count shows 2, then 1 a second later. After another 1.1 s
            // the counter is hidden and Silent is playing.
            string output = Play(host, Button(1), "click Player.nextTrackButton", "wait 0.1", PlayPause,
                "wait 1.5", "show Player.autoPlayCounter", "wait 1", "show Player.autoPlayCounter", "wait 1.1");
            Assert.Contains("Next track: Two", output);
            Assert.Contains("Next track: Silent", output);
            Assert.Contains("autoPlayCounter\n    Text text=\"2\"", output);
            Assert.Contains("autoPlayCounter\n    Text text=\"1\"", output);
            Assert.Equal("Silent", Player.songTitle.text);
            Assert.False(Player.autoPlayCounter.activeSelf);
            Assert.True(Audio.isPlaying && Player.isPlaying);
        }
    }

    [Fact]
    public void AutoScrollMovesLyricsAndSpeedButtonsWriteSongDetails()
    {
        using (Host host = Library())
        {
            Settings(host, s => s.autoScroll = false);
            // autoScroll is saved off, so this click turns it on. Speed goes 120 + 1 + 1 - 1 =
            // 121, and that value is expected both on screen and in One's SongDetails.txt.
            Play(host, "click Player.autoScrollToggle", Button(1), "wait 0.1", PlayPause, "wait 1",
                "click Player.scrollSpeedIncreaseButton", "click Player.scrollSpeedIncreaseButton", "click Player.scrollSpeedDecreaseButton");
            Assert.InRange(Player.lyricsScrollRect.content.localPosition.y, 12f, 15f);
            Assert.Equal("121", Player.scrollSpeedValueText.text);
            Assert.Equal("[{\"Speed\":121,\"DoubleSpace\":\"True\",\"trackVolume\":1}]", host.Read("One", "SD", "SongDetails.txt"));
            Assert.True(JsonUtility.FromJson<UserSettings>(host.Read(SettingsFile)).autoScroll);
        }
    }

    [Fact]
    public void VolumesAndDoubleSpacingAreSavedAfterTwoSeconds()
    {
        // On a device whose decimal separator is a comma, SongDetails.txt still holds JSON's '.'
        using (Host host = Library("de-DE"))
        {
            // The 2.1 s wait lets the two-second save delay pass. Double spacing starts True from
            // Details, so one click turns it off and lineSpacing becomes 0.
            Play(host, Button(3), "wait 0.1", "set Player.trackVolumeSlider.value 0.4", "set Player.masterVolumeSlider.value 0.5",
                "click Player.doubleSpacingToggle", "wait 2.1");
            Assert.Equal(0.4f, Audio.volume);
            Assert.Equal(0, Player.lyricsDisplay.textComponent.lineSpacing);
            Assert.Equal("[{\"Speed\":120,\"DoubleSpace\":\"False\",\"trackVolume\":0.4}]", host.Read("Silent", "SD", "SongDetails.txt"));
            Assert.Equal(0.5f, JsonUtility.FromJson<UserSettings>(host.Read(SettingsFile)).masterVolume);
        }
    }

    [Fact]
    public void EditingLyricsInThePlayerSavesThemAndSwitchesRichText()
    {
        using (Host host = Library())
        {
            // The typed lyrics hold a backslash followed by n, and lyrics.txt is expected to hold
            // a real line break there.
            string output = Play(host, Button(1), "wait 0.1", PlayPause, "wait 0.5", PlayPause,
                "click Player.editLyrics", "call Player.EditLyrics", "show Player.playControls", "set Player.lyricsDisplay.text New first\\nNew second",
                "set Player.proEditorToggle.isOn true", "call Player.ActivateProEditor", "call Player.lyricsDisplay.richText.ToString",
                "call Player.InlineEditor", "call Player.lyricsDisplay.richText.ToString", "click Player.editLyrics", "call Player.EditLyrics",
                Button(2), "wait 0.1", "call Player.ReceiveUpdatedLyrics From the native editor",
                Button(1), "wait 0.1", "click Player.editLyrics", "call Player.EditLyrics", "click Player.editLyrics", "call Player.EditLyrics");
            Assert.Contains("playControls (inactive)", output);
            // The rich-text flag printed after the pro editor is False, and one printed later,
            // after the inline editor, is True.
            Assert.True(output.IndexOf("= False") < output.LastIndexOf("= True"));
            Assert.False(Player.lyricsDisplay.richText);
            Assert.Equal("New first\nNew second", host.Read("One", "lyrics.txt"));
            // ReceiveUpdatedLyrics, called while Two is loaded, is expected to write its argument
            // to Two's lyrics.txt.
            Assert.Equal("From the native editor", host.Read("Two", "lyrics.txt"));
            Assert.True(Player.playControls.activeSelf);
        }
    }

    [Fact]
    public void TheBpmInputIsSavedAndTheBeatBarMovesWhilePlaying()
    {
        using (Host host = Library())
        {
            // Silent plays for 0.3 s at 90 BPM, so the beat bar should leave x = 0. The second run
            // checks that 90 is read back.
            Play(host, Button(3), "wait 0.1", "set Player.BPMInputField.text 90", "call Player.OnBPMInputChanged",
                PlayPause, "wait 0.3");
            Assert.Equal("90", host.Read("Silent", "BPM", "BPM.txt"));
            Assert.NotEqual(0, Player.beatBarImage.anchoredPosition.x);
            Play(host, Button(3), "wait 0.1");
            Assert.Equal("90", Player.BPMInputField.text);
        }
    }

    [Fact]
    public void SpacePlaysPausesAndRightArrowGoesNextButNotWhileEditing()
    {
        using (Host host = Library())
        {
            // Space toggles playback and the right arrow moves to the next track. After editLyrics
            // both keys should do nothing, so the title stays Two and nothing plays.
            string output = Play(host, Button(1), "wait 0.1", "key <Keyboard>/space", "wait 0.5", "call Player.isPlaying.ToString",
                "key <Keyboard>/space", "key <Keyboard>/rightArrow", "wait 0.1", "click Player.editLyrics", "call Player.EditLyrics",
                "key <Keyboard>/space", "key <Keyboard>/rightArrow");
            Assert.Contains("= True", output);
            Assert.Contains("OnNext triggered by: /Keyboard/rightArrow", output);
            Assert.Equal("Two", Player.songTitle.text);
            Assert.False(Player.isPlaying);
        }
    }

    [Fact]
    public void SettingsPanelFontSizeAndLyricsPaneExpander()
    {
        using (Host host = Library())
        {
            // The expander's first click is expected to set the scroll view's right offset to
            // -153, and its second click to set it to -482.
            string output = Play(host, "call Player.ToggleSettingsPanel", "show Player.settingsPanel", "call Player.ToggleSettingsPanel",
                "call FileSystemManager.UpdateFontSize 55", "click Player.lyricsPaneExpander", "call Player.lyricsScrollRect.transform.offsetMax.ToString",
                "click Player.lyricsPaneExpander");
            Assert.Contains("settingsPanel alpha=1", output);
            Assert.Equal(0, Player.settingsPanel.GetComponent<CanvasGroup>().alpha);
            Assert.Equal(55, Player.lyricsDisplay.textComponent.fontSize);
            Assert.Equal(55, JsonUtility.FromJson<UserSettings>(host.Read(SettingsFile)).FontSize);
            Assert.Contains("= (-153.00, 0.00)", output);
            Assert.Equal(-482, ((RectTransform)Player.lyricsScrollRect.transform).offsetMax.x);
            // A player scene that starts on an empty account code still takes the saved settings
            host.Run("call FileSystemManager.AccountUpdate \"\"", "load player", "call FileSystemManager.UpdateFontSize 60");
            Assert.Equal(60, Player.lyricsDisplay.textComponent.fontSize);
        }
    }

    [Fact]
    public void TheEndOfATrackStopsWithoutAutoNextAndAtTheLastTrack()
    {
        using (Host host = Library())
        {
            // Two is 1.5 s long, so the 2 s wait runs past its end; without autoNext, no next
            // track is announced.
            string output = Play(host, Button(2), "wait 0.1", PlayPause, "wait 2", PlayPause);
            Assert.False(Audio.isPlaying || Player.isPlaying);
            Assert.Equal("Two", Player.songTitle.text);
            Assert.DoesNotContain("Next track", output);
            Settings(host, s => s.autoNext = true);
            // Silent is the last button. Seeking to 299.5 of its 300 s and playing for 1 s reaches
            // the end, where autoNext has no track left.
            output = Play(host, Button(3), "wait 0.1", PlayPause, PlayPause,
                "set Player.progressSlider.value 299.5", "call Player.SongSLiderTime", PlayPause, "wait 1", PlayPause);
            Assert.Contains("Reached the last track. Stopping autoplay.", output);
            Assert.False(Audio.isPlaying || Player.isPlaying);
        }
    }

    [Fact]
    public void NextAndPreviousDoNotWrapAtEitherEnd()
    {
        using (Host host = Library())
        {
            // With no track chosen, next is expected to load the first song, and previous to
            // refuse at the first track.
            string output = Play(host, "click Player.nextTrackButton", "click Player.previousTrackButton");
            Assert.Contains("loading the first song", output);
            Assert.Contains("No previous tracks available to play.", output);
            Assert.Equal("One", Player.songTitle.text);
            // From Silent, next has nowhere to go and previous lands on Two, which is index 1 of
            // the three buttons.
            output = Play(host, Button(3), "click Player.nextTrackButton", "click Player.previousTrackButton");
            Assert.Contains("No more tracks available to play next.", output);
            Assert.Equal("Two", Player.songTitle.text);
            Assert.Equal(1, Player.currentTrackIndex);
        }
    }

    [Fact]
    public void SongDetailsAndBpmFilesAreMadeReadAndKeptFromBadInput()
    {
        using (Host host = Library())
        {
            File.Delete(host.Path("One", "SD", "SongDetails.txt"));
            File.WriteAllText(host.Path("Two", "SD", "SongDetails.txt"), "[{\"Speed\":200,\"DoubleSpace\":\"False\",\"trackVolume\":0.3}]");
            Directory.CreateDirectory(host.Path("Silent", "BPM"));
            File.WriteAllText(host.Path("Silent", "BPM", "BPM.txt"), "fast");
            // Only Two is opened, yet One's deleted details are expected back with the defaults.
            // Two's own speed of 200, volume of 0.3 and double space off are applied.
            Play(host, Button(2), "wait 0.1");
            Assert.Equal(Details, host.Read("One", "SD", "SongDetails.txt"));
            Assert.Equal("200", Player.scrollSpeedValueText.text);
            Assert.Equal(0.3f, Audio.volume);
            Assert.False(Player.doubleSpacingToggle.isOn);
            string output = Play(host, Button(3), "wait 0.1", "show Player.BPMInputField", "set Player.BPMInputField.text slow",
                "call Player.OnBPMInputChanged", PlayPause, "wait 0.3");
            // An unreadable BPM file shows the default 125 but stays unchanged on disk. "slow" is
            // not saved, and the beat bar stays at x = 0.
            Assert.Contains("input=\"125\"", output);
            Assert.Equal("fast", host.Read("Silent", "BPM", "BPM.txt"));
            Assert.Equal(0, Player.beatBarImage.anchoredPosition.x);
        }
    }

    [Fact]
    public void AnUndecodableAudioFileOrAMissingPlaylistFileLoadsNothing()
    {
        using (Host host = Library())
        {
            // Text in place of WAV data is expected to make the load fail, so there is no clip and
            // nothing plays.
            File.WriteAllText(host.Path("One", "One.wav"), "not audio");
            string output = Play(host, Button(1), "wait 0.1", PlayPause, "wait 0.2");
            Assert.Contains("Error loading audio clip", output);
            Assert.Null(Audio.clip);
            Assert.False(Player.isPlaying);
            // Without playlist-1.txt, the missing ID is expected to be reported and no track
            // buttons built.
            File.Delete(host.Path("Playlists", "playlist-1.txt"));
            Assert.Contains("Playlist file not found for ID 1.", Play(host));
            Assert.Empty(Player.trackButtons);
        }
    }
}
