/*
 * Plain data holder with a date, an optional nullable idRefeitorio, a mensagem string and an
 * integer Autorizacao; the constructor sets nothing.
 */
using QuabeLor.Core;
using Newtonsoft.Json;
using System;
using System.Web;

namespace IntegracoesDeDados.Models.EPA
{
    public class RefeicaoEpa
    {

        public RefeicaoEpa()
        {

        }

       public DateTime data { get; set; }
       public Int32? idRefeitorio { get; set; }
       public String mensagem { get; set; }
       public int Autorizacao { get; set; }
    }
}
