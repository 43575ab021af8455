/*
 * Generic result holder pairing a Data value with a Message and an Ok flag.
 */
using System.Web;

namespace IntegracoesDeDados.Logica.ISams.Rest
{
    public class OperationResponse<T>
    {
    

        public T Data { get; set; }
        public string Message{ get;set;}
        public bool Ok { get; set; }

        public void SetError(string msg)
        {

        }

        /// <summary>
        /// Stores the value in Data; Ok and Message keep whatever they held.
        /// </summary>
        public void SetSucess(T souce)
        {
            Data = souce;
        }
    }
}
