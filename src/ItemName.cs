/// <summary>
/// Indexes HeroSaveData.items (14 slots). The order is fixed by the numeric indexes the code uses.
/// The last names share a slot with the item that gives them: the slingshot fires stones, the
/// conch shell calls the turtle that sails the sea, the magnetic gauntlet climbs and shields (slot
/// 12, as the keypad cheat checks it), the fins let the hero swim.
/// </summary>
public enum ItemName
{
	None = 0,
	Bo = 1,
	Arrow = 2,
	Stones = 3,
	Grapple = 4,
	Bomb = 5,
	RegenFruit = 6,
	Flute = 7,
	MagneticArrow = 8,
	Acid = 9,
	ConchShell = 10,
	MagneticGauntlet = 12,
	Fins = 13,

	Slingshot = Stones,
	MagneticArrow2 = Acid,
	Apple = ConchShell,
	Turtle = ConchShell,
	Boat = ConchShell,
	Magnetite = MagneticGauntlet,
	Shield = MagneticGauntlet,
	Swim = Fins,
}
