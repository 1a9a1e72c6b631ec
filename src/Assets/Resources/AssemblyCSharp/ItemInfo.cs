using UnityEngine;

/// <summary>
/// An item's data, filled in the scene (GameManager.ItemsList, keyed by name).
/// </summary>
[System.Serializable]
public class ItemInfo
{
    public string name;
    public string ID;
    public Sprite Icon;
}
