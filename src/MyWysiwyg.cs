/*
 * Wraps the selected part of a TMP input field in rich-text tags when the bold, italic or colour
 * button is pressed, and clears the selection whenever the field is selected. The colour tag is
 * built at click time from chosenColor, so a red colour gives <color=#FF0000>.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MyWysiwyg : MonoBehaviour
{
    public TMP_InputField inputField;
    public Button boldButton;
    public Button italicButton;
    public Button colorButton;


    void Start()
    {
        boldButton.onClick.AddListener(() => ApplyTag("<b>", "</b>"));
        italicButton.onClick.AddListener(() => ApplyTag("<i>", "</i>"));
        colorButton.onClick.AddListener(() => ApplyTag($"<color=#{ColorUtility.ToHtmlStringRGB(chosenColor)}>", "</color>"));
        inputField.onSelect.AddListener(delegate { ClearSelection(); });

    }

    private void ClearSelection()
    {
        inputField.selectionAnchorPosition = 0;
        inputField.selectionFocusPosition = 0;
    }

    /// <summary>
    /// "abc def" with "def" selected (string positions 4 to 7) becomes "abc
    /// &lt;b&gt;def&lt;/b&gt;". An empty selection changes nothing, and pressing again wraps the
    /// text in another tag pair.
    /// </summary>
    private void ApplyTag(string openTag, string closeTag)
    {
        // String positions index the text, tags included; caret positions count only shown characters
        if (inputField.selectionStringAnchorPosition != inputField.selectionStringFocusPosition)
        {
            int start = Mathf.Min(inputField.selectionStringAnchorPosition, inputField.selectionStringFocusPosition);
            int end = Mathf.Max(inputField.selectionStringAnchorPosition, inputField.selectionStringFocusPosition);

            string selectedText = inputField.text.Substring(start, end - start);
            string newText = openTag + selectedText + closeTag;

            inputField.text = inputField.text.Remove(start, end - start);
            inputField.text = inputField.text.Insert(start, newText);

            inputField.ForceLabelUpdate();
        }
    }
    public Color chosenColor = Color.red;


}
