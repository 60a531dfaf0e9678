using Newtonsoft.Json;
using System;
using System.IO;

namespace FENRELIX
{

    public class InvalidJsonDebugException : Exception
    {
        public string FileName = "Unknown JSON File";
        public string ErrorContext = Environment.NewLine;
        public InvalidJsonDebugException(string fileName, JsonReaderException innerException) : base(innerException.Message, innerException)
        {
            FileName = fileName;
            //Get the lines around the error.
            if(File.Exists(FileName))
            {
                // The header shows only the file name; the directory part appears later in the
                // trailing location line.
                ErrorContext += @"JSON ERROR in file: " + Path.GetFileName(fileName) + Environment.NewLine;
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
                        // The marker " ===>" goes between the number and the tab, only on the line
                        // equal to the exception's LineNumber.
                        ErrorContext += string.Format("{0}:{1}\t{2}", lineIndex, addendum, line) + Environment.NewLine;

                        lineIndex++;
                    } while(lineIndex < Math.Max(0, innerException.LineNumber + linesToShowAfter) && !reader.EndOfStream);

                    //Blank Lines After
                    for(int i = 0; i < linesAboveBelow; i++)
                    {
                        ErrorContext += Environment.NewLine;
                    }

                    ErrorContext += fileName + @":" + innerException.LineNumber + Environment.NewLine;


                }
            }
            else
            {
                // Replaces rather than appends, so none of the header or excerpt text is present
                // when the file cannot be found.
                ErrorContext = FileName + @" does not exist!";
            }

        }
    }
}
