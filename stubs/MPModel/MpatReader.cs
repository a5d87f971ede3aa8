// Stand-in for the host program's library MPModel (MPModel.Tools.MpatFormat): reads an acquisition file, a text file
// of UTF-8 lines: "MPAT", "SamplingRate=<samples per second>", then one "<time in seconds> <value>" line a sample.
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows;
using SignalProcessing.ObjectModel;

namespace MPModel.Tools.MpatFormat
{
    /// <summary>
    /// Reads acquisition (".mpat") files.
    /// </summary>
    public static class MpatReader
    {
        private const string SamplingRateKey = "SamplingRate=";

        /// <summary>
        /// Reads the samples and the sampling rate of an acquisition file. Throws FileNotFoundException for a missing
        /// file and FormatException for a malformed header or sample line; blank lines are skipped.
        /// </summary>
        public static Signal GetSignalFromFile(string filename)
        {
            string[] lines = File.ReadAllLines(filename, Encoding.UTF8);
            if (lines.Length < 2 || lines[0].Trim() != "MPAT" || !lines[1].StartsWith(SamplingRateKey, StringComparison.Ordinal))
            {
                throw new FormatException(string.Format("{0} is not an acquisition file.", filename));
            }
            var signal = new Signal();
            signal.Characteristics.SamplingRate = Parse(lines[1].Substring(SamplingRateKey.Length), 2);
            for (int i = 2; i < lines.Length; i++)
            {
                string line = lines[i].Trim();
                if (line.Length == 0)
                {
                    continue;
                }
                string[] fields = line.Split(' ');
                if (fields.Length != 2)
                {
                    throw new FormatException(string.Format("Line {0}: \"{1}\" is not \"<time> <value>\".", i + 1, line));
                }
                signal.Points.Add(new Point(Parse(fields[0], i + 1), Parse(fields[1], i + 1)));
            }
            return signal;
        }

        private static double Parse(string text, int lineNumber)
        {
            double value;
            if (!double.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                throw new FormatException(string.Format("Line {0}: \"{1}\" is not a number.", lineNumber, text));
            }
            return value;
        }
    }
}
