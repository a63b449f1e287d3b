#region

using System;
using System.Collections.Generic;
using System.Text;

#endregion

namespace Bible.Data.Common
{
    /// <summary>
    /// Named values that a resource keeps beside its fixed information (column ExProperties),
    /// stored as "name=value;name=value" with both parts escaped.
    /// </summary>
    public class ExtendedPropertyCollection : Dictionary<string, string>
    {
        /// <summary>
        /// Adds the values of a stored string (see ToString); null or empty adds nothing.
        /// </summary>
        public void ParsePropertyString(string properties)
        {
            if (string.IsNullOrEmpty(properties))
            {
                return;
            }

            foreach (string pair in properties.Split(';'))
            {
                int separator = pair.IndexOf('=');
                if (separator > 0)
                {
                    this[Uri.UnescapeDataString(pair.Substring(0, separator))] = Uri.UnescapeDataString(pair.Substring(separator + 1));
                }
            }
        }

        /// <summary>
        /// The stored form that ParsePropertyString reads back.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, string> pair in this)
            {
                if (sb.Length > 0)
                {
                    sb.Append(';');
                }

                sb.Append(Uri.EscapeDataString(pair.Key)).Append('=').Append(Uri.EscapeDataString(pair.Value ?? string.Empty));
            }

            return sb.ToString();
        }
    }
}
