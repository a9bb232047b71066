/*
 * Records one shot by a competition shooter: series, number, score value, X and Y position,
 * timestamp, match and inner-ten flags, a TransferShotId GUID and attached ElridexData records.
 */
using System;
using System.Collections.Generic;

namespace GALVATRA.CompetitionSystem.BLL.BE
{
    public class Shot
    {
        /// <summary>
        /// ElridexDatas starts empty, so a new shot can collect payload records directly.
        /// </summary>
        public Shot()
        {
            ElridexDatas = new HashSet<ElridexData>();
        }

        public long Id { get; set; }

        public long CompetitionShooterId { get; set; }

        public bool IsMatch { get; set; }

        public int Serie { get; set; }

        public DateTimeOffset Timestamp { get; set; }

        /// <summary>
        /// The view model carries this number as ShotModel.Result.
        /// </summary>
        public double Value { get; set; }

        public double PositionX { get; set; }

        public double PositionY { get; set; }

        public int Number { get; set; }

        public bool IsInnerTen { get; set; }

        public Guid TransferShotId { get; set; }

        public virtual CompetitionShooter CompetitionShooter { get; set; }

        public virtual ICollection<ElridexData> ElridexDatas { get; set; }
    }
}
