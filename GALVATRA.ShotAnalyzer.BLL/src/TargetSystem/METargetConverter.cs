/*
 * Parses a binary shot-target message held in PackedDatas into instance fields exposed through
 * read-only properties. Load fills PackedDatas from a file. Convert then reads a 24-byte security
 * block and a message type from offset 0. For an accepted version and emblem, it hands control to
 * one of three command handlers, and each handler picks one of three layout parsers. All parsers
 * share one running byte offset passed by ref, advance it field by field and sometimes jump to
 * fixed offsets, reading multi-byte integers as little-endian on any host. Parsed values stay in
 * the fields until a later Convert overwrites them.
 */
using GALVATRA.ShotAnalyzer.BLL.Provider;
using System;
using System.Drawing;
using System.IO;

namespace GALVATRA.ShotAnalyzer.BLL.TargetSystem
{
    /// <summary>
    /// Holds one message's decoded values and can be reused. Convert resets only the two packed
    /// flags, so every other field keeps its previous value until a parser overwrites it.
    /// </summary>
    public class METargetConverter
    {
        /// <summary>
        /// Static so that Mc5MaxBestSerieNo can use it. Static initializers run in textual order,
        /// so Mc5MaxBestSerieNo is 10 * 2 = 20, and Mc5MaxBestHitNo copies that 20.
        /// </summary>
        private static int Mc5MaxRankTeiler = 10;
        /// <summary>
        /// Sets the rank-function skip: each rank entry jumps Mc5MaxRangRingNo + 2 = 12 bytes.
        /// </summary>
        private int Mc5MaxRangRingNo = 10;
        /// <summary>
        /// The newer layouts hold Mc5MaxAimingNo + 1 = 9 rows of series and rank data. They hold
        /// only 8 rows of shoot angles, because that loop stops below this value.
        /// </summary>
        private int Mc5MaxAimingNo = 8;
        /// <summary>
        /// The older layout read by Mc5TargetData has Mc5MaxAimingNo_old + 1 = 4 rows of series.
        /// </summary>
        private int Mc5MaxAimingNo_old = 3;
        /// <summary>
        /// Columns of every series table. With 4 rows the older layout reads 24 values (96 bytes);
        /// with 9 rows the newer ones read 54 values (216 bytes).
        /// </summary>
        private int Mc5MaxSerieNo = 6;
        private int Mc5MaxCompetionHitNo = 60;
        private static int Mc5MaxBestSerieNo = Mc5MaxRankTeiler * 2;
        private int Mc5MaxBestHitNo = Mc5MaxBestSerieNo;
        private int Mc5MaxLigaSerieNo = 4;
        private int Mc5MaxLigaStecherNo = 10;
        /// <summary>
        /// Long text fields occupy Mc5LWSize + 1 = 36 bytes each, as for club, shooter and the ID
        /// texts.
        /// </summary>
        private int Mc5LWSize = 35;
        /// <summary>
        /// Short text fields occupy Mc5SWSize + 1 = 20 bytes each, as for match class, team and
        /// discipline.
        /// </summary>
        private int Mc5SWSize = 19;

        /// <summary>
        /// Used only by the two newer parsers, which pass caught exceptions to it.
        /// </summary>
        private readonly LoggerProvider loggerProvider;
        /// <summary>
        /// calcProvider and targetProvider are used only by the hit loop of the 01-03-00-00 layout
        /// to compute each hit's result.
        /// </summary>
        private readonly CalcProvider calcProvider;
        private readonly TargetProvider targetProvider;

        private int mAimingIndex;
        private int mAimingIndexEsc;
        private int mContext;
        private int mContextEsc;
        private int mContextEscExt;
        /// <summary>
        /// Set only by the newer parsers. The older layout reads no creation time, so after an
        /// older-layout parse this keeps its earlier value.
        /// </summary>
        private DateTime mCreation;
        private string mEmblem;
        /// <summary>
        /// In the 01-03-00-00 layout this also serves as the previous hit number while the hit list
        /// is walked.
        /// </summary>
        private int mHitNo;
        private int mStartHitNo;
        private DateTime mHitTime;
        private bool mIsShotTimeWrong;
        private long mID;
        /// <summary>
        /// Stays true until a parser reads an aiming index; an odd index sets it to false.
        /// </summary>
        private bool mIsProbe = true;
        private bool mIsTargetPacked;
        private bool mIsTargetPackedS;
        private double mLastHitResult;
        private MsgTyp mMsgTyp;
        private int mRangeNo;
        private int mRemainingTime;
        private int mRemainingTimeEsc;
        /// <summary>
        /// Each parser reallocates this with 4 or 9 rows depending on the layout.
        /// </summary>
        private int[,] mSerien;
        private string mSignature;
        private int mSource;
        private DateTime mStart;
        private DateTime mTimeStamp;
        private int mTimingMode;
        private int mTimingModeEsc;
        private DateTime mTimingRepeat;
        private double mTotal;
        private string mVersion;
        private int mX;
        private int mY;

        public METargetConverter(LoggerProvider loggerProvider, CalcProvider calcProvider, TargetProvider targetProvider)
        {
            this.loggerProvider = loggerProvider;
            this.calcProvider = calcProvider;
            this.targetProvider = targetProvider;
        }

        /// <summary>
        /// Raw message bytes. Load or the caller must set these before Convert, which reads them
        /// from offset 0.
        /// </summary>
        public byte[] PackedDatas { get; set; }
        public bool IsProbe { get => mIsProbe; }

        public bool IsTargetPacked => mIsTargetPacked;

        public bool IsTargetPackedS => mIsTargetPackedS;

        public string Version => mVersion;
        public string Emblem => mEmblem;

        public MsgTyp MsgTyp => mMsgTyp;

        public string Signature => mSignature;

        public long ID => mID;

        public int Source => mSource;

        public int RangeNo => mRangeNo;

        public DateTime CreationTime => mCreation;

        public DateTime StartTime => mStart;

        public DateTime TimeStamp => mTimeStamp;

