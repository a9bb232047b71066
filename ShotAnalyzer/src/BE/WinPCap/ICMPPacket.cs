/*
 * Parses raw ICMP bytes into type, code, checksum and body, turns the body into a message object
 * chosen by the type byte, and writes such objects back to bytes. ICMPPacket's constructor slices
 * off the 4-byte header and hands the rest to the matching ICMPMessage subclass. GetBytes reverses
 * this: it takes the body from the message, derives the type from the message's class and writes a
 * one's-complement checksum over the assembled bytes. Empty catch blocks swallow parse failures,
 * so unread fields keep their defaults.
 */
using System;
using System.Linq;
using System.Text;

namespace ShotAnalyzer.BE.WinPCap
{
    public class ICMPPacket
    {

        /// <summary>
        /// These are filled by the parsing constructor, and GetBytes overwrites Type and Checksum.
        /// </summary>
        public byte Type;
        public byte Code;
        public ushort Checksum;
        public ICMPMessage Message;
        /// <summary>
        /// Holds the body after the 4-byte header; GetBytes replaces it with Message's bytes
        /// whenever Message is set.
        /// </summary>
        public byte[] PacketData;

        public ICMPPacket()
        {

        }

        /// <summary>
        /// Bytes 0 and 1 give type and code, bytes 2-3 the stored checksum, which is not verified,
        /// and the remaining bytes the body. A buffer shorter than 4 bytes throws inside the try,
        /// so PacketData stays null.
        /// </summary>
        public ICMPPacket(ref byte[] Packet)
        {
            try
            {
                //get inidividual portions of the packet

                Type = Packet[0];
                Code = Packet[1];
                // Read as a signed 16-bit value in host byte order, then reinterpreted as
                // unsigned.
                Checksum = (ushort)BitConverter.ToInt16(Packet, 2);

                PacketData = new byte[Packet.Length - 4];
                Buffer.BlockCopy(Packet, 4, PacketData, 0, Packet.Length - 4);
            }
            catch { }

            // Types without a case leave Message null, so GetBytes later keeps both PacketData and
            // the parsed Type unchanged.
            switch (Type)
            {
                case 0://echo reply
                    Message = new ICMPEchoReply(ref PacketData);
                    break;
                case 3://destination unreachable
                    Message = new ICMPDestinationUnreachable(ref PacketData);
                    break;
                case 4://source quench
                    Message = new ICMPSourceQuench(ref PacketData);
                    break;
                case 5://redirect request
                    Message = new ICMPRedirect(ref PacketData);
                    break;
                case 8://echo request
                    Message = new ICMPEcho(ref PacketData);
                    break;
                case 11://time exceeded
                    Message = new ICMPTimeExceeded(ref PacketData);
                    break;
                case 12://parameter problem
                    Message = new ICMPParameterProblem(ref PacketData);
                    break;
                case 13://timestamp request
                    Message = new ICMPTimestamp(ref PacketData);
                    break;
                case 14://timestamp reply
                    Message = new ICMPTimestampReply(ref PacketData);
                    break;
                case 15://information request
                    Message = new ICMPInformationRequest(ref PacketData);
                    break;
                case 16://information reply
                    Message = new ICMPInformationReply(ref PacketData);
                    break;
                default:
                    break;
            }
        }

        public byte[] GetBytes()
        {
            //get packet data
            if (Message != null)
                PacketData = Message.GetBytes();

            //get type from class name
            {
                // Each reply class derives from its request class, so it has to be tested first.
                // Code is never derived and is kept as set.
                if (Message is ICMPEchoReply)
                    Type = 0;
                else if (Message is ICMPDestinationUnreachable)
                    Type = 3;
                else if (Message is ICMPSourceQuench)
                    Type = 4;
                else if (Message is ICMPRedirect)
                    Type = 5;
                else if (Message is ICMPEcho)
                    Type = 8;
                else if (Message is ICMPTimeExceeded)
                    Type = 11;
                else if (Message is ICMPParameterProblem)
                    Type = 12;
                else if (Message is ICMPTimestampReply)
                    Type = 14;
                else if (Message is ICMPTimestamp)
                    Type = 13;
                else if (Message is ICMPInformationReply)
                    Type = 16;
                else if (Message is ICMPInformationRequest)
                    Type = 15;
            }


            // An absent body yields a bare 4-byte header.
            if (PacketData == null)
                PacketData = new byte[0];

            
            byte[] Packet = new byte[4 + PacketData.Length];

            //convert the values to byte arrays
            Packet[0] = Type;
            Packet[1] = Code;
            // The checksum slot is zeroed before summing, as ICMP requires, so the sum covers the
            // packet with that field as zero.
            Buffer.BlockCopy(BitConverter.GetBytes((Int16)0), 0, Packet, 2, 2);//just create a space, for checksum value at a later stage
            Buffer.BlockCopy(PacketData, 0, Packet, 4, PacketData.Length);

            //get checksum, set index to only the length of the array less 1 (as we start from 0)
            Checksum = GetChecksum(ref Packet, 0, Packet.Length - 1);

            //set the checksum portions of the array
            Buffer.BlockCopy(BitConverter.GetBytes((Int16)Checksum), 0, Packet, 2, 2);

            return Packet;
        }

