/*
 * Holds one customer record for the audit file. The record is either left with Init's defaults or
 * filled from a Cliente by the second constructor, which chains to the first so the defaults and
 * validation rules exist before its values overwrite them. Morada, Localidade and the two
 * postal-code properties are shortcuts into the BillingAddress object and are left out of XML and
 * JSON output. IsValid checks the rule list, and TrimSize cuts the address, name and telephone to
 * length, so calling it first lets the two length rules pass.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using System.Web;

using MicroIO.Core.DataObjects;
using MicroIO.Core.Types;
using SIGE.Business.Data;
using SIGE.Business.Enums;
using SIGE.Business.Apps;

namespace IntegracoesDeDados.Models.SAFTAO
{
    public class Customer
    {
        /// <summary>
        /// Rules added in the constructor. Each takes the customer and returns either an error
        /// Result or an Ok one; how they are combined is up to ValidationList.IsValid.
        /// </summary>
        private MicroIO.Core.Validation.ValidationList<Customer> _Validations;

        #region Validar.Dados.Model

        public Result IsValid()
        {
            return Validations.IsValid(this);
        }

        public MicroIO.Core.Validation.ValidationList<Customer> Validations
        { get { return _Validations; } }

        
        #endregion

        /// <summary>
        /// Length limit shared by the address and name rules and by TrimSize. A 100-character name
        /// passes, while a 101-character one fails the rule and is cut to 100 by TrimSize.
        /// </summary>
        public const int StringSize = 100;


        #region Construtor
        /// <summary>
        /// The rules require a non-empty tax number, plus an address and company name that are
        /// non-empty and at most StringSize characters. The address rule reads
        /// BillingAddress.AddressDetail, so BillingAddress must not be null when IsValid runs. Init
        /// is called last, after the rules exist.
        /// </summary>
        public Customer()
        {
            _Validations = new MicroIO.Core.Validation.ValidationList<Customer>();
            _Validations.Add(p => (String.IsNullOrEmpty(p.CustomerTaxID))? Result.Error("O NIF não pode ser vazio") : Result.NewOk(""));
            _Validations.Add(p => (String.IsNullOrEmpty(p.BillingAddress.AddressDetail) || p.BillingAddress.AddressDetail.Length > StringSize) ? Result.Error(" O endereço de " + p._CompanyName + " não pode ser vazio e tem de ter menos de 100 caracteres.") : Result.NewOk(""));
            _Validations.Add(p => ((String.IsNullOrEmpty(p.CompanyName)) || p.CompanyName.Length > StringSize)? Result.Error(" O nome " + p._CompanyName + " não pode ser vazio e tem de ter menos de 100 caracteres.") : Result.NewOk(""));            

            Init();
        }

        private string _CustomerID;
        private string _AccountID;
        private string _CustomerTaxID;
        private string _CompanyName;
        private BillingAddress _BillingAddress;
        private string _Telefone;
        private string _Fax;
        private string _Email;

        /// <summary>
        /// Because of :this(), Init has already run, so each field set here replaces one of its
        /// defaults.
        /// </summary>
        public Customer(IntegracoesDeDados.Logica.SAFT.Cliente t) :this()
        {
            _CustomerID = t.Chave;
            
            _CustomerTaxID = t.NIF;
            _CompanyName =  t.Nome;
            // A new address replaces the one Init created, so Init's "PT" country is dropped and
            // every address part must be set below.
            _BillingAddress = new BillingAddress();

            _BillingAddress.AddressDetail = IntegracoesDeDados.Logica.SAFT.SAFT.ValueOrDesconecido(t.Morada);
            _BillingAddress.City = IntegracoesDeDados.Logica.SAFT.SAFT.ValueOrDesconecido(t.Localidade);
            _BillingAddress.Country = "Desconhecido";
            // The postal code is built by plain concatenation and written straight to the field,
            // so the CodigoPostal setter's normalising is skipped: "1234" with "-567" gives
            // "1234-567", and "1234" with "567" gives "1234567". For a Utilizador only null or
            // empty counts as missing; otherwise a whitespace-only code also becomes
            // "Desconhecido".
            if (t.Utilizador)
            {
                if (String.IsNullOrEmpty(t.CodigoPostal))
                    _BillingAddress.PostalCode = "Desconhecido";
                else
                    _BillingAddress.PostalCode = t.CodigoPostal + t.CodigoPostalExtencao;
            }
            else
            {
                if ((String.IsNullOrEmpty(t.CodigoPostal) || String.IsNullOrEmpty(t.CodigoPostal.Trim())))
                    _BillingAddress.PostalCode = "Desconhecido";
                else
                    _BillingAddress.PostalCode = t.CodigoPostal + t.CodigoPostalExtencao;
            }
                
            _Telefone = IntegracoesDeDados.Logica.SAFT.SAFT.ValueOrDesconecido(t.TelCasa);
            _Fax = IntegracoesDeDados.Logica.SAFT.SAFT.ValueOrDesconecido("");
            _Email = IntegracoesDeDados.Logica.SAFT.SAFT.ValueOrDesconecido(t.Email);
           
            _AccountID = "Desconhecido";

            
            _SelfBillingIndicator = 0;
        }

        /// <summary>
        /// When BillingAddress is null, reads return an empty string. Writes assume it exists and
        /// pass the value through ValueOrDesconecido; Localidade works the same way.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore,System.Web.Script.Serialization.ScriptIgnore]
        public string Morada
        {
            get { if (_BillingAddress != null) return _BillingAddress.AddressDetail; else return ""; }
            set { _BillingAddress.AddressDetail = IntegracoesDeDados.Logica.SAFT.SAFT.ValueOrDesconecido(value); }
        }

        [System.Xml.Serialization.XmlIgnore,System.Web.Script.Serialization.ScriptIgnore]
        public string Localidade
        {
            get { if (_BillingAddress != null) return _BillingAddress.City; else return ""; }
            set { _BillingAddress.City = IntegracoesDeDados.Logica.SAFT.SAFT.ValueOrDesconecido(value);}
        }

        [System.Xml.Serialization.XmlIgnore, System.Web.Script.Serialization.ScriptIgnore]
        public string CodigoPostal
        {
            get { if (_BillingAddress != null) return _BillingAddress.PostalCode; else return ""; }
            // Only the first four characters and the suffix after a dash are kept. "1234567"
            // becomes "1234-000", "1234-567" stays "1234-567", "1234-5" becomes "1234-005", and
            // anything shorter than four characters becomes "Desconhecido".
            set
            {
                if (String.IsNullOrEmpty(value) || String.IsNullOrEmpty(value.Trim()) || value.Length < 4)
                    _BillingAddress.PostalCode = "Desconhecido";
                else if (!value.Contains("-"))
                    _BillingAddress.PostalCode = value.Substring(0, 4) + "-000";
                else                
                {

                    _BillingAddress.PostalCode = value.Substring(0, 4) + "-" + value.Split('-')[1].PadLeft(3, '0');
                }
            }
        }

        [System.Xml.Serialization.XmlIgnore, System.Web.Script.Serialization.ScriptIgnore]
        public string CodigoPostalExtencao
        {
            // Returns the whole stored postal code, the same value CodigoPostal returns, not only
            // the suffix.
            get { if (_BillingAddress != null) return _BillingAddress.PostalCode; else return ""; }
            // This is meant to be set after CodigoPostal, because it replaces the suffix of the
            // stored value: "1234-000" with "5" gives "1234-005", and "Desconhecido" is kept. When
            // the value is empty, "000" is appended only when the stored code is five characters
            // or fewer.
            set
            {
                if (String.IsNullOrEmpty(value))
                {
                    // With an empty value, a stored "1234" becomes "1234000", while "1234-567" or
                    // "Desconhecido" is longer than five characters and stays as it is. A
                    // non-empty value only changes codes that have a dash at index 4.
                    if (CodigoPostal.Length > 5)
                        _BillingAddress.PostalCode = CodigoPostal;
                    else
                        _BillingAddress.PostalCode += "000";
                }
                else if (CodigoPostal.Length > 4 && CodigoPostal[4] == '-')
                    _BillingAddress.PostalCode = CodigoPostal.Substring(0, 5) + value.PadLeft(3, '0');
            }
        }

        /// <summary>
        /// Runs on both construction paths. The Cliente constructor then overwrites the fields it
        /// sets, including the address object.
        /// </summary>
        private void Init()
        {
            _CustomerID = "";
            _CustomerTaxID = "";
            _CompanyName = "";
            _BillingAddress = new BillingAddress();
            _BillingAddress.Country = "PT";

            _Telefone = "";
            _Fax = "Desconhecido";
            _Email = "";
            _AccountID = "Desconhecido";

            _SelfBillingIndicator = 0;
        }

        #endregion

        #region Propriedades


        public string CustomerID
        {
            get { return _CustomerID; }
            set { _CustomerID = value; }
        }

        public string AccountID
        {
            get { return _AccountID; }
            set { _AccountID = value; }
        }

        public string CustomerTaxID
        {
            get { return _CustomerTaxID; }
            set { _CustomerTaxID = value; }
        }

        public string CompanyName
        {
            get { return _CompanyName; }
            set { _CompanyName = value; }
        }

        public BillingAddress BillingAddress
        {
            get { return _BillingAddress; }
            set { _BillingAddress = value; }
        }

        public string Telephone
        {
            get { return _Telefone; }
            set { _Telefone = value; }
        }

        public string Fax
        {
            get { return _Fax; }
            set { _Fax = value; }
        }

        public string Email
        {
            get { return _Email; }
            set { _Email = value; }
        }


        private int _SelfBillingIndicator;
        public int SelfBillingIndicator
        {
            get { return _SelfBillingIndicator; }
            set { _SelfBillingIndicator = value; }
        }


        #endregion


        /// <summary>
        /// Null or empty values are left alone. Otherwise a 130-character name keeps its first 100
        /// characters, the address is cut the same way, and the telephone is cut to 20. Afterwards
        /// the length rules can only fail on empty values.
        /// </summary>
        public void TrimSize()
        {
            if (!string.IsNullOrEmpty(BillingAddress.AddressDetail) && BillingAddress.AddressDetail.Length > StringSize)
                BillingAddress.AddressDetail = BillingAddress.AddressDetail.Substring(0, StringSize);
            if (!string.IsNullOrEmpty(CompanyName) && CompanyName.Length > StringSize)
                CompanyName = CompanyName.Substring(0, StringSize);
            if (!string.IsNullOrEmpty(Telephone) && Telephone.Length > 20)
                Telephone = Telephone.Substring(0, 20);
        }
    }
}