        public DateTime TimeRepeat => mTimingRepeat;

        public int TimingMode => mTimingMode;

        public int TimingModeEsc => mTimingModeEsc;

        public int RemainingTime => mRemainingTime;

        public int RemainingTimeEsc => mRemainingTimeEsc;

        public int Context => mContext;

        public int ContextEsc => mContextEsc;

        public int ContextEscExt => mContextEscExt;

        public double Total => mTotal;

        /// <summary>
        /// Writable, unlike the other parsed values. The hit loop of the 01-03-00-00 layout
        /// replaces it for every hit.
        /// </summary>
        public double LastHitResult { get => mLastHitResult; set => mLastHitResult = value; }

        public int HitNo => mHitNo;

        public int AimingIndex => mAimingIndex;
        public int AimingIndexEsc => mAimingIndexEsc;

        public int X => mX;

        public int Y => mY;

        /// <summary>
        /// ShooterId and the text properties below are filled only by the newer parsers; the older
        /// layout leaves them unchanged.
        /// </summary>
        public long ShooterId { get; set; }
        public string Shooter { get; set; }
        public string Club { get; set; }
        public string Team { get; set; }
        public string MatchClass { get; set; }

        public int StartHitNo => mStartHitNo;

        public DateTime HitTime => mHitTime;

        public bool IsShotTimeWrong => mIsShotTimeWrong;

        /// <summary>
        /// Returns the field itself, so callers share the array until the next parse replaces it.
        /// </summary>
        public int[,] Serien => mSerien;

        /// <summary>
        /// Discipline, Zoom and Calibre are set only by the newer parsers.
        /// </summary>
        public string Discipline { get; set; }
        public int Zoom { get; set; }
        public double Calibre { get; set; }

        /// <summary>
        /// Reads a signed 16-bit little-endian value at pos. When fewer than two bytes remain it
        /// returns 0 instead of throwing, so reads past the end yield zeros. Example: bytes 0x10
        /// 0x27 give 10000.
        /// </summary>
        private short Get2BytesValue(byte[] data, int pos)
        {
            if (pos + 1 >= data.Length)
                return 0;

            byte[] Values = new byte[2];
            Values[0] = data[pos];
            Values[1] = data[pos + 1];

            // Reversing on big-endian hosts keeps the data's byte order fixed as little-endian.
            if (!BitConverter.IsLittleEndian)
                Array.Reverse(Values);

            return BitConverter.ToInt16(Values, 0);
        }

        /// <summary>
        /// Reads a signed 32-bit little-endian value. pos + 3 must be a valid index, otherwise the
        /// result is 0. Example: bytes 01 00 00 00 give 1.
        /// </summary>
        private int Get4BytesValue(byte[] data, int pos)
        {
            if (pos + 3 >= data.Length)
                return 0;

            byte[] Values = new byte[4];
            Values[0] = data[pos];
            Values[1] = data[pos + 1];
            Values[2] = data[pos + 2];
            Values[3] = data[pos + 3];

            if (!BitConverter.IsLittleEndian)
                Array.Reverse(Values);

            return BitConverter.ToInt32(Values, 0);
        }

        /// <summary>
        /// Renders four bytes as dash-separated hex, last byte first on little-endian hosts, so
        /// bytes 00 00 01 01 become "01-01-00-00". Convert compares strings of this form with its
        /// version and emblem literals. When fewer than four bytes remain it returns an empty
        /// string, which matches none of those literals.
        /// </summary>
        private string Get4BytesString(byte[] data, int pos)
        {
            if (pos + 3 >= data.Length)
                return string.Empty;

            byte[] Values = new byte[4];
            Values[0] = data[pos];
            Values[1] = data[pos + 1];
            Values[2] = data[pos + 2];
            Values[3] = data[pos + 3];

            if (BitConverter.IsLittleEndian)
                Array.Reverse(Values);

            return BitConverter.ToString(Values, 0);
        }
        
        /// <summary>
        /// Treats the 4-byte value as unsigned seconds after 1970-01-01, giving a DateTime of kind
        /// Unspecified. A zero or unreadable field yields 1970-01-01 00:00:00.
        /// </summary>
        private DateTime Get4BytedateTime(byte[] data, int pos)
        {
            uint seconds = (uint)Get4BytesValue(data, pos);

            return new DateTime(1970, 1, 1).AddSeconds(seconds);
        }

        /// <summary>
        /// Replaces PackedDatas with the whole content of a fixed file path, using a buffer sized
        /// to the file length. File.Open throws if the file is missing.
        /// </summary>
        public void Load()
        {
            using (FileStream fsSource = File.Open(
                @"d:\Package.dat",
                FileMode.Open, FileAccess.Read))
            {
                // Read the source file into a byte array.
                PackedDatas = new byte[fsSource.Length];
                fsSource.Read(PackedDatas, 0, PackedDatas.Length);
            }
        }

        /// <summary>
        /// Reads the message head: the 24-byte security block, then the message type in the next 4
        /// bytes, then 4 skipped bytes. Called from Convert, this leaves pos at offset 32.
        /// </summary>
        private void CheckMc5MsgHead(byte[] data, ref int pos)
        {
            CheckMc5Security(data, ref pos);

            // The raw integer is cast to MsgTyp without a range check. Convert ignores values that
            // match none of its three cases.
            int msgTyp = Get4BytesValue(data, pos);
            pos += 4;
            mMsgTyp = (MsgTyp)msgTyp;

            // Skips a further 4-byte head field that is not stored.
            pos += 4;
        }

