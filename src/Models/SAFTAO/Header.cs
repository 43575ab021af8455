/*
 * Holds the company and software fields of the audit file header. Both constructors call Init,
 * which sets constants such as the file version and the currency "AOA" and blanks most other
 * fields; BusinessName stays null. GerarHeader then loads the school for an entity and fills the
 * header from it and from the requested date range. Dates are turned into text by SAFT.FormatDate.
 */
using SIGE.Business.Apps;
using SIGE.Business.Data;
using System;

namespace IntegracoesDeDados.Models.SAFTAO
{
    public class Header
    {
        /// <summary>
        /// Set by the second constructor; the parameterless one leaves it null.
        /// </summary>
        private IntegracoesDeDados.Logica.SAFT.SAFT Saft;

        public Header()
        {
            Init();
        }

        public Header(IntegracoesDeDados.Logica.SAFT.SAFT saft)
        {
            Saft = saft;

            Init();
        }


        /// <summary>
        /// SoftwareValidationNumber starts as "0000" here and is only replaced by GerarHeader,
        /// which also rewrites TaxEntity and ProductCompanyTaxID.
        /// </summary>
        private void Init()
        {
            _AuditFileVersion = "1.01_01";
            _CompanyID = "";
            _TaxRegistrationNumber = "";
            _TaxAccountingBasis = "";
            _CompanyName = "";
            _CompanyAddress = new CompanyAddress();
            _FiscalYear = "";
            _StartDate = "";
            _EndDate = "";
            _CurrencyCode = "AOA";
            _DateCreated = "";
            _ProductID = "";
            _ProductVersion = "";
            _Telephone = "";
            _Fax = "";
            TaxEntity = "Global";
            ProductCompanyTaxID = "5403079530";

            SoftwareValidationNumber = "0000";
        }

        private string _AuditFileVersion;
        private string _CompanyID;
        private string _TaxRegistrationNumber;
        private string _TaxAccountingBasis;
        private string _CompanyName;
        private string _BusinessName;
        private CompanyAddress _CompanyAddress;
        private string _FiscalYear;
        private string _StartDate;
        private string _EndDate;
        private string _CurrencyCode;
        private string _DateCreated;
        private string _ProductID;
        private string _ProductVersion;
        private string _Telephone;
        private string _Fax;


        public string AuditFileVersion
        {
            get { return _AuditFileVersion; }
            set { _AuditFileVersion = value; }
        }

        public string CompanyID
        {
            get { return _CompanyID; }
            set { _CompanyID = value; }
        }

        public string TaxRegistrationNumber
        {
            get { return _TaxRegistrationNumber; }
            set { _TaxRegistrationNumber = value; }
        }

        public string TaxAccountingBasis
        {
            get { return _TaxAccountingBasis; }
            set { _TaxAccountingBasis = value; }
        }

        public string CompanyName
        {
            get { return _CompanyName; }
            set { _CompanyName = value; }
        }

        public string BusinessName
        {
            get { return _BusinessName; }
            set { _BusinessName = value; }
        }

        public CompanyAddress CompanyAddress
        {
            get { return _CompanyAddress; }
            set { _CompanyAddress = value; }
        }

        public string FiscalYear
        {
            get { return _FiscalYear; }
            set { _FiscalYear = value; }
        }

        public string StartDate
        {
            get { return _StartDate; }
            set { _StartDate = value; }
        }

        public string EndDate
        {
            get { return _EndDate; }
            set { _EndDate = value; }
        }

        public string CurrencyCode
        {
            get { return _CurrencyCode; }
            set { _CurrencyCode=value; }
        }

        public string DateCreated
        {
            get { return _DateCreated; }
            set { _DateCreated = value; }
        }

        public string TaxEntity { get; set; }

        public string ProductCompanyTaxID
        {
            get; set;
        }

        public string SoftwareValidationNumber { get; set; }

        public string ProductID
        {
            get { return _ProductID; }
            set { _ProductID = value; }
        }

