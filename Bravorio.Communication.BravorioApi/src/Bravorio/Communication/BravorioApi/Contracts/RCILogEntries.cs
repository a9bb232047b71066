using System;

namespace Bravorio.Communication.BravorioApi.Contracts
{
    /// <summary>
    /// An entry of a device's log (code 60), as it is sent live or on a recovery request.
    /// </summary>
    public class RCILogEntry : RCIUnknown
    {
        /// <summary>
        /// The kind byte of a log entry. Shot is the kind clients take as a recorded shot: the
        /// scored shot.
        /// </summary>
        public enum LogEventKind
        {
            PracticeHeader = 1,
            PracticeFooter = 2,
            GroupHeader = 3,
            GroupFooter = 4,
            ShotMissed = 5,
            ShotHit = 6,
            ShotScored = 7,
            ShotNotTransmitted = 8,
            StationDiagnostic = 9,
            Shot = ShotScored
        }

        public RCILogEntry()
        {
        }

        public RCILogEntry(BravorioDevice device)
            : base(device)
        {
        }

        public LogEventKind EventKind { get; set; }

        public DateTime TimeStamp { get; set; }

        public int SequenceNumber { get; set; }
    }

    public class RCILogShot : RCILogEntry
    {
        public RCILogShot()
        {
        }

        public RCILogShot(BravorioDevice device)
            : base(device)
        {
        }

        public int Attributes { get; set; }

        public string PrimaryScore { get; set; }

        public string SecondaryScore { get; set; }

        public int LogicalTargetIndex { get; set; }

        public int ShotNumber { get; set; }

        public float XCoordinate { get; set; }

        public float YCoordinate { get; set; }

        public int OverTime { get; set; }

        public int Calibre { get; set; }

        public int TargetPicture { get; set; }
    }

    public class RCILogPracticeHeader : RCILogEntry
    {
        /// <summary>
        /// The shooting position code (low nibble) as the device sends it.
        /// </summary>
        public enum PositionInfo
        {
        }

        public RCILogPracticeHeader()
        {
        }

        public RCILogPracticeHeader(BravorioDevice device)
            : base(device)
        {
        }

        public int PracticeSequenceNumber { get; set; }

        public int ExternalNumber { get; set; }

        public int WeaponType { get; set; }

        public PositionInfo Position { get; set; }

        public uint FirerID { get; set; }
    }

    public class RCILogPracticeFooter : RCILogEntry
    {
        public RCILogPracticeFooter()
        {
        }

        public RCILogPracticeFooter(BravorioDevice device)
            : base(device)
        {
        }

        public int PrimaryScore { get; set; }

        public int SecondaryScore { get; set; }
    }

    public class RCILogGroupHeader : RCILogEntry
    {
        public RCILogGroupHeader()
        {
        }

        public RCILogGroupHeader(BravorioDevice device)
            : base(device)
        {
        }

        public int GroupOrdinal { get; set; }

        public BravorioApiConstants.FireKind FireKind { get; set; }

        public int NumberOfRounds { get; set; }
    }

    public class RCILogGroupFooter : RCILogEntry
    {
        public RCILogGroupFooter()
        {
        }

        public RCILogGroupFooter(BravorioDevice device)
            : base(device)
        {
        }

        public int PrimaryScore { get; set; }

        public int SecondaryScore { get; set; }
    }

    public class RCILogDiagnostic : RCILogEntry
    {
        /// <summary>
        /// The diagnostic code as the device sends it.
        /// </summary>
        public enum DiagnosticType
        {
        }

        public RCILogDiagnostic()
        {
        }

        public RCILogDiagnostic(BravorioDevice device)
            : base(device)
        {
        }

        public DiagnosticType DiagnosticCode { get; set; }
    }
}
