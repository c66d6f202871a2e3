/*
 * Builds the ship select screen as one rich-text string. The cursor position is a single index
 * into ShipOptions, plus one extra index for BACK.
 */
using UnityEngine;

public static class ShipSelectionMenu
{
    /// <summary>
    /// This order sets the menu order and the index values; ResetRankings also walks this array to
    /// choose which ships' rankings to delete.
    /// </summary>
    public static readonly ShipType[] ShipOptions = new ShipType[]
    {
        ShipType.STANDARD,
        ShipType.PIERCE,
        ShipType.SPREAD
    };

    public static string CreateText(int selectedIndex)
    {
        string text = "<size=48>SHIP SELECT</size>\n\n\n";

        ShipData selectedShipData = GetSelectedShipData(selectedIndex);

        for (int i = 0; i < ShipOptions.Length; i++)
        {
            ShipData shipData = ShipData.Get(ShipOptions[i]);
            string cursor = i == selectedIndex ? "> " : "  ";
            text += "<size=28>" + cursor + shipData.DisplayName + "</size>\n";
        }

        // An index equal to ShipOptions.Length selects BACK. That index, and any index out of
        // range, shows the return hint instead of ship details.
        string backCursor = selectedIndex == ShipOptions.Length ? "> " : "  ";
        text += "<size=28>" + backCursor + "BACK</size>\n\n\n";

        if (selectedShipData != null)
        {
            text += "<size=24>" + selectedShipData.Role + "</size>\n\n";
            text += "<size=20>" + selectedShipData.Description + "</size>\n\n\n";
        }
        else
        {
            text += "<size=20>Return to Main Menu.</size>\n\n\n";
        }

        text += "<size=18>UP / DOWN : SELECT\nENTER : OK    ESC : BACK</size>";

        return text;
    }

    private static ShipData GetSelectedShipData(int selectedIndex)
    {
        if (selectedIndex < 0 || selectedIndex >= ShipOptions.Length)
        {
            return null;
        }

        return ShipData.Get(ShipOptions[selectedIndex]);
    }
}
