// Stand-in for the game's own classes, written from this plug-in's calls.
using System;
using UnityEngine;

public class UIInputHandler : MonoBehaviour
{
    public Action<UIInputHandler> m_onLeftClick;
    public Action<UIInputHandler> m_onLeftUp;
    public Action<UIInputHandler> m_onRightDown;
}
