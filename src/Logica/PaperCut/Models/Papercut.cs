/*
 * Payload that GetUsers returns for syncing users into PaperCut: the API connection settings, an
 * OnlyUpdate flag and one UpdateUser per person.
 */
using SIGE.Business.Data;
using System;
using System.Collections.Generic;

namespace IntegracoesDeDados.Logica.PaperCut.Models
{
    public class UpdateUserData
    {
        public UpdateUserData() {
            // Starts with an empty list so GetUsers can add to Users straight away.
            Users = new List<UpdateUser>();
        }
        public string PaperCutApiToken { get; set; }
        public string PaperCutApiAddress { get; set; }
        public int PaperCutApiPort { get; set; }
        public bool OnlyUpdate { get; set; }
        public List<UpdateUser> Users { get; set; }
    }

    public class UpdateUser
    {
        public String UserName { get; set; }
        /// <summary>
        /// GetUsers fills this from the birth date as ddMMyyyy, or leaves it null.
        /// </summary>
        public String Password { get; set; }
        public String FullName { get; set; }
        public String Email { get; set; }
        public String CardNumber { get; set; }
        public String SecondaryCardNumber { get; set; }
        public String CardPin { get; set; }
    }
}
