/*
 * Serializable record of the link menu's open page and one selected index per list, with each
 * index starting at -1. The constructor and ReInit reset every field, and Clone's memberwise copy
 * is a full copy because all fields are values.
 */
using System;

[Serializable]
public class MenuSaveData : ICloneable {

    public Menu linkCurrentMenu;
    public int linkCurrentMission;
    public int linkCurrentInventory;
    public int linkCurrentAnimal;
    public int linkCurrentFlower;
    public int linkCurrentPainting;

    public enum Menu
    {
        Main,
        Messages,
        Inventory,
        Map,
        Animals,
        Flowers,
        Paintings,
        SingleMessage,
    }

    public MenuSaveData()
    {
        ReInit();
    }

    public object Clone()
    {
        return this.MemberwiseClone();
    }

    public void ReInit()
    {
        linkCurrentMenu = Menu.Main;
        linkCurrentMission = -1;
        linkCurrentInventory = -1;
        linkCurrentAnimal = -1;
        linkCurrentFlower = -1;
        linkCurrentPainting = -1;
    }
}
