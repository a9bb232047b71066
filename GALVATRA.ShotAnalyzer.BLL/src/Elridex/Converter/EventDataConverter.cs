using GALVATRA.ShotAnalyzer.BE;

namespace GALVATRA.ShotAnalyzer.BLL.Elridex.Converter
{
    /// <summary>
    /// The body of an event (GolfShotResult) packet: Timer i64 | PowerOffTimer i32 | PowerState u16.
    /// The in/down event carries 12 or 14 bytes (with or without PowerState, the 16-bit word whose
    /// bits 13-15 are the flags), release and out/up none; a field the body lacks stays zero.
    /// </summary>
    public class EventDataConverter : BaseConverter
    {
        protected override object Convert(object parameter)
        {
            return new ElridexWifiEventData
            {
                Timer = this.ReadInt64(),
                PowerOffTimer = this.ReadInt32(),
                PowerState = this.ReadUInt16()
            };
        }
    }
}
