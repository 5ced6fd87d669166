/*
 * Loads the sample data for a configuration into memory. The constructor sizes per-channel arrays
 * from the configuration's total sample count, then reads the file with the same path and a .dat
 * extension, either as comma-separated text lines or as fixed-size binary records, depending on
 * the configuration's format. Each record fills one sample index in the time array, in every
 * analog channel array and in every digital BitArray. Timestamps are kept non-decreasing against a
 * running sum of sample periods. After construction, Time, GetValues and GetFlags return the
 * stored arrays themselves.
 */
using System;
using System.IO;
using System.Collections;

namespace App.Lab.PowerSystems
{
    public class ProfileLoader
    {
        /// <summary>
        /// Kept so the load loops can read the time multiplier and the per-sample period.
        /// </summary>
        private CfgFile configuration;
        /// <summary>
        /// Timestamp for each sample index, after scaling by the time multiplier.
        /// </summary>
        private int[] time;
        /// <summary>
        /// Indexed as [analog channel][sample], with channels in configuration order.
        /// </summary>
        private double[][] analogValues;
        /// <summary>
        /// One BitArray per digital channel, holding one bit for each sample index.
        /// </summary>
        private BitArray[] digitalValues;

        public int[] Time
        {
            get
            {
                return time;
            }
        }

        /// <summary>
        /// The index selects an analog channel, not a sample. The returned array is indexed by
        /// sample, and an index outside the channel count throws IndexOutOfRangeException.
        /// </summary>
        public double[] GetValues(int index)
        {
            return analogValues[index];
        }

        public BitArray GetFlags(int index)
        {
            return digitalValues[index];
        }

