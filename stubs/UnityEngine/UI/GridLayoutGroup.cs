// Stand-in for the engine's UI GridLayoutGroup: a parent for grid cells; nothing is laid out.
namespace UnityEngine.UI
{
    public class GridLayoutGroup : LayoutGroup
    {
    }
}
