/*
 * Shows both dropdowns' selected indices in a label on button click, or an error message instead.
 */
using TMPro;
using UnityEngine;

public class DropdownSample : MonoBehaviour {
	[SerializeField]
	private TextMeshProUGUI text;
	[SerializeField]
	private TMP_Dropdown dropdownWithoutPlaceholder;
	[SerializeField]
	private TMP_Dropdown dropdownWithPlaceholder;

	public void OnButtonClick() {
		// A value of -1 in the placeholder dropdown gives the error; otherwise indices 0 and 2
		// print as "0 - 2".
		text.text = dropdownWithPlaceholder.value > -1
			? $"Selected values:\n{dropdownWithoutPlaceholder.value}" + $" - {dropdownWithPlaceholder.value}"
			: "Error: Please make a selection";
	}
}
