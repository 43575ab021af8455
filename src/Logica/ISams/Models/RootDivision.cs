/*
 * Wraps a divisions list so a JSON body with a divisions array deserializes into it.
 */
using System.Collections.Generic;
using System.Web;

namespace IntegracoesDeDados.Logica.ISams.Models
{
    public class RootDivision
    {
        public List<Division> divisions { get; set; }
    }
}
