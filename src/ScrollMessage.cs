using UnityEngine;

// this defines one message shown as part of a scrolling message system
public class ScrollMessage : MonoBehaviour 
{
}
