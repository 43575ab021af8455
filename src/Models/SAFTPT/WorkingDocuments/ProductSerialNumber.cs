/*
 * Wraps one product serial number as text for a line's serial-number list.
 */
using System;

namespace IntegracoesDeDados.Models.SAFTPT.WorkingDocuments
{
    public class ProductSerialNumber
    {
        public ProductSerialNumber()
        {
        }

        public String SerialNumber { get; set; }
    }
}
