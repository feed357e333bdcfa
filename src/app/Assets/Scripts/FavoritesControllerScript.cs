/*
 * Holds the names of favorite slots, reset to an empty list in Start, and answers whether a given
 * slot name is in it.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System.Collections.Generic;
using UnityEngine;

public class FavoritesControllerScript : MonoBehaviour
{
    [HideInInspector]
    public MenuControllerScript MenuController;

    public GameObject ContentParent;
    public List<string> FavoritesSlotList;

    void Start()
    {
        FavoritesSlotList = new List<string>();
    }

    public void InitBuildPreviewImage(MenuControllerScript Delegate)
    {
        MenuController = Delegate;
    }


    public void BuildIcon()
    {

    }

    /// <summary>
    /// Linear scan with exact, case-sensitive string comparison; an empty list returns false.
    /// </summary>
    public bool FindedSlotInFavoritesList(string SlotName)
    {
        foreach (string Slot in FavoritesSlotList)
        {
            if (Slot == SlotName)
                return true;
        }

        return false;
    }
}
