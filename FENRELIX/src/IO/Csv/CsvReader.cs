using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace FENRELIX.IO.Csv
{
    /// <summary>
    /// Reads comma-separated records one at a time. Fields may be quoted ("a, b" with "" for a
    /// quote); with hasHeaders the first record gives the field names.
    /// </summary>
    public class CsvReader : IDisposable
    {
        private readonly TextReader m_reader;
        private string[] m_fields = new string[0];

        public string[] Headers { get; private set; }

        public CsvReader(TextReader reader, bool hasHeaders)
        {
            m_reader = reader;
            Headers = hasHeaders && ReadNextRecord() ? m_fields : new string[0];
        }

        /// <summary>
        /// Moves to the next record; false at the end of the input.
        /// </summary>
        public bool ReadNextRecord()
        {
            string line = m_reader.ReadLine();
            if (line == null) return false;
            var fields = new List<string>();
            var field = new StringBuilder();
            bool quoted = false;
            for (int i = 0; ; ++i)
            {
                if (i == line.Length)
                {
                    if (!quoted) break;
                    string next = m_reader.ReadLine();
                    if (next == null) break;
                    field.Append('\n');
                    line = next;
                    i = -1;
                    continue;
                }
                char c = line[i];
                if (quoted)
                {
                    if (c != '"') field.Append(c);
                    else if (i + 1 < line.Length && line[i + 1] == '"') field.Append(line[++i]);
                    else quoted = false;
                }
                else if (c == '"') quoted = true;
                else if (c == ',')
                {
                    fields.Add(field.ToString());
                    field.Clear();
                }
                else field.Append(c);
            }
            fields.Add(field.ToString());
            m_fields = fields.ToArray();
            return true;
        }

        public void Dispose()
        {
            m_reader.Dispose();
        }
    }
}
