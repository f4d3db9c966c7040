// Stand-ins for plug-in namespaces the game imports but takes nothing from: Dark Tonic's Master
// Audio (DarkTonic.MasterAudio), Full Inspector (FullInspector) and Unity's Standard Assets 2D
// (UnityStandardAssets._2D). A namespace exists in a library only through a type, so each holds
// an empty internal one.

namespace DarkTonic.MasterAudio { internal static class NamespaceMarker { } }
namespace FullInspector { internal static class NamespaceMarker { } }
namespace UnityStandardAssets._2D { internal static class NamespaceMarker { } }
