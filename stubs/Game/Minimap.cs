// Stand-in for the game's own classes, written from this plug-in's calls.
using System.Collections.Generic;
using Splatform;
using UnityEngine;

public class Minimap : MonoBehaviour
{
    public static Minimap instance;

    public enum PinType
    {
        Icon0,
        Icon1,
        Icon2,
        Icon3,
        Death,
        Bed,
        Icon4,
        Shout,
        None,
        Boss,
        Player,
        RandomEvent,
        Ping,
        EventArea,
        Hildir1,
        Hildir2,
        Hildir3
    }

    public class PinData
    {
        public string m_name;
        public PinType m_type;
        public Vector3 m_pos;
        public RectTransform m_uiElement;
    }

    public PinData m_deathPin;

    private Sprite[] m_icons = new Sprite[0];
    public List<PinData> m_pins = new List<PinData>();
    private bool m_largeOpen;

    public void Awake()
    {
        instance = this;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Start()
    {
    }

    public void Update()
    {
        UpdatePins();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void UpdatePins()
    {
    }

    public static bool IsOpen()
    {
        return instance != null && instance.m_largeOpen;
    }

    /// <summary>
    /// Ignores save, isChecked, ownerID and author, which the game keeps with each pin, and hangs a
    /// bare child object on this map in place of a real pin icon.
    /// </summary>
    public PinData AddPin(Vector3 pos, PinType type, string name, bool save, bool isChecked, long ownerID, PlatformUserID author)
    {
        PinData pin = new PinData();
        pin.m_type = type;
        pin.m_name = name;
        pin.m_pos = pos;
        pin.m_uiElement = (RectTransform)new GameObject("pin", typeof(RectTransform)).transform;
        pin.m_uiElement.SetParent(transform, false);
        m_pins.Add(pin);
        return pin;
    }

    public void RemovePin(PinData pin)
    {
        if (pin.m_uiElement != null)
        {
            Object.Destroy(pin.m_uiElement.gameObject);
        }
        m_pins.Remove(pin);
    }

    /// <summary>
    /// Only sets the flag that IsOpen reads; the game also opens the large map centered on the
    /// point.
    /// </summary>
    private void ShowPointOnMap(Vector3 point)
    {
        m_largeOpen = true;
    }

    private Vector3 ScreenToWorldPoint(Vector3 mousePos)
    {
        return mousePos;
    }
}
