using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Specialized;

namespace Bible.Module.Common
{
    /// <summary>
    /// Splits and joins comma-separated text with a configurable quote character and delimiter;
    /// line numbers of rows that failed to parse are kept in lineErrors.
    /// </summary>
    public class CsvOperation
    {
        char QuoteChar = '\"';
        List<int> lineErrors = new List<int>();
        /// <summary>
        /// Removes the outer quotes and turns each doubled quote into one, e.g. "a""b" becomes a"b.
        /// Empty or unquoted values come back unchanged. The last character is never read, so the
        /// closing quote is assumed.
        /// </summary>
        private string extractQuotedStr(string value, char QuoteChar)
        {
            string result = "";
            int counter = 0;

            if ((value == "") || (value[0] != QuoteChar))
            {
                return value;
            }
            for (int i = 1; i < value.Length - 1; i++)
            {
                if (value[i] == QuoteChar)
                {
                    counter++;
                    // Only the second quote of a pair is written out, so a single quote inside the
                    // value is dropped.
                    if (counter == 2)
                    {
                        result += QuoteChar;
                        counter = 0;
                    }
                    else
                    {
                        continue;
                    }
                }
                else
                    result += value[i];
            }

            return result;
        }

        // Produces a string with quotes around it if it contains blanks, quote characters or the delimiter.
        private string QuoteStr(string value, char QuoteChar, char Delimiter)
        {
            // Values with a blank, a quote or the delimiter are wrapped, so that they read back as
            // one field.
            if (value.Contains(" ") || value.Contains(QuoteChar) || value.Contains(Delimiter))
            {
                string quoted = QuoteChar.ToString();

                //add quotes around the string
                for (int i = 0; i < value.Length; i++)
                {
                    // Each quote is doubled, so he"s becomes "he""s".
                    if (value[i] == QuoteChar)
                    {
                        quoted += QuoteChar.ToString();
                    }
                    quoted += value[i];
                }
                return quoted + QuoteChar;
            }
            return value;
        }

        /// <summary>
        /// Splits one line into fields. While a quoted field is open (inQuotedField), delimiters are kept
        /// as text.
        /// </summary>
        public StringCollection ParseQuotedStrings(string toPerse, char QuoteChar, char Delimiter, int line)
        {
            StringCollection result = new StringCollection();
            string currentField = "";
            bool inQuotedField = false;

            try
            {
                for (int i = 0; i < toPerse.Length; i++)
                {
                    //if no special characters,...
                    if (toPerse[i] != QuoteChar && toPerse[i] != Delimiter)
                    {
                        //...just add the char and continue.
                        currentField += toPerse[i];
                    }
                    else
                    {
                        //Found a Delimiter, so, it is no more in a quoted element
                        if (toPerse[i] == Delimiter)
                        {
                            if (!inQuotedField)
                            {
                                string appendString = extractQuotedStr(currentField, QuoteChar);
                                // Empty fields are kept, so "a,,b" yields three fields; the last
                                // field is added below, even when it is empty.
                                result.Add(appendString);
                                currentField = "";
                            }
                            else
                                currentField += toPerse[i];
                        }
                        else
                            if (toPerse[i] == QuoteChar && (i == 0 || toPerse[i - 1] == Delimiter))
                            {
                                //we found a quoted char, so we start collecting quoted chars
                                inQuotedField = true;
                                currentField += toPerse[i];
                            }
                            else
                                if (toPerse[i] == QuoteChar && (i == toPerse.Length - 1))
                                {
                                    //end of line
                                    currentField += toPerse[i];
                                }
                                else
                                    if ((toPerse[i] == QuoteChar) && toPerse[i + 1] == Delimiter)
                                    {
                                        //we found the end of a quoted element
                                        inQuotedField = false;
                                        currentField += toPerse[i];
                                    }
                                    else
                                        if (toPerse[i] == QuoteChar)
                                        {
                                            //Quoted Character - Quote in value
                                            currentField += toPerse[i];
                                        }
                                        else
                                            if (toPerse[i] == Delimiter)
                                            {
                                                //there is something after the ',"'
                                                currentField += toPerse[i];
                                            }
                    }
                }
            }
            catch
            {
                // Any exception stops the line. The field collected so far is still added below,
                // so a faulty line gives a partial row.
                lineErrors.Add(line);
            }
            //add the last field to result;
            result.Add(extractQuotedStr(currentField, QuoteChar));
            return result;
        }

        /// <summary>
        /// Splits a search phrase into its words, a quoted part being one item:
        /// love "my God" gives love and my God. Extra blanks give no empty word.
        /// </summary>
        public static string[] ParseString(string text)
        {
            return new CsvOperation().fromCSV(text, '"', ' ').Where(word => word.Length > 0).ToArray();
        }

        public string[] fromCSV(string csvList, char QuoteChar, char Delimiter)
        {
            // Errors are recorded under line 0 for a single string.
            StringCollection fields = ParseQuotedStrings(csvList, QuoteChar, Delimiter, 0);

            string[] result = new string[fields.Count];
            fields.CopyTo(result, 0);

            return result;
        }


        /// <summary>
        /// Returns one collection per line. Lines are counted from 1 for error reporting, and
        /// quoted fields cannot span lines.
        /// </summary>
        public List<StringCollection> fromCSV(System.IO.StreamReader CsvStream, char QuoteChar, char Delimiter)
        {

            String line;
            int lineNo = 0;
            List<StringCollection> result = new List<StringCollection>();
            while ((line = CsvStream.ReadLine()) != null)
            {
                lineNo++;
                result.Add(ParseQuotedStrings(line, QuoteChar, Delimiter, lineNo));
            }
            return result;
        }

        /// <summary>
        /// Joins the values with the delimiter, with no trailing delimiter. An empty array gives an
        /// empty string.
        /// </summary>
        public string toCSV(string[] textlines, char QuoteChar, char Delimiter)
        {
            string result = "";
            foreach (string element in textlines)
            {
                result += QuoteStr(element, QuoteChar, Delimiter) + Delimiter.ToString();
            }
            if (result.Length > 0)
            {
                result = result.Remove(result.Length - 1);
            }
            return result;
        }
    }
}
