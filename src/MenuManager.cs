/*
 * Singleton that holds the top-level menu tree and finds entries in it by identifier.
 */
using System.Collections.Generic;
using UnityEngine;

public class MenuManager : Singleton<MenuManager>
{
    public List<MenuItemTemplate> rootMenuItems;

    /// <summary>
    /// Depth-first search that starts at the root list when searchIn is null and checks each item
    /// before its children, so the first match in that order wins; returns null if nothing matches.
    /// </summary>
    public MenuItemTemplate FindMenuItemTemplate(string identifier, List<MenuItemTemplate> searchIn = null)
    {
        foreach (var item in searchIn ?? MenuManager.instance.rootMenuItems)
        {
            if (item.uniqueIdentifier == identifier)
            {
                return item;
            }
            else if (item.Childrens.Count > 0)
            {
                MenuItemTemplate result = FindMenuItemTemplate(identifier, item.Childrens);
                if (result != null)
                {
                    return result;
                }
            }
        }
        return null;
    }
}
