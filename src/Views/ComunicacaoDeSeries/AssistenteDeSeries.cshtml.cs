#pragma warning disable 1591

namespace IntegracoesDeDados.Views.ComunicacaoDeSeries
{
    #line hidden
    using System;
    using System.Data;
    using System.Dynamic;
    using System.IO.Ports;
    using System.Net.Mail;
    using System.Net.Security;
    using System.Web;
    using System.Web.Helpers;
    using System.Web.Mvc;
    using System.Web.Mvc.Ajax;
    using System.Web.Mvc.Html;
    using System.Web.Routing;
    using System.Web.Security;
    using System.Web.UI;
    using System.Web.WebPages;
    using Kendo.Mvc;
    using Kendo.Mvc.Extensions;
    using Kendo.Mvc.UI;
    using Kendo.Mvc.UI.Builders;
    using MicroIO.Core.Extensions;
    using MicroIO.Core.Types;
    using MicroIO.Pages;
    using MicroIO.Pages.Attributes;
    using MicroIO.Pages.DynamicForms;
    using MicroIO.Pages.Enums;
    using MicroIO.Pages.Extensions;
    using MicroIO.Pages.HtmlHelpers;
    using MicroIO.Pages.ViewModels;
    using MicroIO.Pages.Widgets;
    using MicroIO.Pages.Widgets.Base;
    using MicroIO.Pages.Widgets.Direct;
    using MicroIO.Pages.Widgets.GridAjax;
    using MicroIO.Pages.Widgets.ItemViewerContainer;
    using MicroIO.Pages.Widgets.KendoWrappers;
    using MicroIO.Pages.Widgets.Menus;
    using MicroIO.Pages.Widgets.NotificationWidget;
    using Newtonsoft.Json;
    using NLog;
    using MioResources.Resources;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("RazorGenerator", "2.0.0.0")]
    [System.Web.WebPages.PageVirtualPathAttribute("~/Views/ComunicacaoDeSeries/AssistenteDeSeries.cshtml")]
    public class AssistenteDeSeries : System.Web.Mvc.WebViewPage<IntegracoesDeDados.Logica.AT.Models.IvAssistenteDeSeries>
    {
#line hidden

        public System.Web.WebPages.HelperResult RenderItemViewContent()
        {
            return new System.Web.WebPages.HelperResult(__razor_helper_writer => {


WriteLiteralTo(__razor_helper_writer, "    <div");

WriteLiteralTo(__razor_helper_writer, " class=\"container content-container-inner\"");

WriteLiteralTo(__razor_helper_writer, " id=\"container\"");

WriteLiteralTo(__razor_helper_writer, ">\r\n\r\n        <div");

WriteLiteralTo(__razor_helper_writer, " id=\"editDadosContainer\"");

WriteLiteralTo(__razor_helper_writer, ">\r\n\r\n            <div");

WriteLiteralTo(__razor_helper_writer, " class=\"row\"");

WriteLiteralTo(__razor_helper_writer, ">\r\n\r\n");



var itemsBuilder = new GridAjaxFilterItemBuilder();
itemsBuilder.AddItem(
            WidgetType.Date,
            "data",
            "Data das séries atuais",
            null,
            "",
            true,
            "",
            DateTime.Now,
            "",
            help: new { text = @"Serão listadas as séries atualmente existentes ativas em função da data indicada que poderão ser usadas como base para efetuar a criação das novas séries" });


WriteLiteralTo(__razor_helper_writer, "\r\n\r\n                <label>Sigla da nova série - Sufixo</label>\r\n                <input");

WriteLiteralTo(__razor_helper_writer, " class=\"k-textbox\"");

WriteLiteralTo(__razor_helper_writer, " id=\"Sufixo\"");

WriteLiteralTo(__razor_helper_writer, " name=\"Sufixo\"");

WriteLiteralTo(__razor_helper_writer, " type=\"text\"");

WriteLiteralTo(__razor_helper_writer, " maxlength=\"3\"");

WriteLiteralTo(__razor_helper_writer, " value=\"\"");

WriteLiteralTo(__razor_helper_writer, ">\r\n\r\n                <button");

WriteLiteralTo(__razor_helper_writer, " class=\"k-button\"");

WriteLiteralTo(__razor_helper_writer, " type=\"button\"");

WriteLiteralTo(__razor_helper_writer, " onclick=\"updateTableData()\"");

WriteLiteralTo(__razor_helper_writer, ">\r\n                    Aplicar sufixo\r\n                </button>\r\n\r\n                <label");

WriteLiteralTo(__razor_helper_writer, " style=\"margin-left: 5%;\"");

WriteLiteralTo(__razor_helper_writer, ">Nome da nova série - Sufixo</label>\r\n                <input");

WriteLiteralTo(__razor_helper_writer, " class=\"k-textbox\"");

WriteLiteralTo(__razor_helper_writer, " id=\"NomeNovaSerieSufixo\"");

WriteLiteralTo(__razor_helper_writer, " name=\"Sufixo\"");

WriteLiteralTo(__razor_helper_writer, " type=\"text\"");

WriteLiteralTo(__razor_helper_writer, " value=\"\"");

WriteLiteralTo(__razor_helper_writer, ">\r\n                <button");

WriteLiteralTo(__razor_helper_writer, " class=\"k-button\"");

WriteLiteralTo(__razor_helper_writer, " type=\"button\"");

WriteLiteralTo(__razor_helper_writer, " onclick=\"updateTableDataNovaSerieSufixo()\"");

WriteLiteralTo(__razor_helper_writer, ">\r\n                    Aplicar sufixo\r\n                </button>\r\n\r\n\r\n            </div>\r\n\r\n            <div");

WriteLiteralTo(__razor_helper_writer, " class=\"row\"");

WriteLiteralTo(__razor_helper_writer, ">\r\n");

WriteLiteralTo(__razor_helper_writer, "                ");


WriteTo(__razor_helper_writer, Html.Micro<IntegracoesDeDados.Logica.AT.Models.IvAssistenteDeSeries>().GridAjax<IntegracoesDeDados.Logica.AT.Models.AssistenteDeSeries>("assistente-series", new GridAjaxViewModel<IntegracoesDeDados.Logica.AT.Models.AssistenteDeSeries>
{
    Columns = c =>
    {
        c.Bound(x => x.ID).Hidden();
        c.Bound(x => x.NomeSerieBase).Hidden();
        c.Bound(x => x.Estabelecimento);
        c.Bound(x => x.Entidade);
        c.Bound(x => x.TipoDocumento);
        c.Bound(x => x.Serie).Title("Sigla da série");
        c.Bound(x => x.NomeSerie).Title("Nome da série");
        c.Bound(x => x.NovaSerie).Title("Sigla da nova série");
        c.Bound(x => x.NomeNovaSerie).Title("Nome da nova série");
    },
    CRUDOperationsDesc = new CRUDOperationsDescriptor
    {
        DefaultController = "ComunicacaoDeSeries",
        ReadAction = "ReadAssistenteSeries",
    },
    ModelId = "ID",
    Model = m =>
    {
        m.Id("ID");
        m.Field(p => p.TipoDocumento);
        m.Field(p => p.NomeSerieBase);
        m.Field(p => p.NomeSerie);
        m.Field(p => p.Serie);
        m.Field(p => p.NomeNovaSerie);
        m.Field(p => p.NovaSerie);
    },
    OrderByJS = true,
    ParentViewModelPropertyName = "Series",
    IsInCellEditing = false,
    ShowSaveCancelButtons = false,
    ShowCheckboxColumn = true,
    Pageable = false,
    ShowRemoveColumn = false,
    ShowCreateButton = false,
    ShowEditButton = false,
    ShowRemoveButton = false,
    SaveState = false,
    HeightContent = "350px",
    FilterItens = itemsBuilder,
    InformationText = "Selecionar as linhas das séries a criar",
    SendSelectedGridItems = true,
    RenderValidationSummary = false
}, ""));

WriteLiteralTo(__razor_helper_writer, "\r\n            </div>\r\n\r\n\r\n\r\n            <div");

WriteLiteralTo(__razor_helper_writer, " class=\"row\"");

WriteLiteralTo(__razor_helper_writer, " style=\"margin-top:2%\"");

WriteLiteralTo(__razor_helper_writer, ">\r\n                <div");

WriteLiteralTo(__razor_helper_writer, " class=\"col-md-3\"");

WriteLiteralTo(__razor_helper_writer, ">\r\n");

WriteLiteralTo(__razor_helper_writer, "                    ");


WriteTo(__razor_helper_writer, Html.Micro<IntegracoesDeDados.Logica.AT.Models.IvAssistenteDeSeries>().LabelAndEditor(model => model.refEstabelecimento, dynamicDataSourceViewModel: null, containerStyle: "", isElementDisabled: false, labelWidth: null, containerWidth: null, noValidation: false, addAdditionalButtons: false, isAdditionalButtonsAreaDisabled: false, helpTextW2UI: "", replaceTextW2UI: ""));

WriteLiteralTo(__razor_helper_writer, "\r\n                </div>\r\n                <div");

WriteLiteralTo(__razor_helper_writer, " class=\"col-md-2\"");

WriteLiteralTo(__razor_helper_writer, ">\r\n");

WriteLiteralTo(__razor_helper_writer, "                    ");


WriteTo(__razor_helper_writer, Html.Micro<IntegracoesDeDados.Logica.AT.Models.IvAssistenteDeSeries>().LabelAndEditor(model => model.DataInicio, dynamicDataSourceViewModel: null, containerStyle: "", isElementDisabled: false, labelWidth: null, containerWidth: null, noValidation: false, addAdditionalButtons: false, isAdditionalButtonsAreaDisabled: false, helpTextW2UI: "", replaceTextW2UI: ""));

WriteLiteralTo(__razor_helper_writer, "\r\n                </div>\r\n                <div");

WriteLiteralTo(__razor_helper_writer, " class=\"col-md-2\"");

WriteLiteralTo(__razor_helper_writer, " style=\"margin-top: 2vh;width:10%\"");

WriteLiteralTo(__razor_helper_writer, ">\r\n");

WriteLiteralTo(__razor_helper_writer, "                    ");


WriteTo(__razor_helper_writer, Html.Micro<IntegracoesDeDados.Logica.AT.Models.IvAssistenteDeSeries>().LabelAndEditor(model => model.TemDataFim, rowDatabinding: new { attr = new { id = "temDataFim" } }, dynamicDataSourceViewModel: null, containerStyle: "", isElementDisabled: false, labelWidth: null, containerWidth: null, noValidation: false, addAdditionalButtons: false, isAdditionalButtonsAreaDisabled: false, helpTextW2UI: "", replaceTextW2UI: ""));

WriteLiteralTo(__razor_helper_writer, "\r\n                </div>\r\n                <div");

WriteLiteralTo(__razor_helper_writer, " class=\"col-md-2\"");

WriteLiteralTo(__razor_helper_writer, " id=\"dataFim\"");

WriteLiteralTo(__razor_helper_writer, " style=\"display:none\"");

WriteLiteralTo(__razor_helper_writer, ">\r\n");

WriteLiteralTo(__razor_helper_writer, "                    ");


WriteTo(__razor_helper_writer, Html.Micro<IntegracoesDeDados.Logica.AT.Models.IvAssistenteDeSeries>().LabelAndEditor(model => model.DataFim, dynamicDataSourceViewModel: null, containerStyle: "", isElementDisabled: false, labelWidth: null, containerWidth: null, noValidation: false, addAdditionalButtons: false, isAdditionalButtonsAreaDisabled: false, helpTextW2UI: "", replaceTextW2UI: ""));

WriteLiteralTo(__razor_helper_writer, "\r\n                </div>\r\n            </div>\r\n\r\n        </div>\r\n    </div>\r\n");





WriteLiteralTo(__razor_helper_writer, "    <script>\r\n\r\n        $(function () {\r\n\r\n            $(\".k-button-order-up\").hide();\r\n            $(\".k-button-order-down\").hide();\r\n\r\n\r\n            $(\"#temDataFim\").click(function () {\r\n                if ($(this).is(\":checked\")) {\r\n                    $(\"#dataFim\").show();\r\n                } else {\r\n                    $(\"#dataFim\").hide();\r\n                }\r\n            });\r\n        });\r\n\r\n\r\n        function updateTableData() {\r\n            var sufixo = $(\"#Sufixo\").val();\r\n            var grid = $(\"#assistente-series_grid\").data(\"kendoGrid\");\r\n\r\n            $.each(grid.dataSource.data(), function (index, item) {\r\n                item.set(\"NovaSerie\", item.Serie + sufixo);\r\n            });\r\n        }\r\n\r\n\r\n        function updateTableDataNovaSerieSufixo() {\r\n            var nomeNovaSerieSufixo = $(\"#NomeNovaSerieSufixo\").val();\r\n            var grid = $(\"#assistente-series_grid\").data(\"kendoGrid\");\r\n\r\n            $.each(grid.dataSource.data(), function (index, item) {\r\n                item.set(\"NomeNovaSerie\", item.NomeSerieBase + ' ' + nomeNovaSerieSufixo);\r\n            });\r\n        }\r\n\r\n        function criaSeriesResult(result) {\r\n\r\n            microio.ajax.handleResultAlertMessages(result);\r\n        };\r\n\r\n\r\n\r\n    </script>\r\n");

            });
        }

        public AssistenteDeSeries()
        {
        }

        public override void Execute()
        {
WriteLiteral("\r\n");

WriteLiteral("\r\n<style>\r\n /*   form .validation-summary-errors, .widget-grid-ajax .validation-summary-errors {\r\n        display: none !important;\r\n    }*/\r\n</style>\r\n\r\n");

WriteLiteral("\r\n\r\n");

Write(Html.Micro<IntegracoesDeDados.Logica.AT.Models.IvAssistenteDeSeries>().ItemViewerContainer("assistente-series-item-viewer-edit", new ItemViewerContainerViewModel
{
    Title = "Assistente de séries",
    IconeImageUrl = Url.Content("~/Content/icons/Gestor/icone_series.svg"),
    ShowRightMenu = false,
    RightMenuAlwaysVisible = false,
    RightMenuStartOpen = false,
    ExitOnSave = true,
    Content = RenderItemViewContent().ToHtmlString(),
    UpdateActionName = "CriaSeries",
    UpdateControllerName = "ComunicacaoDeSeries",
    SaveButtonText = "Criar séries",
    IsModelDataBase = false,
    OnSave = "criaSeriesResult"
},
                                                                                       "main-gestor-page-container", true));

WriteLiteral("\r\n\r\n\r\n");

WriteLiteral("\r\n\r\n");
        }
    }
}
#pragma warning restore 1591
