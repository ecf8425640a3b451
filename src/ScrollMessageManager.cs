using UnityEngine;

// manages the scrolling message
public class ScrollMessageManager : MonoBehaviour 
{
}
