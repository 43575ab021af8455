// Stand-in for the host's session: the signed-in operator's ID (the host's operator named in the
// site's Web.config, appSettings HostOperatorID) and the host's date formats.
using System;
using System.Configuration;

namespace SIGE.Business.Apps
{
    public static partial class App
    {
        public static long OperadorID => long.Parse(ConfigurationManager.AppSettings["HostOperatorID"] ?? "0");
    }
}

namespace MicroIO.Core.Utils
{
    public static partial class FormatUtils
    {
        public static string DateTimeWithSeconds(DateTime data) => data.ToString("dd-MM-yyyy HH:mm:ss");
    }
}
