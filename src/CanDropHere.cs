using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions.ReorderableList;

public class CanDropHere : MonoBehaviour {
    
}
