// Stand-in for the host's page helpers (MicroIO.Pages): the grid page builders render plain HTML,
// a heading, the filter fields, the toolbar buttons and a table with its column headers and the
// action it reads from. The host's and Kendo's client scripts do not exist here.
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.Mvc;
using MicroIO.Pages.Enums;

namespace MicroIO.Pages.Enums
{
    public enum WidgetType { Date, ComboBox, DatePicker }
}

namespace MicroIO.Pages.DynamicForms
{
    public class CRUDOperationsDescriptor
    {
        public string DefaultController { get; set; }
        public string ReadAction { get; set; }
    }
}

namespace MicroIO.Core.Utils
{
    public static class StringUtils
    {
        public static class Spans
        {
            public static readonly string connected = "<span class='connected'></span>";
            public static readonly string disconnected = "<span class='disconnected'></span>";
        }
    }
}

namespace MicroIO.Pages
{
    public partial class GridAjaxFilterItemBuilder
    {
        internal readonly List<string> Items = new List<string>();

        public void AddItem(WidgetType type, string name, string label, bool isAlwaysVisible = false, object initialValue = null)
        {
            var value = initialValue is DateTime d ? d.ToString("yyyy-MM-dd") : Convert.ToString(initialValue);
            Items.Add($"<label for=\"{name}\">{Enc(label)}</label><input type=\"{(type == WidgetType.Date ? "date" : "text")}\" name=\"{name}\" id=\"{name}\" value=\"{Enc(value)}\" />");
        }

        public void AddItemAjax(WidgetType type, string name, string label, string id, string action, string controller, string cascadeFrom = "")
        {
            Items.Add($"<label for=\"{id}\">{Enc(label)}</label><select name=\"{name}\" id=\"{id}\" data-source=\"/{controller}/{action}\"></select>");
        }

        internal static string Enc(string s) => HttpUtility.HtmlEncode(s);
    }

    public class Button
    {
        public string ExtraClass { get; set; }
        public string Content { get; set; }
        public bool ItemCommand { get; set; }
        public string Name { get; set; }
        public string[] SecurityKeysArray { get; set; }
        public string ClickHandler { get; set; }
        public string Url { get; set; }
    }

    public class ButtonBuilder
    {
        internal readonly List<Button> Buttons = new List<Button>();

        public void Add(Button button) => Buttons.Add(button);
    }

    public partial class GridColumn
    {
        internal string Field, TitleText, WidthValue, Template;
        internal bool IsHidden;

        public GridColumn Hidden() { IsHidden = true; return this; }
        public GridColumn Width(string width) { WidthValue = width; return this; }
        public GridColumn ClientTemplate(string template) { Template = template; return this; }
    }

    public partial class GridColumnFactory<T>
    {
        internal readonly List<GridColumn> Columns = new List<GridColumn>();

        public GridColumn Bound<TValue>(Expression<Func<T, TValue>> expression)
        {
            var property = (PropertyInfo)((MemberExpression)expression.Body).Member;
            var column = new GridColumn { Field = property.Name, TitleText = property.GetCustomAttribute<DisplayAttribute>()?.GetName() ?? property.Name };
            Columns.Add(column);
            return column;
        }

        public GridColumn DateTime<TValue>(Expression<Func<T, TValue>> expression) => Bound(expression);

        public GridColumn Boolean<TValue>(Expression<Func<T, TValue>> expression) => Bound(expression);
    }

    public partial class GridAjaxViewModel<T>
    {
        public string ModelId { get; set; }
        public Action<GridColumnFactory<T>> Columns { get; set; }
        public MicroIO.Pages.DynamicForms.CRUDOperationsDescriptor CRUDOperationsDesc { get; set; }
        public GridAjaxFilterItemBuilder FilterItens { get; set; }
        public bool IsReadOnly { get; set; }
        public bool ShowPDFExport { get; set; }
        public bool ShowExcelExport { get; set; }
        public ButtonBuilder ExtraToolbarButtons { get; set; }
    }

    public partial class GridViewerContainerViewModel<T>
    {
        public string Title { get; set; }
        public string IconeImageUrl { get; set; }
        public bool ShowRightMenu { get; set; }
        public GridAjaxViewModel<T> GridOptions { get; set; }
    }

    public partial class MicroHelper<TModel>
    {
        private readonly HtmlHelper<TModel> html;

        public MicroHelper(HtmlHelper<TModel> html) { this.html = html; }

        public MvcHtmlString GridViewerContainer<T>(string name, GridViewerContainerViewModel<T> model, string container)
        {
            var grid = model.GridOptions;
            var columns = new GridColumnFactory<T>();
            grid.Columns?.Invoke(columns);
            var read = new UrlHelper(html.ViewContext.RequestContext).Action("Read", grid.CRUDOperationsDesc?.DefaultController);
            var enc = (Func<string, string>)GridAjaxFilterItemBuilder.Enc;
            var s = new StringBuilder();
            s.Append($"<div id=\"{name}\" data-container=\"{container}\">");
            s.Append($"<h2>{enc(model.Title)}</h2>");
            s.Append($"<form class=\"grid-filters\">{string.Concat(grid.FilterItens?.Items ?? new List<string>())}</form>");
            foreach (var b in grid.ExtraToolbarButtons?.Buttons ?? new List<Button>())
                s.Append($"<button type=\"button\" id=\"{b.Name}\" onclick=\"{b.ClickHandler}()\">{enc(b.Content)}</button>");
            s.Append(string.Concat(model.ContextMenuItems?.Items ?? new List<string>()));
            s.Append($"<table id=\"{name}_grid-ajax\" data-read-url=\"{read}\" data-model-id=\"{grid.ModelId}\"><thead><tr>");
            foreach (var c in columns.Columns.Where(c => !c.IsHidden))
                s.Append($"<th data-field=\"{c.Field}\"{(c.WidthValue != null ? $" style=\"width:{c.WidthValue}\"" : "")}>{enc(c.TitleText)}</th>");
            s.Append("</tr></thead><tbody></tbody></table></div>");
            return MvcHtmlString.Create(s.ToString());
        }
    }
}

namespace MicroIO.Pages.HtmlHelpers
{
    public static class HtmlHelperExtensions
    {
        public static MicroIO.Pages.MicroHelper<TModel> Micro<TModel>(this HtmlHelper<TModel> html) => new MicroIO.Pages.MicroHelper<TModel>(html);
    }
}
