/*
 * Holds the player's progress values in properties that can be changed only through the Set
 * methods. Two of those methods have overloads that convert richer inputs into storable
 * primitives: the JerryState enum becomes an int, and a cassette list becomes one '|'-joined
 * string of names. Through these primitive forms GameStateController copies the values to and from
 * SaveStateData.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Std Game State data container
/// </summary>
public class GameStateData
{

    //Properties
    public string CurrentProgressionStageName
    {
        get;
        private set;
    }

    public int ShootoutHighScore
    {
        get;
        private set;
    }
	
    public int MicroverseBatteryHighScore
    {
        get;
        private set;
    }

    public int YearsInTroy
    {
        get;
        private set;
    }

    public int JerryState
    {
        get;
        private set;
    }

    public string CassettesFound
    {
        get;
        private set;
    }

    public int LastPlayedDeathPhoneClip
    {
        get;
        private set;
    }

    
    //Set methods
    public void SetCurrentProgressionStageName(string name)
    {
        CurrentProgressionStageName = name;
    }

    public void SetShootoutHighScore(int score)
    {
        ShootoutHighScore = score;
    }
	
    public void SetMicroverseBatteryHighScore(int score)
    {
        MicroverseBatteryHighScore = score;
    }

    public void SetYearsInTroy(int years)
    {
        YearsInTroy = years;
    }

    public void SetJerryState(FreeplayWhiteboardText.JerryEnum state)
    {
        // The enum's underlying integer is stored, so this overload and the int overload write the
        // same value.
        JerryState = (int)state;
    }

    public void SetJerryState(int state)
    {
        JerryState = state;
    }

    public void SetCassettesFound(List<CassetteData> cassettes)
    {
        // Clearing first means a null or empty list leaves an empty string instead of the previous
        // value.
        CassettesFound = string.Empty;

        if (cassettes != null && cassettes.Count > 0)
        {
            for (int i = 0; i < cassettes.Count; i++)
            {
                // For names "A" and "B" the loop builds "A|B|".
                CassettesFound += cassettes[i].cassetteName + "|";
            }

            // This drops the trailing separator, turning "A|B|" into "A|B"; the count check
            // guarantees there is one to drop.
            CassettesFound = CassettesFound.Substring(0, CassettesFound.Length - 1);
        }
    }

    /// <summary>
    /// The already-joined form from a save is stored as given, without being split or checked.
    /// </summary>
    public void SetCassettesFound(string cassettes)
    {
        CassettesFound = cassettes;
    }

    public void SetLastPlayedDeathPhoneClip(int clipIndex)
    {
        LastPlayedDeathPhoneClip = clipIndex;
    }
}
