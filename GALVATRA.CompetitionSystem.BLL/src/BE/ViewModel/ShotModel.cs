/*
 * Transports one shot with number, position, time, result, series, match flag and optional trace
 * data.
 */
using System;

namespace GALVATRA.CompetitionSystem.BLL.BE.ViewModel
{
    public class ShotModel
    {
        /// <summary>
        /// Each new model gets a fresh TransferShotId. An existing identity is kept only if a
        /// caller or deserializer assigns it afterwards.
        /// </summary>
        public ShotModel()
        {
            TransferShotId = Guid.NewGuid();
        }

        public long Id { get; set; }

        public Guid TransferShotId { get; set; }

        public long CompetitionShooterId { get; set; }

        public int Number { get; set; }

        public double PositionX { get; set; }

        public double PositionY { get; set; }

        public DateTimeOffset Timestamp { get; set; }

        public double Result { get; set; }

        public int Serie { get; set; }

        public bool IsMatch { get; set; }

        /// <summary>
        /// Not initialized here, so it is null when no trace data is supplied.
        /// </summary>
        public ElridexDataModel ElridexData { get; set; }
    }
}
