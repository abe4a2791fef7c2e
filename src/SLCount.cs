/*
 * Empty behaviour with no fields or methods; attaching it adds nothing.
 */
using UnityEngine;
using UnityEngine.Purchasing;

public class SLCount : MonoBehaviour
{
    
}
