/*
 * Holds an inspector-set array of bone names on a GameObject; no logic.
 */
using UnityEngine;

public class OutfitItem : MonoBehaviour
{
    public string[] bones;
}
