/*
 * Checks the settings screen and FileSystemManager persistence. The SettingsLoader controls
 * preview font, size and colour live, and every setting is written to Playlists/settings.json and
 * filled back into the controls after a reload. User data can be exported and imported. The
 * Navigation bar opens scenes, highlights the current one, prints pages and quits.
 */
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class SettingsTests
{
    [Fact]
    public void SettingsScreenPreviewsFontSizeAndColour()
    {
        using (Host host = new Host())
        {
            // No load step is needed: a first start lands on the settings scene.
            host.Run("set SettingsLoader.fontDropdown.value 1", "call SettingsLoader.UpdateFont",
                "set SettingsLoader.fontSizeSlider.value 44", "call SettingsLoader.UpdateFontTextSize",
                "set SettingsLoader.colorDropdown.value 1", "call SettingsLoader.ChangeBackgroundColour");
            SettingsLoader loader = Host.Find<SettingsLoader>();
            Assert.Same(Host.Find<FileSystemManager>().fonts[1], loader.fontSizeTxt.font);
            Assert.Equal(44, loader.fontSizeTxt.fontSize);
            // Colour choice 1 gives black text on a white background.
            Assert.Equal(Color.black, loader.fontSizeTxt.color);
            Assert.Equal(Color.white, loader.fontBackgroundColour.color);
        }
    }

    [Fact]
    public void EachSavedSettingSurvivesAReloadAndFillsTheControls()
    {
        using (Host host = new Host())
        {
            // The Update calls write settings.json directly. Loading the settings scene afterward
            // shows whether the controls are filled from it.
            host.Run("call FileSystemManager.UpdateFontSize 44", "call FileSystemManager.UpdateLyricsFont 1",
                "call FileSystemManager.UpdatePlayerColours 1", "call FileSystemManager.UpdateIntroCounter 3",
                "call FileSystemManager.UpdateAutoPlay true", "call FileSystemManager.UpdateAutoNext true",
                "call FileSystemManager.UpdateAutoScroll false", "call FileSystemManager.UpdateMasterVolume 0.5",
                "load settings", "wait 0.1");
            UserSettings saved = JsonUtility.FromJson<UserSettings>(host.Read("Playlists", "settings.json"));
            // The values are compared as boxed objects, so types count too: a float 44 and an int
            // 44 would differ.
            Assert.Equal(new object[] { 44f, 1, 1, 3, true, true, false, 0.5f },
                new object[] { saved.FontSize, saved.FontIndex, saved.Theme, saved.IntroCounter, saved.autoPlay, saved.autoNext, saved.autoScroll, saved.masterVolume });
            SettingsLoader loader = Host.Find<SettingsLoader>();
            Assert.Equal(new object[] { 1, 44f, 1, "3" }, new object[] { loader.fontDropdown.value, loader.fontSizeSlider.value, loader.colorDropdown.value, loader.introCounterInput.text });
            Assert.Equal(Color.white, loader.fontBackgroundColour.color);
        }
    }

    [Fact]
    public void ExportThenImportRestoresPlaylistsAndSettings()
    {
        using (Host host = new Host())
        {
            string export = host.Path("export");
            // Font size 50 is exported, then changed to 20 locally. The import below must bring 50
            // back.
            host.Run("call FileSystemManager.UpdateFontSize 50", "call FileSystemManager.ExportAllUserData " + export,
                "call FileSystemManager.DirectoryExists " + export, "call FileSystemManager.UpdateFontSize 20");
            File.WriteAllText(host.Path("Playlists", "playlists.txt"), "[{\"playlist\":\"Gone\",\"plID\":1,\"time\":\"0\"}]");
            // The index is replaced after the export, so importing must restore the exported empty
            // list.
            string output = host.Run("call FileSystemManager.ImportAllUserData " + export, "call FileSystemManager.DirectoryExists " + host.Path("missing"));
            Assert.Equal("[]", host.Read("Playlists", "playlists.txt"));
            Assert.Equal(50f, JsonUtility.FromJson<UserSettings>(host.Read("Playlists", "settings.json")).FontSize);
            Assert.Contains("= False", output);
        }
    }

    [Fact]
    public void NavigationOpensScenesHighlightsThemPrintsPagesAndQuits()
    {
        using (Host host = new Host())
        {
            Directory.CreateDirectory(host.Path("Unity"));
            // Tracks, playlists and settings are opened in turn. "load tracks" follows the exit
            // click.
            string output = host.Run("click Navigation.tracks", "wait 1.2", "click Navigation.upGrade", "click Navigation.helpButton",
                "click Navigation.playlists", "wait 0.1", "click Navigation.settings", "wait 0.1", "click Navigation.exitButton", "load tracks");
            Assert.Equal("settings", SceneManager.GetActiveScene().name);
            // The current scene's button gets this blue while the others go back to white.
            Assert.Equal(new Color(0f, 0f, 0.97f), Host.Find<Navigation>().settings.GetComponent<UnityEngine.UI.Image>().color);
            Assert.Equal(Color.white, Host.Find<Navigation>().tracks.GetComponent<UnityEngine.UI.Image>().color);
            Assert.False(Directory.Exists(host.Path("Unity")));
            Assert.Contains("Open URL: https://prompter-vendor.example/lyrics-prompter-software-prices", output);
            Assert.Contains("Open URL: https://prompter-vendor.example/Support", output);
            Assert.Contains("Application quit.", output);
            // The step after quitting never ran, so quitting ends the script.
            Assert.DoesNotContain("> load tracks", output);
        }
    }
}