        /// <summary>
        /// Both branches consume 24 bytes, so the message type always follows at the same offset.
        /// This method reads the PackedDatas property directly; from Convert that is the same array
        /// as data.
        /// </summary>
        private void CheckMc5Security(byte[] data, ref int pos)
        {
            mVersion = Get4BytesString(PackedDatas, pos);

            // For the three recognised versions the block is a 4-byte version, a 4-byte emblem,
            // then 16 skipped bytes.
            if (mVersion == "01-01-00-00" || mVersion == "01-02-00-00" || mVersion == "01-03-00-00")
            {
                pos += 4;
                mEmblem = Get4BytesString(PackedDatas, pos);
                pos += 4;
                pos += 16;
            }
            else
            {
                // Any other value marks the older format. The version is forced to "00-00-00-00",
                // which Convert and Mc5HereAmI use to select the older layout. Six 4-byte words
                // are read, and mSignature keeps only the last one.
                mVersion = "00-00-00-00";
                for (int i = 0; i < 6; i++)
                {
                    mSignature = Get4BytesString(PackedDatas, pos);
                    pos += 4;
                }
            }
        }

        /// <summary>
        /// Reads a command header of 4 + 4 + 32 + 4 + 4 = 48 bytes in front of an older-layout
        /// target block. It continues only when the declared payload length covers everything after
        /// the header and the whole message is at least 3768 bytes.
        /// </summary>
        private void Mc5TACmd(byte[] data, ref int pos)
        {
            int Zaehler = Get4BytesValue(data, pos);
            pos += 4;
            int MessageTag = Get4BytesValue(data, pos);
            pos += 4;
            pos += 32;//Name: Array[0..8-O+R*6-1] of Byte;
            pos += 4;//SecondeTag: Integer;
            int P2Len = Get4BytesValue(data, pos);
            pos += 4;//P2Len: Word;

            // Returns when more bytes remain than P2Len declares. For example, with 1000 bytes
            // left and P2Len 900, nothing is parsed and mIsTargetPacked stays false.
            if (data.Length - pos > P2Len)
                return;

            if (data.Length < 3768)
                return;

            // The flag is set before parsing, so it stays true even if the parser stops early on
            // an exception.
            mIsTargetPacked = true;
            Mc5TargetData(data, ref pos);
        }

        /// <summary>
        /// Same checks as Mc5TACmd, but the name field is 32 * 4 = 128 bytes, so the header is 224
        /// bytes. The payload is read by one of the newer layouts.
        /// </summary>
        private void Mc5TACmd81(byte[] data, ref int pos)
        {
            int Zaehler = Get4BytesValue(data, pos);
            pos += 4;
            int MessageTag = Get4BytesValue(data, pos);
            pos += 4;
            pos += 32 * 4;//Name: Array[0..8-O+R*6-1] of Byte;
            pos += 4;//SecondeTag: Integer;
            int P2Len = Get4BytesValue(data, pos);
            pos += 4;//P2Len: Word;
            if (data.Length - pos > P2Len)
                return;

            if (data.Length < 3768)
                return;

            mIsTargetPacked = true;
            // Only "01-03-00-00" gets the parser with the per-hit list; the other accepted
            // versions use Mc5TargetDataD.
            if (mVersion == "01-03-00-00")
                Mc5TargetDataD_Version13(data, ref pos);
            else
                Mc5TargetDataD(data, ref pos);
        }

        /// <summary>
        /// Parses a target block straight after the head with no length checks. It marks the
        /// message through IsTargetPackedS instead of IsTargetPacked.
        /// </summary>
        private void Mc5HereAmI(byte[] data, ref int pos)
        {
            mIsTargetPackedS = true;
            // The older layout is read from PackedDatas, the newer ones from data; from Convert
            // both are the same array.
            if (mVersion == "00-00-00-00")
                Mc5TargetData(PackedDatas, ref pos);
            else if (mVersion == "01-03-00-00")
                Mc5TargetDataD_Version13(data, ref pos);
            else
                Mc5TargetDataD(data, ref pos);
        }

        /// <summary>
        /// Reads the older layout: 16 header words, a 4 x 6 series table, then values at fixed
        /// offsets from where the block began. An exception is caught without logging and ends
        /// parsing, and fields set before it keep their values.
        /// </summary>
        private void Mc5TargetData(byte[] data, ref int pos)
        {
            try
            {
                mID = Get4BytesValue(data, pos); //ID
                pos += 4;
                mSource = Get4BytesValue(data, pos); //Source
                pos += 4;
                mRangeNo = Get4BytesValue(data, pos); //RangeNo
                pos += 4;
                mStart = Get4BytedateTime(data, pos); //Start
                pos += 4;
                int msec = Get4BytesValue(data, pos); //Start.ms
                pos += 4;
                // Seconds and milliseconds are stored in separate words and combined here. For
                // example, 1000 s and 250 ms give 1970-01-01 00:16:40.250.
                mStart = mStart.AddMilliseconds(msec);
                mTimeStamp = Get4BytedateTime(data, pos); //Timestamp
                pos += 4;
                msec = Get4BytesValue(data, pos); //Timestamp.ms
                pos += 4;
                mTimeStamp = mTimeStamp.AddMilliseconds(msec);
                mTimingRepeat = Get4BytedateTime(data, pos); //TimingRepeat
                pos += 4;
                mTimingMode = Get4BytesValue(data, pos); //TimingMode
                pos += 4;
                mTimingModeEsc = Get4BytesValue(data, pos); //TimingModeEsc
                pos += 4;
                mRemainingTime = Get4BytesValue(data, pos); //RemainingTime
                pos += 4;
                mRemainingTimeEsc = Get4BytesValue(data, pos); //RemainingTimeEsc
                pos += 4;
                mContext = Get4BytesValue(data, pos); //Context
                pos += 4;
                mContextEsc = Get4BytesValue(data, pos); //ContextEsc
                pos += 4;
                // Total and LastHitResult are stored in tenths, so a stored 1045 becomes 104.5.
                mTotal = (double)Get4BytesValue(data, pos) / 10; //Total
                pos += 4;
                mLastHitResult = (double)Get4BytesValue(data, pos) / 10; //LastHitResult
                pos += 4;

                // The table is 4 rows x 6 columns, read row by row.
                mSerien = new int[Mc5MaxAimingNo_old + 1, Mc5MaxSerieNo];
                for (int i = 0; i < Mc5MaxAimingNo_old + 1; i++)
                {
                    for (int j = 0; j < Mc5MaxSerieNo; j++)
                    {
                        mSerien[i, j] = Get4BytesValue(data, pos); //TSerienArray[i,j]
                        pos += 4;
                    }
                }
                // The 16 header words (64 bytes) plus the 24 series values (96 bytes) make 160
                // bytes, so Orgpos is the offset where this block started. The reads below are
                // positioned from it.
                int Orgpos = pos - 160;
                // X sits 116 * 4 = 464 bytes into the block, followed by Y and the two hit-time
                // words.
                pos = 116 * 4 + Orgpos;//InTAImoved;

                mX = Get4BytesValue(data, pos);
                pos += 4;
                mY = Get4BytesValue(data, pos);
                pos += 4;
                mHitTime = Get4BytedateTime(data, pos); //HitTime
                pos += 4;
                msec = Get4BytesValue(data, pos); //HitTime.ms;
                pos += 4;
                mHitTime = mHitTime.AddMilliseconds(msec); 

                // HitNo is read at 464 + 16 = 480 bytes into the block, directly after X, Y and
                // the hit time.
                pos = 116 * 4 + Orgpos + 16; //SBFHead : Array[0..15] of Byte; InTAImoved
                mHitNo = Get4BytesValue(data, pos); // MsgHead.HitNo;
                // AimingIndex is read at 155 * 4 + 24 = 644 bytes into the block.
                pos = 155 * 4 + Orgpos + 24; // Pad: UInt; InTAImoved
                mAimingIndex = Get4BytesValue(data, pos); //MsgHead.AimingIndex
                pos += 4;

                // The low bit of the aiming index decides the probe flag: 3 gives false, 4 gives
                // true.
                if ((mAimingIndex & 1) == 1)
                    mIsProbe=false;
                else
                    mIsProbe = true;
            }
            catch (Exception Ex)
            {

            }
            
        }

