#define TRACE
using System.Net.Http;
using System.Transactions;
using System.Xml.Serialization;
using System.Web;
using System.Web.Services;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.SessionState;
using System.ComponentModel.Composition;
using System.Web.ClientServices;
using System.Web.ClientServices.Providers;

using MicroIO.Core.DataObjects;
using MicroIO.Core.Entities;
using MicroIO.Core.Extensions;
using MicroIO.Data;
using SIGE.Business.Data;
using SIGE.Business.Enums;
using CoreBusinessModels;
using SIGE.Business.Enumerations;
using SIGE.Business.Extensions.Mappers;
using SIGE.Business.Apps;



#region NotValidationNamesMap

namespace IntegracoesDeDados.Models.SAFTAO
{
    /// <summary>
    /// Document totals are stored as preformatted strings, so callers must format them, for example
    /// "0.00", before assigning. All three start at "0" so an empty document still exports valid
    /// numbers.
    /// </summary>
    public class DocumentTotals
    {
        public DocumentTotals()
        {
            Init();
        }
       
        void Init()
        {
            _TaxPayable = "0";
            _NetTotal = "0";
            _GrossTotal = "0";
        }

        string _TaxPayable;
        public string TaxPayable
        {
            get { return _TaxPayable; }
            set 
            { 
                _TaxPayable = value; 
            }
        }

        
        string _NetTotal;
        public string NetTotal
        {
            get { return _NetTotal; }
            set 
            { 
                _NetTotal = value; 
            }
        }

        string _GrossTotal;
        public string GrossTotal
        {
            get { return _GrossTotal; }
            set 
            {
                _GrossTotal = value; 
            }
        }


        /// <summary>
        /// Settlement is not set by the constructor and stays null unless a caller assigns it.
        /// </summary>
        public Settlement Settlement { get; set; }

    }
}

#endregion