        /// <summary>
        /// Sums 16-bit words from start through end inclusive. Pairs are read while i &lt; end, and
        /// if the loop stops exactly on end, meaning an odd byte count, that byte is added alone.
        /// For 9 bytes (end 8), words at 0, 2, 4 and 6 are summed plus byte 8; for 8 bytes (end 7),
        /// the pair at 6 already covers byte 7. Carries are then folded in, so 0x12345 becomes
        /// 0x2346, and the result is inverted.
        /// </summary>
        public ushort GetChecksum(ref byte[] Packet, int start, int end)
        {
            UInt32 checksum = 0;

            //get the checksum
            int i;
            for (i = start; i < end; i += 2)
            {
                // The ushort cast turns a negative Int16 into 0..65535 before widening, so no word
                // is sign-extended.
                checksum += (ushort)BitConverter.ToInt16(Packet, i);
            }

            if (i == end)
                checksum += Packet[end];

            //add 16-bit blocks
            while ((checksum >> 16) != 0)
                checksum = (checksum & 0xFFFF) + (checksum >> 16);

            //return check sum
            return (ushort)~checksum;
        }
    }

    //this class just defines the ICMP message portion of the packet
    //all ICMP messages should extend on this class to expand on the packet
    public abstract class ICMPMessage
    {
        /// <summary>
        /// Returns the body that follows the 4-byte header, to which ICMPPacket.GetBytes prepends
        /// type, code and checksum.
        /// </summary>
        public abstract byte[] GetBytes();
    }

    #region message with IP header
    /// <summary>
    /// Base for bodies made of 4 bytes that are skipped on read and written as zeros, followed by
    /// bytes that are also parsed into IP.
    /// </summary>
    public class ICMPIPHeaderReply : ICMPMessage
    {
        public IPPacket IP;
        public byte[] Data;

        public ICMPIPHeaderReply()
        {

        }

        /// <summary>
        /// Data gets everything after the first 4 body bytes, and IP is built from that same array.
        /// A body under 4 bytes throws inside the try, leaving both null.
        /// </summary>
        public ICMPIPHeaderReply(ref byte[] Packet)
        {
            try
            {
                //get inidividual portions of the packet
                Data = new byte[Packet.Length - 4];
                Buffer.BlockCopy(Packet, 4, Data, 0, Data.Length);

                IP = new IPPacket(ref Data);
            }
            catch { }
        }

        /// <summary>
        /// Only Data is written, and IP is not read here.
        /// </summary>
        public override byte[] GetBytes()
        {
            if (Data == null)
                Data = new byte[0];

            byte[] Packet = new byte[4 + Data.Length];

            //convert the values to byte arrays
            Buffer.BlockCopy(Data, 0, Packet, 4, Data.Length);

            return Packet;
        }
    }
    #endregion

    #region message with identifier and sequence number
    /// <summary>
    /// Identifier and sequence number fill the first 4 body bytes, and the rest is handled as ASCII
    /// text.
    /// </summary>
    public class ICMPEcho : ICMPMessage
    {
        public string Data;
        public ushort Identifier;
        public ushort SequenceNumber;

        public ICMPEcho()
        {

        }

        public ICMPEcho(ref byte[] Packet)
        {
            try
            {
                //get inidividual portions of the packet
                Identifier = (ushort)BitConverter.ToInt16(Packet, 0);
                SequenceNumber = (ushort)BitConverter.ToInt16(Packet, 2);

                // ASCII decodes one character per byte, so Data.Length equals the payload byte
                // count.
                Data = Encoding.ASCII.GetString(Packet, 4, Packet.Length - 4);
            }
            catch { }
        }

        public override byte[] GetBytes()
        {
            if (Data == null)
                Data = "";

            // ASCII encodes one byte per character, so 4 + Data.Length is the exact size; Data
            // "abc" gives 7 bytes.
            byte[] Packet = new byte[4 + Data.Length];

            //convert the values to byte arrays
            Buffer.BlockCopy(BitConverter.GetBytes((Int16)Identifier), 0, Packet, 0, 2);
            Buffer.BlockCopy(BitConverter.GetBytes((Int16)SequenceNumber), 0, Packet, 2, 2);
            Buffer.BlockCopy(Encoding.ASCII.GetBytes(Data), 0, Packet, 4, Data.Length);

            return Packet;
        }
    }