        public ProfileLoader(CfgFile config)
        {
            if (config == null)
            {
                throw new ArgumentNullException("config");
            }
            configuration = config;

            // The total sample count is the last sample number of the last rate. Arrays are sized from it
            // before any data is read.
            int cfSampleCount = config.GetLastSamples()[config.GetRateCount() - 1];
            int analogChannelCount = config.GetAnalogCount();
            int digitalChannelCount = config.GetDigitalCount();

            // Samples the file never supplies keep their defaults: time 0, analog 0.0 and digital
            // false.
            time = new int[cfSampleCount];
            // Running sum of the sample periods seen so far. It is the floor for each timestamp
            // and the value used when a timestamp is empty.
            int currentSampleSum = 0;
            // Set from the first record only. If that record's number is 0, numbers are used as
            // they are. Otherwise every number is reduced by one, so a file starting at 1 fills
            // index 0 first.
            bool isZeroChannelNumberExist = false;
            bool firstOpen = true;
            analogValues = new double[analogChannelCount][];
            for (int i = 0; i < analogValues.Length; i++)
            {
                analogValues[i] = new double[cfSampleCount];
            }

            // 此处特别处理开关量事件数目大于16的情况
            digitalValues = new BitArray[digitalChannelCount];
            for (int i = 0; i < digitalValues.Length; i++)
            {
                digitalValues[i] = new BitArray(cfSampleCount);
            }

            string dFileName = Path.ChangeExtension(config.GetPath(), ".dat");

            //Read data from .dat file

            if (config.GetFormat() == SeriesFormat.Text)
            {
                using (var sr = new StreamReader(dFileName))
                {
                    string line;

                    // Reading stops at the end of the file or at the first empty line, and any
                    // lines after that are ignored.
                    while (!string.IsNullOrEmpty(line = sr.ReadLine()))
                    {
                        string[] lineFields = line.Split(',');
                        // Each line needs the sample number, the timestamp, then one field per
                        // channel. With 3 analog and 2 digital channels, that is exactly 7 fields.
                        if (lineFields.Length != 2 + analogChannelCount + digitalChannelCount)
                        {
                            throw new MissingFieldException("channelData");
                        }

                        int sampleNumber = int.Parse(lineFields[0]);
                        // Fix an issue that channel number starts with 1 instead of 0.
                        if (firstOpen)
                        {
                            if (sampleNumber == 0)
                            {
                                isZeroChannelNumberExist = true;
                            }
                            firstOpen = false;
                        }
                        if (!isZeroChannelNumberExist)
                        {
                            sampleNumber--;
                        }

                        // A record whose adjusted number falls outside the sized arrays is skipped
                        // without error.
                        if (sampleNumber >= 0 && sampleNumber < cfSampleCount)
                        {
                            {
                                // Fix an issue that Timestamp is empty.
                                if (string.IsNullOrWhiteSpace(lineFields[1].Trim()))
                                {
                                    time[sampleNumber] = currentSampleSum;
                                }

                                else
                                {
                                    // Scaled by the time multiplier before the comparison, as in the binary branch.
                                    int sampleSum = (int)(int.Parse(lineFields[1]) * configuration.GetTimeMultiplier());
                                    // Keeps time from going backwards. With a running sum of 2000,
                                    // a scaled timestamp of 1500 is stored as 2000, while 2500 is
                                    // stored as is.
                                    if (sampleSum < currentSampleSum)
                                    {
                                        time[sampleNumber] = currentSampleSum;
                                    }
                                    else
                                    {
                                        time[sampleNumber] = sampleSum;
                                    }
                                }
                                // The period is looked up by sample index, so the sum advances by
                                // the period of the rate this sample belongs to.
                                currentSampleSum += configuration.GetSamplePeriod(sampleNumber);
                            }

                            for (int j = 0; j < analogValues.Length; j++)
                            {
                                // The raw integer is scaled by the channel's factor and offset. Analog channel j of
                                // the configuration must match column 2 + j.
                                double scaledValue = config.GetAnalogChannels()[j].Scale(int.Parse(lineFields[2 + j]));
                                analogValues[j][sampleNumber] = scaledValue;
                            }

                            for (int k = 0; k < digitalValues.Length; k++)
                            {
                                // Any nonzero integer gives true, so "1" sets the bit and "0"
                                // clears it.
                                digitalValues[k].Set(sampleNumber, Convert.ToBoolean(int.Parse(lineFields[2 + analogChannelCount + k])));
                            }
                        }
                    }
                }
            }

            else if (config.GetFormat() == SeriesFormat.Binary)
            {
                /* 9.4.4.3.7
                 * data 的写入 共有以下几种数据类型：
                 * Binary Data 的写入格式同 ASCII Data 的规格，只是数据是二进制的（byte）；
                 * INT16 代表有符号的 16 位整数，有效的样本值范围在 (-32767 到 +32767)，出现<-32767 的情况表明未定义或者无效的数据；
                 * UINT16 代表无符号的16 位整数，有效的样本值范围在(0 到 65535)；
                 * Floating Point 代表一个 32 位的浮点数，按照 IEEE754 标准进行定义。10 只对 FLOAT4 格式（single precision）的数据进行定义；
                 * Float 最大 3.402823466E38 最小－3.402823466E38
               */
                // 9.4.4.3.5 样本数(Unsigned long) + 时间戳(Unsigned long) + 模拟量个数*data(Signed 16 bit integer) + 开关量个数data(Unsigned 16 bit integer)

                using (var br = new FileStream(dFileName, FileMode.Open, FileAccess.Read))
                {
                    using (var reader = new BinaryReader(br))
                    {
                        //一个字节8个bit，占一个无符号short类型。需要 digitalChannelCount 位开关量，那么就需要 ceiling(digitalChannelCount/16)*16 位。然后除以16，计算出需要多少个short
                        var aSpaceCount = (int)Math.Ceiling(digitalChannelCount / 16f) * 16;
                        var i16Count = aSpaceCount / 16;

                        //4 次样本 + 4 次时间戳 + 每个 short 2 个字节 * analogChannelCount 个模拟量 + i16 数量 * 2
                        var recordSize = 4 + 4 + analogChannelCount * 2 + i16Count * 2;

                        // Only whole records are read, and trailing bytes shorter than a record
                        // are ignored.
                        while (reader.BaseStream.Position + recordSize <= reader.BaseStream.Length)
                        {
                            // The first four bytes of each record are always read here, so the
                            // skip branch below reads only the remaining recordSize - 4.
                            int sampleNumber = (int)reader.ReadUInt32();

                            // Fix an issue that channel number starts with 1 instead of 0.
                            if (firstOpen)
                            {
                                if (sampleNumber == 0)
                                {
                                    isZeroChannelNumberExist = true;
                                }
                                firstOpen = false;
                            }
                            if (!isZeroChannelNumberExist)
                            {
                                sampleNumber--;
                            }

                            if (sampleNumber >= 0 && sampleNumber < cfSampleCount)
                            {
                                // The raw timestamp is scaled by the time multiplier before it is compared with the
                                // running sum.
                                var sampleSum = (int)((int)reader.ReadUInt32() * configuration.GetTimeMultiplier());
                                if (sampleSum < currentSampleSum)
                                {
                                    time[sampleNumber] = currentSampleSum;
                                }
                                else
                                {
                                    time[sampleNumber] = sampleSum;
                                }
                                currentSampleSum += configuration.GetSamplePeriod(sampleNumber);

                                for (int j = 0; j < analogValues.Length; j++)
                                {
                                    var rawValue = reader.ReadInt16();
                                    // The value -32768 is stored as NaN instead of being scaled.
                                    if (rawValue != -32768)
                                    {
                                        double scaledValue = config.GetAnalogChannels()[j].Scale(rawValue);
                                        analogValues[j][sampleNumber] = scaledValue;
                                    }
                                    else
                                    {
                                        analogValues[j][sampleNumber] = Double.NaN;
                                    }
                                }

                                // With no digital channels, i16Count is 0 and the record has no
                                // digital bytes to read.
                                if (digitalChannelCount != 0)
                                {
                                    var i16Values = reader.ReadBytes(i16Count * 2);
                                    // BitArray numbers bits from bit 0 of the first byte upward.
                                    // Channel k is therefore bit k mod 16 of the (k / 16)th
                                    // little-endian word, so channel 17 is bit 1 of the second
                                    // word.
                                    var bitValues = new BitArray(i16Values);
                                    for (int k = 0; k < digitalValues.Length; k++)
                                    {
                                        digitalValues[k].Set(sampleNumber, bitValues.Get(k));
                                    }
                                }
                            }
                            else
                            {
                                // A record outside the sample range is skipped whole, so the next
                                // one is read from its start.
                                reader.ReadBytes(recordSize - 4);
                            }
                        }
                    }
                }
            }
        }
    }
}
