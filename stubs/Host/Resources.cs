// Stand-in for the host's resource classes: each string returns its own key name (no text of its own).
namespace MioResources
{
    public static partial class Strings
    {
        public static string FicheiroInvalido => nameof(FicheiroInvalido);
        public static string Data_inicio => nameof(Data_inicio);
        public static string Data_fim => nameof(Data_fim);
        public static string Serie => nameof(Serie);
        public static string Movimentos_eSPap => nameof(Movimentos_eSPap);
        public static string ExportarCartoes => nameof(ExportarCartoes);
        public static string ExportarCartoesTUC => nameof(ExportarCartoesTUC);
        public static string ExportarFotos => nameof(ExportarFotos);
        public static string ExportarProdutos => nameof(ExportarProdutos);
        public static string ExportarUtilizadores => nameof(ExportarUtilizadores);
        public static string SincronizarPaperCut => nameof(SincronizarPaperCut);
        public static string ImportarJSON => nameof(ImportarJSON);
        public static string ImportarRotas => nameof(ImportarRotas);
        public static string Importar => nameof(Importar);
    }
}

namespace CalteviaResources
{
    public static partial class Strings
    {
        public static string Documento => nameof(Documento);
        public static string DataDocumento => nameof(DataDocumento);
        public static string Estado => nameof(Estado);
        public static string Exportado => nameof(Exportado);
        public static string eSPap_GUID => nameof(eSPap_GUID);
        public static string DataEstado => nameof(DataEstado);
        public static string N_vezes => nameof(N_vezes);
    }
}
