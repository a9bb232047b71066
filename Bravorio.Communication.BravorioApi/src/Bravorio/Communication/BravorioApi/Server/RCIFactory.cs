/*
 * Converts a RemoteCommand into a typed RCI message object. The hex parameter becomes a byte array
 * whose first two bytes hold a command code plus enquiry and acknowledge flag bits, and the sender
 * device is parsed out of the command's logical source. HasRequiredLength checks the minimum byte
 * count for the code before any payload is read, so the case bodies in GenerateRCI can index fixed
 * offsets. Codes that are too short or not recognised become a generic RCIUnknown. Log events
 * (code 60) go to GenerateLogEntry, whose per-kind minimum length comes from LogEntryLength.
 */
using System;
using Bravorio.Communication.Common;
using Bravorio.Communication.BravorioApi.Contracts;
using Bravorio.Common;
using System.Globalization;
using Bravorio.Common.Calculations;

namespace Bravorio.Communication.BravorioApi.Server
{
    public class RCIFactory
    {
        public static RCIUnknown GenerateRCI(RemoteCommand command)
        {
            if (command == null)
            {
                throw new ArgumentNullException("command");
            }
            RCIUnknown rciMsg = null;
            byte[] commandData = BinaryConversions.HexStringToBytes(command.Parameter);
            // Fewer than two bytes gives code 0; HasRequiredLength then needs 2 bytes and fails,
            // so such input ends in the default RCIUnknown branch.
            int commandCode = commandData.Length >= 2 ? ConvertHelper.ToUshort(commandData, 0) : 0;
            // Bit 14 marks an enquiry, bit 15 an acknowledge, and the low 14 bits are the actual
            // code. For example, 0x4041 is an enquiry with code 65 after masking.
            bool isEnquiry = (commandCode & 0x4000) > 0;
            bool isAcknowledge = (commandCode & 0x8000) > 0;
            commandCode &= 0x3FFF;
            // The third backslash-separated segment must hold the IP, then an 'S' port and an 'N'
            // port, each preceded by one separator character. Fewer segments, or a missing letter,
            // makes the indexing or Substring throw.
            string[] logSourceSplit = command.LogicalSource.Split('\\');
            int indexN = logSourceSplit[2].LastIndexOf('N');
            int indexS = logSourceSplit[2].LastIndexOf('S');
            string senderIP = logSourceSplit[2].Substring(0, indexS - 1);
            byte senderPortN = 0;
            byte senderPortS = 0;
            // A port that does not parse as a byte is left at 0 rather than failing the command.
            Byte.TryParse(logSourceSplit[2].Substring(indexN + 1), out senderPortN);
            Byte.TryParse(logSourceSplit[2].Substring(indexS + 1, indexN - indexS - 2), out senderPortS);
            BravorioDevice senderDevice = new BravorioDevice(senderPortS, senderPortN, senderIP);

            // A failed length check maps to -1, which no case matches, so the message falls
            // through to RCIUnknown instead of reading past the array end.
            switch (HasRequiredLength(commandCode, commandData) ? commandCode : -1)
            {
                case 1:
                    rciMsg = new RCIShooterID(senderDevice)
                    {
                        ShooterID =  ConvertHelper.ToUint(commandData, 2)
                    };
                    break;
                case 65:
                    RCIIdleMessage idleMsg = new RCIIdleMessage(senderDevice);
                    idleMsg.NextEventOrdinal = ConvertHelper.ToUshort(commandData, 2);
                    // The four bytes ensured by HasRequiredLength cover only NextEventOrdinal. The
                    // target fields are filled only when the longer 14-byte form is present.
                    if (commandData.Length >= 14)
                    {
                        idleMsg.SeqNrOfLastShootHeader = ConvertHelper.ToUshort(commandData, 8);
                        idleMsg.CurrentTarget = ConvertHelper.ToUshort(commandData, 10);
                        idleMsg.CurrentFireKind = (BravorioApiConstants.FireKind)ConvertHelper.ToUshort(commandData, 12);
                    }
                    rciMsg = idleMsg;
                    break;
                case 141: //0x8D
                    // Only the 2-byte header is guaranteed here (default length), so the string
                    // read starts at offset 2 on whatever bytes follow.
                    rciMsg = new RCIIdentificationID(senderDevice, ConvertHelper.ReadStringASCII(commandData, 2));
                    break;
                case 50: //0x32
                    // The status is the single byte at offset 2, which is why code 50 requires 3
                    // bytes.
                    rciMsg = new RCIME931StatusChanged(senderDevice, (BravorioApiConstants.ME931Status)commandData[2]);
                    break;
                case 33: //0x21
                    rciMsg = new RCILogCleared(senderDevice);
                    break;
                case 138: //0x8A
                    rciMsg = new  RCITargetChanged(senderDevice)
                    {
                        CurrentTarget = ConvertHelper.ToUshort(commandData, 2),
                        CurrentFireKind = (BravorioApiConstants.FireKind)ConvertHelper.ToUshort(commandData, 4)
                    };
                    break;
                case 2156: //0x86C - Get Practice Name
                    rciMsg = new RCIGetPracticeName(senderDevice) 
                    { 
                        ExternalNumber = ConvertHelper.ToUshort(commandData, 2) 
                    };
                    break;
                case 60: //0x3c
                    rciMsg = GenerateLogEntry(commandData, senderDevice);
                    break;
                case 1020: //0x3FC - Instructor RT Shot
                    // The highest offset read is 37 (MIX), matching the 38-byte minimum for code
                    // 1020.
                    RCIRawShot rtShotMsg = new RCIRawShot(senderDevice, commandCode);
                    uint timemarkRT = ConvertHelper.ToUint(commandData, 4);
                    System.DateTime dtRT = TimeFunctions.TimeMarkToTime(timemarkRT);
                    rtShotMsg.TimeStamp = dtRT;
                    rtShotMsg.XCoordinate = (float)ConvertHelper.MotorolaToDouble(commandData, 8);
                    rtShotMsg.YCoordinate = (float)ConvertHelper.MotorolaToDouble(commandData, 12);
                    rtShotMsg.Speed = (float)ConvertHelper.MotorolaToDouble(commandData, 16);
                    rtShotMsg.Attributes = ConvertHelper.ToUshort(commandData, 24);
                    rtShotMsg.LogicalTargetIndex = commandData[32];
                    rtShotMsg.OverTime = ConvertHelper.ToUshort(commandData, 34);
                    rtShotMsg.TIC = (TICType)commandData[36];
                    rtShotMsg.MIX = commandData[37];
                    rciMsg = rtShotMsg;
                    break;
                case 2000: //0x7D0 - Short Shot
                    RCIRawShot rswShotMsg = new RCIRawShot(senderDevice, commandCode);
                    uint timemark = ConvertHelper.ToUint(commandData, 18);
                    rswShotMsg.TimeStamp = TimeFunctions.TimeMarkToTime(timemark);
                    uint shotOvertime = ConvertHelper.ToUint(commandData, 14);
                    // The 32-bit overtime is clamped to the ushort range. For example, 70000
                    // becomes 65535, while 1200 passes through unchanged.
                    rswShotMsg.OverTime = shotOvertime > UInt16.MaxValue ? UInt16.MaxValue : (int)shotOvertime;
                    rswShotMsg.TIC = (TICType)commandData[22];
                    rswShotMsg.MIX = commandData[23];
                    rswShotMsg.LogicalTargetIndex = commandData[11];
                    // This format carries no speed, so it is set to zero.
                    rswShotMsg.Speed = 0.0f;
                    ushort shotAttributes = 0;
                    byte lmeShotAttributes = commandData[12];
                    // The position starts as NaN and stays so when the shot is flagged outside the
                    // area or conversion fails.
                    Coordinate shotPos = new Coordinate(double.NaN, double.NaN);
                    bool lmeConversionOK = false;
                    // The bits of the device attribute byte are translated into message attribute
                    // bits. For example, 0x40 yields 4096 + 2048 = 6144 and still attempts
                    // conversion, while 0xA0 yields 256 only.
                    if ((lmeShotAttributes & 0x20) == 0)
                    {   //the offset position is valid
                        shotAttributes += 4096;
                    }
                    if ((lmeShotAttributes & 0x40) != 0)
                    {   //must report a shot for the current target even if the shot is outside the target area
                        shotAttributes += 2048;
                    }
                    if ((lmeShotAttributes & 0x80) != 0)
                    {   //The shot is outside the area and cannot be reported
                        shotAttributes += 256;
                    }
                    else
                    {   //Conversion of LME offsets into BRAVORIO coordinates
                        // A NotImplementedException from the conversion is handled like a failed
                        // conversion. Any other exception propagates out of GenerateRCI.
                        try
                        {
                            lmeConversionOK = ShotCalculation.ProcessLMEShot(commandData, out shotPos);
                        }
                        catch (NotImplementedException) 
                        {
                            lmeConversionOK = false;
                            shotPos = new Coordinate(Double.NaN, Double.NaN);
                        }
                        if (!lmeConversionOK)
                        {   //The shot is outside the area and cannot be reported
                            shotAttributes += 256;
                        }
                    }
                    rswShotMsg.Attributes = shotAttributes;
                    rswShotMsg.XCoordinate = (float)shotPos.X;
                    rswShotMsg.YCoordinate = (float)shotPos.Y;

                    rciMsg = rswShotMsg;
                    break;
                default:
                    rciMsg = new RCIUnknown(senderDevice, command.Parameter, commandCode);
                    break;
            }
            // Every branch assigns rciMsg, so these common fields are set on all results,
            // including the raw hex parameter.
            rciMsg.RCIMessage = command.Parameter;
            rciMsg.IsEnquiry = isEnquiry;
            rciMsg.IsAcknowledge = isAcknowledge;
            return rciMsg;
        }

