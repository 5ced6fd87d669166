using System;
using System.Collections;
using System.Globalization;
using System.IO;

namespace App.Lab.PowerSystems
{
    /// <summary>
    /// Storage format of a COMTRADE data file, the <c>ft</c> field of the configuration file.
    /// </summary>
    public enum SeriesFormat
    {
        /// <summary>ASCII: one comma-separated line per sample.</summary>
        Text,
        /// <summary>BINARY: fixed-size little-endian records with 16-bit samples.</summary>
        Binary
    }

    /// <summary>
    /// Reads a COMTRADE configuration (.cfg) file (IEEE C37.111, 1991 and 1999 layouts): the
    /// channel counts, the analog and status channel lines, the sampling rates, the data file
    /// type and the time multiplier. The data file itself is read by <see cref="ProfileLoader"/>.
    /// </summary>
    public class CfgFile
    {
        private string path;
        private AnalogChannelInfo[] analogChannels;
        private CsvEntry[] digitalChannels;
        private double[] rates;
        private int[] lastSamples;
        private SeriesFormat format = SeriesFormat.Text;
        private double timeMultiplier = 1.0;

        /// <summary>
        /// Parses the configuration file. Line 1 holds the station and device ids, line 2
        /// "TT,##A,##D", then one line per analog and per status channel, the line frequency,
        /// nrates, one "samp,endsamp" line per rate (one line when nrates is 0), the start and
        /// trigger time stamps, the file type and, since 1999, the time multiplier.
        /// </summary>
        public CfgFile(string path)
        {
            this.path = path;
            string[] lines = File.ReadAllLines(path);
            int n = 1;
            string[] counts = Fields(lines, n++);
            int analogCount = ParseCount(counts[1], 'A');
            int digitalCount = ParseCount(counts[2], 'D');
            analogChannels = new AnalogChannelInfo[analogCount];
            for (int i = 0; i < analogCount; i++)
            {
                analogChannels[i] = new AnalogChannelInfo(Fields(lines, n++));
            }
            digitalChannels = new CsvEntry[digitalCount];
            for (int i = 0; i < digitalCount; i++)
            {
                Fields(lines, n);
                digitalChannels[i] = new CsvEntry(lines[n++]);
            }
            n++; // line frequency
            int nrates = int.Parse(Fields(lines, n++)[0].Trim(), CultureInfo.InvariantCulture);
            // With nrates 0 the file still holds one "0,endsamp" line giving the sample count.
            int entries = Math.Max(nrates, 1);
            rates = new double[entries];
            lastSamples = new int[entries];
            for (int i = 0; i < entries; i++)
            {
                string[] rate = Fields(lines, n++);
                rates[i] = double.Parse(rate[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
                lastSamples[i] = int.Parse(rate[1].Trim(), CultureInfo.InvariantCulture);
            }
            n += 2; // start and trigger time stamps
            string ft = Fields(lines, n++)[0].Trim().ToUpperInvariant();
            if (ft == "ASCII")
            {
                format = SeriesFormat.Text;
            }
            else if (ft == "BINARY")
            {
                format = SeriesFormat.Binary;
            }
            else
            {
                throw new NotSupportedException("COMTRADE data file type " + ft + " is not supported.");
            }
            // The 1991 layout ends here; its time stamps are in microseconds.
            if (n < lines.Length && lines[n].Trim().Length != 0)
            {
                timeMultiplier = double.Parse(lines[n].Split(',')[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
            }
        }

        private string[] Fields(string[] lines, int index)
        {
            if (index >= lines.Length)
            {
                throw new FormatException(string.Format("{0}: unexpected end of the configuration at line {1}.", Path.GetFileName(path), index + 1));
            }
            return lines[index].Split(',');
        }

        /// <summary>
        /// Reads a channel count such as "3A" or "2D".
        /// </summary>
        private static int ParseCount(string field, char kind)
        {
            return int.Parse(field.Trim().TrimEnd(kind, char.ToLowerInvariant(kind)), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Gets the path of the configuration file.
        /// </summary>
        public string GetPath()
        {
            return path;
        }

        /// <summary>
        /// Gets the number of sampling-rate entries.
        /// </summary>
        public int GetRateCount()
        {
            return lastSamples.Length;
        }

        /// <summary>
        /// Gets the last sample number of each sampling rate; the last entry is the sample count.
        /// </summary>
        public int[] GetLastSamples()
        {
            return lastSamples;
        }

        /// <summary>
        /// Gets the sample period, in microseconds, of the rate segment holding the sample with the
        /// given zero-based index. A rate of 0 (time stamps only) gives 0.
        /// </summary>
        public int GetSamplePeriod(int sampleIndex)
        {
            int i = 0;
            while (i < lastSamples.Length - 1 && sampleIndex >= lastSamples[i])
            {
                i++;
            }
            if (rates[i] <= 0)
            {
                return 0;
            }
            return (int)Math.Round(1000000.0 / rates[i]);
        }

        public int GetAnalogCount()
        {
            return analogChannels.Length;
        }

        public int GetDigitalCount()
        {
            return digitalChannels.Length;
        }

        public AnalogChannelInfo[] GetAnalogChannels()
        {
            return analogChannels;
        }

        public CsvEntry[] GetDigitalChannels()
        {
            return digitalChannels;
        }

        /// <summary>
        /// Gets the data file type.
        /// </summary>
        public SeriesFormat GetFormat()
        {
            return format;
        }

        /// <summary>
        /// Gets the time multiplier applied to the data file time stamps.
        /// </summary>
        public double GetTimeMultiplier()
        {
            return timeMultiplier;
        }
    }
}
