using UnityEngine;

/// <summary>
/// List of Gold Play Achievement ID's.
/// 
/// N.B. The integer values must remain static, even if controller or view implementations change.
/// </summary>
public enum Achievements {
    /// <summary>
    /// Every member carries an explicit number, so reordering or inserting never shifts an ID; a
    /// new achievement takes the next unused value, 18.
    /// </summary>
    ThrownUnderTheBus               = 0,
    BureaucraticNightmare           = 1,
    FullyCharged                    = 2,
    OneThousandYearsTroyAndMorty    = 3,
    LoveHurts                       = 4,
    HesThrashingYourScore           = 5,
    WubbaLubbaDubDub                = 6,
    EmperorofSoundwaves             = 7,
    YouHaveShittyTaste              = 8,
    PoopEmoji                       = 9,
    YouWentThere                    = 10,
    BigHandsMode                    = 11,
    HandOfMidas                     = 12,
    Ding                            = 13,
    OldFRIENDS                      = 14,
    Buttception                     = 15,
    FromDowntown                    = 16,
    MeetYourMakers                  = 17,
}