    /// <summary>
    /// Has the same layout as ICMPEcho; only its class lets ICMPPacket tell type 0 from type 8.
    /// </summary>
    public class ICMPEchoReply : ICMPEcho
    {
        public ICMPEchoReply()
        {

        }

        public ICMPEchoReply(ref byte[] Packet)
            : base(ref Packet)
        {

        }
    }
    #endregion

    #region messages with unused space
    /// <summary>
    /// Adds no fields, and CodeEnum numbers the codes from 0 in declaration order, with
    /// NetUnreachable as 0.
    /// </summary>
    public class ICMPDestinationUnreachable : ICMPIPHeaderReply
    {
        public enum CodeEnum
        {
            NetUnreachable,
            HostUnreachable,
            ProtocolUnreachable,
            PortUnreachable,
            FragmentationNeededAndDFSet,
            SourceRouteFailed
        }

        public ICMPDestinationUnreachable()
        {

        }

        public ICMPDestinationUnreachable(ref byte[] Packet)
            : base(ref Packet)
        {

        }
    }

    /// <summary>
    /// Keeps its base's layout unchanged and exists only so the class maps to type 4.
    /// </summary>
    public class ICMPSourceQuench : ICMPIPHeaderReply
    {
        public ICMPSourceQuench()
        {

        }

        public ICMPSourceQuench(ref byte[] Packet)
            : base(ref Packet)
        {

        }
    }

    /// <summary>
    /// Keeps its base's layout; CodeEnum gives TimeToLiveExceededInTransit 0 and
    /// FragmentReassemblyTimeExceeded 1.
    /// </summary>
    public class ICMPTimeExceeded : ICMPIPHeaderReply
    {
        public enum CodeEnum
        {
            TimeToLiveExceededInTransit,
            FragmentReassemblyTimeExceeded
        }

        public ICMPTimeExceeded()
        {

        }

        public ICMPTimeExceeded(ref byte[] Packet)
            : base(ref Packet)
        {

        }
    }

    /// <summary>
    /// The body is a one-byte Pointer and three bytes skipped on read and written as zero, followed
    /// by Data.
    /// </summary>
    public class ICMPParameterProblem : ICMPMessage
    {
        public byte Pointer;
        public byte[] Data;

        public ICMPParameterProblem()
        {

        }

        /// <summary>
        /// A body of 1 to 3 bytes throws after Pointer is read, so Pointer is set while Data stays
        /// null.
        /// </summary>
        public ICMPParameterProblem(ref byte[] Packet)
        {
            try
            {
                //get inidividual portions of the packet
                Pointer = Packet[0];

                Data = new byte[Packet.Length - 4];
                Buffer.BlockCopy(Packet, 4, Data, 0, Packet.Length - 4);
            }
            catch { }
        }

        public override byte[] GetBytes()
        {
            if (Data == null)
                Data = new byte[0];

            byte[] Packet = new byte[4 + Data.Length];

            //convert the values to byte arrays
            Packet[0] = Pointer;
            Buffer.BlockCopy(Data, 0, Packet, 4, Data.Length);

            return Packet;
        }
    }
    #endregion

    #region messages with unused space plus timestamps
    /// <summary>
    /// Adds nothing to its base, so only its class separates type 14 from type 13.
    /// </summary>
    public class ICMPTimestampReply : ICMPTimestamp
    {
        public ICMPTimestampReply()
        {

        }

        public ICMPTimestampReply(ref byte[] Packet)
            : base(ref Packet)
        {

        }
    }
    #endregion

    #region messages with unused space, identifier and sequence number
    /// <summary>
    /// The body is only identifier and sequence number, and any bytes past the first 4 are ignored
    /// on read and not written.
    /// </summary>
    public class ICMPInformationRequest : ICMPMessage
    {
        public ushort Identifier;
        public ushort SequenceNumber;

        public ICMPInformationRequest()
        {

        }

        public ICMPInformationRequest(ref byte[] Packet)
        {
            try
            {
                //get inidividual portions of the packet
                Identifier = (ushort)BitConverter.ToInt16(Packet, 0);
                SequenceNumber = (ushort)BitConverter.ToInt16(Packet, 2);
            }
            catch { }
        }

        public override byte[] GetBytes()
        {
            // Always produces a fixed 4-byte body.
            byte[] Packet = new byte[4];

            //convert the values to byte arrays
            Buffer.BlockCopy(BitConverter.GetBytes((Int16)Identifier), 0, Packet, 0, 2);
            Buffer.BlockCopy(BitConverter.GetBytes((Int16)SequenceNumber), 0, Packet, 2, 2);

            return Packet;
        }
    }

    /// <summary>
    /// Only its class distinguishes type 16 from type 15.
    /// </summary>
    public class ICMPInformationReply : ICMPInformationRequest
    {
        public ICMPInformationReply()
        {

        }

        public ICMPInformationReply(ref byte[] Packet)
            : base(ref Packet)
        {

        }
    }
    #endregion
}
