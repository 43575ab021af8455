#pragma warning disable 1591

namespace IntegracoesDeDados.Views.Medidata
{
    #line 1 "../../Views/Medidata/ExportView.cshtml"
    using IntegracoesDeDados.Logica.Medidata.Models;
    
    #line default
    #line hidden
    using Kendo.Mvc.UI;
    
    #line 6 "../../Views/Medidata/ExportView.cshtml"
    using MicroIO.Core.Extensions;
    
    #line default
    #line hidden
    using MicroIO.Core.Security;
    using MicroIO.Core.Serialization;
    using MicroIO.Core.Types;
    
    #line 5 "../../Views/Medidata/ExportView.cshtml"
    using MicroIO.Pages.MVC.Extensions;
    
    #line default
    #line hidden
    
    #line 7 "../../Views/Medidata/ExportView.cshtml"
    using MicroIO.Pages.ViewModels;
    
    #line default
    #line hidden
    
    #line 4 "../../Views/Medidata/ExportView.cshtml"
    using MioResources;
    
    #line default
    #line hidden
    using System;
    using System.Security.Cryptography.X509Certificates;
    using System.Web;
    using System.Web.Helpers;
    using System.Web.Mvc;
    using System.Web.Mvc.Ajax;
    using System.Web.Mvc.Html;
    using System.Web.Routing;
    using System.Web.Security;
    using System.Web.UI;
    using System.Web.WebPages;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("RazorGenerator", "2.0.0.0")]
    [System.Web.WebPages.PageVirtualPathAttribute("~/Views/Medidata/ExportView.cshtml")]
    public class ExportView : System.Web.Mvc.WebViewPage<dynamic>
    {
        
        public System.Web.WebPages.HelperResult RenderItemViewContent() {
            return new System.Web.WebPages.HelperResult(__razor_helper_writer => {
                
                #line 12 "../../Views/Medidata/ExportView.cshtml"
                 
                    
                    #line default
                    #line hidden
                    
                    #line 13 "../../Views/Medidata/ExportView.cshtml"
                    var filterItens =  new GridAjaxFilterItemBuilder()
                    .AddItem(widgetType: MicroIO.Pages.Enums.WidgetType.DatePicker,
                            itemId: "dataInicio",
                            itemLabel:  Strings.Data_inicio,
                            viewByPropertyName: "ID",
                            showIsRequiredMark: true,
                            data: DateTime.Now.AddDays(-30))
                    .AddItem(widgetType: MicroIO.Pages.Enums.WidgetType.DatePicker,
                            itemId: "dataFim",
                            itemLabel: Strings.Data_fim,
                            viewByPropertyName: "ID",
                            showIsRequiredMark: true,
                            data: DateTime.Now);
                    
                    #line default
                    #line hidden
                    #line 24 "../../Views/Medidata/ExportView.cshtml"
                    var exportarRecebimentoButton = new Button
                    {
                        ExtraClass = "", 
                        Content = "Exportar Recebimento", 
                        ItemCommand = false, 
                        Name = "exportar-recebimento-button", 
                        SecurityKeysArray = new[] { "SemSeguranca" }, 
                        ClickHandler = "exportarRecebimento", 
                        Url = "#"
                    };
                    
                    #line default
                    #line hidden
                    #line 32 "../../Views/Medidata/ExportView.cshtml"
                    
                    var exportarReceitaButton = new Button
                    {
                        ExtraClass = "", 
                        Content = "Exportar Receita", 
                        ItemCommand = false, 
                        Name = "exportar-receita-button",
                        SecurityKeysArray = new[] { "SemSeguranca" }, 
                        ClickHandler = "exportarReceita", 
                        Url = "#"
                    };
                    
                    #line default
                    #line hidden
                    #line 40 "../../Views/Medidata/ExportView.cshtml"
                    var extraToolbarButtons = new ButtonBuilder();
                    extraToolbarButtons.Add(exportarRecebimentoButton);
                    extraToolbarButtons.Add(exportarReceitaButton);
                    
                    #line default
                    #line hidden
                    WriteLiteralTo(__razor_helper_writer, "    <div");
                    
                    #line 44 "../../Views/Medidata/ExportView.cshtml"
WriteLiteralTo(__razor_helper_writer, " class=\"container\"");
                    WriteLiteralTo(__razor_helper_writer, ">\r\n        <div");
                    
                    #line 45 "../../Views/Medidata/ExportView.cshtml"
WriteLiteralTo(__razor_helper_writer, " class=\"row col-md-12\"");
                    WriteLiteralTo(__razor_helper_writer, ">\r\n                <div");
                    
                    #line 46 "../../Views/Medidata/ExportView.cshtml"
WriteLiteralTo(__razor_helper_writer, " class=\"form-group\"");
                    WriteLiteralTo(__razor_helper_writer, ">\r\n");
                    WriteLiteralTo(__razor_helper_writer, "                    ");
                    
                    #line 47 "../../Views/Medidata/ExportView.cshtml"
               WriteTo(__razor_helper_writer, Html.Micro().GridAjax("medidata-cda-grid", 
                    new GridAjaxViewModel<IvMedidataFamiliaCDR>
                    {
                        Columns = c =>
                        {
                            c.Bound(x => x.ID).Hidden();
                            c.DateTime(x => x.Data);
                            c.Bound(x => x.Login);  
                            c.Bound(x => x.Ano);
                            c.Bound(x => x.Numero);
                            c.Bound(x => x.Valor);
                        },

                        CRUDOperationsDesc = new MicroIO.Pages.DynamicForms.CRUDOperationsDescriptor
                        {
                            DefaultController = "Medidata",
                            ReadAction = "ReadCDR"
                        },
                        ModelId = "ID",
                        Model = m =>
                        {
                            m.Id("ID");
                        },
                        IsInCellEditing = false,
                        ShowSaveCancelButtons = false,
                        ShowEditButton = false,
                        ShowRemoveButton = false,
                        SelectedPropertyToBind = true,
                        ShowCheckboxColumn = false,
                        DataSourceSort = sort => sort
                            .Add(p => p.Data).Ascending(),
                        Pageable = true,
                        ShowRemoveColumn = false,
                        ShowCreateButton = false,
                        SaveState = false,
                        FilterItens = filterItens,
                        ExtraToolbarButtons = extraToolbarButtons,
                        HeightContent = "500px"
                    }, ""));

                    
                    #line default
                    #line hidden
                    WriteLiteralTo(__razor_helper_writer, "\r\n                </div>\r\n        </div>\r\n    </div>\r\n");
                
                #line 100 "../../Views/Medidata/ExportView.cshtml"
      
            });
        }
        
        public System.Web.WebPages.HelperResult RenderExportarReceita() {
            return new System.Web.WebPages.HelperResult(__razor_helper_writer => {
                WriteLiteralTo(__razor_helper_writer, "    <div");
                
                #line 102 "../../Views/Medidata/ExportView.cshtml"
WriteLiteralTo(__razor_helper_writer, " class=\"container\"");
                WriteLiteralTo(__razor_helper_writer, ">\r\n        <div");
                
                #line 103 "../../Views/Medidata/ExportView.cshtml"
WriteLiteralTo(__razor_helper_writer, " class=\"col-md-12\"");
                WriteLiteralTo(__razor_helper_writer, ">\r\n            <div");
                
                #line 104 "../../Views/Medidata/ExportView.cshtml"
WriteLiteralTo(__razor_helper_writer, " class=\"form-group\"");
                WriteLiteralTo(__razor_helper_writer, ">\r\n");
                WriteLiteralTo(__razor_helper_writer, "                ");
                
                #line 105 "../../Views/Medidata/ExportView.cshtml"
           WriteTo(__razor_helper_writer, Html.Micro().GridAjax("medidata-cda-exportar-grid", 
                    new GridAjaxViewModel<IvMedidataFamiliaCDRLinha>
                    {
                        Columns = c =>
                        {
                            c.Bound(x => x.ID).Hidden();
                            c.Bound(x => x.Linha);
                            c.Bound(x => x.ClassRec);  
                            c.Bound(x => x.ValorLin);
                            c.Bound(x => x.ValorIva);
                            c.Bound(x => x.ValorTot);
                        },

                        CRUDOperationsDesc = new MicroIO.Pages.DynamicForms.CRUDOperationsDescriptor
                        {
                            DefaultController = "Medidata",
                            ReadAction = "ReadCDRLinha"
                        },
                        ModelId = "ID",
                        Model = m =>
                        {
                            m.Id("ID");
                        },
                        IsInCellEditing = false,
                        ShowSaveCancelButtons = false,
                        ShowEditButton = false,
                        ShowRemoveButton = false,
                        SelectedPropertyToBind = true,
                        ShowCheckboxColumn = true,
                        StartAllSelected = true,
                        DataSourceSort = sort => sort
                            .Add(p => p.Data).Ascending(),
                        Pageable = true,
                        ShowRemoveColumn = false,
                        ShowCreateButton = false,
                        SaveState = false,
                        HeightContent = "500px"
                    }, ""));

                
                #line default
                #line hidden
                WriteLiteralTo(__razor_helper_writer, "\r\n            </div>\r\n        </div>\r\n    </div>\r\n");
                
                #line 149 "../../Views/Medidata/ExportView.cshtml"
      
            });
        }
        
        public System.Web.WebPages.HelperResult RenderExportarRecebimento() {
            return new System.Web.WebPages.HelperResult(__razor_helper_writer => {
                WriteLiteralTo(__razor_helper_writer, "    <div");
                
                #line 151 "../../Views/Medidata/ExportView.cshtml"
WriteLiteralTo(__razor_helper_writer, " class=\"container\"");
                WriteLiteralTo(__razor_helper_writer, ">\r\n        <div");
                
                #line 152 "../../Views/Medidata/ExportView.cshtml"
WriteLiteralTo(__razor_helper_writer, " class=\"col-md-12\"");
                WriteLiteralTo(__razor_helper_writer, ">\r\n            <div");
                
                #line 153 "../../Views/Medidata/ExportView.cshtml"
WriteLiteralTo(__razor_helper_writer, " class=\"form-group\"");
                WriteLiteralTo(__razor_helper_writer, ">\r\n");
                WriteLiteralTo(__razor_helper_writer, "                ");
                
                #line 154 "../../Views/Medidata/ExportView.cshtml"
           WriteTo(__razor_helper_writer, Html.Micro().GridAjax("medidata-cda-linha-exportar-grid", 
                    new GridAjaxViewModel<IvMedidataFamiliaCDR>
                    {
                        Columns = c =>
                        {
                            c.Bound(x => x.ID).Hidden();
                            c.Bound(x => x.Data);
                            c.Bound(x => x.Login);  
                            c.Bound(x => x.Ano);
                            c.Bound(x => x.Numero);
                            c.Bound(x => x.Valor);
                        },

                        CRUDOperationsDesc = new MicroIO.Pages.DynamicForms.CRUDOperationsDescriptor
                        {
                            DefaultController = "Medidata",
                            ReadAction = "ReadCDR"
                        },
                        ModelId = "ID",
                        Model = m =>
                        {
                            m.Id("ID");
                        },
                        IsInCellEditing = false,
                        ShowSaveCancelButtons = false,
                        ShowEditButton = false,
                        ShowRemoveButton = false,
                        SelectedPropertyToBind = false,
                        ShowCheckboxColumn = false,
                        StartAllSelected = false,
                        DataSourceSort = sort => sort
                            .Add(p => p.Data).Ascending(),
                        Pageable = true,
                        ShowRemoveColumn = false,
                        ShowCreateButton = false,
                        SaveState = false,
                        HeightContent = "500px"
                    }, ""));

                
                #line default
                #line hidden
                WriteLiteralTo(__razor_helper_writer, "\r\n            </div>\r\n        </div>\r\n    </div>\r\n");
                
                #line 200 "../../Views/Medidata/ExportView.cshtml"
      
            });
        }
        
        public override void Execute()
        {
            
            #line 215 "../../Views/Medidata/ExportView.cshtml"
 
            
            #line default
            #line hidden
WriteLiteral("\r\n<script");

WriteLiteral(" id=\"exportar-recebimento-form-content-template\"");

WriteLiteral(" type=\"text/x-kendo-template\"");

WriteLiteral(">\r\n");

WriteLiteral("    ");

            
            #line 217 "../../Views/Medidata/ExportView.cshtml"
Write(Html.Micro().AjaxFormWindowWrapper(
                contentId: "exportar-recebimento",
                title: "",
                permission: "",
                content: RenderExportarRecebimento().ToString(),
                formAttributes: null,
                actionText: Strings.Exportar,
                showActionButton: true, titleActionButton: "",
                OtherButtons: null,
                isEditable: true).ToString().ToKendoMvcClientTemplate().Raw());

            
            #line default
            #line hidden
WriteLiteral("\r\n</script>\r\n\r\n<script");

WriteLiteral(" id=\"exportar-receita-form-content-template\"");

WriteLiteral(" type=\"text/x-kendo-template\"");

WriteLiteral(">\r\n");

WriteLiteral("    ");

            
            #line 227 "../../Views/Medidata/ExportView.cshtml"
Write(Html.Micro().AjaxFormWindowWrapper(
                contentId: "exportar-receita",
                title: "",
                permission: "",
                content: RenderExportarReceita().ToString(),
                formAttributes: null,
                actionText: Strings.Exportar,
                showActionButton: true, titleActionButton: "",
                OtherButtons: null,
                isEditable: true).ToString().ToKendoMvcClientTemplate().Raw());

            
            #line default
            #line hidden
WriteLiteral("\r\n</script>\r\n\r\n<style>\r\n    .k-grid tr {\r\n        height: 28px !important;\r\n    }" +
"\r\n\r\n    .k-grid .k-button {\r\n        margin: 10px;\r\n        margin-right: 25px;\r\n    }\r" +
"\n\r\n    .k-window {\r\n        max-width: 1500px !important;\r\n        left: 260px !import" +
"ant;\r\n        width: 100% !important;\r\n    }\r\n</style>\r\n\r\n");

            
            #line 286 "../../Views/Medidata/ExportView.cshtml"
Write(Html.Micro().ItemViewerContainer("medidata-familia-edit",
                new ItemViewerContainerViewModel
                {
                    Title = "Medidata",
                    ShowRightMenu = false,
                    Content = RenderItemViewContent().ToString(),
                    UpdateActionName = "",
                    UpdateControllerName = "",
                    ShowCancelButton = false,
                    ShowSaveButton = false,
                    ModelIdName = "ID"
                }
                ));

            
            #line default
            #line hidden
WriteLiteral("\r\n\r\n");

WriteLiteral("\r\n\r\n\r\n");

WriteLiteral("<script");

WriteLiteral(" type=\"text/javascript\"");

WriteLiteral(">\r\n    function exportarRecebimento() {\r\n        microio.widget.showWindowAjaxF" +
"orm({\r\n            windowId: \"exportar-recebimento-window\",\r\n            windowTitle: " +
"\"Exportar recebimento\",\r\n            formContentTemplateId: \"exportar-recebimento-for" +
"m-content-template\"\r\n        });\r\n    }\r\n\r\n    function exportarReceita() {\r\n     " +
"   microio.widget.showWindowAjaxForm({\r\n            windowId: \"exportar-receita-window" +
"\",\r\n            windowTitle: \"Exportar receita\",\r\n            formContentTemplateId: \"" +
"exportar-receita-form-content-template\"\r\n        });\r\n    }\r\n</script>");

        }
    }
}
#pragma warning restore 1591
