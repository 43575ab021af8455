// Stand-in for the host's application object: the data layer over the SQLite file that the site's
// Web.config names (appSettings HostDataFile; "~/" is the site's folder).
using System.Configuration;
using System.Web.Hosting;
using MicroIO.Core.DataObjects;

namespace SIGE.Business.Apps
{
    public static partial class App
    {
        private static DataBase db2;

        public static DataBase DB2
        {
            get
            {
                if (db2 == null)
                {
                    var file = ConfigurationManager.AppSettings["HostDataFile"];
                    db2 = new DataBase(file.StartsWith("~") ? HostingEnvironment.MapPath(file) : file);
                }
                return db2;
            }
        }
    }
}
