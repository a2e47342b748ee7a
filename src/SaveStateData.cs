/*
 * Holds the saved progress: progression stage name, two high scores, year count, an integer state,
 * a string of found cassettes and the last death phone clip index. Private fields carry
 * [SerializeField] for Unity serialization, while the public read/write properties are what
 * XmlSerializer writes under the root element "SaveData". The Set methods assign the same fields
 * as the property setters, and the PlayerPrefs loader uses them.
 */
using System.Xml.Serialization;
using UnityEngine;

[System.Serializable]
[XmlRootAttribute("SaveData")]
public class SaveStateData
{
    /// <summary>
    /// The defaults of 0 and empty string hold only for a fresh instance. When built by the
    /// PlayerPrefs loader, absent keys give -1 for ints and null for strings instead.
    /// </summary>
    [SerializeField]
    private int shootoutHighScore = 0;

    [SerializeField]
    private int microverseBatteryHighScore = 0;

    [XmlElement("CurrentProgressionStageName")]
    public string CurrentProgressionStageName
    {
        get { return this.currentProgressionStageName; }
        set { this.currentProgressionStageName = value; }
    }
    [SerializeField]
    private string currentProgressionStageName = string.Empty;

    [XmlElement("ShootoutHighScore")]
    public int ShootoutHighScore
    {
        get { return this.shootoutHighScore; }
        set { this.shootoutHighScore = value; }
    }

    [XmlElement("MicroverseBatteryHighScore")]
    public int MicroverseBatteryHighScore
    {
        get { return this.microverseBatteryHighScore; }
        set { this.microverseBatteryHighScore = value; }
    }
    
    [XmlElement("YearsInTroy")]
    public int YearsInTroy
    {
        get { return this.yearsInTroy; }
        set { this.yearsInTroy = value; }
    }
    [SerializeField]
    private int yearsInTroy = 0;

    [XmlElement("JerryState")]
    public int JerryState
    {
        get { return this.jerryState; }
        set { this.jerryState = value; }
    }
    [SerializeField]
    private int jerryState = 0;

    /// <summary>
    /// Stored as a single string, and the code here does not parse it in any way.
    /// </summary>
    [XmlElement("CassettesFound")]
    public string CassettesFound
    {
        get { return this.cassettesFound; }
        set { this.cassettesFound = value; }
    }
    [SerializeField]
    private string cassettesFound = "";

    [XmlElement("LastPlayedDeathPhoneClip")]
    public int LastPlayedDeathPhoneClip
    {
        get { return this.lastPlayedDeathPhoneClip; }
        set { this.lastPlayedDeathPhoneClip = value; }
    }

    [SerializeField]
    private int lastPlayedDeathPhoneClip = 0;


    /// <summary>
    /// Works the same as the property setter and assigns the value without validating it.
    /// </summary>
    public void SetCurrentProgressionStageName(string stageName)
    {
        this.currentProgressionStageName = stageName;
    }
    
    public void SetShootoutHighScore(int score)
    {
        this.shootoutHighScore = score;
    }
    
    public void SetMicroverseBatteryHighScore(int score)
    {
        this.microverseBatteryHighScore = score;
    }
    
    public void SetYearsInTroy(int years)
    {
        this.yearsInTroy = years;
    }
    
    public void SetJerryState(int state)
    {
        this.jerryState = state;
    }

    public void SetCassettesFound(string cassettes)
    {
        this.cassettesFound = cassettes;
    }

    public void SetLastPlayedDeathPhoneClip(int clipIndex)
    {
        this.lastPlayedDeathPhoneClip = clipIndex;
    }
}