        /// <summary>
        /// Reads the newer layout in sequence. MsgSize is compared with two thresholds, built by
        /// Get4BytesValue from fixed byte sequences, to decide whether ContextEscExt is present and
        /// whether the block of seven ID texts and five extra IDs is present. Many fields are only
        /// skipped to keep the offset aligned. An exception is logged and ends parsing, and fields
        /// set before it keep their values.
        /// </summary>
        private void Mc5TargetDataD(byte[] data, ref int pos)
        {
            try
            {
                int smallVersion = Get4BytesValue(new byte[] { 0, 1, 1, 1 }, 0);
                int middleVersion = Get4BytesValue(new byte[] { 0, 0, 2, 1 }, 0);

                // MsgSize and mVersion come from the same four bytes, because pos moves only after
                // the string read. This also overwrites the version taken from the security block.
                int MsgSize = Get4BytesValue(data, pos);
                mVersion = Get4BytesString(data, pos);
                pos += 4;
                mEmblem = Get4BytesString(data, pos);
                pos += 4;
                mID = Get4BytesValue(data, pos); //ID
                pos += 4;
                mSource = Get4BytesValue(data, pos); //Source
                pos += 4;
                mRangeNo = Get4BytesValue(data, pos); //RangeNo
                pos += 4;
                mCreation = Get4BytedateTime(data, pos); //Creation
                pos += 4;
                int msec = Get4BytesValue(data, pos); //Creation.ms
                pos += 4;
                mCreation = mCreation.AddMilliseconds(msec);
                mStart = Get4BytedateTime(data, pos); //Start
                pos += 4;
                msec = Get4BytesValue(data, pos); //Start.ms
                pos += 4;
                mStart = mStart.AddMilliseconds(msec);
                mTimeStamp = Get4BytedateTime(data, pos); //Timestamp
                pos += 4;
                msec = Get4BytesValue(data, pos); //Timestamp.ms
                pos += 4;
                mTimeStamp = mTimeStamp.AddMilliseconds(msec);
                mTimingRepeat = Get4BytedateTime(data, pos); //TimingRepeat
                pos += 4;
                mTimingMode = Get4BytesValue(data, pos); //TimingMode
                pos += 4;
                mTimingModeEsc = Get4BytesValue(data, pos); //TimingModeEsc
                pos += 4;
                mRemainingTime = Get4BytesValue(data, pos); //RemainingTime
                pos += 4;
                mRemainingTimeEsc = Get4BytesValue(data, pos); //RemainingTimeEsc
                pos += 4;
                mContext = Get4BytesValue(data, pos); //Context
                pos += 4;
                mContextEsc = Get4BytesValue(data, pos); //ContextEsc
                pos += 4;
                // ContextEscExt exists only when MsgSize reaches smallVersion. Otherwise
                // mContextEscExt keeps its previous value and every later field sits 4 bytes
                // earlier.
                if (MsgSize >= smallVersion)
                {
                    mContextEscExt = Get4BytesValue(data, pos); //ContextEscExt
                    pos += 4;
                }
                mTotal = (double)Get4BytesValue(data, pos) / 10; //Total
                pos += 4;
                mLastHitResult = (double)Get4BytesValue(data, pos) / 10; //LastHitResult
                pos += 4;

                // This layout has 9 rows x 6 columns, against 4 rows in the older layout.
                mSerien = new int[Mc5MaxAimingNo + 1, Mc5MaxSerieNo];
                for (int i = 0; i <= Mc5MaxAimingNo; i++)
                {
                    for (int j = 0; j < Mc5MaxSerieNo; j++)
                    {
                        mSerien[i, j] = Get4BytesValue(data, pos); //TSerienArray[i,j]
                        pos += 4;
                    }
                }
                // Each rank entry advances pos by 4 + 40 + 12 = 56 bytes, so the 9 entries span
                // 504 bytes. Nothing read here is stored.
                for (int i = 0; i <= Mc5MaxAimingNo; i++) //Rang
                    {
                        Get4BytesValue(data, pos); //ShootSerien[i]
                        pos += 4;
                        pos += 40; //RankDef: TRankDef;
                        byte[] RankFkta = new byte[Mc5MaxRangRingNo + 2];
                        Get4BytesString(RankFkta, pos);
                        pos += RankFkta.Length; //RankFkt: TString10;
                    }

                // One 4-byte ID plus a 36-byte text: 40 bytes are skipped.
                byte[] dadada = new byte[Mc5LWSize + 1];
                Get4BytesValue(data, pos);
                pos += 4;
                Get4BytesString(dadada, pos);
                pos += dadada.Length;

                // When present, this block is 7 x 40 + 5 x 4 = 300 bytes.
                if (MsgSize >= middleVersion)
                {
                    Get4BytesValue(data, pos); //GehaeuseID
                    pos += 4;
                    dadada = new byte[Mc5LWSize + 1];
                    Get4BytesString(dadada, pos);
                    pos += dadada.Length;

                    Get4BytesValue(data, pos); //LagerID
                    pos += 4;
                    dadada = new byte[Mc5LWSize + 1];
                    Get4BytesString(dadada, pos);
                    pos += dadada.Length;

                    Get4BytesValue(data, pos); //MesslagerID
                    pos += 4;
                    dadada = new byte[Mc5LWSize + 1];
                    Get4BytesString(dadada, pos);
                    pos += dadada.Length;

                    Get4BytesValue(data, pos); //GehaeuseID
                    pos += 4;
                    dadada = new byte[Mc5LWSize + 1];
                    Get4BytesString(dadada, pos);
                    pos += dadada.Length;

                    Get4BytesValue(data, pos); //PositionID
                    pos += 4;
                    dadada = new byte[Mc5LWSize + 1];
                    Get4BytesString(dadada, pos);
                    pos += dadada.Length;

                    Get4BytesValue(data, pos); //MessplatzID
                    pos += 4;
                    dadada = new byte[Mc5LWSize + 1];
                    Get4BytesString(dadada, pos);
                    pos += dadada.Length;

                    Get4BytesValue(data, pos); //SchiesszelleID
                    pos += 4;
                    dadada = new byte[Mc5LWSize + 1];
                    Get4BytesString(dadada, pos);
                    pos += dadada.Length;

                    Get4BytesValue(data, pos); //ZusatzID1
                    pos += 4;
                    Get4BytesValue(data, pos); //ZusatzID2
                    pos += 4;
                    Get4BytesValue(data, pos); //ZusatzID3
                    pos += 4;
                    Get4BytesValue(data, pos); //ZusatzID4
                    pos += 4;
                    Get4BytesValue(data, pos); //ZusatzID5
                    pos += 4;
                }

                Get4BytesValue(data, pos); //LinksOriginImage
                pos += 4;
                Get4BytesValue(data, pos); //TopOriginImage
                pos += 4;

                // The loop stops below Mc5MaxAimingNo, so 8 x 6 two-byte angles (96 bytes) are
                // skipped.
                for (int i = 0; i < Mc5MaxAimingNo; i++)
                    for (int j = 0; j < Mc5MaxSerieNo; j++)
                    {
                        Get2BytesValue(data, pos); //ShootAngles[i,j]
                        pos += 2;
                    }


                // X and Y are kept as raw integers, without the scaling used in the hit list of
                // the 01-03-00-00 layout.
                mX = Get4BytesValue(data, pos);
                pos += 4;
                mY = Get4BytesValue(data, pos);
                pos += 4;
                mHitTime = Get4BytedateTime(data, pos); //HitTime
                pos += 4;
                msec = Get4BytesValue(data, pos); //HitTime.ms;
                pos += 4;
                mHitTime = mHitTime.AddMilliseconds(msec);
                // HitTimeRepeat, HitKz and four 2-byte repeat fields take 16 bytes, none of them
                // stored.
                Get4BytesValue(data, pos); //HitTimeRepeat
                pos += 4;
                Get4BytesValue(data, pos); //HitKz
                pos += 4;
                Get2BytesValue(data, pos); //HitRingRepeat
                pos += 2;
                Get2BytesValue(data, pos); //HitTeilerRepeat
                pos += 2;
                Get2BytesValue(data, pos); //FollowHitRingRepeat
                pos += 2;
                Get2BytesValue(data, pos); //FollowHitTeilerRepeat
                pos += 2;

                //22 Pad: UInt; 
                mHitNo = Get4BytesValue(data, pos); //mSBFHead.HitNo;
                pos += 4;
                // StartHitNo follows HitNo directly, and one more word is skipped before the text
                // block.
                mStartHitNo = Get4BytesValue(data, pos); //mSBFHead.StartHitNo; // InTAImoved
                pos += 4;
                Get4BytesValue(data, pos); //32 type
                pos += 4;

                //SBLine
                byte[] MatchClassa = new byte[Mc5SWSize + 1];
                // Text fields are copied as fixed-width ASCII, with NUL bytes removed and
                // surrounding spaces trimmed. Array.Copy throws when fewer bytes remain than the
                // field width, which ends parsing at that field.
                Array.Copy(data, pos, MatchClassa, 0, MatchClassa.Length);
                string MatchClass = System.Text.Encoding.ASCII.GetString(MatchClassa);
                MatchClass = MatchClass.Replace("\0", string.Empty).Trim();
                this.MatchClass = MatchClass;
                pos += MatchClassa.Length;
                Get4BytesValue(data, pos); //MatchClassTag
                pos += 4;
                byte[] TeamsA = new byte[Mc5SWSize + 1];
                Array.Copy(data, pos, TeamsA, 0, TeamsA.Length);
                string Team = System.Text.Encoding.ASCII.GetString(TeamsA);
                Team = Team.Replace("\0", string.Empty).Trim();
                this.Team = Team;
                pos += TeamsA.Length;
                Get4BytesValue(data, pos); //TeamTag
                pos += 4;
                byte[] ClubA = new byte[Mc5LWSize + 1];
                Array.Copy(data, pos, ClubA, 0, ClubA.Length);
                string Club = System.Text.Encoding.ASCII.GetString(ClubA);
                Club = Club.Replace("\0", string.Empty).Trim();
                this.Club = Club;
                pos += ClubA.Length;
                // The 4-byte field after the club text becomes ShooterId.
                ShooterId = Get4BytesValue(data, pos); //IDTag
                pos += 4;
                byte[] ShooterA = new byte[Mc5LWSize + 1];
                Array.Copy(data, pos, ShooterA, 0, ShooterA.Length);
                string Shooter = System.Text.Encoding.ASCII.GetString(ShooterA);
                Shooter = Shooter.Replace("\0", string.Empty).Trim();
                this.Shooter = Shooter;
                pos += ShooterA.Length;
                Get4BytesValue(data, pos); //NameTag
                pos += 4;
                Get4BytesValue(data, pos); //SchaftLaengeTag
                pos += 4;
                Get4BytesValue(data, pos); //StandTag
                pos += 4;
                // Same rule as the older layout: an odd aiming index clears IsProbe, an even one
                // sets it.
                mAimingIndex = Get4BytesValue(data, pos); //MsgHead.AimingIndex
                pos += 4;
                if ((mAimingIndex & 1) == 1)
                    mIsProbe = false;
                else
                    mIsProbe = true;
                mAimingIndexEsc = Get4BytesValue(data, pos); //MsgHead.AimingIndexEsc
                pos += 4;
                Get4BytesValue(data, pos); //MultipleAimingIndexTag
                pos += 4;

                byte[] Disciplinea = new byte[Mc5SWSize + 1];
                Array.Copy(data, pos, Disciplinea, 0, Disciplinea.Length);
                string Discipline = System.Text.Encoding.ASCII.GetString(Disciplinea);
                Discipline = Discipline.Replace("\0", string.Empty).Trim();
                this.Discipline = Discipline;
                pos += Disciplinea.Length;

                Get4BytesValue(data, pos); //DisciplineTag
                pos += 4;

                // Four 4-byte words (16 bytes) are consumed here.
                int[] BestShootAnglesRepeat = new int[4];
                for (int i = 0; i < 4; i++)
                {
                    BestShootAnglesRepeat[i] = Get4BytesValue(data, pos);
                    pos += 4;
                }

                // Calibre is stored in hundredths, so a stored 450 becomes 4.5.
                Calibre = (double)Get2BytesValue(data, pos) / 100;
                pos += 2;     //SBFCaliber: UInt; InTAImoved
                Get2BytesValue(data, pos); //SBFBestRepeat
                pos += 2;
                // Zoom is taken as the raw 2-byte value.
                Zoom = (int)Get2BytesValue(data, pos) ;//SBFZoom
                pos += 2;
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so the caller of Convert sees no
                // error.
                loggerProvider.Log(ex);
            }
            
        }

