// Stand-in for the host's libraries as the Medidata integration uses them: the [Medidata] attribute
// that marks what is sent to the service, the document-line kinds, the Medidata settings, its
// resource strings, and the page helpers of the export view (which imports them from
// MicroIO.Pages.MVC.Extensions): the page types of Pages.cs under the names that view sees, rendering
// plain HTML.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.Mvc;
using MicroIO.Pages.Enums;
using SIGE.Business.Data;

namespace SIGE.Business.Attributes
{
    /// <summary>Marks a data object's property that is sent to Medidata.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class MedidataAttribute : Attribute
    {
        /// <summary>The names of T's properties that carry [Medidata].</summary>
        public static string[] GetProperties<T>() =>
            typeof(T).GetProperties().Where(p => p.IsDefined(typeof(MedidataAttribute), true)).Select(p => p.Name).ToArray();
    }
}

namespace SIGE.Business.Enums
{
    public enum DocumentoLinhaTipos { Linha }
}

namespace SIGE.Business.Apps
{
    public partial class ParametrosIntegracao
    {
        public bool MedidataIntegracaoAtiva => Parametros.Get(nameof(MedidataIntegracaoAtiva)) is string v && (v == "1" || v.Equals("true", StringComparison.OrdinalIgnoreCase));
        public string MedidataUtilizador => Texto(nameof(MedidataUtilizador));
        public string MedidataPassword => Texto(nameof(MedidataPassword));
        public string MedidataEndereco => Texto(nameof(MedidataEndereco));
        public string MedidataTipoReceita => Texto(nameof(MedidataTipoReceita));
        public string MedidataUnidadeOrganica => Texto(nameof(MedidataUnidadeOrganica));
        public string MedidataTipoPagamentoReceita => Texto(nameof(MedidataTipoPagamentoReceita));
        public string MedidataTipoPagamentoEstorno => Texto(nameof(MedidataTipoPagamentoEstorno));
        public string MedidataPasswordAPI => Texto(nameof(MedidataPasswordAPI));

        /// <summary>As the host reads a string setting: one that is empty or unset is an empty string.</summary>
        private static string Texto(string chave) => Parametros.Get(chave) ?? "";

        /// <summary>The entity whose ID the setting holds, or null.</summary>
        public DOEntidade MedidataEntidadeIntegrada =>
            long.TryParse(Parametros.Get(nameof(MedidataEntidadeIntegrada)), out var id) ? App.DB2.FindByKey<DOEntidade>(id) : null;
    }
}

namespace MioResources
{
    public static partial class Strings
    {
        public static string Familia => nameof(Familia);
        public static string ClassificacaoReceita => nameof(ClassificacaoReceita);
        public static string TipoAnulacaoAnoAtual => nameof(TipoAnulacaoAnoAtual);
        public static string TipoAnulacaoAnoAnterior => nameof(TipoAnulacaoAnoAnterior);
        public static string Operador => nameof(Operador);
        public static string Ano => nameof(Ano);
        public static string Numero => nameof(Numero);
        public static string Valor => nameof(Valor);
        public static string Estado => nameof(Estado);
        public static string Classificacao => nameof(Classificacao);
        public static string IVA => nameof(IVA);
        public static string Total => nameof(Total);
        public static string URL => nameof(URL);
        public static string TipoReceita => nameof(TipoReceita);
        public static string UnidadeOrganica => nameof(UnidadeOrganica);
        public static string TipoPagamentoReceita => nameof(TipoPagamentoReceita);
        public static string TipoPagamentoEstorno => nameof(TipoPagamentoEstorno);
        public static string EntidadeRefeicoes => nameof(EntidadeRefeicoes);
        public static string PasswordAPI => nameof(PasswordAPI);
        public static string IntegracaoAtiva => nameof(IntegracaoAtiva);
        public static string Password => nameof(Password);
        public static string Exportar => nameof(Exportar);
    }
}

namespace MicroIO.Pages.MVC.Extensions
{
    public static class MicroHtmlHelperExtensions
    {
        public static MicroPageHelper Micro(this HtmlHelper html) => new MicroPageHelper(html);

        /// <summary>Escapes the text for a Kendo client template ('#' and a closing script tag).</summary>
        public static string ToKendoMvcClientTemplate(this string html) => html.Replace("#", "\\#").Replace("</script", "<\\/script");

        public static IHtmlString Raw(this string html) => new HtmlString(html);
    }

