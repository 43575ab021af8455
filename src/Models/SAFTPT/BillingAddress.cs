using System.Linq;
using System.Xml.Serialization;


namespace IntegracoesDeDados.Models.SAFTPT
{
    /// <summary>
    /// Address of the customer's registered billing address from the ERP
    /// </summary>
    public class BillingAddress
    {

        /// <summary>
        /// Every field starts as an empty string, so no property is null unless a caller sets it to
        /// null.
        /// </summary>
        private string _AddressDetail;
        private string _City;
        private string _PostalCode;
        private string _Country;


        public BillingAddress()
        {
            Init();
        }

        private void Init()
        {
            // Empty strings instead of null keep the string checks in Customer from failing on a
            // new address.
            _AddressDetail = "";
            _City = "";
            _PostalCode = "";
            _Country = "";
        }

        /// <summary>
        /// Size 100
        /// Validation: recommended
        /// </summary>
        public string AddressDetail
        {
            get
            {
                return _AddressDetail;
            }
            set
            {
                _AddressDetail = value;
            }
        }

        /// <summary>
        /// Size 50
        /// Validation: recommended
        /// </summary>
        public string City
        {
            get
            {
                return _City;
            }
            set
            {
                _City = value;
            }
        }

        /// <summary>
        /// Size 20
        /// Validation: recommended
        /// </summary>
        public string PostalCode
        {
            get
            {
                return _PostalCode;
            }
            set
            {
                _PostalCode = value;
            }
        }

        /// <summary>
        /// Size 2
        /// Validation: mandatory, ISO 3166-1 alpha-2 codes
        /// </summary>
        public string Country
        {
            get
            {
                return _Country;
            }
            set
            {
                _Country = value;
            }
        }

    }

}
