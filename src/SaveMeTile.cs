using UnityEngine;

/// <summary>
/// Marks a tile of the results screen that belongs to the save-me offer.
/// </summary>
public class SaveMeTile : MonoBehaviour
{
}
