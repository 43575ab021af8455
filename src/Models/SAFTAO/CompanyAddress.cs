using System;

namespace IntegracoesDeDados.Models.SAFTAO
{
    /// <summary>
    /// Company address; all fields start empty instead of null so the XML elements are always
    /// present.
    /// </summary>
    public class CompanyAddress
    {
        /** Indicando a morada da Organização (Rua, Praça/Largo, Avenida, etc, e número da Polícia) */
        private String _AddressDetail;

        /** Indicando a localidade */
        private String _City;

        /** Indicando o código postal */
        private String _PostalCode;

        /** Identificador do País. Só na versão AO */
        private String _Country; 

        /// <summary>
        /// Fields are initialised to empty strings so serialization never drops an element.
        /// </summary>
        public CompanyAddress()
        {
            Init();
        }

        private void Init()
        {
            _AddressDetail = "";
            _City = "";
            _PostalCode = "";
            _Country = "";
        }

        public String AddressDetail
        {
            get { return _AddressDetail; }
            set { _AddressDetail = value; }
        }

        public String City
        {
            get { return _City; }
            set { _City = value; }
        }

        public String PostalCode
        {
            get { return _PostalCode; }
            set { _PostalCode = value; }
        }

        public String Country
        {
            get { return _Country; }
            set { _Country = value; }
        }

    }
}
