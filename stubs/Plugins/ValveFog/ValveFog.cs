// Stand-in for The Lab Renderer's ValveFog: a fog component toggled with its object; nothing is drawn.
using UnityEngine;

public class ValveFog : MonoBehaviour
{
}
