/// <summary>
/// Names integer layer indices so code can refer to layers by constant instead of bare numbers.
/// Every value lies from 0 to 31, so each can be shifted into one bit of a 32-bit mask, for example
/// 1 &lt;&lt; HANDS_INT. The indices 3, 6, 7 and 17 have no name here.
/// </summary>
public class Layers
{
    public const int DEFAULT_INT = 0;
    public const int TRANSPARENT_FX_INT = 1;
    public const int IGNORE_RAYCAST_INT = 2;
    public const int WATER_INT = 4;
    public const int UI_INT = 5;
    public const int TELEPORT_ZONE_INT = 8;
    public const int IGNORE_SELF_INT = 9;
    public const int NO_SHADOW_CAST_INT = 10;
    public const int PORTALS_INT = 11;
    public const int SHADOW_CAST_ONLY_INT = 12;
    public const int RENDER_TEXTURE_INT = 13;
    public const int SKY_INT = 14;
    public const int HMD_ONLY_INT = 15;
    public const int SPECTATOR_UI_INT = 16;
    public const int IGNORE_EXTERNAL_CAMERA_INT = 18;
    public const int GENERAL_TRIGGERS_INT = 19;
    public const int IGNORE_HEAD_INT = 20;
    public const int HEAD_INT = 21;
    public const int CONTAINMENT_VOLUME_INT = 22;
    public const int GAZE_TRIGGERS_INT = 23;
    public const int CONTAINER_LOW_PRECISION_INT = 24;
    public const int CONTAINER_HIGH_PRECISION_INT = 25;
    public const int HIGH_PRECISION_INT = 26;
    public const int ATTACHABLE_POINT_INT = 27;
    public const int EXTERNAL_CAMERA_ONLY_INT = 28;
    public const int HAND_GRAB_TRIGGER_INT = 29;
    public const int HANDS_INT = 30;
    /// <summary>
    /// Shifting this index into a mask, 1 &lt;&lt; 31, gives int.MinValue, which is a negative int.
    /// </summary>
    public const int INTERACTABLE_INT = 31;
}