        /// <summary>
        /// Reads the same leading fields as Mc5TargetDataD. It then jumps to absolute offsets in
        /// data, not relative to pos at entry, for the text block and the hit list. After the hit
        /// loop, mX, mY, mHitTime, mHitNo and mLastHitResult describe the last hit, and mTotal sums
        /// the results since hit numbers last stopped rising. Exceptions are logged and end
        /// parsing.
        /// </summary>
        private void Mc5TargetDataD_Version13(byte[] data, ref int pos)
        {
            try
            {
                int smallVersion = Get4BytesValue(new byte[] { 0, 1, 1, 1 }, 0);
                int middleVersion = Get4BytesValue(new byte[] { 0, 0, 2, 1 }, 0);
                int bigVersion = Get4BytesValue(new byte[] { 0, 0, 3, 1 }, 0);

                int MsgSize = Get4BytesValue(data, pos);
                mVersion = Get4BytesString(data, pos);
                pos += 4;
                mEmblem = Get4BytesString(data, pos);
                pos += 4;
                mID = Get4BytesValue(data, pos); //ID
                pos += 4;
                mSource = Get4BytesValue(data, pos); //Source
                pos += 4;
                mRangeNo = Get4BytesValue(data, pos); //RangeNo
                pos += 4;
                mCreation = Get4BytedateTime(data, pos); //Creation
                pos += 4;
                int msec = Get4BytesValue(data, pos); //Creation.ms
                pos += 4;
                mCreation = mCreation.AddMilliseconds(msec);
                mStart = Get4BytedateTime(data, pos); //Start
                pos += 4;
                msec = Get4BytesValue(data, pos); //Start.ms
                pos += 4;
                mStart = mStart.AddMilliseconds(msec);
                mTimeStamp = Get4BytedateTime(data, pos); //Timestamp
                pos += 4;
                msec = Get4BytesValue(data, pos); //Timestamp.ms
                pos += 4;
                mTimeStamp = mTimeStamp.AddMilliseconds(msec);
                mTimingRepeat = Get4BytedateTime(data, pos); //TimingRepeat
                pos += 4;
                mTimingMode = Get4BytesValue(data, pos); //TimingMode
                pos += 4;
                mTimingModeEsc = Get4BytesValue(data, pos); //TimingModeEsc
                pos += 4;
                mRemainingTime = Get4BytesValue(data, pos); //RemainingTime
                pos += 4;
                mRemainingTimeEsc = Get4BytesValue(data, pos); //RemainingTimeEsc
                pos += 4;
                mContext = Get4BytesValue(data, pos); //Context
                pos += 4;
                mContextEsc = Get4BytesValue(data, pos); //ContextEsc
                pos += 4;
                if (MsgSize >= smallVersion)
                {
                    mContextEscExt = Get4BytesValue(data, pos); //ContextEscExt
                    pos += 4;
                }
                mTotal = (double)Get4BytesValue(data, pos) / 10; //Total
                pos += 4;
                mLastHitResult = (double)Get4BytesValue(data, pos) / 10; //LastHitResult
                pos += 4;

                mSerien = new int[Mc5MaxAimingNo + 1, Mc5MaxSerieNo];
                for (int i = 0; i <= Mc5MaxAimingNo; i++)
                {
                    for (int j = 0; j < Mc5MaxSerieNo; j++)
                    {
                        mSerien[i, j] = Get4BytesValue(data, pos); //TSerienArray[i,j]
                        pos += 4;
                    }
                }
                for (int i = 0; i <= Mc5MaxAimingNo; i++) //Rang
                {
                    Get4BytesValue(data, pos); //ShootSerien[i]
                    pos += 4;
                    pos += 40; //RankDef: TRankDef;
                    byte[] RankFkt = new byte[Mc5MaxRangRingNo + 2];
                    Get4BytesString(RankFkt, pos);
                    pos += RankFkt.Length; //RankFkt: TString10;
                }

                byte[] dadada = new byte[Mc5LWSize + 1];
                Get4BytesValue(data, pos);
                pos += 4;
                Get4BytesString(dadada, pos);
                pos += dadada.Length;

                if (MsgSize >= middleVersion)
                {
                    Get4BytesValue(data, pos); //GehaeuseID
                    pos += 4;
                    dadada = new byte[Mc5LWSize + 1];
                    Get4BytesString(dadada, pos);
                    pos += dadada.Length;

                    Get4BytesValue(data, pos); //LagerID
                    pos += 4;
                    dadada = new byte[Mc5LWSize + 1];
                    Get4BytesString(dadada, pos);
                    pos += dadada.Length;

                    Get4BytesValue(data, pos); //MesslagerID
                    pos += 4;
                    dadada = new byte[Mc5LWSize + 1];
                    Get4BytesString(dadada, pos);
                    pos += dadada.Length;

                    Get4BytesValue(data, pos); //GehaeuseID
                    pos += 4;
                    dadada = new byte[Mc5LWSize + 1];
                    Get4BytesString(dadada, pos);
                    pos += dadada.Length;

                    Get4BytesValue(data, pos); //PositionID
                    pos += 4;
                    dadada = new byte[Mc5LWSize + 1];
                    Get4BytesString(dadada, pos);
                    pos += dadada.Length;

                    Get4BytesValue(data, pos); //MessplatzID
                    pos += 4;
                    dadada = new byte[Mc5LWSize + 1];
                    Get4BytesString(dadada, pos);
                    pos += dadada.Length;

                    Get4BytesValue(data, pos); //SchiesszelleID
                    pos += 4;
                    dadada = new byte[Mc5LWSize + 1];
                    Get4BytesString(dadada, pos);
                    pos += dadada.Length;

                    Get4BytesValue(data, pos); //ZusatzID1
                    pos += 4;
                    Get4BytesValue(data, pos); //ZusatzID2
                    pos += 4;
                    Get4BytesValue(data, pos); //ZusatzID3
                    pos += 4;
                    Get4BytesValue(data, pos); //ZusatzID4
                    pos += 4;
                    Get4BytesValue(data, pos); //ZusatzID5
                    pos += 4;
                }

                Get4BytesValue(data, pos); //LinksOriginImage
                pos += 4;
                Get4BytesValue(data, pos); //TopOriginImage
                pos += 4;

                for (int i = 0; i < Mc5MaxAimingNo; i++)
                    for (int j = 0; j < Mc5MaxSerieNo; j++)
                    {
                        Get2BytesValue(data, pos); //ShootAngles[i,j]
                        pos += 2;
                    }

                // Jumps to absolute offset 356 * 4 = 1424 in data, whatever optional fields were
                // read before, so the angle loop above only matters up to this jump.
                pos = 356 * 4; //InTAImoved

                // This layout reads no X, Y or hit numbers before the text block; those come from
                // the hit list below.
                Get4BytesValue(data, pos); //Top
                pos += 4;

                //  SBLine
                byte[] MatchClassa = new byte[Mc5SWSize + 1];
                Array.Copy(data, pos, MatchClassa, 0, MatchClassa.Length);
                string MatchClass = System.Text.Encoding.ASCII.GetString(MatchClassa);
                MatchClass = MatchClass.Replace("\0", string.Empty).Trim();
                this.MatchClass = MatchClass;
                pos += MatchClassa.Length;
                Get4BytesValue(data, pos); //MatchClassTag
                pos += 4;
                byte[] TeamsA = new byte[Mc5SWSize + 1];
                Array.Copy(data, pos, TeamsA, 0, TeamsA.Length);
                string Team = System.Text.Encoding.ASCII.GetString(TeamsA);
                Team = Team.Replace("\0", string.Empty).Trim();
                this.Team = Team;
                pos += TeamsA.Length;
                Get4BytesValue(data, pos); //TeamTag
                pos += 4;
                byte[] ClubA = new byte[Mc5LWSize + 1];
                Array.Copy(data, pos, ClubA, 0, ClubA.Length);
                string Club = System.Text.Encoding.ASCII.GetString(ClubA);
                Club = Club.Replace("\0", string.Empty).Trim();
                this.Club = Club;
                pos += ClubA.Length;
                ShooterId = Get4BytesValue(data, pos); //IDTag
                pos += 4;
                byte[] ShooterA = new byte[Mc5LWSize + 1];
                Array.Copy(data, pos, ShooterA, 0, ShooterA.Length);
                string Shooter = System.Text.Encoding.ASCII.GetString(ShooterA);
                Shooter = Shooter.Replace("\0", string.Empty).Trim();
                this.Shooter = Shooter;
                pos += ShooterA.Length;
                Get4BytesValue(data, pos); //NameTag
                pos += 4;
                Get4BytesValue(data, pos); //SchaftLaengeTag
                pos += 4;
                Get4BytesValue(data, pos); //StandTag
                pos += 4;
                mAimingIndex = Get4BytesValue(data, pos); //MsgHead.AimingIndex
                pos += 4;
                if ((mAimingIndex & 1) == 1)
                    mIsProbe = false;
                else
                    mIsProbe = true;
                mAimingIndexEsc = Get4BytesValue(data, pos); //MsgHead.AimingIndexEsc
                pos += 4;
                Get4BytesValue(data, pos); //MultipleAimingIndexTag
                pos += 4;

                byte[] Disciplinea = new byte[Mc5SWSize + 1];
                Array.Copy(data, pos, Disciplinea, 0, Disciplinea.Length);
                string Discipline = System.Text.Encoding.ASCII.GetString(Disciplinea);
                Discipline = Discipline.Replace("\0", string.Empty).Trim();
                this.Discipline = Discipline;
                pos += Disciplinea.Length;

                Get4BytesValue(data, pos); //DisciplineTag
                pos += 4;

                int[] BestShootAnglesRepeat = new int[4];
                for (int i = 0; i < 4; i++)
                {
                    BestShootAnglesRepeat[i] = Get4BytesValue(data, pos);
                    pos += 4;
                }


                Calibre = (double)Get2BytesValue(data, pos) / 100;
                pos += 2;     //SBFCaliber: UInt; InTAImoved
                Get2BytesValue(data, pos); //SBFBestRepeat
                pos += 2;
                Zoom = (int)Get2BytesValue(data, pos); //SBFZoom
                pos += 2;

                // The hit-list counts start at the absolute offset 3886.
                pos = 3886; //InTAImoved

                // Two counts 32 bytes apart are added to give the number of hit records, which
                // begin at 3886 + 32 + 2 = 3920.
                short hitCount = Get2BytesValue(data, pos);
                pos += 32;

                short hitCount2 = Get2BytesValue(data, pos); //_B1_
                pos += 2;

                int hitCount3 = hitCount + hitCount2;

                // The Total read from the header is discarded and rebuilt from the hits. HitNo1 is
                // the number given to a record that carries no number of its own.
                mTotal = 0;
                int HitNo1 = 1;
                for (int i = 0; i < hitCount3; i++)
                {
                    // Each hit is read as a 32-byte window. The window is taken before the length
                    // is known, so it is filled with as many of the 32 bytes as remain, and any
                    // missing tail stays zero when the last record is shorter.
                    byte[] HitData = new byte[32];
                    Array.Copy(data, pos, HitData, 0, Math.Min(HitData.Length, data.Length - pos));
                    mX = Get4BytesValue(HitData, 0); //XImage
                    mY = Get4BytesValue(HitData, 4); //YImage

                    // Coordinates are stored in hundredths and scaled before calcProvider computes
                    // the hit's result for targetProvider's current target type and calibre. For
                    // example, a stored X of 1250 becomes 12.5.
                    mLastHitResult = calcProvider.getSchusswert(new PointF((float)((double)mX / 100), (float)((double)mY / 100)), targetProvider.ActualTargetType, targetProvider.ActualKaliber);

                    // A zero seconds word marks the hit time as wrong. The record is then 8 bytes
                    // shorter, so the hit-number bytes are found 8 bytes earlier.
                    bool isNull = (Get4BytesValue(HitData, 8) == 0);
                    mHitTime = Get4BytedateTime(HitData, 8); //HitTime
                    msec = Get4BytesValue(HitData, 12); //HibbTime.ms;

                    mHitTime = mHitTime.AddMilliseconds(msec);

                    mIsShotTimeWrong = false;
                    int length = HitData.Length;
                    if (isNull)
                    {
                        mIsShotTimeWrong = true;
                        length = length - 8;
                    }

                    // The hit number comes from the last two bytes of the record: the high nibble
                    // of the first, minus 1, gives the tens, and the low nibble of the second
                    // gives the units. For example, bytes 0x31 and 0x25 give (3 - 1) * 10 + 5 =
                    // 25.
                    int tens = (HitData[length - 2] / 16 - 1) * 10;
                    int units = HitData[length - 1] & 15;
                    int hitNo = tens + units;
                    // When the word at offset 16 is zero, the record carries no number. It takes
                    // HitNo1 and is another 8 bytes shorter, so a record is 32, 24 or 16 bytes
                    // long.
                    if (Get4BytesValue(HitData, 16) == 0)
                    {
                        hitNo = HitNo1;
                        length -= 8;
                    }

                    // A number not above the previous one starts a new sequence, so the running
                    // total restarts and HitNo1 follows the new number. For example, hit numbers
                    // 1, 2, 3, 1 leave mTotal as the fourth hit's result alone. Before the first
                    // hit, mHitNo holds what an earlier parse left, or 0 on a new instance.
                    if (hitNo <= mHitNo)
                    {
                        mTotal = 0;
                        HitNo1 = hitNo;
                    }

                    mHitNo = hitNo; //SBFHitNo
                    // The total is rounded to one decimal after each addition.
                    mTotal = Math.Round(mTotal + mLastHitResult, 1);

                    HitNo1++;
                    // pos advances by the record's own length, so shortened records keep the
                    // following ones aligned.
                    pos = pos + length;
                }
            }
            catch (Exception ex)
            {
                loggerProvider.Log(ex);
            }
        }


