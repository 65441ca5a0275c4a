using UnityEngine;

/// <summary>
/// Marks the end screen's gem counter; a mission's gem ball flies to it.
/// </summary>
public class GemsContainer : MonoBehaviour
{
}