    public class GridAjaxFilterItemBuilder : MicroIO.Pages.GridAjaxFilterItemBuilder
    {
        public GridAjaxFilterItemBuilder AddItem(WidgetType widgetType, string itemId, string itemLabel, string viewByPropertyName, bool showIsRequiredMark, DateTime data)
        {
            var type = widgetType == WidgetType.DatePicker || widgetType == WidgetType.Date ? "date" : "text";
            Items.Add($"<label for=\"{itemId}\">{Enc(itemLabel)}{(showIsRequiredMark ? " *" : "")}</label><input type=\"{type}\" name=\"{itemId}\" id=\"{itemId}\" value=\"{data:yyyy-MM-dd}\"{(showIsRequiredMark ? " required" : "")} />");
            return this;
        }
    }

    public class Button : MicroIO.Pages.Button { }

    public class ButtonBuilder : MicroIO.Pages.ButtonBuilder { }

    public class SortDescriptorBuilder<T>
    {
        internal readonly List<string> Sorts = new List<string>();

        public SortDescriptor Add<TValue>(Expression<Func<T, TValue>> expression)
        {
            var sort = new SortDescriptor { Member = ((MemberExpression)expression.Body).Member.Name, Builder = Sorts };
            return sort;
        }
    }

    public class SortDescriptor
    {
        internal string Member;
        internal List<string> Builder;

        public void Ascending() => Builder.Add(Member + "-asc");
    }

    public class GridAjaxViewModel<T> : MicroIO.Pages.GridAjaxViewModel<T>
    {
        public Action<SortDescriptorBuilder<T>> DataSourceSort { get; set; }
        public bool SelectedPropertyToBind { get; set; }
        public bool StartAllSelected { get; set; }
    }

    public class ItemViewerContainerViewModel
    {
        public string Title { get; set; }
        public string Content { get; set; }
        public string UpdateActionName { get; set; }
        public string UpdateControllerName { get; set; }
        public string ModelIdName { get; set; }
        public bool ShowRightMenu { get; set; }
        public bool ShowCancelButton { get; set; }
        public bool ShowSaveButton { get; set; }
    }

    public class MicroPageHelper
    {
        private readonly HtmlHelper html;

        public MicroPageHelper(HtmlHelper html) { this.html = html; }

        private static string Enc(string s) => HttpUtility.HtmlEncode(s);

        /// <summary>A grid: its filter fields, toolbar buttons and a table with its column headers and
        /// the action it reads from.</summary>
        public MvcHtmlString GridAjax<T>(string name, GridAjaxViewModel<T> model, string extra)
        {
            var columns = new MicroIO.Pages.GridColumnFactory<T>();
            model.Columns?.Invoke(columns);
            var sort = new SortDescriptorBuilder<T>();
            model.DataSourceSort?.Invoke(sort);
            var read = new UrlHelper(html.ViewContext.RequestContext).Action(model.CRUDOperationsDesc?.ReadAction, model.CRUDOperationsDesc?.DefaultController);
            var s = new StringBuilder($"<div id=\"{name}\">");
            if (model.FilterItens != null)
                s.Append($"<form class=\"grid-filters\">{string.Concat(model.FilterItens.Items)}</form>");
            foreach (var b in model.ExtraToolbarButtons?.Buttons ?? new List<MicroIO.Pages.Button>())
                s.Append($"<button type=\"button\" id=\"{b.Name}\" onclick=\"{b.ClickHandler}()\">{Enc(b.Content)}</button>");
            s.Append($"<table id=\"{name}_grid-ajax\" data-read-url=\"{read}\" data-model-id=\"{model.ModelId}\" data-sort=\"{string.Join("~", sort.Sorts)}\"{(model.ShowCheckboxColumn ? " data-checkbox=\"true\"" : "")}><thead><tr>");
            if (model.ShowCheckboxColumn)
                s.Append($"<th><input type=\"checkbox\"{(model.StartAllSelected ? " checked" : "")} /></th>");
            foreach (var c in columns.Columns.Where(c => !c.IsHidden))
                s.Append($"<th data-field=\"{c.Field}\">{Enc(c.TitleText)}</th>");
            s.Append("</tr></thead><tbody></tbody></table></div>");
            return MvcHtmlString.Create(s.ToString());
        }

        /// <summary>A pop-up form: its content and its action button.</summary>
        public MvcHtmlString AjaxFormWindowWrapper(string contentId, string title, string permission, string content, object formAttributes, string actionText, bool showActionButton, string titleActionButton, object OtherButtons, bool isEditable)
        {
            var button = showActionButton ? $"<button type=\"submit\" title=\"{Enc(titleActionButton)}\">{Enc(actionText)}</button>" : "";
            return MvcHtmlString.Create($"<form id=\"{contentId}-form\"><h3>{Enc(title)}</h3>{content}{button}</form>");
        }

        /// <summary>A page section with its title and content.</summary>
        public MvcHtmlString ItemViewerContainer(string id, ItemViewerContainerViewModel model)
        {
            return MvcHtmlString.Create($"<div id=\"{id}\"><h2>{Enc(model.Title)}</h2>{model.Content}</div>");
        }
    }
}
