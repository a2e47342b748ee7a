/// <summary>
/// Gathers event names as string constants, and each value is exactly its own identifier. Callers
/// can share these instead of typing literals. The list runs alphabetically except for GRABBED.
/// Because the values are plain strings, two events differ only if their text differs, and several
/// names extend one another, such as ADDED_TO and ADDED_TO_CART.
/// </summary>
public class WorldEvents
{
    public const string ACTIVATED = "ACTIVATED";
    public const string ADDED_TO = "ADDED_TO";
    public const string ADDED_TO_CART = "ADDED_TO_CART";
    public const string AMOUNT_CHANGE = "AMOUNT_CHANGE";
    public const string AMOUNT_CHANGE_ANY_FLUID = "AMOUNT_CHANGE_ANY_FLUID";
    public const string ANY_ITEM_FED_TO = "ANY_ITEM_FED_TO";
    public const string ATTACHED_ANY_TO = "ATTACHED_ANY_TO";
    public const string ATTACHED_TO = "ATTACHED_TO";
    public const string BITE_TAKEN = "BITE_TAKEN";
    public const string BLASHSHIELD_SET_TO = "BLASHSHIELD_SET_TO";
    public const string BRAIN_COMPLETE = "BRAIN_COMPLETE";
    public const string BRAIN_CONTENT_INDEX_SET = "BRAIN_CONTENT_INDEX_SET";
    public const string BRAIN_START = "BRAIN_START";
    public const string BRAIN_UNCOMPLETE = "BRAIN_UNCOMPLETE";
    /// <summary>
    /// CASSETTEPLAYED and CASSETTEREMOVED have no underscore inside the word, unlike most entries,
    /// so a literal typed with one will not equal them.
    /// </summary>
    public const string CASSETTEPLAYED = "CASSETTEPLAYED";
    public const string CASSETTEREMOVED = "CASSETTEREMOVED";
    public const string CLOSED = "CLOSED";
    public const string COMBINATED = "COMBINATED";
    public const string COMBINATED_WITH = "COMBINATED_WITH";
    public const string COMPUTER_CRASHED = "COMPUTER_CRASHED";
    public const string COMPUTER_REPAIRED = "COMPUTER_REPAIRED";
    public const string COMPUTER_VIRUS_STARTED = "COMPUTER_VIRUS_STARTED";
    public const string CREATED_BY_RECYCLER = "CREATED_BY_RECYCLER";
    public const string CROSSED_PORTAL = "CROSSED_PORTAL";
    public const string CROSSED_PORTAL_FROM = "CROSSED_PORTAL_FROM";
    public const string CROSSED_PORTAL_TO = "CROSSED_PORTAL_TO";
    public const string CROTCH_GRABBED = "CROTCH_GRABBED";
    public const string DEACTIVATED = "DEACTIVATED";
    /// <summary>
    /// DEATH here is all capitals, while Scenes.DEATH is "Death", so an ordinal comparison treats
    /// them as different strings.
    /// </summary>
    public const string DEATH = "DEATH";
    public const string DELIVERED = "DELIVERED";
    public const string DESTROYED = "DESTROYED";
    public const string DETACHED_ANY_FROM = "DETACHED_ANY_FROM";
    public const string DETACHED_FROM = "DETACHED_FROM";
    public const string EARTH_IMPACT = "EARTH_IMPACT";
    public const string FAILED = "FAILED";
    public const string FED_TO = "FED_TO";
    public const string FETCHED_ANY_ITEM = "FETCHED_ANY_ITEM";
    public const string FETCHED_BY = "FETCHED_BY";
    public const string FILLED_TO_AMOUNT = "FILLED_TO_AMOUNT";
    public const string FINAL_BOSS_CONSTIPATED = "FINAL_BOSS_CONSTIPATED";
    public const string FINAL_BOSS_POOPED = "FINAL_BOSS_POOPED";
    public const string FLUID_ADDED_TO = "FLUID_ADDED_TO";
    public const string FLUID_REMOVED_FROM = "FLUID_REMOVED_FROM";
    public const string FOOD_ENLARGED = "FOOD_ENLARGED";
    /// <summary>
    /// FORCETELEPORT, like the cassette entries, joins its words without an underscore.
    /// </summary>
    public const string FORCETELEPORT = "FORCETELEPORT";
    public const string GAZE_BEGAN = "GAZE_BEGAN";
    public const string GAZE_ENDED = "GAZE_ENDED";
    /// <summary>
    /// GRABBED_BY_PLAYER and GRABBED are separate strings, so one does not match the other.
    /// </summary>
    public const string GRABBED_BY_PLAYER = "GRABBED_BY_PLAYER";
    public const string HARDWARE = "HARDWARE";
    /// <summary>
    /// HEATED_TO_DEGREES is a prefix of the next value, so a prefix test on it would also match
    /// HEATED_TO_DEGREES_MINUS_ROOM_TEMP, while equality keeps them apart.
    /// </summary>
    public const string HEATED_TO_DEGREES = "HEATED_TO_DEGREES";
    public const string HEATED_TO_DEGREES_MINUS_ROOM_TEMP = "HEATED_TO_DEGREES_MINUS_ROOM_TEMP";
    /// <summary>
    /// GRABBED breaks the alphabetical order by sitting after the HEATED entries. Lookups by
    /// constant are unaffected.
    /// </summary>
    public const string GRABBED = "GRABBED";
    public const string HIGH_FIVED = "HIGH_FIVED";
    public const string HURT = "HURT";
    public const string JOINED_CALL = "JOINED_CALL";
    public const string KILLED = "KILLED";
    public const string LEFT_CALL = "LEFT_CALL";
    /// <summary>
    /// The three MICROVERSE_FAILED values differ only in their last letter.
    /// </summary>
    public const string MICROVERSE_FAILED_A = "MICROVERSE_FAILED_A";
    public const string MICROVERSE_FAILED_B = "MICROVERSE_FAILED_B";
    public const string MICROVERSE_FAILED_C = "MICROVERSE_FAILED_C";
    public const string OMEGA_WASHED = "OMEGA_WASHED";
    public const string OPENED = "OPENED";
    public const string PETTED = "PETTED";
    public const string PLATFORM = "PLATFORM";
    public const string PLAYSPACE_SIZE = "PLAYSPACE_SIZE";
    public const string POINTED_AT = "POINTED_AT";
    public const string PORTAL_OPENED = "PORTAL_OPENED";
    public const string RAM_PORTALED_OUTRO = "RAM_PORTALED_OUTRO";
    public const string RELEASED = "RELEASED";
    public const string REMOVED_FROM = "REMOVED_FROM";
    public const string REMOVED_FROM_CART = "REMOVED_FROM_CART";
    /// <summary>
    /// RESPAWN is upper case here but "Respawn" in Tags.RESPAWN, so the two never compare equal
    /// ordinally.
    /// </summary>
    public const string RESPAWN = "RESPAWN";
    public const string SHOT_BY = "SHOT_BY";
    /// <summary>
    /// TELEPORTED, TELEPORTED_FROM and TELEPORTED_TO, like the CROSSED_PORTAL trio, are three
    /// distinct strings that share a prefix.
    /// </summary>
    public const string TELEPORTED = "TELEPORTED";
    public const string TELEPORTED_FROM = "TELEPORTED_FROM";
    public const string TELEPORTED_TO = "TELEPORTED_TO";
    public const string THROWN_AWAY = "THROWN_AWAY";
    public const string TOUCHED = "TOUCHED";
    public const string USED = "USED";
    public const string WASHED = "WASHED";
    public const string YOUSEEKS_ENTERED_PLAYER_HEAD = "YOUSEEKS_ENTERED_PLAYER_HEAD";
    public const string YOUSEEKS_HIGH_FIVED = "YOUSEEKS_HIGH_FIVED";
    public const string YOUSEEKS_KILLED = "YOUSEEKS_KILLED";
}
