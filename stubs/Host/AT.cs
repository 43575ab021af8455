// Stand-in for the host's libraries the tax authority's series communication uses: AT.WebServices
// (the SOAP client of the series web service), AT.Secure (its client certificate and WS-Security
// token), the document-type and series-state enums, the host helpers these files call, and the page
// helpers of the series pages (plain HTML: forms with their fields, tables with their columns).
using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel.DataAnnotations;
using System.Configuration;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using System.Web.Mvc;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using MicroIO.Core.DataObjects;
using MicroIO.Core.Types;
using MicroIO.Pages.Enums;
using MicroIO.Pages.MVC;

namespace AT.Secure
{
    public static class ATEncryptor
    {
        /// <summary>The software producer's client certificate is a resource of the host's library and
        /// cannot be had; the loopback address the setting names makes no TLS, so it is an empty one.</summary>
        public static X509Certificate GetCertificadoFromResources() => new X509Certificate();
    }

    public class UserSecurityV2
    {
        /// <summary>The WS-Security header carrying the taxpayer's user and password.</summary>
        public SecurityToken UtilizadorV2(string user, string pw) =>
            new SecurityToken { UsernameToken = new UsernameToken { Username = user, Password = pw } };
    }

    [XmlRoot("Security", Namespace = SecurityToken.Ns)]
    public class SecurityToken : SoapHeader
    {
        public const string Ns = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";

        [XmlElement(Namespace = Ns)]
        public UsernameToken UsernameToken { get; set; }
    }

    public class UsernameToken
    {
        [XmlElement(Namespace = SecurityToken.Ns)]
        public string Username { get; set; }

        [XmlElement(Namespace = SecurityToken.Ns)]
        public string Password { get; set; }
    }
}

namespace AT.WebServices
{
    /// <summary>SOAP client of the tax authority's series web service (document/literal, http://at.gov.pt/).</summary>
    [WebServiceBinding(Name = "SeriesWSPortBinding", Namespace = Ns)]
    public class SeriesWSService : SoapHttpClientProtocol
    {
        private const string Ns = "http://at.gov.pt/";

        public AT.Secure.SecurityToken SecurityToken;

        [SoapHeader("SecurityToken")]
        [SoapDocumentMethod("", RequestNamespace = Ns, ResponseNamespace = Ns)]
        [return: XmlElement("registarSerieResp")]
        public seriesResp registarSerie(string serie, string tipoSerie, string classeDoc, string tipoDoc, string numInicialSeq,
            [XmlElement(DataType = "date")] DateTime dataInicioPrevUtiliz, string numCertSWFatur, string meioProcessamento)
        {
            return (seriesResp)Invoke("registarSerie", new object[] { serie, tipoSerie, classeDoc, tipoDoc, numInicialSeq, dataInicioPrevUtiliz, numCertSWFatur, meioProcessamento })[0];
        }

        [SoapHeader("SecurityToken")]
        [SoapDocumentMethod("", RequestNamespace = Ns, ResponseNamespace = Ns)]
        [return: XmlElement("consultSeriesResp")]
        public consultSeriesResp consultarSeries()
        {
            return (consultSeriesResp)Invoke("consultarSeries", new object[0])[0];
        }
    }

    public class seriesResp
    {
        public seriesInfo infoSerie { get; set; }
        public operationResultInfo infoResultOper { get; set; }
    }

    public class consultSeriesResp
    {
        [XmlElement("infoSerie")]
        public seriesInfo[] infoSerie { get; set; }
        public operationResultInfo infoResultOper { get; set; }
    }

    public class seriesInfo
    {
        public string serie { get; set; }
        public string tipoSerie { get; set; }
        public string classeDoc { get; set; }
        public string tipoDoc { get; set; }
        public string codValidacaoSerie { get; set; }
        public string estado { get; set; }
    }

    public class operationResultInfo
    {
        public string codResultOper { get; set; }
        public string msgResultOper { get; set; }
    }
}

namespace SIGE.Business.Enums
{
    /// <summary>The host's document types. A normal invoice is a "Fatura" and a simplified one a
    /// "FaturaRecibo" (the 2023 roll-over links a FaturaRecibo series to its "non-simplified" Fatura
    /// series), so the two names of each are one value.</summary>
    public enum TiposDocumento
    {
        Fatura = 2,
        FaturaNormal = Fatura,
        FaturaSimplificada = 3,
        FaturaRecibo = FaturaSimplificada,
        NotaCredito = 7,
        NotaDebito = 8,
        GuiaTransporte,
        FaturaEntrada,
        NotaEncomenda,
        PreFatura,
        ConsultaMesaRestaurante,
        InternamentoPaciente,
        AtendimentoPaciente,
        FichaServico,
        SimuladorFaturacao,
        TalaoOperador,
        ReservaMesaRestaurante,
        ListagemAnulacao,
        NotaEncomendaFornecedor,
        PedidoCotacao,
        ConsultaFornecedor,
        DevolucaoFornecedor,
        RequisicaoInterna,
        Orcamento = 38,
    }

    /// <summary>A series' state at the tax authority (A: registered and active).</summary>
    public enum EstadoSeriesAT
    {
        A,
    }
}

