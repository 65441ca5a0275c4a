/*
 * A component whose only state is a public GameObject array set in the inspector.
 */
using RalraNex;
using Funfair;
using UnityEngine;
using EndlessRunner;

public class GrindComboPage : MonoBehaviour
{
	public GameObject[] grindCombos;
}
