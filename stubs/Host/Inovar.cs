// Stand-in for the host's libraries as the Inovar integration uses them: the host's enums, its
// settings (Gerais, Acessos), the item view model that saves a view model through its data object,
// string helpers, resource strings, the Kendo window/button/tree builders and the page helpers'
// editable grid, which render plain HTML (Kendo's and the host's client scripts do not exist here).
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.Mvc;
using System.Web.WebPages;
using MicroIO.Core.DataObjects;
using MicroIO.Core.Types;
using SIGE.Business.Data;
using Kendo.Mvc.UI.Fluent;

namespace SIGE.Business.Enums
{
    public enum UtilizadorGrupoTipos { Aluno = 1, Professor = 2, Funcionario = 3, Visitante = 4, Outro = 5 }

    public enum HorarioTipos { Normal = 0, Atividades = 1, Apoios = 2, Aula = 3 }

    public enum Sexos { Feminino = 0, Masculino = 1, Indefinido = 2 }

    public enum TipoDocumentoIdentificacao { BilheteIdentidade = 1, CartaoCidadao = 2, Passaporte = 3 }
}

namespace SIGE.Business.Apps
{
    public partial class Parametros
    {
        public ParametrosGerais Gerais { get; } = new ParametrosGerais();
        public ParametrosAcessos Acessos { get; } = new ParametrosAcessos();

        /// <summary>The row of T whose ID the setting holds, or null.</summary>
        internal static T GetRow<T>(string chave) where T : class =>
            long.TryParse(Get(chave), out var id) ? App.DB2.FindByKey<T>(id) : null;
    }

    public class ParametrosGerais
    {
        public DOEscaloes GestorUserEscalaoDefault => Parametros.GetRow<DOEscaloes>(nameof(GestorUserEscalaoDefault));
        public DOUtilizadorClasse ClasseUtilizadorAdultoDefault => Parametros.GetRow<DOUtilizadorClasse>(nameof(ClasseUtilizadorAdultoDefault));
        public DORefeitorio RefeitorioDefault => Parametros.GetRow<DORefeitorio>(nameof(RefeitorioDefault));
    }

    public class ParametrosAcessos
    {
        public DOAcessoRegra RegraAcessosDefault => Parametros.GetRow<DOAcessoRegra>(nameof(RegraAcessosDefault));
    }
}

namespace MicroIO.Core.Types
{
    public class NamedItem<T>
    {
        public T ID { get; set; }
        public string Name { get; set; }
    }
}

namespace MicroIO.Core.Extensions
{
    public static class StringExtensions
    {
        /// <summary>The text cut to at most maxLength characters (null stays null).</summary>
        public static string SafeSubstring(this string value, int maxLength) =>
            value == null || value.Length <= maxLength ? value : value.Substring(0, maxLength);

        /// <summary>A Portuguese tax number: nine digits, a known first digit and its check digit (modulo 11).</summary>
        public static bool ValidateNIF(this string nif)
        {
            if (nif == null || nif.Length != 9 || !nif.All(char.IsDigit) || "1235689".IndexOf(nif[0]) < 0)
                return false;
            var soma = 0;
            for (var i = 0; i < 8; i++)
                soma += (nif[i] - '0') * (9 - i);
            var digito = 11 - soma % 11;
            return (digito >= 10 ? 0 : digito) == nif[8] - '0';
        }
    }
}

namespace QuabeLor.Core.Utils
{
    public static class IOUtils
    {
        /// <summary>The picture as stored: the host normalises it; the stand-in keeps the bytes.</summary>
        public static byte[] GetImage(byte[] bytes) => bytes;
    }
}

