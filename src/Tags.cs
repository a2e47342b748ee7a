/// <summary>
/// Gathers tag names as string constants. PUPPET_COLLISION's value has a space, so it differs from
/// its constant name in more than case.
/// </summary>
public class Tags
{
    public const string UNTAGGED = "Untagged";
    public const string RESPAWN = "Respawn";
    public const string FINISH = "Finish";
    public const string EDITOR_ONLY = "EditorOnly";
    public const string MAIN_CAMERA = "MainCamera";
    public const string PLAYER = "Player";
    public const string GAME_CONTROLLER = "GameController";
    public const string PUPPET_COLLISION = "Puppet Collision";
}
