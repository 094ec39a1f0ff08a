// Namespaces that the game's files only import (using lines) and never take a type from: HOTween
// (Holoville.HOTween), Easyception, and studio namespaces from libraries not in this build. One internal
// marker type each lets the using lines resolve; nothing else is here.
namespace Holoville.HOTween { internal static class NamespaceMarker { } }
namespace Easyception { internal static class NamespaceMarker { } }
namespace Rebar.Changelist { internal static class NamespaceMarker { } }
namespace Rebar.UI { internal static class NamespaceMarker { } }
namespace Rebar.RebarUI { internal static class NamespaceMarker { } }
namespace Rebar.RebarDebug { internal static class NamespaceMarker { } }
namespace Rebar.Common { internal static class NamespaceMarker { } }
namespace Rebar.Experiments { internal static class NamespaceMarker { } }
namespace Rebar.Utils { internal static class NamespaceMarker { } }
namespace Rebar.Economy { internal static class NamespaceMarker { } }
namespace Rebar.Serialization { internal static class NamespaceMarker { } }
namespace Rebar.Game.IncentivizedAds { internal static class NamespaceMarker { } }
namespace Talteria.Sauron { internal static class NamespaceMarker { } }
namespace Talteria.Analytics { internal static class NamespaceMarker { } }
namespace Talteria.UI.Window { internal static class NamespaceMarker { } }
namespace Talteria.UI.MessageQueue { internal static class NamespaceMarker { } }
namespace Rebar.TeamPlay { internal static class NamespaceMarker { } }
namespace Rebar.TeamPlay.Data { internal static class NamespaceMarker { } }
namespace Talteria.RemoteBundle { internal static class NamespaceMarker { } }
namespace Rebar.Saving.Preferences { internal static class NamespaceMarker { } }
namespace Rebar.Util.OdinSerializer { internal static class NamespaceMarker { } }
