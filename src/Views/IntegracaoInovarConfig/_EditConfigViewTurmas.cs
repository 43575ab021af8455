namespace IntegracoesDeDados.Views.IntegracaoInovarConfig
{
    using System.Web.Mvc;
    using System.Web.WebPages;
    using IntegracoesDeDados;
    using IntegracoesDeDados.Logica.Inovar;
    using IntegracoesDeDados.Logica.Inovar.Models;
    using Kendo.Mvc;
    using Kendo.Mvc.Infrastructure;
    using Kendo.Mvc.UI;
    using Kendo.Mvc.UI.Fluent;
    using MicroIO.Pages;
    using MicroIO.Pages.DynamicForms;
    using MicroIO.Pages.FormElements;
    using MicroIO.Pages.HtmlHelpers;
    using MicroIO.Pages.WindowForm;
    using Microsoft.CSharp.RuntimeBinder;
    using System.Runtime.CompilerServices;
    
    #line 7 "..\..\Views\IntegracaoInovarConfig\EditConfigView.cshtml"
    using IntegracoesDeDados.Logica.Inovar;
    
    #line default
    #line hidden
    #line 8 "..\..\Views\IntegracaoInovarConfig\EditConfigView.cshtml"
    using IntegracoesDeDados.Logica.Inovar.Models;
    
    #line default
    #line hidden
    using MicroIO.Pages.ViewModels;
    using MicroIO.Pages.Mvc.ActionResults;
    using MicroIO.Pages.Security;
    using MicroIO.Pages.Utils;
    using MicroIO.Pages.ExportImport;
    using MicroIO.Pages.Mvc.CacheSetters;
    using MicroIO.Pages.Rest;
    using System.Web.Routing;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("RazorGenerator", "2.0.0.0")]
    [System.Web.WebPages.PageVirtualPathAttribute("~/Views/IntegracaoInovarConfig/_EditConfigViewTurmas.cshtml")]
    public class _EditConfigViewTurmas : System.Web.Mvc.WebViewPage<IntegracoesDeDados.Logica.Inovar.Models.IvIntegracaoInovarSyncConfig>
    {
public _EditConfigViewTurmas()
{
}
public override void Execute()
{
WriteLiteral("\r\n");

WriteLiteral("\r\n<script");

WriteLiteral(" type=\"text/javascript\"");

WriteLiteral(">\r\n\r\n    //deep clone dos dados da grid turmas, criados qnd se abre a janela e restau" +
"rados se o user fechar sem \'confirmar\'\r\n    var turmasGridData = null;\r\n\r\n    $(fun" +
"ction () {\r\n        $(\"#integracao-inovar-turmas-ciclo-grid-viewer_grid\").kend" +
"oGrid({\r\n            dataSource: {\r\n                data: [],\r\n                schema: " +
"{\r\n                    model: {\r\n                        fields: {\r\n              " +
"              Ciclo: { type: \"string\" },\r\n                            Matched: { " +
"type: \"number\" },\r\n                            NotMatched: { type: \"number\" },\r\n      " +
"                      Total: { type: \"number\" }\r\n                        }\r\n         " +
"           }\r\n                }\r\n            },\r\n            columns: [\r\n               " +
" { field: \"Ciclo\", title: \"Ciclo\" },\r\n                { field: \"Total\", title: \"Turm" +
"as\", width: 80, attributes: { style: \"text-align: right\" } },\r\n                { fie" +
"ld: \"NotMatched\", title: \"Sem correspondência\", width: 145, attributes: { style: \"te" +
"xt-align: right\" } },\r\n                {                   \r\n                    templat" +
"e: \'<input type=\"button\" class=\"k-button k-edit sync-inovar-edit-turmas\" name=\"editTu" +
"rmas\" value=\"Editar\" />\',\r\n                    title: \"\",filterable: false,sortable:" +
" false, width: 85\r\n                }\r\n            ],\r\n            selectable: \"row\"" +
",\r\n            editable: false,\r\n            height: 232\r\n        }).data(\'kendoGrid" +
"\');\r\n\r\n        $(\"#turmasCicloFilterDropdown\").kendoDropDownList({\r\n            da" +
"taTextField: \"display\",\r\n            dataValueField: \"id\",\r\n            dataSource: []," +
"\r\n            index: 0,\r\n            autoWidth: true,\r\n            change: function (e)" +
" {\r\n                filterGridTurmasByCiclo(this.value())\r\n            }\r\n        });\r\n\r\n " +
"   })\r\n\r\n    $(document).on(\'click\', \".sync-inovar-edit-turmas\", function (e) {\r\n        " +
"e.preventDefault();\r\n\r\n        discardChangesOnWindowClose = true;\r\n\r\n        $(\"#sync" +
"inovar-turmas-window\").data(\"kendoWindow\").open().center();\r\n\r\n        //deep clone" +
" dos dados da grid turmas para restaurar qnd se fecha a janela sem \'confirmar\' (canc" +
"elar)\r\n        turmasGridData = getDataSourceGridTurmas().data().map(a => { return {" +
" ...a } });\r\n\r\n        var row = $(this).closest(\"tr\");\r\n        var item = getGridTurm" +
"asPorCiclo().dataItem(row);\r\n\r\n        if (item) {\r\n            var dropDownFilter =" +
" $(\"#turmasCicloFilterDropdown\").data(\"kendoDropDownList\");\r\n            if (dropDownFil" +
"ter) {\r\n                dropDownFilter.select(function (dataItem) {\r\n                " +
"    return dataItem.id == item.Ciclo;\r\n                });\r\n                filterGrid" +
"TurmasByCiclo(item.Ciclo)\r\n            }\r\n        }\r\n        return false;\r\n    });\r\n\r\n\r\n " +
"   function onAssociarTurmaInovarSige(event) {\r\n        \r\n        var input = event" +
".target;\r\n        var idTurmaSige = input.value;\r\n\r\n        if (idTurmaSige == 0) return;" +
"\r\n\r\n        var grid = getGridTurmas();\r\n\r\n        //como a grid não tem selected por es" +
"tar em modo de edição, preciso de ir assim\r\n        var item = grid.dataItem($(input).c" +
"losest(\"tr\"));\r\n        item.dirty = true;\r\n        var itemID = item.ExternalID;//ID do " +
"selected da Grid \r\n\r\n        grid.dataSource.data().forEach(function (x) {\r\n\r\n          " +
"  if (x.ExternalID != itemID && x.refTurmaSige == idTurmaSige) {\r\n                x.re" +
"fTurmaSige = 0;//podia tb tentar colocar o que trocou...\r\n                x.dirty = true;" +
"\r\n\r\n                var row = grid.tbody.find(\"tr[data-uid=\'\" + x.uid + \"\']\");\r\n          " +
"      microio.kendo.gridFastReDrawRow(grid, row);\r\n            }\r\n        });\r\n    }\r\n\r\n   " +
" var discardChangesOnWindowClose = false;\r\n\r\n    function onWindowTurmasClose(e) {\r\n   " +
"     if (discardChangesOnWindowClose) {\r\n            getDataSourceGridTurmas().data(tu" +
"rmasGridData);\r\n        }\r\n    }\r\n\r\n    function saveAndCloseWindowTurmas(e) {\r\n        /" +
"/para não despoletar o evento close da janela. o return false tb\r\n        e.preventDef" +
"ault();\r\n        discardChangesOnWindowClose = false;\r\n\r\n        $(\"#syncinovar-turmas-w" +
"indow\").data(\"kendoWindow\").close();\r\n        \r\n        refreshTurmasPorCiclo();\r\n        " +
"return false;\r\n    }\r\n\r\n    function filterGridTurmasByCiclo(ciclo) {\r\n        var grid" +
" = $(\'#integracao-inovar-turmas-grid-viewer_grid_grid\').data(\'kendoGrid\');\r\n\r\n        if " +
"(ciclo) {\r\n            grid.dataSource.filter({ field: \'Ciclo\',  operator: \'eq\',  value:" +
" ciclo });\r\n        }\r\n        else {\r\n            grid.dataSource.filter({});\r\n        }\r\n " +
"   }\r\n\r\n    function getDadosTurmasPorCiclo() {\r\n        var dados = getDataSourceGridTu" +
"rmas().data();\r\n\r\n        var result = [];\r\n        dados.reduce(function (res, value) {\r\n" +
"            if (!res[value.Ciclo]) {\r\n                res[value.Ciclo] = { Ciclo: value.C" +
"iclo, Matched: 0, NotMatched: 0, Total: 0 };\r\n                result.push(res[value.Cicl" +
"o])\r\n            }\r\n\r\n            if (value.refTurmaSige && value.refTurmaSige > 0) {\r\n    " +
"            res[value.Ciclo].Matched += 1;\r\n            }\r\n            else {\r\n           " +
"     res[value.Ciclo].NotMatched += 1;\r\n            }\r\n\r\n            res[value.Ciclo].Total " +
"+= 1;\r\n\r\n            return res;\r\n        }, {});\r\n\r\n        return result;\r\n    }\r\n\r\n    fu" +
"nction onGridTurmasDatabound() {\r\n        var dados = getDadosTurmasPorCiclo();\r\n\r\n      " +
"  var dropDownFilter = $(\"#turmasCicloFilterDropdown\").data(\"kendoDropDownList\");\r\n\r\n     " +
"   var dropDownItens = dados.map(function (x) { return { id: x.Ciclo, display: x.Cicl" +
"o }; });\r\n        dropDownItens.push({ id: \'\', display: \"Todos\" })\r\n\r\n        if (dropDo" +
"wnFilter) dropDownFilter.setDataSource(dropDownItens);\r\n\r\n        var tGrid = getGridT" +
"urmasPorCiclo();\r\n        if (tGrid) tGrid.dataSource.data(dados);\r\n    }\r\n\r\n    function r" +
"efreshTurmasPorCiclo() {\r\n        getGridTurmasPorCiclo().dataSource.data(getDadosTu" +
"rmasPorCiclo());\r\n    }\r\n\r\n    function centerTurmasWindow() {\r\n        if ($(\"#syn" +
"cinovar-turmas-window\").length)\r\n            $(\"#syncinovar-turmas-window\").data(\"ken" +
"doWindow\").center();\r\n    }\r\n\r\n    function getDataSourceGridTurmas() {\r\n        re" +
"turn getGridTurmas().dataSource;\r\n    }\r\n    function getGridTurmas() {\r\n        ret" +
"urn $(\"#integracao-inovar-turmas-grid-viewer_grid_grid\").data(\"kendoGrid\");\r\n    }\r\n\r" +
"\n    function getGridTurmasPorCiclo() {\r\n        return $(\"#integracao-inovar-turma" +
"s-ciclo-grid-viewer_grid\").data(\'kendoGrid\');\r\n    }\r\n</script>\r\n\r\n<div");

WriteLiteral(" class=\"col-md-12\"");

WriteLiteral(">\r\n    <h4");

WriteLiteral(" class=\"form-section\"");

WriteLiteral(">");

            
            #line 239 "..\..\Views\IntegracaoInovarConfig\_EditConfigViewTurmas.cshtml"
                                            Write(MioResources.Strings.Turmas);

            
            #line default
            #line hidden
WriteLiteral("</h4>\r\n</div>\r\n\r\n<div");

WriteLiteral(" class=\"col-md-12\"");

WriteLiteral(">\r\n    <div");

WriteLiteral(" id=\"integracao-inovar-turmas-ciclo-grid-viewer_grid\"");

WriteLiteral("></div>\r\n</div>\r\n\r\n");

            
            #line 243 "..\..\Views\IntegracaoInovarConfig\_EditConfigViewTurmas.cshtml"
 Write(Html.Kendo().Window()
    .Name("syncinovar-turmas-window")
    .Title("Correspondência de turmas")
    .Height(420)
    .Width(400)
    .Events(ev => ev.Refresh("centerTurmasWindow"))
    .AppendTo(".integracao-inovar-container")
    .Content(item => new System.Web.WebPages.HelperResult(__razor_template_writer => {

            
            #line default
            #line hidden
WriteLiteralTo(__razor_template_writer, "\r\n                 <div");

WriteLiteralTo(__razor_template_writer, " class=\"container\"");

WriteLiteralTo(__razor_template_writer, " style=\"height:100%;overflow:hidden;padding:0\"");

WriteLiteralTo(__razor_template_writer, ">\r\n                    <div");

WriteLiteralTo(__razor_template_writer, " class=\"col-md-12\"");

WriteLiteralTo(__razor_template_writer, " style=\" margin-bottom: 10px;\"");

WriteLiteralTo(__razor_template_writer, ">\r\n                        <label");

WriteLiteralTo(__razor_template_writer, " class=\"info-label\"");

WriteLiteralTo(__razor_template_writer, ">Nota: a sincronização estabelece correspondências também para turmas em que \r\n" +
"                                                    a associação seja removida nesta janela.\r\n" +
"                        </label>\r\n                     </div>\r\n                         <div");

WriteLiteralTo(__razor_template_writer, " class=\"col-md-12\"");

WriteLiteralTo(__razor_template_writer, " style=\"margin-bottom:10px;\"");

WriteLiteralTo(__razor_template_writer, ">\r\n                             <input");

WriteLiteralTo(__razor_template_writer, " id=\"turmasCicloFilterDropdown\"");

WriteLiteralTo(__razor_template_writer, " style=\"width:100%;\"");

WriteLiteralTo(__razor_template_writer, "/>\r\n                         </div>\r\n\r\n                         <div");

WriteLiteralTo(__razor_template_writer, " class=\"col-md-12\"");

WriteLiteralTo(__razor_template_writer, " style=\"text-align: left; overflow: auto; height: 275px; margin-bottom: 10px;\"");

WriteLiteralTo(__razor_template_writer, ">\r\n");

            
            #line 255 "..\..\Views\IntegracaoInovarConfig\_EditConfigViewTurmas.cshtml"
            WriteTo(__razor_template_writer, Html.Micro<IvIntegracaoInovarSyncConfig>().GridAjax("integracao-inovar-turmas-grid-viewer_grid", new GridAjaxViewModel<IntegracaoInovarTurma>
        {
            BindTo = ViewBag.ConfigTurmas,
            Columns = c =>
            {
                c.Bound(x => x.TurmaInovar);
                    c.ForeignKey(x => x.refTurmaSige, null).EditorViewData(new
                { OnChangeM = new { JsExp = "onAssociarTurmaInovarSige(event);" } });
            },
            CRUDOperationsDesc = new CRUDOperationsDescriptor { DefaultController = "IntegracaoInovarConfig", ReadAction = "" },
            ModelId = "ExternalID",
            Model = m =>
            {
                m.Id(p => p.ExternalID);
                m.Field(p => p.TurmaInovar).Editable(false);
            },
            GridEvents = ev => ev.DataBound("onGridTurmasDatabound"),
            ParentViewModelPropertyName = "ConfigTurmas",
            ShowSaveCancelButtons = false,
            SaveState = false,
            ShowPDFExport = false,
            ShowExcelExport = false,
            ShowEditButton = false,
            ShowRemoveButton = false,
            ShowRemoveColumn = false,
            Pageable = false,
            ShowCheckboxColumn = false,
            ShowCreateButton = false,
            IsInCellEditing = true,
            SingleSelection = true,
        }, "main-gestor-page-container"));

            
            #line default
            #line hidden
WriteLiteralTo(__razor_template_writer, "\r\n        </div>\r\n                     <div");

WriteLiteralTo(__razor_template_writer, " class=\"col-md-12\"");

WriteLiteralTo(__razor_template_writer, " style=\"text-align:right;\"");

WriteLiteralTo(__razor_template_writer, ">\r\n");

            
            #line 290 "..\..\Views\IntegracaoInovarConfig\_EditConfigViewTurmas.cshtml"
                   WriteTo(__razor_template_writer, Html.Kendo().Button()
                        .Name("btn-turmas-confirm")
                        .Content("Confirmar")
                        .Events(ev =>ev.Click("saveAndCloseWindowTurmas")));

            
            #line default
            #line hidden
WriteLiteralTo(__razor_template_writer, "\r\n                              </div>\r\n                     </div>\r\n                  ");

    })).Draggable().Visible(false).Modal(true).Width(500).Actions(actions => actions.Close()).Events(events => events.Refresh("centerTurmasWindow").Close("onWindowTurmasClose"))
); 

            
            #line default
            #line hidden
        }
    }
}
#pragma warning restore 1591
