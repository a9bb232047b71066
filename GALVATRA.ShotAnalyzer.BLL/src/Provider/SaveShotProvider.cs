/*
 * Serializes a shooting session (shot traces keyed by shot number, shooter names, diary entries,
 * an analysis block, shared diary settings and per-shot feedback) into a versioned byte buffer
 * that Save zips to disk, and reads such files back into LoadResults. The private Insert helpers
 * append fixed-size values and length-prefixed UTF-8 strings to a List<byte>, and each Read helper
 * mirrors one of them, decoding at a ref index that it advances past the bytes consumed. Load
 * picks a path from the file extension and unzips or converts the file as needed. It then uses the
 * first byte to choose between the binary reader and the older encrypted XML reader. Reading
 * changes shared state: the target type and calibre are set on TargetProvider before any shot is
 * read, because ReadShot scores shots against them, and the configuration's NoElridex flag and
 * DiaryProvider's diary list are updated too.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.IO;
using System.Drawing;
using System.Reflection;
using GALVATRA.ShotAnalyzer.BE;
using System.Windows.Forms;

using Ionic.Zip;
using System.Xml;
using GALVATRA.ShotAnalyzer.BE.Enums;
using GALVATRA.ShotAnalyzer.BLL.MelnoTix;

namespace GALVATRA.ShotAnalyzer.BLL.Provider
{
    /// <summary>
    /// Writes and reads the binary session file. Layout, in order: a version byte, security flag,
    /// target type, the NoElridex flag, shooter, shots, diary block, and feedback block. The reader
    /// accepts every version from 2 up and treats anything lower as the encrypted XML form.
    /// </summary>
    public class SaveShotProvider : BaseProvider
    {
        /// <summary>
        /// Keeps the injected providers. TargetProvider and CalcProvider are needed while reading
        /// shots, to compute results the file stores as 0, and DiaryProvider's shared list is reset
        /// when a loaded file carries diaries.
        /// </summary>
        public SaveShotProvider(LoggerProvider loggerProvider, ConfigurationProvider configurationProvider, TargetProvider targetProvider,
            DiaryProvider diaryProvider, ShotSourceProvider shotSourceProvider, CalcProvider calcProvider)
            : base(loggerProvider, configurationProvider)
        {
            TargetProvider = targetProvider;
            DiaryProvider = diaryProvider;
            ShotSourceProvider = shotSourceProvider;
            CalcProvider = calcProvider;
        }

        private TargetProvider TargetProvider { get; set; }
        private DiaryProvider DiaryProvider { get; set; }
        private ShotSourceProvider ShotSourceProvider { get; set; }
        private CalcProvider CalcProvider { get; set; }

        /// <summary>
        /// Set by the binary reader from the file's security byte, and reset to false for versions
        /// below 3. Save does not read it but takes its own issecurity argument, which the dialog
        /// overload passes as false.
        /// </summary>
        public bool IsSecurity { get; set; }

        /// <summary>
        /// Written by Save as an int. Load maps the stored int 0..3 to target and calibre on the
        /// provider and sets this property to the provider's target.
        /// </summary>
        public Target TargetTyp { get; set; }

        /// <summary>
        /// Written by Save as a one-byte bool after the target. The binary reader restores it and
        /// also copies it into ConfigurationProvider.ActualConfig.AllgemeinNoElridex, and the XML
        /// reader sets it from the NoElridex node's Aktive attribute, where "1" means true.
        /// </summary>
        public bool NoElridex { get; set; }

        /// <summary>
        /// Automatische Korrektur, vom FileProvider vor Save und Load aus der Konfiguration gesetzt.
        /// </summary>
        public bool IsAutoCorrection { get; set; }

        #region Insert-Functions...

        /// <summary>
        /// Appends one byte with the same bit pattern, so -1 is stored as 255; ReadSByte casts it
        /// back to -1.
        /// </summary>
        private void InsertSByte(sbyte value, ref List<byte> buffer)
        {
            buffer.Add((byte)value);
        }
        /// <summary>
        /// The numeric Insert helpers append BitConverter's bytes in the machine's byte order: 2
        /// for short and ushort, 4 for int and uint, 8 for long and double. The Read helpers decode
        /// them with the matching BitConverter call at the same offsets.
        /// </summary>
        private void InsertShort(short value, ref List<byte> buffer)
        {
            byte[] temp = BitConverter.GetBytes(value);
            foreach (byte tmp in temp)
            {
                buffer.Add(tmp);
            }
        }
        private void InsertUShort(ushort value, ref List<byte> buffer)
        {
            byte[] temp = BitConverter.GetBytes(value);
            foreach (byte tmp in temp)
            {
                buffer.Add(tmp);
            }
        }
        private void InsertInt(int value, ref List<byte> buffer)
        {
            byte[] temp = BitConverter.GetBytes(value);
            foreach (byte tmp in temp)
            {
                buffer.Add(tmp);
            }
        }
        private void InsertUInt(uint value, ref List<byte> buffer)
        {
            byte[] temp = BitConverter.GetBytes(value);
            foreach (byte tmp in temp)
            {
                buffer.Add(tmp);
            }
        }
        private void InsertLong(long value, ref List<byte> buffer)
        {
            byte[] temp = BitConverter.GetBytes(value);
            foreach (byte tmp in temp)
            {
                buffer.Add(tmp);
            }
        }
        private void InsertDouble(double value, ref List<byte> buffer)
        {
            byte[] temp = BitConverter.GetBytes(value);
            foreach (byte tmp in temp)
            {
                buffer.Add(tmp);
            }
        }
        /// <summary>
        /// GetBytes(bool) yields a single byte, which is why ReadBool advances the index by exactly
        /// one.
        /// </summary>
        private void InsertBool(bool value, ref List<byte> buffer)
        {
            byte[] temp = BitConverter.GetBytes(value);
            foreach (byte tmp in temp)
            {
                buffer.Add(tmp);
            }
        }
        /// <summary>
        /// Stores DateTime.ToBinary, a 64-bit value that also encodes the Kind; ReadDateTime
        /// restores it with DateTime.FromBinary.
        /// </summary>
        private void InsertDateTime(DateTime value, ref List<byte> buffer)
        {
            byte[] temp = BitConverter.GetBytes(value.ToBinary());
            foreach (byte tmp in temp)
            {
                buffer.Add(tmp);
            }
        }
        /// <summary>
        /// Writes one shot: its number as a short, the start time, the kept traces, then the index
        /// and result of the scored trace and an optional Anlage record. The list must hold at
        /// least one trace, since value[0] supplies the start time; the first trace is always kept,
        /// so the first stored time offset is 0.
        /// </summary>
        private void InsertShot(int nr, List<ElementTrace> value, ref List<byte> buffer)
        {
            InsertShort((short)nr, ref buffer);
            InsertDateTime(value[0].Time, ref buffer);

            // Drops a trace that repeats the previous input trace's X and Y unless it carries a
            // result other than -1. Example: (1,1,-1), (1,1,-1), (2,1,-1), (2,1,9.5) keeps the
            // first, third and fourth traces, so 3 is written as the count.
            ElementTrace oldValue = null;
            List<ElementTrace> values = new List<ElementTrace>();

            foreach (ElementTrace val in value)
            {
                if (oldValue != null)
                {
                    if (oldValue.X != val.X || oldValue.Y != val.Y || val.Result != -1)
                        values.Add(val);
                }
                else
                    values.Add(val);

                oldValue = val;
            }

            // The count goes into an unsigned 16-bit field; ReadShot reads the same field to know
            // how many trace records follow.
            InsertUShort((ushort)values.Count, ref buffer);
            // actIndex ends up as the position of the last kept trace whose result is not -1, or 0
            // when no trace has one. It indexes values, the kept list, not the input list.
            short actIndex = 0;

            for (short i = 0; i < values.Count; i++)
            {
                // Each trace stores the milliseconds since the previous kept trace (0 for the
                // first), cast to ushort. ReadShot rebuilds absolute times by adding these offsets
                // in turn to the start time. Example: kept times 10:00:00.000, .020 and .045 give
                // offsets 0, 20 and 25.
                double tempTimeOffset = 0;
                if (i != 0)
                    tempTimeOffset = values[i].Time.Subtract(values[i - 1].Time).TotalMilliseconds;

                if (values[i].Result != -1)
                    actIndex = i;

                InsertUShort((ushort)tempTimeOffset, ref buffer);
                // X and Y are rounded to three decimals before being stored as doubles, and
                // Trigger is stored unrounded. Readers of version 8 and later read all three
                // doubles for each trace.
                InsertDouble(Math.Round(values[i].X, 3), ref buffer);
                InsertDouble(Math.Round(values[i].Y, 3), ref buffer);
                InsertDouble(values[i].Trigger, ref buffer);
            }
            // The top bit of the index carries the scored trace's IsMatch flag, so the index
            // itself must stay below 32768. Example: index 5 on a match trace is written as 32773;
            // ReadShot subtracts 32768 again and sets IsMatch.
            ushort actIndex2 = (ushort)actIndex;
            if (values[actIndex].IsMatch == true)
                actIndex2 += 32768;
            InsertUShort(actIndex2, ref buffer);
            // The result is stored in tenths, truncated by the cast, and its top bit marks that an
            // Anlage record follows. Example: 9.5 becomes 95, or 32863 when the trace has an
            // AnlagenShot; ReadShot strips the flag and divides by 10.
            ushort actResult = (ushort)(values[actIndex].Result * 10);
            if (values[actIndex].AnlagenShot != null)
                actResult += 32768;

            InsertUShort(actResult, ref buffer);

            // The Anlage record holds the number (short), match (bool), X and Y (doubles), result
            // in tenths (ushort) and time, in exactly the order ReadShot reads them after the
            // result field.
            if (values[actIndex].AnlagenShot != null)
            {
                ElementTrace temp = values[actIndex];
                InsertShort((short)temp.AnlagenShot.Nr, ref buffer);
                InsertBool(temp.AnlagenShot.Match, ref buffer);
                InsertDouble(temp.AnlagenShot.X, ref buffer);
                InsertDouble(temp.AnlagenShot.Y, ref buffer);
                InsertUShort((ushort)(temp.AnlagenShot.Result * 10), ref buffer);
                InsertDateTime(temp.AnlagenShot.Time, ref buffer);
            }
        }
        /// <summary>
        /// Writes the feedback of one shot: number, feedback count and, when that is above 0, the
        /// length of the first feedback's Values, followed by each feedback's time and values. The
        /// reader uses the first length for every feedback, so all feedbacks of a shot must have
        /// Values of equal length. Null input writes nothing; Save relies on this because it counts
        /// only shots that have a trace with Feedbacks.
        /// </summary>
        private void InsertFeedback(int nr, ElementTrace value, ref List<byte> buffer)
        {
            if (value == null)
                return;

            InsertShort((short)nr, ref buffer);
            InsertInt(value.Feedbacks.Count, ref buffer);
            if (value.Feedbacks.Count > 0)
            {
                InsertInt(value.Feedbacks[0].Values.Length, ref buffer);
                foreach (Feedback feed in value.Feedbacks)
                {
                    InsertDateTime(feed.Time, ref buffer);
                    for (int i = 0; i < feed.Values.Length; i++)
                    {
                        InsertDouble(feed.Values[i], ref buffer);
                    }
                }
            }
        }
        /// <summary>
        /// Writes one diary entry in the order ReadDiary expects: match as one byte (1 or 0), begin
        /// and end shot numbers, sight diameter and colour, tunnel diameter and colour, and
        /// SightPoly last, which ReadDiary reads only from version 6 on.
        /// </summary>
        private void InsertDiary(SerieDiaryData diary, ref List<byte> buffer)
        {
            InsertSByte((sbyte)(diary.IsMatch == true ? 1 : 0), ref buffer);
            InsertShort((short)diary.BeginShotNbr, ref buffer);
            InsertShort((short)diary.EndShotNbr, ref buffer);
            InsertString(diary.SightDiameter, ref buffer);
            InsertShort((short)diary.SightColor, ref buffer);
            InsertString(diary.TunnelDiameter, ref buffer);
            InsertShort((short)diary.TunnelColor, ref buffer);
            InsertShort((short)diary.SightPoly, ref buffer);
        }
        /// <summary>
        /// Writes the analysis block as two length-prefixed strings followed by ten shorts,
        /// mirrored field for field by ReadAnalyse.
        /// </summary>
        private void InsertAnalyse(AnalyseData analyse, ref List<byte> buffer)
        {
            InsertString(analyse.Targets, ref buffer);
            InsertString(analyse.Conclutions, ref buffer);
            InsertShort((short)analyse.Fitness, ref buffer);
            InsertShort((short)analyse.Concentration, ref buffer);
            InsertShort((short)analyse.Posture, ref buffer);
            InsertShort((short)analyse.Relaxation, ref buffer);
            InsertShort((short)analyse.EntryOnTheTarget, ref buffer);
            InsertShort((short)analyse.Aim, ref buffer);
            InsertShort((short)analyse.ZeroPoint, ref buffer);
            InsertShort((short)analyse.ShutterTrigger, ref buffer);
            InsertShort((short)analyse.Rhythm, ref buffer);
            InsertShort((short)analyse.FollowThrough, ref buffer);
        }

        /// <summary>
        /// Writes the shared diary settings. Their order differs from InsertDiary, with SightPoly
        /// right after SightDiameter, and ReadCommonDiaryDatas mirrors this order rather than the
        /// diary one.
        /// </summary>
        private void InsertCommonDiaryDatas(DiaryConfig diary, ref List<byte> buffer)
        {
            InsertString(diary.SightDiameter, ref buffer);
            InsertShort((short)diary.SightPoly, ref buffer);
            InsertShort((short)diary.SightColor, ref buffer);
            InsertString(diary.TunnelDiameter, ref buffer);
            InsertShort((short)diary.TunnelColor, ref buffer);
            InsertShort((short)diary.Weather, ref buffer);
            InsertShort((short)diary.Wind, ref buffer);
            InsertShort((short)diary.Emotion, ref buffer);
            InsertShort((short)diary.Brightness, ref buffer);
            InsertString(diary.Temperatur, ref buffer);
            InsertString(diary.Munition, ref buffer);
        }

        /// <summary>
        /// Strings are an int byte count followed by UTF-8 bytes. Null and the empty string both
        /// give a count of 0 with no bytes, so both read back as the empty string.
        /// </summary>
        private void InsertString(string text, ref List<byte> buffer)
        {
            if (text == null || text == string.Empty)
            {
                InsertInt(0, ref buffer);
                return;
            }
            byte[] temp = Encoding.UTF8.GetBytes(text);
            InsertInt(temp.Length, ref buffer);
            foreach (byte tmp in temp)
            {
                buffer.Add(tmp);
            }
        }
        /// <summary>
        /// The three shooter fields are joined with '|' into one length-prefixed UTF-8 string, and
        /// ReadShooter splits on '|' and takes the fields by position. A null name concatenates as
        /// empty text and so comes back as the empty string.
        /// </summary>
        private void InsertShooter(string vname, string nname, string club, ref List<byte> buffer)
        {
            string temp = vname + "|" + nname + "|" + club;

            byte[] bytes = Encoding.UTF8.GetBytes(temp);
            InsertInt(bytes.Length, ref buffer);
            foreach (byte tmp in bytes)
            {
                buffer.Add(tmp);
            }
        }
        #endregion
        #region Read-Functions...
        /// <summary>
        /// Each Read helper decodes at index and advances it by the size consumed, so calls must
        /// follow the write order exactly; a wrong order shifts every later field.
        /// </summary>
        private void ReadSByte(byte[] buffer, ref int index, ref sbyte value)
        {
            value = (sbyte)buffer[index];
            index++;
        }
        private void ReadShort(byte[] buffer, ref int index, ref short value)
        {
            value = BitConverter.ToInt16(buffer, index);
            index += 2;
        }
        private void ReadUShort(byte[] buffer, ref int index, ref ushort value)
        {
            value = BitConverter.ToUInt16(buffer, index);
            index += 2;
        }
        private void ReadInt(byte[] buffer, ref int index, ref int value)
        {
            value = BitConverter.ToInt32(buffer, index);
            index += 4;
        }
        private void ReadUInt(byte[] buffer, ref int index, ref uint value)
        {
            value = BitConverter.ToUInt32(buffer, index);
            index += 4;
        }
        private void ReadLong(byte[] buffer, ref int index, ref long value)
        {
            value = BitConverter.ToInt64(buffer, index);
            index += 8;
        }
        private void ReadDouble(byte[] buffer, ref int index, ref double value)
        {
            value = BitConverter.ToDouble(buffer, index);
            index += 8;
        }
        /// <summary>
        /// Reads the single byte InsertBool writes; any non-zero byte reads as true.
        /// </summary>
        private void ReadBool(byte[] buffer, ref int index, ref bool value)
        {
            value = BitConverter.ToBoolean(buffer, index);
            index += 1;
        }
        private void ReadDateTime(byte[] buffer, ref int index, ref DateTime value)
        {
            long temp = BitConverter.ToInt64(buffer, index);
            value = DateTime.FromBinary(temp);
            index += 8;
        }

        /// <summary>
        /// Reads one shot written by InsertShot into value, which the caller passes empty, and
        /// returns the stored number through nr. loadedShots holds the shots already read from the
        /// same file and is consulted for the match flag. version selects the trace layout: from 8
        /// on three doubles (X, Y, Trigger), at 7 two doubles, and below 7 two ints in thousandths.
        /// </summary>
        private void ReadShot(byte[] buffer, Dictionary<int, List<ElementTrace>> loadedShots, int version, ref int index, ref int nr, ref List<ElementTrace> value)
        {
            short storedNr = 0;
            ReadShort(buffer, ref index, ref storedNr);
            nr = (int)storedNr;

            DateTime startTimer = new DateTime();
            ReadDateTime(buffer, ref index, ref startTimer);

            int valueCount = 0;
            ushort temp = 0;
            ReadUShort(buffer, ref index, ref temp);
            valueCount = (int)temp;

            // Used only by the int layout below version 7: when the previous coordinate lies
            // beyond ±32000 and the new one has the opposite sign, the previous value is kept.
            // Example: oldX 32500 followed by a stored -32700 keeps 32500, giving x = 32.5.
            int maxValue = 32000;
            int minValue = -32000;

            int oldX = 0, oldY = 0;

            for (int i = 0; i < valueCount; i++)
            {
                ushort tempTimeOffset = 0;
                ReadUShort(buffer, ref index, ref tempTimeOffset);
                // Times are rebuilt cumulatively. The first offset is added to the start time and
                // each later one to the previous trace's rebuilt time, which reverses InsertShot's
                // differences.
                DateTime timer = new DateTime();
                if (i == 0)
                    timer = startTimer.AddMilliseconds((double)tempTimeOffset);
                else
                    timer = value[i - 1].Time.AddMilliseconds((double)tempTimeOffset);

                double x = 0, y = 0, trigger = 0;
                if (version >= 8)
                {
                    ReadDouble(buffer, ref index, ref x);
                    ReadDouble(buffer, ref index, ref y);
                    ReadDouble(buffer, ref index, ref trigger);
                }
                else if (version >= 7)
                {
                    ReadDouble(buffer, ref index, ref x);
                    ReadDouble(buffer, ref index, ref y);
                }
                else
                {
                    int tempX = 0;
                    ReadInt(buffer, ref index, ref tempX);
                    if (oldX > maxValue && tempX < 0)
                        tempX = oldX;
                    else if (oldX < minValue && tempX > 0)
                        tempX = oldX;
                    oldX = tempX;

                    x = tempX / (double)1000;

                    int tempY = 0;
                    ReadInt(buffer, ref index, ref tempY);
                    if (oldY > maxValue && tempY < 0)
                        tempY = oldY;
                    else if (oldY < minValue && tempY > 0)
                        tempY = oldY;
                    oldY = tempY;

                    y = tempY / (double)1000;
                }
                // Each trace is created blue with result -1; only the scored trace gets its result
                // and IsShot below. Trigger stays 0 for files below version 8.
                ElementTrace eltrace = new ElementTrace(timer, x, y, Color.Blue, true, -1);
                eltrace.Trigger = trigger;
                value.Add(eltrace);
            }

            // Undoes the top-bit flag InsertShot puts on the index: a value of 32768 or more marks
            // a match trace.
            ushort actIndex = 0;
            ReadUShort(buffer, ref index, ref actIndex);

            if (actIndex >= 32768)
            {
                actIndex -= 32768;
                value[actIndex].IsMatch = true;
            }

            // Once any earlier shot of this file has a match trace, this shot's scored trace is
            // marked as a match as well, so the match status carries forward through the remaining
            // shots in read order.
            if (loadedShots.Any(n => n.Value.Any(m => m.IsMatch)))
                value[actIndex].IsMatch = true;

            // The result field's top bit says an Anlage record follows, and the remaining bits
            // hold the result in tenths.
            ushort actResult = 0;
            ReadUShort(buffer, ref index, ref actResult);
            bool isAnlage = false;

            if (actResult >= 32768)
            {
                isAnlage = true;
                actResult -= 32768;
            }

            // A shot with no traces gets no result assigned.
            if (value.Count == 0)
                return;

            // A stored result of 0 is recomputed from the trace position with
            // CalcProvider.getSchusswert. The computation uses the target type and calibre that
            // Load set on TargetProvider from this file's header before the shots were read, and
            // the value is held in tenths like a stored one.
            if (actResult == 0)
                actResult = (ushort)(CalcProvider.getSchusswert(new PointF((float)value[actIndex].X, (float)value[actIndex].Y), TargetProvider.ActualTargetType, TargetProvider.ActualKaliber) * 10);


            // Results are stored in tenths and restored here by dividing by 10, so 95 becomes 9.5;
            // IsShot marks the scored trace.
            value[actIndex].Result = (double)actResult / 10;
            value[actIndex].IsShot = true;

            // Reads the Anlage record in the field order InsertShot writes it. Its match flag,
            // forced on when an earlier shot was a match, also replaces the scored trace's
            // IsMatch.
            if (isAnlage)
            {
                AnlagenShot tempS = new AnlagenShot();
                short tempShotNr = 0;
                ReadShort(buffer, ref index, ref tempShotNr);
                tempS.Nr = tempShotNr;
                bool isMatch = false;
                ReadBool(buffer, ref index, ref isMatch);

                if (loadedShots.Any(n => n.Value.Any(m => m.IsMatch)))
                    isMatch = true;
                tempS.Match = isMatch;
                value[actIndex].IsMatch = isMatch;

                double tempX = 0, tempY = 0;
                ReadDouble(buffer, ref index, ref tempX);
                ReadDouble(buffer, ref index, ref tempY);
                tempS.X = tempX;
                tempS.Y = tempY;
                // The Anlage result reuses actResult, and a stored 0 is again recomputed, this
                // time from the Anlage position.
                ReadUShort(buffer, ref index, ref actResult);
                if (actResult == 0)
                    actResult = (ushort)(CalcProvider.getSchusswert(new PointF((float)tempS.X, (float)tempS.Y), TargetProvider.ActualTargetType, TargetProvider.ActualKaliber) * 10);

                tempS.Result = (double)actResult / 10;

                DateTime tempTime = new DateTime();
                ReadDateTime(buffer, ref index, ref tempTime);
                tempS.Time = tempTime;

                value[actIndex].AnlagenShot = tempS;
            }
        }
        /// <summary>
        /// Mirrors InsertDiary. The version comes from buffer[0], the file's version byte, so
        /// SightPoly is read only for version 6 and later; for older files it keeps the value the
        /// new object had.
        /// </summary>
        private void ReadDiary(byte[] buffer, ref int index, ref SerieDiaryData value)
        {
            sbyte matchByte = 0;
            ReadSByte(buffer, ref index, ref matchByte);
            value.IsMatch = matchByte == 1 ? true : false;
            short shortValue = 0;
            ReadShort(buffer, ref index, ref shortValue);
            value.BeginShotNbr = shortValue;
            shortValue = 0;
            ReadShort(buffer, ref index, ref shortValue);
            value.EndShotNbr = shortValue;
            string stringValue = string.Empty;
            ReadString(buffer, ref index, ref stringValue);
            value.SightDiameter = stringValue;
            shortValue = 0;
            ReadShort(buffer, ref index, ref shortValue);
            value.SightColor = shortValue;
            stringValue = string.Empty;
            ReadString(buffer, ref index, ref stringValue);
            value.TunnelDiameter = stringValue;
            shortValue = 0;
            ReadShort(buffer, ref index, ref shortValue);
            value.TunnelColor = shortValue;

            int version = buffer[0];
            if (version >= 6)
            {
                shortValue = 0;
                ReadShort(buffer, ref index, ref shortValue);
                value.SightPoly = shortValue;
            }
        }
        /// <summary>
        /// Mirrors InsertAnalyse field for field: two strings, then ten shorts in the same order.
        /// </summary>
        private void ReadAnalyse(byte[] buffer, ref int index, ref AnalyseData value)
        {
            string stringValue = string.Empty;
            ReadString(buffer, ref index, ref stringValue);
            value.Targets = stringValue;
            stringValue = string.Empty;
            ReadString(buffer, ref index, ref stringValue);
            value.Conclutions = stringValue;
            short shortValue = 0;
            ReadShort(buffer, ref index, ref shortValue);
            value.Fitness = shortValue;
            shortValue = 0;
            ReadShort(buffer, ref index, ref shortValue);
            value.Concentration = shortValue;
            shortValue = 0;
            ReadShort(buffer, ref index, ref shortValue);
            value.Posture = shortValue;
            shortValue = 0;
            ReadShort(buffer, ref index, ref shortValue);
            value.Relaxation = shortValue;
            shortValue = 0;
            ReadShort(buffer, ref index, ref shortValue);
            value.EntryOnTheTarget = shortValue;
            shortValue = 0;
            ReadShort(buffer, ref index, ref shortValue);
            value.Aim = shortValue;
            shortValue = 0;
            ReadShort(buffer, ref index, ref shortValue);
            value.ZeroPoint = shortValue;
            shortValue = 0;
            ReadShort(buffer, ref index, ref shortValue);
            value.ShutterTrigger = shortValue;
            shortValue = 0;
            ReadShort(buffer, ref index, ref shortValue);
            value.Rhythm = shortValue;
            shortValue = 0;
            ReadShort(buffer, ref index, ref shortValue);
            value.FollowThrough = shortValue;
        }
        /// <summary>
        /// Mirrors InsertCommonDiaryDatas, whose order places SightPoly directly after
        /// SightDiameter.
        /// </summary>
        private void ReadCommonDiaryDatas(byte[] buffer, ref int index, ref DiaryConfig value)
        {
            string stringValue = string.Empty;
            ReadString(buffer, ref index, ref stringValue);
            value.SightDiameter = stringValue;
            short shortValue = 0;
            ReadShort(buffer, ref index, ref shortValue);
            value.SightPoly = shortValue;
            shortValue = 0;
            ReadShort(buffer, ref index, ref shortValue);
            value.SightColor = shortValue;
            stringValue = string.Empty;
            ReadString(buffer, ref index, ref stringValue);
            value.TunnelDiameter = stringValue;
            shortValue = 0;
            ReadShort(buffer, ref index, ref shortValue);
            value.TunnelColor = shortValue;
            shortValue = 0;
            ReadShort(buffer, ref index, ref shortValue);
            value.Weather = shortValue;
            shortValue = 0;
            ReadShort(buffer, ref index, ref shortValue);
            value.Wind = shortValue;
            shortValue = 0;
            ReadShort(buffer, ref index, ref shortValue);
            value.Emotion = shortValue;
            shortValue = 0;
            ReadShort(buffer, ref index, ref shortValue);
            value.Brightness = shortValue;
            stringValue = string.Empty;
            ReadString(buffer, ref index, ref stringValue);
            value.Temperatur = stringValue;
            stringValue = string.Empty;
            ReadString(buffer, ref index, ref stringValue);
            value.Munition = stringValue;
        }
        /// <summary>
        /// Throws IndexOutOfRangeException unless length items of size bytes fit between index and
        /// the end of the buffer. Dividing the remaining bytes by size avoids multiplying length,
        /// and a negative length is rejected. Example: a 100-byte buffer at index 90 with size 8
        /// allows a length of at most 1, since 10 / 8 = 1.
        /// </summary>
        private void CheckLength(byte[] buffer, int index, int length, int size)
        {
            if (length < 0 || index < 0 || index > buffer.Length || length > (buffer.Length - index) / size)
                throw new IndexOutOfRangeException();
        }
        /// <summary>
        /// Reads an int byte count, checks it against the remaining bytes before allocating, then
        /// copies those bytes and decodes them as UTF-8; a count of 0 gives the empty string.
        /// </summary>
        private void ReadString(byte[] buffer, ref int index, ref string text)
        {
            int length = 0;
            ReadInt(buffer, ref index, ref length);
            CheckLength(buffer, index, length, 1);
            byte[] temp = new byte[length];
            for (int i = index; i < index + length; i++)
            {
                temp[i - index] = buffer[i];
            }
            text = Encoding.UTF8.GetString(temp);
            index += length;
        }
        /// <summary>
        /// Reads the same length-prefixed UTF-8 block as ReadString, then splits it on '|' into
        /// first name, surname and club by position, filling the passed shooter in place.
        /// </summary>
        private void ReadShooter(byte[] buffer, ref int index, ref Shooter shooter)
        {
            int length = 0;
            ReadInt(buffer, ref index, ref length);
            CheckLength(buffer, index, length, 1);
            byte[] temp = new byte[length];
            for (int i = index; i < index + length; i++)
            {
                temp[i - index] = buffer[i];
            }
            string shooterText = Encoding.UTF8.GetString(temp);
            string[] shooterData = shooterText.Split('|');
            if (shooterData.Length > 0)
            {
                shooter.Vorname = shooterData[0];
                shooter.Nachname = shooterData[1];
                shooter.Verein = shooterData[2];
            }
            index += length;
        }
        #endregion
        /// <summary>
        /// Always writes version 9. The buffer goes to a temp file, is copied to a fixed name in
        /// the temp folder so the zip entry name is constant, and is then zipped to the target.
        /// Load reads the first zip entry.
        /// </summary>
        public void Save(string file, Dictionary<int, List<ElementTrace>> shots, Shooter shooter, bool issecurity = false, List<SerieDiaryData> diaries = null, AnalyseData analyse = null,  DiaryConfig commonDiaryDatas = null)
        {
            // The whole file is built in memory first and written to disk only once it is
            // complete.
            string tempFile = Path.GetTempFileName();
            List<byte> buffer = new List<byte>();
            // The version byte sits at offset 0, where Load and ReadDiary read it as the first
            // array element.
            buffer.Add((byte)9);
            InsertBool(issecurity, ref buffer);
            InsertInt((int)TargetTyp, ref buffer);
            InsertBool(NoElridex, ref buffer);
            InsertShooter(shooter.Vorname, shooter.Nachname, shooter.Verein, ref buffer);
            // Shots are written in dictionary enumeration order, each with its own number, and
            // Load adds them back under that stored number.
            InsertInt(shots.Count, ref buffer);
            foreach (KeyValuePair<int, List<ElementTrace>> pair in shots)
            {
                InsertShot(pair.Key, pair.Value, ref buffer);
            }

            // With diaries missing, a count of 0 is written.
            if (diaries != null)
            {
                InsertInt(diaries.Count, ref buffer);
                foreach (var item in diaries)
                {
                    InsertDiary(item, ref buffer);
                }
            }
            else
                InsertInt(0, ref buffer);
            // Analyse and common data carry no presence flag and the feedback block follows them, so
            // both are written at every count (empty ones when none are given) and Load reads them.
            InsertAnalyse(analyse ?? new AnalyseData(), ref buffer);
            InsertCommonDiaryDatas(commonDiaryDatas ?? new DiaryConfig(), ref buffer);

            // The count is the number of shots with at least one trace whose Feedbacks is not
            // null. It equals the number of blocks the following loop writes, because
            // InsertFeedback returns at once for a null trace. Example: three shots of which one
            // has feedback give a count of 1 and one block.
            InsertInt(shots.Count(n => n.Value.FirstOrDefault(m => m.Feedbacks != null) != null), ref buffer);
            foreach (KeyValuePair<int, List<ElementTrace>> pair in shots)
            {
                InsertFeedback(pair.Key, pair.Value.FirstOrDefault(n => n.Feedbacks != null), ref buffer);
            }

            // The buffer goes to a temp file first, and the target is only touched once this write
            // has finished.
            using (FileStream fs = File.Create(tempFile))
            {
                byte[] data = buffer.ToArray();
                fs.Write(data, 0, data.Length);
            }

            if (File.Exists(tempFile))
            {
                // An existing target that cannot be deleted (locked or read-only) ends Save with
                // the exception, after the temp file is removed, so the caller sees that nothing
                // was written.
                if (File.Exists(file))
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch (Exception) { File.Delete(tempFile); throw; }
                }
                //save the datafile
                string tempdir = Path.GetTempPath();
                // A backslash is appended only when the temp path lacks one, so the fixed name
                // becomes a file inside that folder; the copy overwrites any earlier file of that
                // name.
                if (!tempdir.EndsWith("\\"))
                    tempdir += "\\";
                tempdir += "GALVATRAElridexTmp.dps";
                File.Copy(tempFile, tempdir, true);

                using (ZipFile zip = new ZipFile())
                {
                    // The empty directory path places the entry at the zip root, so Load's
                    // zip[0].Extract writes it straight into the extraction folder.
                    zip.AddFile(tempdir, "");
                    zip.Save(file);
                }

                // Both temp copies are removed once the zip has been saved.
                File.Delete(tempFile);
                File.Delete(tempdir);
            }
        }

        /// <summary>
        /// Asks for a target path with a default name of first name, optional surname and a
        /// timestamp, for example Anna_Meier_24-03-05_14-30-00.dps. Nothing is saved if the dialog
        /// is cancelled. Without withDiary (a file of single shots) the diary entries are left out.
        /// </summary>
        public void Save(Dictionary<int, List<ElementTrace>> shots, Shooter shooter, List<SerieDiaryData> diaries, AnalyseData analyse, DiaryConfig commonDiaryDatas, bool withDiary)
        {
            SaveFileDialog dlgSave = new SaveFileDialog();
            dlgSave.Filter = "DPS PerfectShot-File (*.dps)|*.dps";
            dlgSave.FileName = shooter.Vorname;
            if (shooter.Nachname != null)
                dlgSave.FileName += "_" + shooter.Nachname;

            dlgSave.FileName += "_" + DateTime.Now.ToString("yy-MM-dd_HH-mm-ss") + ".dps";

            if (dlgSave.ShowDialog() == DialogResult.OK)
            {
                // The security flag is passed as false, and diaries become null when withDiary is
                // off, so Save writes a diary count of 0 while still writing the analysis and
                // common data.
                Save(dlgSave.FileName, shots, shooter, false, withDiary ? diaries : null, analyse, commonDiaryDatas);
            }
        }

        /// <summary>
        /// Lädt den Inhalt einer Datei; fileName gibt die Endung und damit das Format an.
        /// </summary>
        public LoadResults Load(byte[] content, string fileName)
        {
            // The bytes go to a uniquely named temp file that keeps the original extension, since
            // Load(string) picks its reader from the extension; the finally block removes the file
            // even when loading throws.
            string tempFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + Path.GetExtension(fileName));
            File.WriteAllBytes(tempFile, content);
            try
            {
                // The shooter read from the file lands in this local and is not returned, so
                // callers of this overload get only the LoadResults.
                Shooter shooter = new Shooter();
                return Load(tempFile, ref shooter);
            }
            finally
            {
                File.Delete(tempFile);
            }
        }

        /// <summary>
        /// Version of the XML format, taken from the root's Version attribute (1 when absent). Only
        /// the XML path sets it, and it stays on the instance between loads.
        /// </summary>
        int Version = 1;

        /// <summary>
        /// Chooses the reader by extension. .elridex is converted; .buli and .dps are unzipped;
        /// .galvatra is read raw. Both the raw bytes and the text are kept, because the first byte
        /// picks the binary or the encrypted XML path. Unknown extensions or a missing file return
        /// empty results.
        /// </summary>
        public LoadResults Load(string file, ref Shooter shooter)
        {
            // The result starts with empty shot and diary collections, so early returns, unknown
            // extensions and missing files give empty, non-null collections.
            LoadResults lRes = new LoadResults();
            lRes.Shots = new Dictionary<int, List<ElementTrace>>();
            lRes.Diaries = new List<SerieDiaryData>();

            if (File.Exists(file))
            {
                // The extension is everything after the last dot, compared in lower case. Example:
                // "serie.01.DPS" gives "DPS", which matches "dps"; a name without a dot yields the
                // whole string.
                string endung = file.Substring(file.LastIndexOf('.') + 1, file.Length - file.LastIndexOf('.') - 1);
                if (endung.ToLower() == "elridex")
                {
                    //Load Elridex-File: das Programm ElridexConverter (010) neben dieser Bibliothek wandelt sie in eine .dps
                    string converted = Path.Combine(Path.GetTempPath(), "GALVATRAElridexConvert.dps");
                    string converter = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "ElridexConverter.exe");
                    // The converter gets the source as /f: and the output as /o:, each quoted
                    // together with its prefix. Load waits for it to exit, reads the output as a
                    // .dps through a recursive call and then deletes the converted file.
                    using (Process process = Process.Start(converter, "\"/f:" + file + "\" \"/o:" + converted + "\""))
                        process.WaitForExit();

                    lRes = Load(converted, ref shooter);
                    File.Delete(converted);
                    return lRes;
                }
                else if (endung.ToLower() == "buli" || endung.ToLower() == "dps" || endung.ToLower() == "galvatra")
                {
                    string text = string.Empty;
                    byte[] values = null;

                    // A .galvatra file is read without unzipping. Its content is loaded twice,
                    // once as text for the XML path and once as bytes for the version check and
                    // the binary path.
                    if (endung.ToLower() == "galvatra")
                    {
                        using (var reader = File.OpenText(file))
                        {
                            text = reader.ReadToEnd();
                        }

                        using (FileStream fsSource = File.Open(file, FileMode.Open, FileAccess.Read))
                        {
                            // Read the source file into a byte array.
                            values = new byte[fsSource.Length];
                            fsSource.Read(values, 0, (int)fsSource.Length);
                        }
                    }
                    else
                    {
                        #region Unzip-File
                        // Extraction uses a fixed folder in the temp path, emptied first so that
                        // the first file found after extracting is the extracted entry; files that
                        // cannot be deleted are skipped.
                        string idir = Path.GetTempPath();
                        if (!idir.EndsWith("\\"))
                            idir += "\\";
                        if (!Directory.Exists(idir + "GALVATRAExtrakt"))
                            Directory.CreateDirectory(idir + "GALVATRAExtrakt");

                        idir += "GALVATRAExtrakt";

                        string[] tFile = Directory.GetFiles(idir);
                        foreach (string dfile in tFile)
                        {
                            try
                            {
                                File.Delete(dfile);
                            }
                            catch (Exception) { }
                        }
                        // Only the first zip entry is extracted, overwriting any file of the same
                        // name.
                        using (ZipFile zip = ZipFile.Read(file))
                        {
                            zip[0].Extract(idir, ExtractExistingFileAction.OverwriteSilently);
                        }

                        tFile = Directory.GetFiles(idir);
                        // When nothing was extracted, values stays null and the method returns the
                        // empty results.
                        if (tFile.Length > 0)
                        {
                            using (var reader = File.OpenText(tFile[0]))
                            {
                                text = reader.ReadToEnd();
                            }

                            using (FileStream fsSource = File.Open(tFile[0], FileMode.Open, FileAccess.Read))
                            {
                                // Read the source file into a byte array.
                                values = new byte[fsSource.Length];
                                fsSource.Read(values, 0, (int)fsSource.Length);
                            }
                        }
                        // The extraction folder is removed again, and failures are ignored.
                        if (Directory.Exists(idir))
                        {
                            try
                            {
                                Directory.Delete(idir, true);
                            }
                            catch (Exception) { }
                        }
                        #endregion
                    }

                    if (values != null)
                    {
                        // The first byte decides the format: 2 and above is the binary layout
                        // written by Save, while 0 and 1 send the text to the encrypted XML
                        // reader.
                        int version = values[0];
                        if (version >= 2)
                        {
                            #region Load-File
                            // Reading starts after the version byte. The security flag exists only
                            // from version 3 on, so older files go straight to the target int.
                            int actIndex = 1;
                            IsSecurity = false;
                            if (version >= 3)
                            {
                                bool isSecurity = false;
                                ReadBool(values, ref actIndex, ref isSecurity);
                                IsSecurity = isSecurity;
                            }

                            int storedTarget = 0;
                            ReadInt(values, ref actIndex, ref storedTarget);
                            // Stored values outside 0..3 leave TargetProvider's target and calibre
                            // as they were, and TargetTyp then copies that current target. This
                            // must run before the shots are read, because ReadShot scores shots
                            // stored with a result of 0 against these settings.
                            switch (storedTarget)
                            {
                                case 0:
                                    {
                                        TargetProvider.ActualTargetType = Target.Luftgewehr10m;
                                        TargetProvider.ActualKaliber = Kaliber.Nr45;
                                    }
                                    break;
                                case 1:
                                    {
                                        TargetProvider.ActualTargetType = Target.Luftpistole10m;
                                        TargetProvider.ActualKaliber = Kaliber.Nr45;
                                    }
                                    break;
                                case 2:
                                    {
                                        TargetProvider.ActualTargetType = Target.Zimmerstutzen15m;
                                        TargetProvider.ActualKaliber = Kaliber.Nr45;
                                    }
                                    break;
                                case 3:
                                    {
                                        TargetProvider.ActualTargetType = Target.Kleinkaliber50m;
                                        TargetProvider.ActualKaliber = Kaliber.Nr56;
                                    }
                                    break;
                            }
                            TargetTyp = TargetProvider.ActualTargetType;

                            bool noElridex = false;
                            ReadBool(values, ref actIndex, ref noElridex);
                            NoElridex = noElridex;
                            // The configuration is loaded on demand so that the flag can be stored
                            // into it.
                            if (ConfigurationProvider.ActualConfig == null)
                                ConfigurationProvider.Load();

                            ConfigurationProvider.ActualConfig.AllgemeinNoElridex = NoElridex;

                            ReadShooter(values, ref actIndex, ref shooter);

                            int count = 0;
                            ReadInt(values, ref actIndex, ref count);

                            // Each shot sees lRes.Shots holding the shots read so far, which
                            // ReadShot uses for the carried match flag. A shot number that occurs
                            // twice makes Dictionary.Add throw.
                            for (int i = 0; i < count; i++)
                            {
                                int tempNr = 0;
                                List<ElementTrace> tempValues = new List<ElementTrace>();
                                ReadShot(values, lRes.Shots, version, ref actIndex, ref tempNr, ref tempValues);
                                lRes.Shots.Add(tempNr, tempValues);
                            }

                            // Version 4 added the diary and analysis blocks, version 5 the common
                            // diary data and version 7 the feedback block.
                            if (version >= 4)
                            {
                                count = 0;
                                ReadInt(values, ref actIndex, ref count);
                                // Up to version 8 a diary count of 0 may stand alone or be followed
                                // by analyse and common data, so such a file ends the load here; from
                                // version 9 on both follow at every count, then the feedback.
                                if (count == 0 && version < 9)
                                    return lRes;

                                // Clears the shared diary list when the file holds diaries (a single
                                // file loaded while merging holds none and leaves the session's list);
                                // the loaded diaries are returned in lRes, not placed there.
                                if (DiaryProvider.DiaryDatas == null)
                                    DiaryProvider.DiaryDatas = new List<SerieDiaryData>();
                                else if (count > 0)
                                    DiaryProvider.DiaryDatas.Clear();

                                for (int i = 0; i < count; i++)
                                {
                                    SerieDiaryData tDiary = new SerieDiaryData();
                                    ReadDiary(values, ref actIndex, ref tDiary);
                                    lRes.Diaries.Add(tDiary);
                                }

                                AnalyseData tAnalyse = new AnalyseData();
                                // The analysis, common data and feedback are each read only while
                                // bytes remain, so a file that ends after the diaries or after the
                                // analysis loads without the later blocks.
                                if (values.Length > actIndex)
                                {
                                    ReadAnalyse(values, ref actIndex, ref tAnalyse);
                                    lRes.Analyse = tAnalyse;
                                }
                            }
                            if (version >= 5)
                            {
                                DiaryConfig tDiary = new DiaryConfig();
                                if (values.Length > actIndex)
                                {
                                    ReadCommonDiaryDatas(values, ref actIndex, ref tDiary);
                                    lRes.CommonDiaryDatas = tDiary;
                                }
                            }
                            if (version >= 7)
                            {
                                count = 0;

                                // A file of version 7 or later may end before the feedback block;
                                // the load then returns without feedback.
                                if (values.Length == actIndex)
                                    return lRes;

                                ReadInt(values, ref actIndex, ref count);
                                if (count > 0)
                                {
                                    for (int i = 0; i < count; i++)
                                    {
                                        // Each block holds the shot number, the feedback count
                                        // and, when that is above 0, the number of values per
                                        // feedback, mirroring InsertFeedback.
                                        short shotNbr = 0;
                                        ReadShort(values, ref actIndex, ref shotNbr);
                                        int countfeedbacks = 0;
                                        ReadInt(values, ref actIndex, ref countfeedbacks);
                                        if (countfeedbacks > 0)
                                        {
                                            // Feedback is attached to the first trace of the
                                            // matching shot that has IsShot set, and that trace's
                                            // Feedbacks list is replaced by a new one.
                                            var tempPair = lRes.Shots.FirstOrDefault(n => n.Key == shotNbr);
                                            ElementTrace tempSshot = null;
                                            tempSshot = tempPair.Value.FirstOrDefault(n => n.IsShot == true);
                                            if (tempSshot != null)
                                                tempSshot.Feedbacks = new List<Feedback>();

                                            int countData = 0;
                                            ReadInt(values, ref actIndex, ref countData);
                                            // Checks that one feedback's countData doubles fit in
                                            // the remaining bytes before any array of that size is
                                            // allocated.
                                            CheckLength(values, actIndex, countData, 8);
                                            for (int j = 0; j < countfeedbacks; j++)
                                            {
                                                Feedback feedback = new Feedback();
                                                feedback.Values = new double[countData];
                                                DateTime feedbackTime = DateTime.MinValue;
                                                ReadDateTime(values, ref actIndex, ref feedbackTime);
                                                feedback.Time = feedbackTime;

                                                for (int k = 0; k < countData; k++)
                                                {
                                                    ReadDouble(values, ref actIndex, ref feedback.Values[k]);
                                                }
                                                // Feedback bytes are consumed even when no trace
                                                // takes them, which keeps actIndex aligned for the
                                                // next block.
                                                if (tempSshot != null)
                                                    tempSshot.Feedbacks.Add(feedback);
                                            }
                                        }
                                    }
                                }

                            }
                            #endregion
                        }
                        else
                        {
                            #region Load-File-Old
                            // Files with a first byte below 2 hold encrypted XML text, which is
                            // decrypted with EncDec.Decrypt and then parsed.
                            string txtXml = EncDec.Decrypt(text, "<ENCRYPTION_KEY>");
                            XmlDocument doc = new XmlDocument();
                            // With XmlResolver set to null, XmlDocument does not resolve external
                            // resources such as referenced DTDs or entities while parsing.
                            doc.XmlResolver = null;
                            doc.LoadXml(txtXml);

                            // A document without this root element yields the empty results.
                            XmlNode baseNode = doc.SelectSingleNode("GALVATRA_Elridex-File");

                            if (baseNode != null)
                            {
                                Version = 1;
                                // Version selects how each Shots child is parsed: 1 lists every
                                // trace as an element, while 2 packs the traces into a hex string.
                                if (baseNode.Attributes["Version"] != null)
                                    Version = int.Parse(baseNode.Attributes["Version"].InnerText);

                                foreach (XmlNode node in baseNode.ChildNodes)
                                {
                                    switch (node.Name)
                                    {
                                        case "Shooter":
                                            // The shooter passed by ref is filled from the
                                            // attributes and marked as selected.
                                            shooter.Vorname = node.Attributes["Firstname"].InnerText;
                                            shooter.Nachname = node.Attributes["Surename"].InnerText;
                                            shooter.Verein = node.Attributes["Club"].InnerText;
                                            shooter.IsSelected = true;
                                            break;
                                        case "Disziplin":
                                            // Only disciplines 0 and 1 are handled. This path sets
                                            // TargetTyp only and leaves TargetProvider unchanged,
                                            // unlike the binary reader.
                                            switch (int.Parse(node.Attributes["Value"].InnerText))
                                            {
                                                //Luftgewehr
                                                case 0:
                                                    {
                                                        TargetTyp = Target.Luftgewehr10m;
                                                    }
                                                    break;
                                                //Luftpistole
                                                case 1:
                                                    {
                                                        TargetTyp = Target.Luftpistole10m;
                                                    }
                                                    break;
                                            }
                                            break;
                                        case "NoElridex":
                                            NoElridex = node.Attributes["Aktive"].InnerText == "1" ? true : false;
                                            break;
                                        case "Shots":
                                            foreach (XmlNode nodeShot in node.ChildNodes)
                                            {
                                                var shots = new List<ElementTrace>();

                                                //Alte Version
                                                if (Version == 1)
                                                {
                                                    foreach (XmlNode nodeTrace in nodeShot.ChildNodes)
                                                    {
                                                        // In Version 1 each child element is one trace with
                                                        // its time, X and Y rounded to two decimals, and its
                                                        // result; IsShot is true only when the attribute is
                                                        // "1".
                                                        ElementTrace elTrace = new ElementTrace(DateTime.Parse(nodeTrace.Attributes["Time"].InnerText),
                                                            Math.Round(CalcProvider.ConvertToDouble(nodeTrace.Attributes["X"].InnerText), 2),
                                                            Math.Round(CalcProvider.ConvertToDouble(nodeTrace.Attributes["Y"].InnerText), 2),
                                                            System.Drawing.Color.Blue,
                                                            false,
                                                            double.Parse(nodeTrace.Attributes["Result"].InnerText));
                                                        elTrace.IsShot = nodeTrace.Attributes["IsShot"] != null ? nodeTrace.Attributes["IsShot"].InnerText == "1" ? true : false : false;
                                                        // A missing AnlagenShotNr or a value of -1 means
                                                        // there is no Anlage record. Otherwise the record is
                                                        // read from the AnlagenShot attributes, and its
                                                        // match flag also goes onto the trace.
                                                        if (nodeTrace.Attributes["AnlagenShotNr"] != null && int.Parse(nodeTrace.Attributes["AnlagenShotNr"].InnerText) != -1)
                                                        {
                                                            AnlagenShot tempShot = new AnlagenShot();
                                                            tempShot.Nr = int.Parse(nodeTrace.Attributes["AnlagenShotNr"].InnerText);
                                                            tempShot.Match = bool.Parse(nodeTrace.Attributes["AnlagenShotMatch"].InnerText);
                                                            elTrace.IsMatch = tempShot.Match;
                                                            tempShot.X = CalcProvider.ConvertToDouble(nodeTrace.Attributes["AnlagenShotX"].InnerText);
                                                            tempShot.Y = CalcProvider.ConvertToDouble(nodeTrace.Attributes["AnlagenShotY"].InnerText);
                                                            //Prüfung auf alte Version !!!
                                                            if (tempShot.X == 0 && tempShot.Y == 0)
                                                            {
                                                                // When both Anlage coordinates are 0, the trace
                                                                // position is used instead.
                                                                tempShot.X = elTrace.X;
                                                                tempShot.Y = elTrace.Y;
                                                            }
                                                            tempShot.Result = CalcProvider.ConvertToDouble(nodeTrace.Attributes["AnlagenShotResult"].InnerText);
                                                            tempShot.Time = DateTime.Parse(nodeTrace.Attributes["AnlagenShotTime"].InnerText);
                                                            tempShot.TimeInSec = CalcProvider.ConvertToDouble(nodeTrace.Attributes["AnlagenShotTimeInSec"].InnerText);
                                                            elTrace.AnlagenShot = tempShot;
                                                        }
                                                        shots.Add(elTrace);
                                                    }
                                                }
                                                //Kompressionsversion
                                                else if (Version == 2)
                                                {
                                                    // In Version 2 the shot's Time attribute supplies
                                                    // only the date, with the time of day dropped. Each
                                                    // point's offset counts milliseconds from that
                                                    // midnight, not from the previous point.
                                                    DateTime dt = DateTime.Parse(nodeShot.Attributes["Time"].InnerText);
                                                    dt = new DateTime(dt.Year, dt.Month, dt.Day);

                                                    string points = nodeShot.Attributes["Points"].InnerText;
                                                    int pointActIndex = 0; //Position des akt. Zeichen´s im String
                                                    // Each point takes 12 hex characters, 4 for the time
                                                    // offset and 8 for the coordinates, and each pair is
                                                    // parsed as one byte, assembled in BitConverter
                                                    // order. Example: "E803" gives bytes E8 03, a 16-bit
                                                    // value of 1000, so the trace lies 1000 ms after
                                                    // midnight.
                                                    while (pointActIndex < points.Length)
                                                    {
                                                        byte[] t1 = new byte[4];
                                                        t1[0] = byte.Parse(points.Substring(pointActIndex, 2), System.Globalization.NumberStyles.HexNumber);
                                                        pointActIndex += 2;
                                                        t1[1] = byte.Parse(points.Substring(pointActIndex, 2), System.Globalization.NumberStyles.HexNumber);
                                                        pointActIndex += 2;

                                                        uint t = BitConverter.ToUInt16(t1, 0);
                                                        DateTime timer = dt.AddMilliseconds(t);

                                                        //Pixel
                                                        double x = 0, y = 0;
                                                        t1 = new byte[4];
                                                        t1[0] = byte.Parse(points.Substring(pointActIndex, 2), System.Globalization.NumberStyles.HexNumber);
                                                        pointActIndex += 2;
                                                        t1[1] = byte.Parse(points.Substring(pointActIndex, 2), System.Globalization.NumberStyles.HexNumber);
                                                        pointActIndex += 2;
                                                        t1[2] = byte.Parse(points.Substring(pointActIndex, 2), System.Globalization.NumberStyles.HexNumber);
                                                        pointActIndex += 2;
                                                        t1[3] = byte.Parse(points.Substring(pointActIndex, 2), System.Globalization.NumberStyles.HexNumber);
                                                        pointActIndex += 2;
                                                        // The low 16 bits are X and the high 16 bits Y, each
                                                        // read as a signed short and divided by 10. Example:
                                                        // hex "6400F6FF" gives c = 0xFFF60064, so x = 100 /
                                                        // 10 = 10.0 and y = -10 / 10 = -1.0.
                                                        uint c = BitConverter.ToUInt32(t1, 0);
                                                        x = (short)(c & ushort.MaxValue) / (double)10;
                                                        y = (short)(c >> 16) / (double)10;

                                                        ElementTrace tempTrace = new ElementTrace(timer, x, y, System.Drawing.Color.Blue, true, -1);
                                                        shots.Add(tempTrace);
                                                    }
                                                    // ShotIndex is a position in this shot's trace list;
                                                    // the trace at that position is marked as the shot
                                                    // and gets the Result attribute.
                                                    var shotIndex = int.Parse(nodeShot.Attributes["ShotIndex"].InnerText);
                                                    var shotResult = CalcProvider.ConvertToDouble(nodeShot.Attributes["Result"].InnerText);

                                                    shots[shotIndex].IsShot = true;
                                                    shots[shotIndex].Result = shotResult;

                                                    //Anlagenschuss
                                                    #region Anlage
                                                    if (nodeShot.Attributes["Anlage"] != null)
                                                    {
                                                        // The Anlage attribute is a fixed-width string: 3
                                                        // digits for the shot number, 1 match digit, X and Y
                                                        // in twentieths of 4 characters each (5 when
                                                        // starting with '-'), 3 digits for the result in
                                                        // tenths, and 9 digits HHmmssfff for the time on the
                                                        // shot's date. Example: "0121" + "0100" + "-0040" +
                                                        // "095" + "143005250" gives number 12, match, X 5.0,
                                                        // Y -2.0, result 9.5 and time 14:30:05.250.
                                                        string anlage = nodeShot.Attributes["Anlage"].InnerText;
                                                        var iSchussMatch = 0;

                                                        AnlagenShot tempAnlShot = new AnlagenShot();
                                                        {
                                                            tempAnlShot.Nr = int.Parse(anlage.Substring(iSchussMatch, 3));
                                                            iSchussMatch += 3;
                                                            tempAnlShot.Match = anlage.Substring(iSchussMatch, 1) == "1" ? true : false;
                                                            shots[shotIndex].IsMatch = tempAnlShot.Match;
                                                            iSchussMatch += 1;
                                                            double x1 = 0, y1 = 0;
                                                            if (anlage[iSchussMatch] != '-')
                                                            {
                                                                x1 = int.Parse(anlage.Substring(iSchussMatch, 4)) / (double)20;
                                                                iSchussMatch += 4;
                                                            }
                                                            else
                                                            {
                                                                x1 = int.Parse(anlage.Substring(iSchussMatch, 5)) / (double)20;
                                                                iSchussMatch += 5;
                                                            }
                                                            if (anlage[iSchussMatch] != '-')
                                                            {
                                                                y1 = int.Parse(anlage.Substring(iSchussMatch, 4)) / (double)20;
                                                                iSchussMatch += 4;
                                                            }
                                                            else
                                                            {
                                                                y1 = int.Parse(anlage.Substring(iSchussMatch, 5)) / (double)20;
                                                                iSchussMatch += 5;
                                                            }

                                                            tempAnlShot.X = x1;
                                                            tempAnlShot.Y = y1;

                                                            tempAnlShot.Result = int.Parse(anlage.Substring(iSchussMatch, 3)) / (double)10;
                                                            iSchussMatch += 3;

                                                            string time = anlage.Substring(iSchussMatch, 9);
                                                            tempAnlShot.Time = new DateTime(dt.Year, dt.Month, dt.Day, int.Parse(time.Substring(0, 2)), int.Parse(time.Substring(2, 2)), int.Parse(time.Substring(4, 2)), int.Parse(time.Substring(6, 3)));

                                                            shots[shotIndex].AnlagenShot = tempAnlShot;
                                                        }
                                                    }
                                                    #endregion
                                                }
                                                // The trace list is added under the Nr attribute,
                                                // and for any Version other than 1 or 2 it stays
                                                // empty. A repeated Nr makes Dictionary.Add throw.
                                                lRes.Shots.Add(int.Parse(nodeShot.Attributes["Nr"].InnerText), shots);
                                            }
                                            break;
                                    }
                                }
                            }
                            #endregion
                        }
                    }
                }
            }
            return lRes;
        }
    }
}
