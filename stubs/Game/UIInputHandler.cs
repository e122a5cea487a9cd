// Stand-in for the game's own classes, written from this plug-in's calls.
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class UIInputHandler : MonoBehaviour, IPointerClickHandler, IPointerUpHandler
{
    public Action<UIInputHandler> m_onLeftClick;
    public Action<UIInputHandler> m_onLeftUp;
    public Action<UIInputHandler> m_onRightDown;

    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Left && m_onLeftClick != null)
        {
            m_onLeftClick(this);
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Left && m_onLeftUp != null)
        {
            m_onLeftUp(this);
        }
    }
}
