using IntegracoesDeDados.Logica.SAFT;
using MicroIO.Core.Types;
using MicroIO.Core.Validation;
using SIGE.Business.Data;
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Web;

namespace IntegracoesDeDados.Models.SAFTPT
{
    /// <summary>
    /// Information about the customer
    /// Occurrence: 1 – 8.000.000
    /// </summary>
    public class Customer
    {

        /// <summary>
        /// Validation rules are added in the constructor, so every Customer, including one built
        /// from a Cliente, carries the same three checks.
        /// </summary>
        ValidationList<Customer> _Validations;
        /// <summary>
        /// Length limit used by both the name check and TrimSize.
        /// </summary>
        public const int StringSize = 100;
        private string _CustomerID;
        private string _AccountID;
        private string _CustomerTaxID;
        private string _CompanyName;

        private BillingAddress _BillingAddress;

        private string _Telefone;
        private string _Fax;
        private string _Email;
        private int _SelfBillingIndicator;

        /// <summary>
        /// Runs all three registered rules: tax number present, address present and at most 210
        /// characters, name present and at most 100 characters.
        /// </summary>
        public Result IsValid()
        {
            return this.Validations.IsValid(this);
        }

        /// <summary>
        /// Lista de validações ao objeto
        /// </summary>
        public ValidationList<Customer> Validations
        {
            get { return this._Validations; }
        }

        public Customer()
        {
            this._Validations = new ValidationList<Customer>();
            // Only null or empty fails here; a tax number made of spaces passes.
            this._Validations.Add(p =>
            {
                if (string.IsNullOrEmpty(p.CustomerTaxID))
                    return Result.Error("O NIF não pode ser vazio");
                return Result.NewOk("");
            });
            this._Validations.Add(p =>
            {
                // The address limit is 210 characters, while TrimSize cuts addresses to StringSize
                // (100). Calling TrimSize before IsValid makes this length check always pass.
                if (string.IsNullOrEmpty(p.BillingAddress.AddressDetail) || p.BillingAddress.AddressDetail.Length > 210)
                    return Result.Error(" O endereço de " + p._CompanyName + " não pode ser vazio e tem de ter menos de 210 caracteres.");
                return Result.NewOk("");
            });
            this._Validations.Add(p =>
            {
                // Uses the same StringSize as TrimSize, so a name cut by TrimSize passes this
                // check.
                if (string.IsNullOrEmpty(p.CompanyName) || p.CompanyName.Length > StringSize)
                    return Result.Error(" O nome " + p._CompanyName + " não pode ser vazio e tem de ter menos de 100 caracteres.");
                return Result.NewOk("");
            });
            Init();
        }

