/*
 * Carries one captured packet's raw bytes, an IP string and a timestamp to event handlers.
 */
using System;

namespace GALVATRA.ShotAnalyzer.BE.Events
{
	 public class SnifferEventArgs : EventArgs
	 {
        public byte[] PacketDatas { get; set; }

        public string IP{get;set;}

        public DateTime Time { get; set; }
	 }
}