namespace MicroIO.Core.CommonServices
{
    public static class SistemaConfigs
    {
        /// <summary>The software's certificate number at the tax authority (site's appSettings).</summary>
        public static string SoftwareCertificateNumber => ConfigurationManager.AppSettings["SoftwareCertificateNumber"];
    }
}

namespace MicroIO.Core.Utils
{
    public static class TypeUtils
    {
        /// <summary>The enum's members as {ID = value, Name = name} items, optionally with an empty item first.</summary>
        public static List<NamedItem> EnumToNamedItemList(Type enumType, bool sort, bool insertEmpty)
        {
            var items = Enum.GetValues(enumType).Cast<object>().Select(v => new NamedItem { ID = Convert.ToInt64(v), Name = Enum.GetName(enumType, v) }).ToList();
            if (sort)
                items = items.OrderBy(i => i.Name).ToList();
            if (insertEmpty)
                items.Insert(0, new NamedItem { Name = "" });
            return items;
        }
    }
}

namespace MicroIO.Core.Extensions
{
    public static class UriExtensions
    {
        public static Uri SetQueryParameters(this Uri uri, Dictionary<string, string> parameters)
        {
            var builder = new UriBuilder(uri);
            var query = HttpUtility.ParseQueryString(builder.Query);
            foreach (var p in parameters)
                query[p.Key] = p.Value;
            builder.Query = query.ToString();
            return builder.Uri;
        }
    }
}

namespace SIGE.Business.Apps
{
    public static partial class App
    {
        /// <summary>The signed-in operator; its entity comes from the site's appSettings
        /// (HostOperatorEntidadeID), none when it names none.</summary>
        public static Operador Operador => HttpContext.Current?.User?.Identity?.IsAuthenticated == true
            ? new Operador { EntidadeID = long.TryParse(ConfigurationManager.AppSettings["HostOperatorEntidadeID"], out var id) ? id : (long?)null }
            : null;
    }

    public class Operador
    {
        public long? EntidadeID { get; set; }
    }
}

namespace MioResources
{
    public static partial class Strings
    {
        public static string A_executar_pedido => nameof(A_executar_pedido);
    }
}

namespace MicroIO.Core.Utils
{
    public static partial class FormatUtils
    {
        public static string DateFormatGrid => "{0:dd/MM/yyyy}";
    }
}

namespace MicroIO.Pages
{
    public class MenuItemBuilder
    {
        internal readonly List<string> Items = new List<string>();

        public void AddItem(string text, string securityKeyName, string iconUrl, string iconCssClass, string actionToExecute, bool closeContextMenuOnClickItem)
        {
            Items.Add($"<button type=\"button\" class=\"context-menu-item\" onclick=\"{GridAjaxFilterItemBuilder.Enc(actionToExecute)}\">{GridAjaxFilterItemBuilder.Enc(text)}</button>");
        }
    }

    public partial class GridViewerContainerViewModel<T>
    {
        public MenuItemBuilder ContextMenuItems { get; set; }
    }

    public partial class GridAjaxFilterItemBuilder
    {
        public void AddItem(WidgetType type, string name, string label, object dataSource, string cascadeFrom, bool isAlwaysVisible, string format, object initialValue, string cssClass = "", object help = null)
        {
            AddItem(type, name, label, isAlwaysVisible, initialValue);
        }
    }

    public partial class GridColumn
    {
        internal string FormatText;

        public GridColumn Title(string title) { TitleText = title; return this; }
        public GridColumn Format(string format) { FormatText = format; return this; }
    }

    public partial class GridColumnFactory<T>
    {
        public GridColumn CheckBox<TValue>(Expression<Func<T, TValue>> expression) => Bound(expression);
    }

    /// <summary>The fields of the grid's client-side model.</summary>
    public partial class GridModelDescriptorFactory<T>
    {
        internal readonly List<string> Fields = new List<string>();

        public void Id(string name) => Fields.Insert(0, name);

        public GridModelFieldDescriptor Field<TValue>(Expression<Func<T, TValue>> expression)
        {
            Fields.Add(ExpressionHelper.GetExpressionText(expression));
            return new GridModelFieldDescriptor();
        }
    }

    public partial class GridAjaxViewModel<T>
    {
        public Action<GridModelDescriptorFactory<T>> Model { get; set; }
        public bool OrderByJS { get; set; }
        public string ParentViewModelPropertyName { get; set; }
        public bool IsInCellEditing { get; set; }
        public bool ShowSaveCancelButtons { get; set; }
        public bool ShowCheckboxColumn { get; set; }
        public bool Pageable { get; set; }
        public bool ShowRemoveColumn { get; set; }
        public bool ShowCreateButton { get; set; }
        public bool ShowEditButton { get; set; }
        public bool ShowRemoveButton { get; set; }
        public bool SingleSelection { get; set; }
        public bool SaveState { get; set; }
        public string HeightContent { get; set; }
        public string InformationText { get; set; }
        public bool SendSelectedGridItems { get; set; }
        public bool RenderValidationSummary { get; set; }
    }