        /// <summary>
        /// The chained this() call adds the validations and sets defaults first; the fields below
        /// then overwrite those defaults.
        /// </summary>
        public Customer(Cliente t) : this()
        {
            _CustomerID = t.Chave;
            _CustomerTaxID = t.NIF;
            _CompanyName = t.Nome;

            // Replaces the address made in Init, so the Country default has to be set again just
            // below.
            _BillingAddress = new BillingAddress();
            _BillingAddress.AddressDetail = SAFT.ValueOrDesconecido(t.Morada);
            _BillingAddress.City = SAFT.ValueOrDesconecido(t.Localidade);
            _BillingAddress.Country = "PT";

            // Users and other clients take different postal-code paths. For users the code is read
            // as digits only: "1000" with extension "5" gives "1000-005".
            if (t.Utilizador)
            {
                // Missing or shorter than 4 characters gives the literal "Desconhecido" in place
                // of a code.
                if (string.IsNullOrEmpty(t.CodigoPostal) || t.CodigoPostal.Length < 4)
                    _BillingAddress.PostalCode = "Desconhecido";
                else
                {
                    // Only the first 4 characters are kept, so any separator or suffix in
                    // CodigoPostal is dropped.
                    _BillingAddress.PostalCode = t.CodigoPostal.Substring(0, 4) + "-";
                    if (string.IsNullOrEmpty(t.CodigoPostalExtencao))
                        _BillingAddress.PostalCode += "000";
                    else
                        _BillingAddress.PostalCode += t.CodigoPostalExtencao.PadLeft(3, '0');
                }
            }
            else
            {
                // A code made only of spaces also counts as missing here.
                if (string.IsNullOrEmpty(t.CodigoPostal) || string.IsNullOrEmpty(t.CodigoPostal.Trim()) || t.CodigoPostal.Length < 4)
                    _BillingAddress.PostalCode = "Desconhecido";
                else if (!t.CodigoPostal.Contains("-"))
                    _BillingAddress.PostalCode = t.CodigoPostal.Substring(0, 4) + "-000";
                else
                {
                    string[] code = t.CodigoPostal.Split('-');
                    // Split always returns at least one element, so the first half of this test is
                    // always false. The test on the length of part 0 rejects "12-345".
                    if (code.Length < 1 || code[0].Length < 4)
                        _BillingAddress.PostalCode = "Desconhecido";
                    else
                    {
                        // Part 0 is kept whole, so "10000-1" gives "10000-001". Text after a
                        // second dash is dropped.
                        _BillingAddress.PostalCode = code[0] + "-";

                        // An extension longer than 3 characters is kept as it is, because PadLeft
                        // never shortens a string.
                        if (code.Length > 1)
                            _BillingAddress.PostalCode += code[1].PadLeft(3, '0');
                        else
                            _BillingAddress.PostalCode += "".PadLeft(3, '0');
                    }
                }
            }

            _Telefone = SAFT.ValueOrDesconecido(t.TelCasa);
            // The fax is always set from an empty input, so it takes whatever ValueOrDesconecido
            // returns for an empty string.
            _Fax = SAFT.ValueOrDesconecido("");
            _Email = SAFT.ValueOrDesconecido(t.Email);
            // The account is always "Desconhecido"; there is no source field for it.
            _AccountID = "Desconhecido";
            _SelfBillingIndicator = 0;

        }

        /// <summary>
        /// Customer full address
        /// Size 200
        /// Validation: mandatory
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        [System.Web.Script.Serialization.ScriptIgnore]
        public string Morada
        {
            get
            {
                if (_BillingAddress != null)
                    return _BillingAddress.AddressDetail;
                return "";
            }
            // These setters write straight into BillingAddress. If BillingAddress has been set to
            // null they throw, even though the getters allow for null.
            set { _BillingAddress.AddressDetail = SAFT.ValueOrDesconecido(value); }
        }


        /// <summary>
        /// Customer City
        /// Size 50
        /// Validation: mandatory
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        [System.Web.Script.Serialization.ScriptIgnore]
        public string Localidade
        {
            get
            {
                if (_BillingAddress != null)
                    return _BillingAddress.City;
                return "";
            }
            set { _BillingAddress.City = SAFT.ValueOrDesconecido(value); }
        }


        /// <summary>
        /// Customer Postal Code
        /// Size 8
        /// Validation: mandatory
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        [System.Web.Script.Serialization.ScriptIgnore]
        public string CodigoPostal
        {
            get
            {
                if (_BillingAddress != null)
                    return _BillingAddress.PostalCode;
                return "";
            }
            set
            {
                // This path keeps the first 4 characters and, when the value contains a dash, the
                // suffix after it padded to 3 digits ("000" when there is none).
                // CodigoPostalExtencao may be set afterwards to replace the suffix.
                if (string.IsNullOrEmpty(value) || string.IsNullOrEmpty(value.Trim()) || value.Length < 4)
                    _BillingAddress.PostalCode = "Desconhecido";
                else if (!value.Contains("-"))
                    _BillingAddress.PostalCode = value.Substring(0, 4) + "-000";
                else
                {
                    _BillingAddress.PostalCode = value.Substring(0, 4) + "-" + value.Split('-')[1].PadLeft(3, '0');
                }
            }
        }