        /// <summary>
        /// Returns whether the byte array is long enough for every fixed offset the matching case
        /// reads. The default of 2 covers only the command code itself.
        /// </summary>
        private static bool HasRequiredLength(int commandCode, byte[] commandData)
        {
            int required;
            switch (commandCode)
            {
                case 1:
                case 138:
                    required = 6;
                    break;
                case 65:
                case 2156:
                    required = 4;
                    break;
                case 50:
                    required = 3;
                    break;
                case 60:
                    // Log entries need bytes 8 and 9 (event kind and extended attributes) before
                    // their kind-specific length can be chosen.
                    if (commandData.Length < 10)
                    {
                        return false;
                    }
                    required = LogEntryLength(commandData[8]);
                    break;
                case 1020:
                    required = 38;
                    break;
                case 2000:
                    required = 24;
                    break;
                default:
                    required = 2;
                    break;
            }
            return commandData.Length >= required;
        }

        /// <summary>
        /// Gives the minimum payload length per log event kind, each equal to one past the last
        /// byte GenerateLogEntry reads for that kind. The default of 10 covers the shared header:
        /// sequence at 2, timemark at 4, and kind and extended attributes at 8 and 9.
        /// </summary>
        private static int LogEntryLength(int eventKind)
        {
            switch (eventKind)
            {
                case (int)RCILogEntry.LogEventKind.PracticeHeader:
                    return 28;
                case (int)RCILogEntry.LogEventKind.PracticeFooter:
                case (int)RCILogEntry.LogEventKind.GroupFooter:
                    return 14;
                case (int)RCILogEntry.LogEventKind.GroupHeader:
                    return 13;
                case (int)RCILogEntry.LogEventKind.ShotMissed:
                case (int)RCILogEntry.LogEventKind.ShotHit:
                case (int)RCILogEntry.LogEventKind.ShotScored:
                case (int)RCILogEntry.LogEventKind.ShotNotTransmitted:
                    // Shots end with OverTime at offset 32. Calibre and TargetPicture at 34 to 37
                    // are optional and checked separately in GenerateLogEntry.
                    return 34;
                case (int)RCILogEntry.LogEventKind.StationDiagnostic:
                    return 12;
                default:
                    return 10;
            }
        }

