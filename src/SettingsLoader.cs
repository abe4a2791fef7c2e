/*
 * Fills the settings screen controls from the settings that FileSystemManager loads, and keeps a
 * preview text in step with them. Start finds the manager and loads once. The public methods only
 * restyle the preview for theme, size and font; they save nothing.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class SettingsLoader : MonoBehaviour
{
    public TMP_Dropdown fontDropdown;
    public Slider fontSizeSlider;
    public TMP_Dropdown colorDropdown;
    public TMP_InputField introCounterInput;
    public TextMeshProUGUI fontSizeTxt;

    private FileSystemManager fileSystemManager;
    public Image fontBackgroundColour;
    void Start()
    {
        fileSystemManager = FindObjectOfType<FileSystemManager>();
        
        LoadSettings();
    }

    public void ChangeBackgroundColour()
    {
        // Theme 0 is dark, with a black background and white text. Every other value gives the
        // light look.
        if (colorDropdown.value == 0)
        {
            fontBackgroundColour.color = Color.black;
            fontSizeTxt.color = Color.white;
        }
        else
        {
            fontBackgroundColour.color = Color.white;
            fontSizeTxt.color = Color.black;
        }
    }
    public void UpdateFontTextSize()
    {
        fontSizeTxt.fontSize = fontSizeSlider.value;
    }
    public void UpdateFont()
    {
        if (fontDropdown.value == 0)
        {
            // Any dropdown index other than 0 uses the second font.
            fontSizeTxt.font = fileSystemManager.fonts[0];
        }        
        else
        {
            fontSizeTxt.font = fileSystemManager.fonts[1];
        }        
    }

    private void LoadSettings()
    {
        // Without the manager, every control keeps its inspector value.
        if (fileSystemManager == null)
        {
            Debug.LogError("FileSystemManager not found in the scene.");
            return;
        }
        

        UserSettings settings = fileSystemManager.LoadSettings(); // Call LoadSettings on the instance
        fontDropdown.value = settings.FontIndex;
        fontSizeSlider.value = settings.FontSize;
        fontSizeTxt.fontSize = fontSizeSlider.value;
        colorDropdown.value = settings.Theme;
        introCounterInput.text = settings.IntroCounter.ToString();
        // Unlike UpdateFont, this uses FontIndex directly as an index, so it must lie within the
        // fonts array.
        fontSizeTxt.font = fileSystemManager.fonts[settings.FontIndex];
        if(settings.Theme == 0)
        {
            fontBackgroundColour.color = Color.black;
            fontSizeTxt.color = Color.white;
        }
        else
        {
            fontBackgroundColour.color = Color.white;
            fontSizeTxt.color = Color.black;
        }
        
    }
}