namespace QuabeLor.Core.DataObjects
{
    /// <summary>Marks the key property (column of the same name).</summary>
    public class KeyAttribute : MicroIO.Core.DataObjects.KeyAttribute
    {
        public KeyAttribute() : base("") { }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class RequiredAttribute : Attribute { }
}

namespace MicroIO.Pages.MVC
{
    /// <summary>A view model of one data object: Save writes its properties of the same names (or
    /// columns) to a row of the data object's table (inserted when the key is 0) and gives the view
    /// model the key.</summary>
    public class ItemViewModel<TDataObject, TSelf> where TDataObject : new()
    {
        /// <summary>Copies the data object's columns into the properties mapped to them ([Column],
        /// [Key]; [NotMapped] left out).</summary>
        public virtual void LoadFromModel(TDataObject model)
        {
            var map = TableMap.Of(typeof(TDataObject));
            var self = TableMap.Of(GetType());
            foreach (var property in self.Columns)
            {
                var column = map.Columns.FirstOrDefault(c => map.ColumnOf(c) == self.ColumnOf(property));
                if (column != null)
                    property.SetValue(this, TableMap.ToType(column.GetValue(model), property.PropertyType));
            }
        }

        public virtual Result<long> Save()
        {
            var map = TableMap.Of(typeof(TDataObject));
            var self = TableMap.Of(GetType());
            var item = new TDataObject();
            foreach (var column in map.Columns)
            {
                var property = self.Columns.FirstOrDefault(p => p.Name == column.Name || self.ColumnOf(p) == map.ColumnOf(column)) ?? (column == map.Key ? self.Key : null);
                if (property != null)
                    column.SetValue(item, TableMap.ToType(property.GetValue(this), column.PropertyType));
            }
            var result = SIGE.Business.Apps.App.DB2.Save(item);
            if (result.Ok)
                self.Key.SetValue(this, TableMap.ToType(result.Value, self.Key.PropertyType));
            return result;
        }
    }
}

namespace QuabeLor.Pages.MVC
{
    public class ItemViewModel<TDataObject, TSelf> : MicroIO.Pages.MVC.ItemViewModel<TDataObject, TSelf> where TDataObject : new() { }
}

namespace MioResources
{
    public static partial class Strings
    {
        public static string AutorizacoesSaida => nameof(AutorizacoesSaida);
        public static string Fotos => nameof(Fotos);
        public static string Regra => nameof(Regra);
        public static string PrefixoNumeroProcesso => nameof(PrefixoNumeroProcesso);
        public static string Atividades => nameof(Atividades);
        public static string Apoios => nameof(Apoios);
        public static string SincronizacaoAutomatica => nameof(SincronizacaoAutomatica);
        public static string HoraInicio => nameof(HoraInicio);
        public static string Turmas => nameof(Turmas);
    }
}

namespace CalleNor
{
    public static partial class Strings
    {
        public static string Abreviatura => nameof(Abreviatura);
        public static string Regra_de_acesso => nameof(Regra_de_acesso);
    }
}


namespace Kendo.Mvc.UI
{
    public class TreeViewItemModel
    {
        public bool Checked { get; set; }
        public string Text { get; set; }
        public IDictionary<string, string> HtmlAttributes { get; set; } = new Dictionary<string, string>();
        public List<TreeViewItemModel> Items { get; set; } = new List<TreeViewItemModel>();
        public bool HasChildren { get; set; }
    }

    public static class KendoHtmlHelperExtensions
    {
        public static KendoWidgetFactory Kendo(this HtmlHelper html) => new KendoWidgetFactory();
    }

    public class KendoWidgetFactory
    {
        public WindowBuilder Window() => new WindowBuilder();
        public ButtonBuilder Button() => new ButtonBuilder();
    }
}

namespace Kendo.Mvc.UI.Fluent
{
    public class WidgetEventBuilder
    {
        internal readonly Dictionary<string, string> Handlers = new Dictionary<string, string>();

        public WidgetEventBuilder Refresh(string handler) { Handlers["refresh"] = handler; return this; }
        public WidgetEventBuilder Close(string handler) { Handlers["close"] = handler; return this; }
        public WidgetEventBuilder Click(string handler) { Handlers["click"] = handler; return this; }
    }

    public class WindowActionsBuilder
    {
        internal readonly List<string> Actions = new List<string>();

