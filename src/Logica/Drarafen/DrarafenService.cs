/*
 * Turns any object into an XML string and maps a region display name to its region code; the
 * static NLog logger is the only shared state.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.NetworkInformation;
using System.Xml.Serialization;

namespace IntegracoesDeDados.Logica.Drarafen
{
    public class DrarafenService
    {
        static NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        public string CriarCliente(SIGE.Business.Data.DOTerceiro terceiro)
        {
            return "";
        }

        /// <summary>
        /// The serializer is built from the runtime type, so a null argument throws at GetType
        /// before anything is written.
        /// </summary>
        public string ToXML(Object obj)
        {
            using (var stringwriter = new System.IO.StringWriter())
            {
                var serializer = new XmlSerializer(obj.GetType());
                serializer.Serialize(stringwriter, obj);
                return stringwriter.ToString();
            }
        }

        /// <summary>
        /// Returns the two-letter name of the first specific culture's region whose DisplayName
        /// equals the input exactly, case included, or "PT" when none matches.
        /// </summary>
        private string GetPais(string pais)
        {
            List<string> list = new List<String>();
            foreach (CultureInfo culture in CultureInfo.GetCultures(CultureTypes.SpecificCultures))
            {
                // pass the current culture's LCID to create a region info object
                RegionInfo regionInfo = new RegionInfo(culture.LCID);
                if (!list.Contains(regionInfo.DisplayName))
                {
                    if (regionInfo.DisplayName == pais)
                        return regionInfo.Name;
                }
            }
            return "PT";
        }
    }
}
