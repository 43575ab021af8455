/*
 * Holds a list of contact records, each a flat set of auto-properties for names, postal address
 * lines, phone numbers, email, and several mail-merge and sharing flags. The outer class only
 * wraps the list. The nested Contact class carries the data, and neither type has any behaviour or
 * validation.
 */
using System;
using System.Collections.Generic;

namespace IntegracoesDeDados.Logica.ISams.Models
{
    public class RootContact
    {
        /// <summary>
        /// Nothing here creates the list, so it stays null until assigned and readers must check it
        /// before iterating.
        /// </summary>
        public List<Contact> contacts { get; set; }

        public class Contact
        {
            public int id { get; set; }
            public string address1 { get; set; }
            public string address2 { get; set; }
            public string address3 { get; set; }
            public bool billing { get; set; }
            public bool canShareWithOtherParents { get; set; }
            public bool contactOnly { get; set; }
            public string contactType { get; set; }
            public string country { get; set; }
            public string county { get; set; }
            public bool deceased { get; set; }
            public string emailAddress { get; set; }
            public string emergencyNotes { get; set; }
            public string forename { get; set; }
            public bool includeInAllMailMerges { get; set; }
            public bool includeInMailMergeForBilling { get; set; }
            public bool includeInMailMergeForCorrespondence { get; set; }
            public bool includeInMailMergeForReports { get; set; }
            /// <summary>
            /// A non-nullable DateTime, so an unset value reads as DateTime.MinValue rather than
            /// null.
            /// </summary>
            public DateTime lastUpdated { get; set; }
            public string middleNames { get; set; }
            public string mobileNumber { get; set; }
            public string parentalResponsibility { get; set; }
            public string personGuid { get; set; }
            public string postcode { get; set; }
            /// <summary>
            /// The @ prefix lets the C# keyword private serve as the property name; the property
            /// itself is named private, without the @.
            /// </summary>
            public bool @private { get; set; }
            public string profession { get; set; }
            public string relationship { get; set; }
            public string relationshipOfJointContact { get; set; }
            public string secondaryPersonGuid { get; set; }
            public string surname { get; set; }
            public string telephoneNumber { get; set; }
            public string title { get; set; }
            public string town { get; set; }
            public string workTelephoneNumber { get; set; }
        }

    }
}
