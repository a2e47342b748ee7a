// Stand-in for the Gi multi-scene helper's namespace Gi.MultiSceneGameObject: src imports it but names none of its types.
namespace Gi.MultiSceneGameObject
{
    // A namespace exists only with a type in it; this marker is that type.
    internal static class NamespaceMarker
    {
    }
}