        public string ProductVersion
        {
            get { return _ProductVersion; }
            set { _ProductVersion = value; }
        }

        public string Telephone
        {
            get { return _Telephone; }
            set { _Telephone = value; }
        }

        public string Fax
        {
            get { return _Fax; }
            set { _Fax = value; }
        }

        /// <summary>
        /// Returns false when no school matches entidadeID, and throws when the school has no
        /// commercial registration. Both exits come before any field is written, so a failed call
        /// leaves the header as Init set it. FiscalYear comes from the start date only, so a range
        /// that crosses a year boundary reports the start year.
        /// </summary>
        public bool GerarHeader(long entidadeID, DateTime inicio, DateTime fim)
        {
            DOEscola escola = DOEscola.GetEscolaByIDEntidade(entidadeID);
            if(escola == null)
                return false;

            if (string.IsNullOrEmpty(escola.SAFTRegistoComercial))
            {
                throw new Exception("Falta preencher registo comercial");
            }

            // CompanyID is either the registration alone or the conservatory, a space and the
            // registration: "X" and "123" give "X 123".
            if (string.IsNullOrEmpty(escola.SAFTConservatoria))
                CompanyID = escola.SAFTRegistoComercial;
            else
                CompanyID = escola.SAFTConservatoria + " " + escola.SAFTRegistoComercial;

            // Spaces are removed from the tax number, so "500 100 200" becomes "500100200"; a
            // missing number becomes empty.
            TaxRegistrationNumber = String.IsNullOrEmpty(escola.NIF) ? "" : escola.NIF.Replace(" ", "");
            TaxAccountingBasis = IntegracoesDeDados.Models.SAFTAO.SAFTEnums.GetEnumTaxAccountingBasis(IntegracoesDeDados.Models.SAFTAO.SAFTEnums.TaxAccountingBasis.Facturação);
            CompanyName = escola.Nome;
            BusinessName = escola.Nome;

            // The address parts are copied as stored, with no placeholder for missing parts, and
            // the country is fixed to "AO".
            this.CompanyAddress.AddressDetail = escola.Morada;
            this.CompanyAddress.City = escola.Localidade;
            this.CompanyAddress.PostalCode = escola.CodigoPostal;
            this.CompanyAddress.Country = "AO";

            FiscalYear = inicio.Year.ToString();
            StartDate = IntegracoesDeDados.Logica.SAFT.SAFT.FormatDate(inicio);
            EndDate = IntegracoesDeDados.Logica.SAFT.SAFT.FormatDate(fim);
            DateCreated = IntegracoesDeDados.Logica.SAFT.SAFT.FormatDate(App.DB2.Now);
            ProductID = "SIGE/EXEMPLO SISTEMAS, SOCIEDADE UNIPESSOAL, LDA";
            ProductVersion = IntegracoesDeDados.Logica.SAFT.SAFT.ProductVersion;
            Telephone = String.IsNullOrEmpty(escola.Telefone) ? "" : escola.Telefone.Trim();
            // Fax is written through its backing field, which has the same effect as using the Fax
            // property.
            _Fax = String.IsNullOrEmpty(escola.Fax) ? "" : escola.Fax.Trim();

            TaxEntity = "Global";
            
            ProductCompanyTaxID = "5403079530";
            SoftwareValidationNumber = "20/AGT/2019";

            return true;
        }

        /// <summary>
        /// For year Y, returns today's date while 1 January of Y+1 is still in the future, and
        /// otherwise 1 January of Y+1; both are formatted by FormatDate.
        /// </summary>
        private string GetDataFim(int DateYear)
        {
           
                if (new DateTime(DateYear + 1, 1, 1).Date > App.DB2.Now.Date)
                    return IntegracoesDeDados.Logica.SAFT.SAFT.FormatDate(App.DB2.Now);
                else
                   return IntegracoesDeDados.Logica.SAFT.SAFT.FormatDate(new DateTime(DateYear + 1, 1, 1));
        }

    }
}
