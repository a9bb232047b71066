using System;
using System.Text;
using System.Net;

namespace ShotAnalyzer.BE.WinPCap
{
    public class UDPPacket
    {
        #region Default Constructor
        public UDPPacket()
        {

        }
        #endregion

        #region Overloaded Constructor

        public UDPPacket(ref byte[] Packet)
        {
            try
            {

                //Extract the Source Port Number
                this.SourcePort = ((UInt16)(IPAddress.NetworkToHostOrder(
                    BitConverter.ToInt16(Packet, 0))));
                //Extract the Destination port number
                this.DestinationPort = ((UInt16)(IPAddress.NetworkToHostOrder(
                    BitConverter.ToInt16(Packet, 2))));
                //Extract the length of the UDP datagram
                this.Length = ((UInt16)(IPAddress.NetworkToHostOrder(
                    BitConverter.ToInt16(Packet, 4))));
                //Extract the checksum
                this.Checksum = ((UInt16)(IPAddress.NetworkToHostOrder(
                    BitConverter.ToInt16(Packet, 6))));


                //Copy the data portion into the payload
                this.PacketData = new Byte[Packet.Length - 8];
                Buffer.BlockCopy(Packet, 8, PacketData, 0, Packet.Length - 8);
            }
            catch
            {
            }
        }
        #endregion

        #region GetBytes Method
        public byte[] GetBytes(ref IPAddress SourceAddress,
            ref IPAddress DestinationAddress)
        {

            //This method returns a byte array representation of the UDPPacket
            //The byte array conversion is performed with consideration to network
            //byte ordering. - this may be more intuitive if you call the method
            //as "ToNetworkOrder"

            if (PacketData == null)
                PacketData = new Byte[0];

            //Create a byte array to return
            Byte[] PacketBytes = new Byte[8 + PacketData.Length];


            Buffer.BlockCopy(BitConverter.GetBytes(IPAddress.HostToNetworkOrder
                ((Int16)SourcePort)), 0, PacketBytes, 0, 2);


            Buffer.BlockCopy(BitConverter.GetBytes(IPAddress.HostToNetworkOrder
                ((Int16)DestinationPort)), 0, PacketBytes, 2, 2);

            Buffer.BlockCopy(BitConverter.GetBytes(IPAddress.HostToNetworkOrder
                ((Int16)Length)), 0, PacketBytes, 4, 2);

            //checksum pseudo-header
            //0      7 8     15 16    23 24    31
            //+--------+--------+--------+--------+
            //|          source address           |
            //+--------+--------+--------+--------+
            //|        destination address        |
            //+--------+--------+--------+--------+
            //|  zero  |protocol|   UDP length    |
            //+--------+--------+--------+--------+

            Buffer.BlockCopy(BitConverter.GetBytes((Int16)0), 0, PacketBytes, 6, 2);


            //Copy the data portion into the payload
            Buffer.BlockCopy(PacketData, 0, PacketBytes, 8, PacketData.Length);

            //Before we return lets calculate a checksum and poke it back in
            //the datagram

            Checksum = this.GetChecksum(ref PacketBytes, 0, 7,
                ref SourceAddress, ref DestinationAddress);
            Buffer.BlockCopy(BitConverter.GetBytes((Int16)(Checksum)), 0, PacketBytes, 6, 2);


            //Return the packet to the caller

            return PacketBytes;
        }

        public UInt16 GetChecksum(ref Byte[] Packet,
            int start, int end,
            ref IPAddress SourceAddress, ref IPAddress DestinationAddress)
        {

            Byte[] PseudoPacket = new Byte[12 + Packet.Length];

            //Now build the pseudoheader - which will be a byte buffer
            //if we consider the buffer as in word size (16) chunks - the
            //pseudo header will be in the order of the fields as exhibited
            //above - we can just copy the source and destination address
            //into the packet buffer - as the position is consistent with the
            //byte order of the pseudo header requirements

            Buffer.BlockCopy(SourceAddress.GetAddressBytes(), 0, PseudoPacket, 0, 4);
            Buffer.BlockCopy(DestinationAddress.GetAddressBytes(), 0, PseudoPacket, 4, 4);

            PseudoPacket[8] = (Byte)0;
            PseudoPacket[9] = (Byte)17;

            Buffer.BlockCopy(BitConverter.GetBytes(IPAddress.HostToNetworkOrder(
                (Int16)Packet.Length)), 0, PseudoPacket, 10, 2);

            Buffer.BlockCopy(Packet, 0, PseudoPacket, 12, Packet.Length);



            //Now with a psuedo-packet populated - we will call our checksum generator



            return (IPPacket.GetChecksum(ref PseudoPacket, 0, PseudoPacket.Length - 1));
        }
        #endregion

        #region Variables

        //Since a UDP packet is encapsulated within an IP packet
        //These fields contain the data within the packet
        public UInt16 SourcePort;	// optional
        public UInt16 DestinationPort;
        public UInt16 Length;
        public UInt16 Checksum;		// optional

        //This contains any data within the packet
        public Byte[] PacketData;

        #endregion
    }
}