        public WindowActionsBuilder Close() { Actions.Add("Close"); return this; }
    }

    /// <summary>A Kendo window: a hidden (or shown) div with its title and content.</summary>
    public class WindowBuilder : IHtmlString
    {
        private string name, title, appendTo;
        private bool visible = true;
        private Func<object, HelperResult> content;
        private readonly WidgetEventBuilder events = new WidgetEventBuilder();

        public WindowBuilder Name(string value) { name = value; return this; }
        public WindowBuilder Title(string value) { title = value; return this; }
        /// <summary>
        /// Height and Width ignore their argument here, so the rendered div carries no size;
        /// Kendo's window builder sets the window's height and width from them.
        /// </summary>
        public WindowBuilder Height(int value) => this;
        public WindowBuilder Width(int value) => this;
        /// <summary>
        /// The handlers are stored but never written into the HTML here, so nothing runs on refresh
        /// or close; Kendo binds them to the window's events through the script it renders.
        /// </summary>
        public WindowBuilder Events(Action<WidgetEventBuilder> configure) { configure(events); return this; }
        public WindowBuilder AppendTo(string selector) { appendTo = selector; return this; }
        public WindowBuilder Content(Func<object, HelperResult> value) { content = value; return this; }
        /// <summary>
        /// Draggable and Modal do nothing here; in Kendo they set whether the user can drag the
        /// window and whether an overlay blocks the page behind it.
        /// </summary>
        public WindowBuilder Draggable() => this;
        public WindowBuilder Visible(bool value) { visible = value; return this; }
        public WindowBuilder Modal(bool value) => this;
        /// <summary>
        /// Actions hands the configure action a new builder and then drops it, so no title-bar
        /// buttons appear; Kendo adds each named action, such as Close, to the window's title bar.
        /// </summary>
        public WindowBuilder Actions(Action<WindowActionsBuilder> configure) { configure(new WindowActionsBuilder()); return this; }

        /// <summary>
        /// Only a plain div is written here, hidden with an inline style when Visible(false) was
        /// called. Kendo also renders the script that turns the element into a window widget.
        /// </summary>
        public string ToHtmlString() =>
            $"<div id=\"{name}\" data-role=\"window\" title=\"{HttpUtility.HtmlAttributeEncode(title)}\" data-append-to=\"{appendTo}\"{(visible ? "" : " style=\"display:none\"")}>{content?.Invoke(null).ToHtmlString()}</div>";

        public override string ToString() => ToHtmlString();
    }

    public class ButtonBuilder : IHtmlString
    {
        private string name, content;
        private readonly WidgetEventBuilder events = new WidgetEventBuilder();

        public ButtonBuilder Name(string value) { name = value; return this; }
        public ButtonBuilder Content(string value) { content = value; return this; }
        public ButtonBuilder Events(Action<WidgetEventBuilder> configure) { configure(events); return this; }

        /// <summary>
        /// The click handler becomes an inline onclick attribute that is passed the DOM event.
        /// Kendo instead renders a script that creates the button widget, binds the handler to the
        /// widget's click event and passes Kendo's own event object.
        /// </summary>
        public string ToHtmlString() =>
            $"<button type=\"button\" id=\"{name}\"{(events.Handlers.TryGetValue("click", out var h) ? $" onclick=\"{h}(event)\"" : "")}>{HttpUtility.HtmlEncode(content)}</button>";

        public override string ToString() => ToHtmlString();
    }
}

namespace MicroIO.Pages
{
    /// <summary>A column whose value is chosen from the list its property's CForeignKey names.</summary>
    public class ForeignKeyGridColumn : GridColumn
    {
        internal PropertyInfo Property;
        internal object ViewData;

        public ForeignKeyGridColumn EditorViewData(object data) { ViewData = data; return this; }
    }

