// Stand-in for namespaces of the game and loader that the mod imports but takes no type from: one
// empty marker each, so that the imports resolve.
namespace HG { internal static class NamespaceMarker { } }
namespace BepInEx.Bootstrap { internal static class NamespaceMarker { } }
namespace RoR2.Networking { internal static class NamespaceMarker { } }
namespace RoR2.Artifacts { internal static class NamespaceMarker { } }
namespace RoR2.ContentManagement { internal static class NamespaceMarker { } }
namespace RoR2.Audio { internal static class NamespaceMarker { } }
namespace RoR2.Hologram { internal static class NamespaceMarker { } }
namespace RoR2.Navigation { internal static class NamespaceMarker { } }
namespace RoR2.UI.SkinControllers { internal static class NamespaceMarker { } }
namespace RoR2.Items { internal static class NamespaceMarker { } }