        /// <summary>
        /// Customer Postal Code
        /// Size 8
        /// Validation: mandatory
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        [System.Web.Script.Serialization.ScriptIgnore]
        public string CodigoPostalExtencao
        {
            // The getter returns the whole postal code, not just the extension.
            get
            {
                if (_BillingAddress != null)
                    return _BillingAddress.PostalCode;
                return "";
            }
            // Replaces the suffix of the current PostalCode, so set CodigoPostal first: "1000-000"
            // with "5" becomes "1000-005". The "Desconhecido" marker is kept as it is.
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    // Longer than 5 characters means a suffix is already present, so it is kept.
                    // Otherwise "000" is appended: "1000-" becomes "1000-000".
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
        /// Defaults for a Customer built without a Cliente: the fields are empty, Fax and AccountID
        /// are "Desconhecido", and Country is "PT".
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

        /// <summary>
        /// Customer identifier
        /// Size 30
        /// Validation: mandatory
        /// </summary>
        public string CustomerID
        {
            get
            {
                return _CustomerID;
            }
            set
            {
                _CustomerID = value;
            }
        }

        /// <summary>
        /// Account Identifier, for example: a number in the general ledger or nonfiscal invoicing system
        /// Size 30
        /// Validation: mandatory
        /// </summary>
        public string AccountID
        {
            get
            {
                return _AccountID;
            }
            set
            {
                _AccountID = value;
            }
        }

        /// <summary>
        /// Customer VAT registration number or other national tax register
        /// Size 20
        /// Validation: mandatory
        /// </summary>
        public string CustomerTaxID
        {
            get
            {
                return _CustomerTaxID;
            }
            set
            {
                _CustomerTaxID = value;
            }
        }

        /// <summary>
        /// Customer Name
        /// Size 70
        /// Validation: mandatory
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
        /// Address of the customer's registered billing address from the ERP.
        /// </summary>
        public BillingAddress BillingAddress
        {
            get
            {
                return _BillingAddress;
            }
            set
            {
                _BillingAddress = value;
            }
        }

        /// <summary>
        /// Size 20
        /// Validation: recommended
        /// </summary>
        public string Telephone
        {
            get
            {
                return _Telefone;
            }
            set
            {
                _Telefone = value;
            }
        }

        /// <summary>
        /// Size 20
        /// Validation: recommended
        /// </summary>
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
        /// Size 60
        /// Validation: recommended
        /// </summary>
        public string Email
        {
            get
            {
                return _Email;
            }
            set
            {
                _Email = value;
            }
        }

        /// <summary>
        /// Indicates if a customer is a named consignee of a self-billing third party who is issuing invoices on his behalf.
        /// Mandatory for self-billing by third party. 1 = yes (only self-billed documents (1.1c) are sent); 
        /// 2 = no (only invoice documents are sent (1.1a))
        /// </summary>
        public int SelfBillingIndicator
        {
            get
            {
                return _SelfBillingIndicator;
            }
            set
            {
                _SelfBillingIndicator = value;
            }
        }

        /// <summary>
        /// Verifica e corta as strings superiores ao tamanho do campo
        /// </summary>
        /// <returns></returns>
        public void TrimSize()
        {

            // A value of exactly 100 characters is left alone; 101 characters is cut to 100.
            if (!string.IsNullOrEmpty(this.BillingAddress.AddressDetail) && this.BillingAddress.AddressDetail.Length > StringSize)
                this.BillingAddress.AddressDetail = this.BillingAddress.AddressDetail.Substring(0, StringSize);
            if (!string.IsNullOrEmpty(CompanyName) && CompanyName.Length > StringSize)
                CompanyName = CompanyName.Substring(0, StringSize);
            if (!string.IsNullOrEmpty(Telephone) && Telephone.Length > 20)
                Telephone = Telephone.Substring(0, 20);

        }
    }
}
