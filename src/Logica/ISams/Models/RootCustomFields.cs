/*
 * Wraps a list of custom field definitions. Each gives its name, area and section, its input type,
 * its default and current values as strings, and whether it accepts several list items.
 */
using System.Collections.Generic;

namespace IntegracoesDeDados.Logica.ISams.Models
{
    public class RootCustomFields
    {
        public List<CustomField> customFields { get; set; }

        public class CustomField
        {
            public int id { get; set; }
            public string area { get; set; }
            public string defaultValue { get; set; }
            public string inputType { get; set; }
            public string name { get; set; }
            public string section { get; set; }
            public bool supportsMultipleListItems { get; set; }
            public string systemConfigurationListName { get; set; }
            public string value { get; set; }
        }

    }
}
