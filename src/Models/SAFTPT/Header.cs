/*
 * Builds the SAF-T header for one institution. Init fills fixed defaults such as the audit file
 * version, the EUR currency and the Global tax entity, and GerarHeader then overwrites almost
 * every field from the DOEscola found by entity ID plus the requested date range. AuditFile.Gerar
 * calls GerarHeader before any other step and stops when it returns false. Every value is held as
 * a string, so dates are stored already formatted by SAFT.FormatDate. Any error while reading the
 * institution is logged and replaced by one generic exception, so a caller sees either false, when
 * no institution exists, or that exception.
 */
using IntegracoesDeDados.Logica.SAFT;
using MicroIO.Core.CommonServices;
using MicroIO.Core.DataObjects;
using NLog;
using SIGE.Business;
using SIGE.Business.Apps;
using SIGE.Business.Data;
using System;
using System.Xml.Serialization;


namespace IntegracoesDeDados.Models.SAFTPT
{
    /// <summary>
    /// Header information.
    /// </summary>
    public class Header
    {
        /// <summary>
        /// Stored from the SAFT constructor only; GerarHeader uses static SAFT members, so this
        /// stays null with the parameterless constructor.
        /// </summary>
        SAFT Saft;
        private string _AuditFileVersion;
        private string _CompanyID;
        private string _TaxRegistrationNumber;
        private string _TaxAccountingBasis;
        private string _CompanyName;
        /// <summary>
        /// Not set in Init, so BusinessName is null until GerarHeader runs.
        /// </summary>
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
        /// <summary>
        /// GerarHeader writes this field directly rather than through the Fax setter; both store
        /// the same value.
        /// </summary>
        private string _Fax;
        Logger Log = LogManager.GetCurrentClassLogger();

        public Header()
        {
            Init();
        }

        public Header(SAFT saft)
        {
            Saft = saft;
            Init();
        }

        /// <summary>
        /// Resets to defaults; TaxEntity, ProductCompanyTaxID and SoftwareCertificateNumber are
        /// auto-properties, so they are set through their properties instead of backing fields.
        /// </summary>
        private void Init()
        {
            _AuditFileVersion = "1.04_01";
            _CompanyID = "";
            _TaxRegistrationNumber = "";
            _TaxAccountingBasis = "";
            _CompanyName = "";
            _CompanyAddress = new CompanyAddress();
            _FiscalYear = "";
            _StartDate = "";
            _EndDate = "";
            _CurrencyCode = "EUR";
            _DateCreated = "";
            _ProductID = "";
            _ProductVersion = "";
            _Telephone = "";
            _Fax = "";
            TaxEntity = "Global";
            // GerarHeader assigns the same value again, so a change here must be repeated there.
            ProductCompanyTaxID = "999999990";
            SoftwareCertificateNumber = "";
        }

        /// <summary>
        /// Default Value : '1.04_01'
        /// </summary>
        public string AuditFileVersion
        {
            get
            {
                return _AuditFileVersion;
            }
            set
            {
                _AuditFileVersion = value;
            }
        }

        /// <summary>
        /// Identity of owner, given by the Autoridade Tributária e Aduaneira.
        /// </summary>
        public string CompanyID
        {
            get
            {
                return _CompanyID;
            }
            set
            {
                _CompanyID = value;
            }
        }

        /// <summary>
        /// Tax identification number.
        /// </summary>
        public string TaxRegistrationNumber
        {
            get
            {
                return _TaxRegistrationNumber;
            }
            set
            {
                _TaxRegistrationNumber = value;
            }
        }

        /// <summary>
        /// For example: accounting or billing
        /// </summary>
        public string TaxAccountingBasis
        {
            get
            {
                return _TaxAccountingBasis;
            }
            set
            {
                _TaxAccountingBasis = value;
            }
        }

        /// <summary>
        /// Company legal name
        /// </summary>
        public string CompanyName
        {
            get
            {
                return _CompanyName;
            }
            set
            {
                _CompanyName = value;
            }
        }

        /// <summary>
        /// Company commercial name
        /// </summary>
        public string BusinessName
        {
            get
            {
                return _BusinessName;
            }
            set
            {
                _BusinessName = value;
            }
        }

        /// <summary>
        /// Address of the Producer Company.
        /// </summary>
        public CompanyAddress CompanyAddress
        {
            get
            {
                return _CompanyAddress;
            }
            set
            {
                _CompanyAddress = value;
            }
        }

        /// <summary>
        /// Fiscal year
        /// </summary>
        public string FiscalYear
        {
            get
            {
                return _FiscalYear;
            }
            set
            {
                _FiscalYear = value;
            }
        }

        /// <summary>
        /// Start date of the selection of the file
        /// </summary>
        public string StartDate
        {
            get
            {
                return _StartDate;
            }
            set
            {
                _StartDate = value;
            }
        }

        /// <summary>
        /// End date of the selection of the file
        /// </summary>
        public string EndDate
        {
            get
            {
                return _EndDate;
            }
            set
            {
                _EndDate = value;
            }
        }

