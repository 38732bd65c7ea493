/*
 * Asset that describes one menu entry: its name, the tool it starts, the object it uses and its
 * nested entries.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "MenuItem", menuName = "MenuItem")]
public class MenuItemTemplate : ScriptableObject
{
    [UniqueIdentifier] public string uniqueIdentifier;

    public string Name;
    public HandToolType Tool;
    public GameObject TargetObject;
    public List<MenuItemTemplate> Childrens = new List<MenuItemTemplate>();
}