    public partial class GridColumnFactory<T>
    {
        public ForeignKeyGridColumn ForeignKey<TValue>(Expression<Func<T, TValue>> expression, IEnumerable data)
        {
            var property = (PropertyInfo)((MemberExpression)expression.Body).Member;
            var column = new ForeignKeyGridColumn { Property = property, Field = property.Name, TitleText = property.GetCustomAttribute<DisplayAttribute>()?.GetName() ?? property.Name };
            Columns.Add(column);
            return column;
        }
    }

    public partial class GridModelDescriptorFactory<T>
    {
        public void Id<TValue>(Expression<Func<T, TValue>> expression) => Id(ExpressionHelper.GetExpressionText(expression));
    }

    public class GridModelFieldDescriptor
    {
        public GridModelFieldDescriptor Editable(bool editable) => this;
    }

    public class GridEventBuilder
    {
        internal string DataBoundHandler;

        public GridEventBuilder DataBound(string handler) { DataBoundHandler = handler; return this; }
    }

    public partial class GridAjaxViewModel<T>
    {
        public IEnumerable<T> BindTo { get; set; }
        public Action<GridEventBuilder> GridEvents { get; set; }
    }

    public partial class MicroHelper<TModel>
    {
        /// <summary>The rows of a grid bound to a list (BindTo): its bound columns as text, its
        /// foreign-key columns as a choice of the listed items; with ParentViewModelPropertyName each
        /// row's fields post as Parent[i].Field, as the host's client posts the grid with its form.</summary>
        private static string BoundRows<T>(GridAjaxViewModel<T> grid, GridColumnFactory<T> columns)
        {
            var enc = (Func<string, string>)GridAjaxFilterItemBuilder.Enc;
            var s = new StringBuilder();
            var i = 0;
            foreach (var row in grid.BindTo ?? Enumerable.Empty<T>())
            {
                var prefix = string.IsNullOrEmpty(grid.ParentViewModelPropertyName) ? "" : $"{grid.ParentViewModelPropertyName}[{i}].";
                s.Append("<tr>");
                foreach (var c in columns.Columns.Where(c => !c.IsHidden))
                {
                    var value = Convert.ToString(typeof(T).GetProperty(c.Field).GetValue(row));
                    s.Append(c is ForeignKeyGridColumn fk ? $"<td>{Select(prefix + c.Field, fk.Property, value)}</td>" : $"<td>{enc(value)}</td>");
                }
                s.Append("<td hidden>");
                foreach (var p in typeof(T).GetProperties().Where(p => TableMap.IsSimple(p.PropertyType) && !columns.Columns.Any(c => c is ForeignKeyGridColumn && c.Field == p.Name)))
                    s.Append($"<input type=\"hidden\" name=\"{prefix}{p.Name}\" value=\"{HttpUtility.HtmlAttributeEncode(Convert.ToString(p.GetValue(row)))}\" />");
                s.Append("</td></tr>");
                i++;
            }
            return s.ToString();
        }

        private static string Select(string name, PropertyInfo property, string value)
        {
            var fk = property.GetCustomAttribute<QuabeLor.Pages.MVC.CForeignKeyAttribute>();
            var items = new List<KeyValuePair<string, string>>();
            if (fk?.InsertItemNone == true)
                items.Add(new KeyValuePair<string, string>(fk.ItemNoneID.ToString(), fk.ItemNoneText));
            var method = fk?.Type?.GetMethod(fk.MethodName ?? "", BindingFlags.Public | BindingFlags.Static, null, Type.EmptyTypes, null);
            foreach (var item in method?.Invoke(null, null) as IEnumerable ?? new object[0])
                items.Add(new KeyValuePair<string, string>(Convert.ToString(item.GetType().GetProperty("ID").GetValue(item)), Convert.ToString(item.GetType().GetProperty("Name").GetValue(item))));
            return $"<select name=\"{name}\">" + string.Concat(items.Select(x =>
                $"<option value=\"{x.Key}\"{(x.Key == value ? " selected" : "")}>{HttpUtility.HtmlEncode(x.Value)}</option>")) + "</select>";
        }
    }
}
