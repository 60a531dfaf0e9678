/*
 * Builds an exception for a malformed XML game file whose ErrorContext holds a printable excerpt
 * of that file around the parse error. The constructor reopens the file from disk and reads past
 * the lines before a window taken from the XmlException line number. It then appends the window's
 * lines, numbered and with the failing line marked, with a blank line before and after. If the
 * file is not found, ErrorContext holds only a not-found message.
 */
using System;
using System.IO;
using System.Xml;

namespace FENRELIX
{
    public class InvalidGameXmlDebugException : Exception
    {
        public string FileName = "Unknown XML File";
        /// <summary>
        /// Starts as one newline and is appended to below, except in the missing-file case, where
        /// it is replaced.
        /// </summary>
        public string ErrorContext = Environment.NewLine;
        public InvalidGameXmlDebugException(string fileName, XmlException innerException) : base(innerException.Message, innerException)
        {
            FileName = fileName;
            //Get the lines around the error.
            if(File.Exists(FileName))
            {
                ErrorContext += @"XML ERROR in file: " + Path.GetFileName(fileName) + Environment.NewLine;
                ErrorContext += innerException.Message + Environment.NewLine;
                using(StreamReader reader = File.OpenText(FileName))
                {
                    int lineIndex = 1;
                    int linesAboveBelow = 1;
                    int linesToShowAfter = 4;
                    string addendum = "";
                    string line = "";

                    //Blank Lines Before
                    for(int i = 0; i < linesAboveBelow; i++)
                    {
                        ErrorContext += Environment.NewLine;
                    }

                    //Skipping
                    while(lineIndex < Math.Max(1, innerException.LineNumber - linesToShowAfter) && !reader.EndOfStream)
                    {
                        line = reader.ReadLine();
                        lineIndex++;
                    }

                    //Adding Lines
                    do
                    {
                        line = reader.ReadLine();
                        if(lineIndex == innerException.LineNumber)
                        {
                            addendum = @" ===>";
                        }
                        else
                        {
                            addendum = "";
                        }
                        // The error line comes out as "10: ===>" followed by a tab and its text;
                        // other lines carry only their number and a colon before the tab.
                        ErrorContext += string.Format("{0}:{1}\t{2}", lineIndex, addendum, line) + Environment.NewLine;

                        lineIndex++;
                    } while(lineIndex < Math.Max(0, innerException.LineNumber + linesToShowAfter) && !reader.EndOfStream);

                    //Blank Lines After
                    for(int i = 0; i < linesAboveBelow; i++)
                    {
                        ErrorContext += Environment.NewLine;
                    }

                }
            }
            else
            {
                // Plain assignment, so the leading newline the field started with is dropped here.
                ErrorContext = FileName + @" does not exist!";
            }

        }
    }
}
