/*
 * Pairs a referenced document's number with its date, both already formatted as strings.
 */
using System;

namespace IntegracoesDeDados.Models.SAFTAO
{
    public class OrderReference
    {
        

        public String OriginatingON { get; set; }

        public String OrderDate { get; set; }

        public OrderReference()
        {
        }
    }
}
