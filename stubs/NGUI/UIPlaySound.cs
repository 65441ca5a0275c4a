// Stand-in for NGUI: the sound a widget plays when tapped (nothing is heard).
using UnityEngine;

public class UIPlaySound : MonoBehaviour
{
    public AudioClip audioClip;
}
