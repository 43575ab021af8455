/*
 * Envelope of a meals response: a code and message, plus a payload with the MISI code, pick day
 * text and each user's meals.
 */
using SIGE.Business.Apps;

namespace IntegracoesDeDados.Logica.SIGA
{
    public class Refeicoes
    {
        public int ResponseCode { get; set; }
        public string ResponseMessage { get; set; }
        public ResponseObject ResponseObject { get; set; }
    }

    public class ResponseObject
    {
        public int MisiCode { get; set; }
        public string PickDay { get; set; }
        public UserMeal[] ListUserMeals { get; set; }
    }
}