    public class ItemViewerContainerViewModel
    {
        public string Title { get; set; }
        public string IconeImageUrl { get; set; }
        public bool ShowRightMenu { get; set; }
        public bool RightMenuAlwaysVisible { get; set; }
        public bool RightMenuStartOpen { get; set; }
        public bool ExitOnSave { get; set; }
        public string Content { get; set; }
        public string UpdateActionName { get; set; }
        public string UpdateControllerName { get; set; }
        public string SaveButtonText { get; set; }
        public bool IsModelDataBase { get; set; }
        public string OnSave { get; set; }
    }

    public partial class MicroHelper<TModel>
    {
        /// <summary>A grid inside a form: its filters, a table with its columns and the action it
        /// reads from; the rows chosen are posted under ParentViewModelPropertyName.</summary>
        public MvcHtmlString GridAjax<T>(string name, GridAjaxViewModel<T> grid, string container)
        {
            var columns = new GridColumnFactory<T>();
            grid.Columns?.Invoke(columns);
            var read = new UrlHelper(html.ViewContext.RequestContext).Action(grid.CRUDOperationsDesc?.ReadAction ?? "Read", grid.CRUDOperationsDesc?.DefaultController);
            var s = new StringBuilder($"<div id=\"{name}\"><p>{GridAjaxFilterItemBuilder.Enc(grid.InformationText)}</p>");
            s.Append($"<div class=\"grid-filters\">{string.Concat(grid.FilterItens?.Items ?? new List<string>())}</div>");
            s.Append($"<table id=\"{name}_grid\" data-read-url=\"{read}\" data-model-id=\"{grid.ModelId}\" data-parent-property=\"{grid.ParentViewModelPropertyName}\"><thead><tr>");
            foreach (var c in columns.Columns.Where(c => !c.IsHidden))
                s.Append($"<th data-field=\"{c.Field}\">{GridAjaxFilterItemBuilder.Enc(c.TitleText)}</th>");
            s.Append($"</tr></thead><tbody>{BoundRows(grid, columns)}</tbody></table></div>");
            return MvcHtmlString.Create(s.ToString());
        }

        /// <summary>The property's label and an input for its type: a check box, a date, a list of the
        /// rows of its CDropDownList type, or a text box.</summary>
        public MvcHtmlString LabelAndEditor<TProperty>(Expression<Func<TModel, TProperty>> expression, object rowDatabinding = null, object dynamicDataSourceViewModel = null,
            string containerStyle = "", bool isElementDisabled = false, string labelWidth = null, string containerWidth = null, bool noValidation = false,
            bool addAdditionalButtons = false, bool isAdditionalButtonsAreaDisabled = false, string helpTextW2UI = "", string replaceTextW2UI = "")
        {
            var name = ExpressionHelper.GetExpressionText(expression);
            var attr = rowDatabinding?.GetType().GetProperty("attr")?.GetValue(rowDatabinding);
            var id = Convert.ToString(attr?.GetType().GetProperty("id")?.GetValue(attr) ?? name);
            var property = (PropertyInfo)((MemberExpression)expression.Body).Member;
            var label = property.GetCustomAttribute<DisplayAttribute>()?.GetName() ?? name;
            var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            var list = property.GetCustomAttribute<CDropDownListAttribute>();
            string editor;
            if (list != null)
            {
                var rows = (IEnumerable)typeof(DataBase).GetMethod("Query").MakeGenericMethod(list.Type).Invoke(SIGE.Business.Apps.App.DB2, null);
                editor = $"<select name=\"{name}\" id=\"{id}\">" + string.Concat(rows.Cast<object>().Select(r =>
                    $"<option value=\"{r.GetType().GetProperty("ID").GetValue(r)}\">{GridAjaxFilterItemBuilder.Enc(Convert.ToString(r.GetType().GetProperty("Nome")?.GetValue(r)))}</option>")) + "</select>";
            }
            else if (type == typeof(bool))
                editor = $"<input type=\"checkbox\" name=\"{name}\" id=\"{id}\" value=\"true\" />";
            else
                editor = $"<input type=\"{(type == typeof(DateTime) ? "date" : "text")}\" name=\"{name}\" id=\"{id}\" />";
            return MvcHtmlString.Create($"<div class=\"label-and-editor\"><label for=\"{id}\">{GridAjaxFilterItemBuilder.Enc(label)}</label>{editor}</div>");
        }

        /// <summary>A form around the content that posts to the update action with its save button.</summary>
        public MvcHtmlString ItemViewerContainer(string name, ItemViewerContainerViewModel model, string container, bool renderForm)
        {
            var action = new UrlHelper(html.ViewContext.RequestContext).Action(model.UpdateActionName, model.UpdateControllerName);
            return MvcHtmlString.Create($"<form id=\"{name}\" data-container=\"{container}\" method=\"post\" action=\"{action}\" data-on-save=\"{model.OnSave}\">"
                + $"<h2>{GridAjaxFilterItemBuilder.Enc(model.Title)}</h2>{model.Content}<button type=\"submit\">{GridAjaxFilterItemBuilder.Enc(model.SaveButtonText)}</button></form>");
        }
    }
}
