/*
 * Parses comma-separated text and passes each row to a callback, either in one pass or as an
 * enumerator that pauses between frames. The file overloads fetch the text with
 * BackendManager.GetLatestVersionOfConfigFile and hand it to the matching string parser. The
 * dictionary variants read the first line as column names and key each field by the header at the
 * same position. The array variants pass every line, the first included, as raw fields. Every
 * variant strips quote characters from each field after splitting.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using IdleEngine.Modules;


public class CSVLoader
{
    #region Fields

    /// <summary>
    /// The routines yield only once the counter goes past this value, so each frame handles 31
    /// lines before the counter resets to 0.
    /// </summary>
    const int MAX_LINES_PER_FRAME = 30;

    /// <summary>
    /// Splits on a comma only when an even number of quote characters follows it to the end of the
    /// line, which means the comma lies outside quotes. For example, a,"b,c",d splits into a, "b,c"
    /// and d.
    /// </summary>
    static Regex csvRegex = new Regex(@",(?=(?:[^""]*""[^""]*"")*(?![^""]*""))");

    #endregion


    public delegate void ProcessLine(Dictionary<string, string> lineDict);

	public static void ReadCSVFromFile(string filename, ProcessLine processLine){

		string dataString = BackendManager.instance.GetLatestVersionOfConfigFile (filename, false);

		ReadCSVFromString (dataString, processLine);
	}

	public static void ReadCSVFromFile(string filename, System.Action<string[]> processLine){

		string dataString = BackendManager.instance.GetLatestVersionOfConfigFile (filename, false);

		ReadCSVFromString (dataString, processLine);
	}

	public static IEnumerator ReadCSVFromFileRoutine(string filename, ProcessLine processLine)
	{
		string dataString = BackendManager.instance.GetLatestVersionOfConfigFile (filename, false);
        return ReadCSVFromStringRoutine(dataString, processLine);
    }

	public static IEnumerator ReadCSVFromFileRoutine(string filename, System.Action<string[]> processLine)
	{
		string dataString = BackendManager.instance.GetLatestVersionOfConfigFile (filename, false);
        return ReadCSVFromStringRoutine(dataString, processLine);
	}

    public static void ReadCSVFromString(string data, ProcessLine processLine)
    {
        using (TextReader reader = new StringReader(data))
        {
            // The text must hold at least one line: on empty text ReadLine returns null and this
            // call throws. Headers are split on plain commas, so a quoted header that contains a
            // comma is split as well.
            string[] headers = reader.ReadLine().Split(',');
            string line;
            Dictionary<string, string> lineDict = new Dictionary<string, string>();

            while ((line = reader.ReadLine()) != null)
            {
                lineDict.Clear();

                // Split line into columns, removing "
                string[] fields = line.Contains("\"") ? csvRegex.Split(line) : line.Split(',');

                for (int i = 0; i < fields.Length; i++)
                {
                    // If a row has more fields than there are headers, the index throws. If two
                    // headers share a name, Add throws. If a row has fewer fields, the missing
                    // keys are simply absent for that row.
                    lineDict.Add(headers[i], fields[i].Replace("\"", string.Empty));
                }

                // The same dictionary is cleared and refilled for every row, so a callback that
                // keeps values must copy them.
                processLine(lineDict);
            }
        }
    }

    public static IEnumerator ReadCSVFromStringRoutine(string data, ProcessLine processLine)
    {
        using (TextReader reader = new StringReader(data))
        {
            string[] headers = reader.ReadLine().Split(',');
            string line;
            Dictionary<string, string> lineDict = new Dictionary<string, string>();
            float linesProcessed = 0;

            while ((line = reader.ReadLine()) != null)
            {
                lineDict.Clear();

                // Split line into columns, removing "
                string[] fields = csvRegex.Split(line);

                for (int i = 0; i < fields.Length; i++)
                {
                    lineDict.Add(headers[i], fields[i].Replace("\"", string.Empty));
                }

                processLine(lineDict);

                if (++linesProcessed > MAX_LINES_PER_FRAME)
                {
                    yield return null;
                    linesProcessed = 0;
                }
            }
        }
    }

    public static void ReadCSVFromString(string data, System.Action<string[]> processLine)
    {
        using (TextReader reader = new StringReader(data))
        {
            string line;
            // There is no header handling here: the first line reaches the callback like any other
            // row.
            while ((line = reader.ReadLine()) != null)
            {
                // Split line into columns, removing "
                string[] fields = line.Contains("\"") ? csvRegex.Split(line) : line.Split(',');
                for (int i = 0; i < fields.Length; i++)
                {
                    // Each line gets a new array that is cleaned in place, so the callback may
                    // keep it.
                    fields[i] = fields[i].Replace("\"", string.Empty);
                }

                processLine(fields);
            }
        }
    }

    public static IEnumerator ReadCSVFromStringRoutine(string data, System.Action<string[]> processLine)
    {
        using (TextReader reader = new StringReader(data))
        {
            string line;
            int linesProcessed = 0;
            while ((line = reader.ReadLine()) != null)
            {
                // Split line into columns, removing "
                string[] fields = csvRegex.Split(line);
                for (int i = 0; i < fields.Length; i++)
                {
                    fields[i] = fields[i].Replace("\"", string.Empty);
                }

                processLine(fields);

                if (++linesProcessed > MAX_LINES_PER_FRAME)
                {
                    yield return null;
                    linesProcessed = 0;
                }
            }
        }
    }
}
