// Stand-in for NGUI: no NGUI here. The player's click selects the button and sends it OnClick, as
// NGUI's camera does.
using System;
using System.Linq;
using UnityEngine;

public static class NGUITools
{
    public static void SetActive(GameObject go, bool state) => go.SetActive(state);
}

public static class UICamera
{
    public static GameObject selectedObject;

    // Only a shown button can be clicked.
    internal static void Click(string name)
    {
        selectedObject = Engine.scene.FirstOrDefault(g => g.activeInHierarchy && g.name.Equals(name, StringComparison.OrdinalIgnoreCase));
        selectedObject?.SendMessage("OnClick");
    }
}
