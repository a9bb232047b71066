using System;

namespace Bravorio.Communication.BravorioApi.Contracts
{
    /// <summary>
    /// An RCI message from a device, as the server hands it to its clients. Messages the server
    /// cannot decode stay of this class; the others are its subclasses. Every class keeps a public
    /// parameterless constructor and setters, since the client rebuilds them from JSON.
    /// </summary>
    public class RCIUnknown
    {
        public RCIUnknown()
        {
        }

        protected RCIUnknown(BravorioDevice device)
        {
            Device = device;
        }

        public RCIUnknown(BravorioDevice device, string rciMessage, int rciCode)
            : this(device)
        {
            RCIMessage = rciMessage;
            RCICode = rciCode;
        }

        /// <summary>
        /// The sending device.
        /// </summary>
        public BravorioDevice Device { get; set; }

        /// <summary>
        /// The message as hex text, e.g. "00 41 00 05".
        /// </summary>
        public string RCIMessage { get; set; }

        /// <summary>
        /// The command code (low 14 bits of the first word), where the class alone does not tell it.
        /// </summary>
        public int RCICode { get; set; }

        public bool IsEnquiry { get; set; }

        public bool IsAcknowledge { get; set; }
    }

    public class RCIShooterID : RCIUnknown
    {
        public RCIShooterID()
        {
        }

        public RCIShooterID(BravorioDevice device)
            : base(device)
        {
        }

        public uint ShooterID { get; set; }
    }

    public class RCIIdleMessage : RCIUnknown
    {
        public RCIIdleMessage()
        {
        }

        public RCIIdleMessage(BravorioDevice device)
            : base(device)
        {
        }

        /// <summary>
        /// The sequence number the device gives its next log entry.
        /// </summary>
        public int NextEventOrdinal { get; set; }

        public int SeqNrOfLastShootHeader { get; set; }

        public int CurrentTarget { get; set; }

        public BravorioApiConstants.FireKind CurrentFireKind { get; set; }
    }

    public class RCIIdentificationID : RCIUnknown
    {
        public RCIIdentificationID()
        {
        }

        public RCIIdentificationID(BravorioDevice device, string identificationID)
            : base(device)
        {
            IdentificationID = identificationID;
        }

        public string IdentificationID { get; set; }
    }

    public class RCIME931StatusChanged : RCIUnknown
    {
        public RCIME931StatusChanged()
        {
        }

        public RCIME931StatusChanged(BravorioDevice device, BravorioApiConstants.ME931Status status)
            : base(device)
        {
            Status = status;
        }

        public BravorioApiConstants.ME931Status Status { get; set; }
    }

    public class RCILogCleared : RCIUnknown
    {
        public RCILogCleared()
        {
        }

        public RCILogCleared(BravorioDevice device)
            : base(device)
        {
        }
    }

    public class RCITargetChanged : RCIUnknown
    {
        public RCITargetChanged()
        {
        }

        public RCITargetChanged(BravorioDevice device)
            : base(device)
        {
        }

        public int CurrentTarget { get; set; }

        public BravorioApiConstants.FireKind CurrentFireKind { get; set; }
    }

    public class RCIGetPracticeName : RCIUnknown
    {
        public RCIGetPracticeName()
        {
        }

        public RCIGetPracticeName(BravorioDevice device)
            : base(device)
        {
        }

        public int ExternalNumber { get; set; }
    }

    public class RCIBarcode : RCIUnknown
    {
        public RCIBarcode()
        {
        }

        public RCIBarcode(BravorioDevice device)
            : base(device)
        {
        }
    }

    /// <summary>
    /// A shot as the target reports it at once: code 1020 (RT shot) or 2000 (short shot, whose
    /// coordinates are NaN when they could not be computed).
    /// </summary>
    public class RCIRawShot : RCIUnknown
    {
        public RCIRawShot()
        {
        }

        public RCIRawShot(BravorioDevice device, int rciCode)
            : base(device, null, rciCode)
        {
        }

        public DateTime TimeStamp { get; set; }

        public float XCoordinate { get; set; }

        public float YCoordinate { get; set; }

        public float Speed { get; set; }

        public int Attributes { get; set; }

        public int LogicalTargetIndex { get; set; }

        public int OverTime { get; set; }

        public TICType TIC { get; set; }

        public byte MIX { get; set; }
    }
}
