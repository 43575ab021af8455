/*
 * Carries a document's net, tax and gross totals as preformatted strings, plus an optional
 * Settlement. The strings start as "0" until Invoice fills them. They are stored as given, and
 * nothing here checks that gross equals net plus tax.
 */
using System.Xml.Serialization;

namespace IntegracoesDeDados.Models.SAFTAO
{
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


        public Settlement Settlement { get; set; }

    }
}
