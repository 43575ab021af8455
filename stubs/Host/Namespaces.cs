// Stand-in for the host's libraries: namespaces that the plug-in imports with `using` and whose
// members it does not call (yet). Each holds one empty internal marker so that the namespace exists.
namespace SIGE.Business { internal static class NamespaceMarker { } }
namespace SIGE.Business.Enums { internal static class NamespaceMarker { } }
namespace SIGE.Business.Service { internal static class NamespaceMarker { } }
namespace SIGE.Business.Helpers { internal static class NamespaceMarker { } }
namespace SIGE.Business.Utils { internal static class NamespaceMarker { } }
namespace SIGE.Business.Logic { internal static class NamespaceMarker { } }
namespace SIGE.Business.Logic.Serie { internal static class NamespaceMarker { } }
namespace SIGE.Business.Logic.Recibo { internal static class NamespaceMarker { } }
namespace SIGE.Business.Logic.ProformaFatura { internal static class NamespaceMarker { } }
namespace SIGE.Business.Logic.NotaDebito { internal static class NamespaceMarker { } }
namespace SIGE.Business.Logic.NotaCredito { internal static class NamespaceMarker { } }
namespace SIGE.Business.Logic.Documento { internal static class NamespaceMarker { } }
namespace SIGE.Business.Logic.DocRegistoConta { internal static class NamespaceMarker { } }
namespace MicroIO { internal static class NamespaceMarker { } }
namespace MicroIO.Core { internal static class NamespaceMarker { } }
namespace MicroIO.Core.JsonWrapper { internal static class NamespaceMarker { } }
namespace MicroIO.Core.Extensions { internal static class NamespaceMarker { } }
namespace MicroIO.Core.Exceptions { internal static class NamespaceMarker { } }
namespace MicroIO.Core.Event { internal static class NamespaceMarker { } }
namespace QuabeLor.Core { internal static class NamespaceMarker { } }
namespace MicroIO.Pages.Identifier { internal static class NamespaceMarker { } }
namespace MicroIO.Core.Security { internal static class NamespaceMarker { } }
namespace MicroIO.Core.Serialization { internal static class NamespaceMarker { } }
namespace MicroIO.Pages.ViewModels { internal static class NamespaceMarker { } }
namespace MicroIO.Core.Enums { internal static class NamespaceMarker { } }
