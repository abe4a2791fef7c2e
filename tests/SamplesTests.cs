/*
 * Runs the samples scene's demo components through Host and reads back their outputs, the files
 * they save and the global Cursor. The file browser samples receive each dialog answer as the
 * script step right after their click. A dropdown sample checks for a choice, a pointer sample
 * swaps the cursor, and an accordion must carry its layout components.
 */
using System.IO;
using StbImageSharp;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Xunit;

public class SamplesTests
{
    [Fact]
    public void FileBrowserSamplesOpenTextsAndAnImageAndSaveTextAndAPng()
    {
        using (Host host = new Host())
        {
            File.WriteAllText(host.Path("a.txt"), "first");
            File.WriteAllText(host.Path("b.txt"), "second");
            // A 7 by 5 PNG, so the loaded texture can be checked to keep its size.
            File.WriteAllBytes(host.Path("pic.png"), new Texture2D(7, 5).EncodeToPNG());
            // Each path step answers the dialog opened by the click before it; several paths are
            // joined with '|'. The final empty answers must leave the earlier outputs and files as
            // they were.
            host.Run("load samples", "click CanvasSampleOpenFileText", host.Path("a.txt"), "wait 0.2",
                "click CanvasSampleOpenFileTextMultiple", host.Path("a.txt") + "|" + host.Path("b.txt"), "wait 0.2",
                "click CanvasSampleOpenFileImage", host.Path("pic.png"), "wait 0.2",
                "click CanvasSampleSaveFileText", host.Path("out.txt"), "click CanvasSampleSaveFileImage", host.Path("out.png"),
                "click CanvasSampleOpenFileText", "", "click CanvasSampleSaveFileText", "", "wait 0.2");
            Assert.Equal("first", Host.Find<CanvasSampleOpenFileText>().output.text);
            // The two files' texts are joined with no separator.
            Assert.Equal("firstsecond", Host.Find<CanvasSampleOpenFileTextMultiple>().output.text);
            Assert.Equal(new[] { 7, 5 }, new[] { Host.Find<CanvasSampleOpenFileImage>().output.texture.width, Host.Find<CanvasSampleOpenFileImage>().output.texture.height });
            Assert.Equal("Example text created by StandaloneFileBrowser", host.Read("out.txt"));
            // Decoded as RGB, so Data holds three bytes per pixel and the first three are the
            // top-left pixel.
            ImageResult png = ImageResult.FromMemory(File.ReadAllBytes(host.Path("out.png")), ColorComponents.RedGreenBlue);
            Assert.Equal(new[] { 100, 100 }, new[] { png.Width, png.Height });
            Assert.Equal(new byte[] { 255, 0, 0 }, new[] { png.Data[0], png.Data[1], png.Data[2] });
        }
    }

    [Fact]
    public void DropdownSampleAsksForAChoiceThenShowsBothValues()
    {
        using (Host host = new Host())
        {
            // The first click comes before any choice is made. Each "show" prints the text field's
            // value to the output.
            string output = host.Run("load samples", "wait 0.1", "call DropdownSample.OnButtonClick", "show DropdownSample.text",
                "set DropdownSample.dropdownWithPlaceholder.value 2", "set DropdownSample.dropdownWithoutPlaceholder.value 1",
                "call DropdownSample.OnButtonClick", "show DropdownSample.text");
            Assert.Contains("text=\"Error: Please make a selection\"", output);
            Assert.Contains("text=\"Selected values:\\n1 - 2\"", output);
        }
    }

    [Fact]
    public void PointingAtTheButtonSetsTheHandCursorAndLeavingClearsIt()
    {
        using (Host host = new Host())
        {
            host.Run("load samples", "wait 0.1", "point MouseOverButton enter");
            Assert.Same(Resources.Load("cursorHand"), Cursor.current);
            // A fresh load is needed because the cursor set by the first run persists.
            host.Run("load samples", "wait 0.1", "point MouseOverButton enter", "point MouseOverButton exit");
            Assert.Null(Cursor.current);
        }
    }

    [Fact]
    public void AnAccordionBringsItsLayoutGroupSizeFitterAndToggleGroup()
    {
        using (Host host = new Host())
        {
            host.Run("load samples", "wait 0.1");
            GameObject accordion = Host.Find<Accordion>().gameObject;
            Assert.NotNull(accordion.GetComponent<VerticalLayoutGroup>());
            Assert.NotNull(accordion.GetComponent<ContentSizeFitter>());
            Assert.NotNull(accordion.GetComponent<ToggleGroup>());
        }
    }
}
