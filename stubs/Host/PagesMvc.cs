// Stand-in for the host's page attributes (MicroIO.Pages.MVC, QuabeLor.Pages.MVC): they tell the host's form builder
// which widget a property gets; the stand-in only records them.
using System;

namespace MicroIO.Pages.MVC
{
    /// <summary>The property is edited with a date picker.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class CDateAttribute : Attribute { }

    /// <summary>The property is chosen from a drop-down list of the given type's items.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class CDropDownListAttribute : Attribute
    {
        public CDropDownListAttribute(Type type) { Type = type; }
        public CDropDownListAttribute(Type type, string method) { Type = type; MethodName = method; }
        public Type Type { get; }
        public string MethodName { get; set; }
    }
}

namespace QuabeLor.Pages.MVC
{
    /// <summary>The property is chosen from the items that the named static method of Type lists,
    /// optionally with a "none" item first.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class CForeignKeyAttribute : Attribute
    {
        public CForeignKeyAttribute() { }
        public CForeignKeyAttribute(Type type) { Type = type; }

        public Type Type { get; set; }
        public string MethodName { get; set; }
        public bool InsertItemNone { get; set; }
        public long ItemNoneID { get; set; }
        public string ItemNoneText { get; set; }
    }
}
