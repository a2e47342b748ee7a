namespace LanlaLin
{
    // Scene-load coordination shared by the scene systems. ShouldIgnoreLoadScene is set once a
    // MultiSceneController takes charge of loading the scenes, so other scene-load handling stands
    // aside.
    public static class WorldManager
    {
        public static bool ShouldIgnoreLoadScene { get; set; }
    }
}
