using System;

/// <summary>
/// One slot of HeroSaveData.items: a value type, so the slots are written in place. ammo -1 means
/// unlimited.
/// </summary>
[Serializable]
public struct Item
{
	public bool enabled;
	public float range;
	public float power;
	public float charge;
	public float controlCharge;
	public int ammo;
	public int ammoMax;
	public string prefab;
	public float v0;
}