        /// <summary>
        /// ISO 4217 codifications
        /// </summary>
        public string CurrencyCode
        {
            get
            {
                return _CurrencyCode;
            }
            set
            {
                _CurrencyCode = value;
            }
        }

        /// <summary>
        /// Holds the creation date formatted by SAFT.FormatDate from App.DB2.Now, not from
        /// DateTime.Now.
        /// </summary>
        public string DateCreated
        {
            get
            {
                return _DateCreated;
            }
            set
            {
                _DateCreated = value;
            }
        }

        /// <summary>
        /// Indication of the nature of the user of the application. 
        /// ‘Global’ for ‘Single’ or ‘Plurality’ of accounting offices or service bureaux (outsourcing), i.e. 
        /// accounting offices applications; and ‘Global’ or ‘Filial’ for ‘Company’ (be it, for example a national or international group) or for 
        /// subsidiary of a company, i.e. company processed information
        /// Default value: ‘Global’
        /// </summary>
        public string TaxEntity
        {
            get;
            set;
        }

        /// <summary>
        /// NIF of the company to which the software belongs.
        /// </summary>
        public string ProductCompanyTaxID
        {
            get;
            set;
        }

        /// <summary>
        /// Reference to the certification process of software in Portugal
        /// </summary>
        public string SoftwareCertificateNumber
        {
            get;
            set;
        }

        public string ProductID
        {
            get
            {
                return _ProductID;
            }
            set
            {
                _ProductID = value;
            }
        }

        public string ProductVersion
        {
            get
            {
                return _ProductVersion;
            }
            set
            {
                _ProductVersion = value;
            }
        }

        public string Telephone
        {
            get
            {
                return _Telephone;
            }
            set
            {
                _Telephone = value;
            }
        }

        public string Fax
        {
            get
            {
                return _Fax;
            }
            set
            {
                _Fax = value;
            }
        }

        /// <summary>
        /// Looks up the institution by entity ID and copies its identity, tax number, address and
        /// contacts into this header, together with the fiscal year and the formatted start and end
        /// dates. It returns true once all fields are set. The end date is formatted as given and
        /// is not checked against the start date.
        /// </summary>
        public bool GerarHeader(long entidadeID, DateTime inicio, DateTime fim)
        {
            try
            {
                DOEscola escola = DOEscola.GetEscolaByIDEntidade(entidadeID);
                // The only path that returns false; every other failure leaves through the catch
                // below.
                if (escola == null)
                    return false;

                // This exception is caught below, so its message reaches only the log and the
                // caller receives the generic message.
                if (string.IsNullOrEmpty(escola.SAFTRegistoComercial))
                {
                    throw new Exception("Falta preencher registo comercial");
                }

                // With both values present the ID joins them with one space, for example
                // conservatória Lisboa and registo 1234 give "Lisboa 1234".
                if (string.IsNullOrEmpty(escola.SAFTConservatoria))
                    CompanyID = escola.SAFTRegistoComercial;
                else
                    CompanyID = escola.SAFTConservatoria + " " + escola.SAFTRegistoComercial;


                // Removes inner spaces, so "123 456 789" becomes "123456789"; a null NIF throws
                // here and ends as the generic exception.
                TaxRegistrationNumber = escola.NIF.Replace(" ", "");
                TaxAccountingBasis = SAFTEnums.GetEnumTaxAccountingBasis(SAFTEnums.TaxAccountingBasis.Facturação);
                CompanyName = escola.Nome;
                BusinessName = escola.Nome;

                // Copied as is, so values longer than the CompanyAddress size notes are not cut.
                this.CompanyAddress.AddressDetail = escola.Morada;
                this.CompanyAddress.City = escola.Localidade;
                this.CompanyAddress.PostalCode = escola.CodigoPostal;
                this.CompanyAddress.Country = "PT";

                // Taken from inicio only, so a range crossing two years still reports the start
                // year.
                FiscalYear = inicio.Year.ToString();
                StartDate = SAFT.FormatDate(inicio);
                EndDate = SAFT.FormatDate(fim);

                DateCreated = SAFT.FormatDate(App.DB2.Now);

                // Appends a fixed slash-separated suffix to the configured
                // SistemaConfigs.ProductID.
                ProductID = SistemaConfigs.ProductID + "/Exemplo Software Lda";
                ProductVersion = SAFT.ProductVersion;

                // Trims only when the value has text; null or empty is stored unchanged.
                Telephone = string.IsNullOrEmpty(escola.Telefone) ? escola.Telefone : escola.Telefone.Trim();

                _Fax = escola.Fax;

                TaxEntity = "Global";
                ProductCompanyTaxID = "999999990";
                SoftwareCertificateNumber = SistemaConfigs.SoftwareCertificateNumber;

                return true;
            }
            catch (Exception ex)
            {
                // Logs the real cause before throwing the generic message, so the log is the only
                // place that names the missing data.
                Log.Error(ex);
                throw new Exception("Existem dados da instituição por preencher!");
            }
        }

    }
}
