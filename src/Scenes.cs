/// <summary>
/// Gathers scene names as string constants so callers share one spelling. String equality is
/// case-sensitive, so each value must match exactly, case included.
/// </summary>
public class Scenes
{
    public const string LIVING_ROOM = "LivingRoom";
    public const string RICKS_GARAGE = "RicksGarage";
    public const string DEATH = "Death";
    public const string PETRI_DISH = "PetriDish";
    public const string BATHROOM = "Bathroom";
    public const string EGG_SHOOT_OUT = "EggShootOut";
    public const string TROY = "Troy";
    public const string SATELLITE = "Satellite";
    public const string LOADING = "Loading";
}