        /// <summary>
        /// Assumes HasRequiredLength already accepted the array for this event kind. It builds the
        /// kind-specific subtype, then fills the shared header fields on whichever object was
        /// built.
        /// </summary>
        private static RCILogEntry GenerateLogEntry(byte[] commandData, BravorioDevice senderDevice)
        {
            int eventKind = commandData[8];
            int extendedAttr = commandData[9];
            int scoreTemp = 0;
            int score2Temp = 0;

            RCILogEntry result;
            switch (eventKind)
            {
                case (int)RCILogEntry.LogEventKind.PracticeHeader:
                    RCILogPracticeHeader header = new RCILogPracticeHeader(senderDevice)
                    {
                        PracticeSequenceNumber = ConvertHelper.ToUshort(commandData, 12),
                        ExternalNumber = ConvertHelper.ToUshort(commandData, 16),
                        WeaponType = commandData[22],
                        Position = (RCILogPracticeHeader.PositionInfo)(commandData[23] & 0x0F),
                        FirerID = ConvertHelper.ToUint(commandData, 24) % 1000000
                    };
                    result = header;
                    break;
                case (int)RCILogEntry.LogEventKind.PracticeFooter:
                    RCILogPracticeFooter pfooter = new RCILogPracticeFooter(senderDevice)
                    {
                        PrimaryScore = ConvertHelper.ToUshort(commandData, 10),
                        SecondaryScore = ConvertHelper.ToUshort(commandData, 12)
                    };
                    result = pfooter;
                    break;

                case (int)RCILogEntry.LogEventKind.GroupHeader:
                    RCILogGroupHeader groupheader = new RCILogGroupHeader(senderDevice)
                    {
                        GroupOrdinal = commandData[10],
                        FireKind = (BravorioApiConstants.FireKind)commandData[11],
                        NumberOfRounds = commandData[12]
                    };
                    result = groupheader;
                    break;
                case (int)RCILogEntry.LogEventKind.GroupFooter:
                    RCILogGroupFooter groupfooter = new RCILogGroupFooter(senderDevice)
                    {
                        PrimaryScore = ConvertHelper.ToUshort(commandData, 10),
                        SecondaryScore = ConvertHelper.ToUshort(commandData, 12)
                    };
                    result = groupfooter;
                    break;

                case (int)RCILogEntry.LogEventKind.ShotMissed:
                case (int)RCILogEntry.LogEventKind.ShotHit:
                case (int)RCILogEntry.LogEventKind.ShotScored:
                case (int)RCILogEntry.LogEventKind.ShotNotTransmitted:
                    RCILogShot shot = new RCILogShot(senderDevice);
                    shot.Attributes = ConvertHelper.ToUshort(commandData, 10);
                    scoreTemp = ConvertHelper.ToUshort(commandData, 12);
                    // The high nibble of the extended attributes selects tenths formatting for the
                    // primary score, and the low nibble does the same for the secondary score. For
                    // example, 105 prints as "10.5" when the flag is set and as "105" otherwise.
                    // The invariant culture keeps the decimal point a dot.
                    if ((extendedAttr & 0xF0) > 0)
                    {   //Whole part of score not in range 0..9
                        shot.PrimaryScore = String.Format(CultureInfo.InvariantCulture, "{0:0.0}", scoreTemp / 10.0F);
                    }
                    else
                    {
                        shot.PrimaryScore = String.Format(CultureInfo.InvariantCulture, "{0}", scoreTemp);
                    }
                    score2Temp = ConvertHelper.ToUshort(commandData, 14);
                    if ((extendedAttr & 0x0F) > 0)
                    {   //Whole part of score not in range 0..9
                        shot.SecondaryScore = String.Format(CultureInfo.InvariantCulture, "{0:0.0}", score2Temp / 10.0F);
                    }
                    else
                    {
                        shot.SecondaryScore = String.Format(CultureInfo.InvariantCulture, "{0}", score2Temp);
                    }
                    shot.LogicalTargetIndex = ConvertHelper.ToUshort(commandData, 16);
                    shot.ShotNumber = ConvertHelper.ToUshort(commandData, 18);
                    shot.XCoordinate = (float)ConvertHelper.MotorolaToDouble(commandData, 20);
                    shot.YCoordinate = (float)ConvertHelper.MotorolaToDouble(commandData, 24);
                    shot.OverTime = ConvertHelper.ToUshort(commandData, 32);
                    // Calibre and target picture are read only from the longer 38-byte form of a
                    // shot entry.
                    if (commandData.Length >= 38)
                    {
                        shot.Calibre = ConvertHelper.ToUshort(commandData, 34);
                        shot.TargetPicture = ConvertHelper.ToUshort(commandData, 36);
                    }
                    result = shot;
                    break;

                case (int)RCILogEntry.LogEventKind.StationDiagnostic:
                    RCILogDiagnostic diag = new RCILogDiagnostic(senderDevice)
                    {
                        DiagnosticCode = (RCILogDiagnostic.DiagnosticType)ConvertHelper.ToUshort(commandData, 10)
                    };
                    result = diag;
                    break;
                default:
                    // Unrecognised event kinds still get the shared header fields below, with the
                    // raw kind value cast to the enum.
                    result = new RCILogEntry(senderDevice);
                    break;
            }

            // The common header is read after the switch so that every subtype receives the same
            // sequence number, timestamp and event kind.
            uint timemark = ConvertHelper.ToUint(commandData, 4);
            DateTime timestamp = TimeFunctions.TimeMarkToTime(timemark);
            int seqNr = ConvertHelper.ToUshort(commandData, 2);

            result.EventKind = (RCILogEntry.LogEventKind)eventKind;
            result.TimeStamp = timestamp;
            result.SequenceNumber = seqNr;

            return result;
        }
    }
}
