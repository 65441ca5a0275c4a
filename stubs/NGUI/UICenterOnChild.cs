// Stand-in for NGUI: centres a scroll view on a child; here only a component that can be switched on and off.
using UnityEngine;

public class UICenterOnChild : MonoBehaviour
{
}
