// What dealt damage to a player vehicle (Vehicle.GetHit).
public enum causeOfDamage
{
	MELEEENEMY,
	RANGEDENEMY,
	MISSILETOWER,
	LASERTOWER,
	SPIKETRAP,
	LASERBARRIER,
	FRIENDLYFIRE,
	OUTSIDELEVEL,
	SELFDESTRUCT,
	HEALTHUP,
	DEBUG
}

// Player weapon kind, in the same order as the preferredWeapon index.
public enum WeaponType
{
	CANNON,
	GATLING,
	HOWITZER,
	LASER
}

// Enemy body size.
public enum enemySize
{
	SMALL,
	BIG
}

// Enemy attack style.
public enum enemyType
{
	MELEE,
	RANGED
}

// Enemy AI state.
public enum enemyState
{
	IDLE,
	CHASING,
	ATTACKING,
	SEARCHING,
	DEAD
}

// Which hint text ActiveCanvas.ShowHint shows.
public enum hintID
{
	RESPAWN,
	GETHERO,
	ASSEMBLY,
	LEVELBARRIERS,
	TOUGHERENEMIES,
	HIDDENCORES,
	NEWPLAYERS,
	MORECONTENT,
	DIFFERENTWEAPONS,
	THEBIGGUNS,
	DEADENEMIES,
	CREDITS,
	ARENASINGLEPLAYER
}

// PvP arena rules.
public enum pvpGameMode
{
	MOSTKILLS,
	LASTMANSTANDING
}

// Who fired a missile.
public enum missileType
{
	PLAYER,
	TOWER,
	ENEMY
}

// Tower kind: shell-firing or laser.
public enum towerType
{
	MISSILE,
	LASER
}

// Axis a moving platform checks or moves along.
public enum movementAxis
{
	X,
	Y,
	Z
}

// How a spike trap times its cycles.
public enum trapTimeMode
{
	RHYTHM,
	PATTERN,
	RANDOM
}

// Decoration category key; no values are used by the scripts.
public enum decoCategoryName
{
}

// Settings for one decoration category; no fields are used by the scripts.
[System.Serializable]
public class decoCategoryProperties
{
}