        /// <summary>
        /// Entry point once PackedDatas is set. It resets only the two packed flags, reads the head
        /// from offset 0 and, for an accepted header, lets the message type choose the handler.
        /// Unknown types, rejected headers and failed length checks leave everything else as the
        /// head left it.
        /// </summary>
        public void Convert()
        {
            mIsTargetPacked = false;
            mIsTargetPackedS = false;
            int pos = 0;
            CheckMc5MsgHead(PackedDatas, ref pos);

            // Because && binds tighter than ||, this accepts one of the three known versions
            // together with the emblem "19-53-08-06", or the older format "00-00-00-00" with any
            // emblem.
            if ((mVersion == "01-01-00-00" || mVersion == "01-02-00-00" || mVersion == "01-03-00-00") &&
                mEmblem == "19-53-08-06" || mVersion == "00-00-00-00")
            {
                switch (mMsgTyp)
                {
                    case MsgTyp.Mc5TACommand:
                        {
                            Mc5TACmd(PackedDatas, ref pos);
                            break;
                        }
                    case MsgTyp.Mc5TACommand81:
                        {
                            Mc5TACmd81(PackedDatas, ref pos);
                            break;
                        }
                    case MsgTyp.Mc5HereAmICommand:
                        {
                            Mc5HereAmI(PackedDatas, ref pos);
                            break;
                        }
                }

            }
        }
    }
}
