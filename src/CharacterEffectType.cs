/// <summary>
/// Timed effect kinds, in the order CharacterEffect handles them. Stored as numbers in saves
/// (CharacterEffects.SaveState); the names are also the icon sprites "eff_[name]_1/_0".
/// </summary>
public enum CharacterEffectType
{
	strength,
	itemArmor,
	nightShadows,
	speed,
	endurance,
	armor,
	FOV,
	damage,
	aim,
	thirdEye,
	thirdEyeRegen,
	heal,
	bleeding,
	poison,
	hunger,
	preHunger,
	immobilise,
	burn,
	protectionFromPoison,
	gas,
	protectionFromGas,
}
