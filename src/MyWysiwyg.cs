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

    private void ApplyTag(string openTag, string closeTag)
    {
        if (inputField.selectionAnchorPosition != inputField.selectionFocusPosition)
        {
            int start = Mathf.Min(inputField.selectionAnchorPosition, inputField.selectionFocusPosition);
            int end = Mathf.Max(inputField.selectionAnchorPosition, inputField.selectionFocusPosition);

            string selectedText = inputField.text.Substring(start, end - start);
            string newText = openTag + selectedText + closeTag;

            inputField.text = inputField.text.Remove(start, end - start);
            inputField.text = inputField.text.Insert(start, newText);

            inputField.ForceLabelUpdate();
        }
    }
    public Color chosenColor = Color.red;


}
