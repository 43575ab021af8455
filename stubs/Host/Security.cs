// Stand-in for the host's library: the permission attribute on actions and its result kinds.
// Plain stand-in: it records the key and lets every request through (see README).
using System;

namespace SIGE.Business.Apps.Security
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Class, AllowMultiple = true)]
    public class SecureAttribute : Attribute
    {
        public SecureAttribute(string key, MicroIO.Pages.Enums.ActionResultType resultType = MicroIO.Pages.Enums.ActionResultType.Menu)
        {
            Key = key;
            ResultType = resultType;
        }

        public string Key { get; }
        public MicroIO.Pages.Enums.ActionResultType ResultType { get; }
    }
}

namespace MicroIO.Pages.Enums
{
    public enum ActionResultType { Menu, Json, Button, Read, JsonTrueFalse, KendoDataSource }
}
