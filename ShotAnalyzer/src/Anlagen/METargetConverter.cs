/*
 * Decodes one binary message held in PackedDatas into the fields behind the read-only properties.
 * Convert reads a 24-byte security block and then the message type, which places the command body
 * at offset 32. If the version and emblem pass its check, it hands the cursor to one of three
 * command handlers. Each handler skips its own command bytes and calls one of two target parsers:
 * Mc5TargetData for the shorter layout with fixed offsets, or Mc5TargetDataD for the longer
 * sequential one, whose optional sections depend on a version word. All reads use little-endian
 * helpers that return 0 or an empty string past the end. Only the two packed flags are reset on
 * each Convert, so fields that a message does not reach keep their earlier values.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;


namespace ShotAnalyzer.Anlagen
{
    /**
       converter from C-Code to C#
    */
    public class METargetConverter
    {
        private int mAimingIndex;
        private int mAimingIndexEsc;
        private int mContext;
        private int mContextEsc;
        private int mContextEscExt;
        private DateTime mCreation;
        private string mEmblem;
        private int mHitNo;
        private DateTime mHitTime;
        private long mID;
        private bool mIsTargetPacked;
        private bool mIsTargetPackedS;
        private double mLastHitResult;
        private MsgTyp mMsgTyp;
        private int mRangeNo;
        private int mRemainingTime;
        private int mRemainingTimeEsc;
        /// <summary>
        /// Rows come from the aiming-count constants plus one and columns from Mc5MaxSerieNo,
        /// giving 4 x 6 for the shorter layout and 9 x 6 for the longer one. Each parse allocates a
        /// new array.
        /// </summary>
        private int[,] mSerien;
        /// <summary>
        /// Holds only the last of the six words read in the unrecognised-header branch of
        /// CheckMc5Security.
        /// </summary>
        private string mSignature;
        private int mSource;
        private DateTime mStart;
        private DateTime mTimeStamp;
        private int mTimingMode;
        private int mTimingModeEsc;
        private DateTime mTimingRepeat;
        private double mTotal;
        /// <summary>
        /// Set by the header, where "00-00-00-00" marks an unrecognised first word, and overwritten
        /// by Mc5TargetDataD with the target block's own version word.
        /// </summary>
        private string mVersion;
        private int mX;
        private int mY;

        /// <summary>
        /// Must be set, by Load or by the caller, before Convert, which parses it from offset 0.
        /// </summary>
        public byte[] PackedDatas { get; set;}

        /// <summary>
        /// True until a target block is parsed; after that it is true only when bit 0 of the aiming
        /// index is clear.
        /// </summary>
        public bool IsProbe
        {
	        get { return mIsProbe; }
        }

        /// <summary>
        /// Set by both TA command handlers and cleared at the start of every Convert.
        /// </summary>
        public bool IsTargetPacked
        {
            get { return mIsTargetPacked; }
        }

        /// <summary>
        /// Set only by the HereAmI handler and cleared at the start of every Convert.
        /// </summary>
        public bool IsTargetPackedS
        {
            get { return mIsTargetPackedS; }
        }
        public string Version
        {
            get { return mVersion; }
        }
        public string Emblem
        {
            get { return mEmblem; }
        }
        public MsgTyp MsgTyp
        {
            get { return mMsgTyp; }
        }
        public string Signature
        {
            get { return mSignature; }
        }
        public long ID
        {
            get { return mID; }
        }
        public int Source
        {
            get { return mSource; }
        }

        public int RangeNo
        {
            get { return mRangeNo; }
        }

        public DateTime CreationTime
        {
            get { return mCreation; }
        }

        public DateTime StartTime
        {
            get { return mStart; }
        }

        public DateTime TimeStamp
        {
            get { return mTimeStamp; }
        }

        public DateTime TimeRepeat
        {
            get { return mTimingRepeat; }
        }

        public int TimingMode
        {
            get { return mTimingMode; }
        }

        public int TimingModeEsc
        {
            get { return mTimingModeEsc; }
        }

        public int RemainingTime
        {
            get { return mRemainingTime; }
        }

        public int RemainingTimeEsc
        {
            get { return mRemainingTimeEsc; }
        }

        public int Context
        {
            get { return mContext; }
        }

        public int ContextEsc
        {
            get { return mContextEsc; }
        }

        public int ContextEscExt
        {
            get { return mContextEscExt; }
        }

        public double Total
        {
            get { return mTotal; }
        }

        public double LastHitResult
        {
            get { return mLastHitResult; }
        }

        public int HitNo
        {
            get { return mHitNo; }
        }

        public int AimingIndex
        {
            get { return mAimingIndex; }
        }

        public int AimingIndexEsc
        {
            get { return mAimingIndexEsc; }
        }

        public int X
        {
            get { return mX; }
        }

        public int Y
        {
            get { return mY; }
        }

        public DateTime HitTime
        {
            get { return mHitTime; }
        }

        /// <summary>
        /// Returns the internal array itself, so changes made by a caller show through this object.
        /// </summary>
        public int[,] Serien
        {
            get { return mSerien;}
        }

        /// <summary>
        /// Mc5MaxRangRingNo + 2 gives the 12-byte ring-name field that Mc5TargetDataD skips for
        /// each aiming row.
        /// </summary>
        private int Mc5MaxRangRingNo = 10;
        private int Mc5MaxAimingNo = 8;
        private int Mc5MaxAimingNo_old = 3;
        private int Mc5MaxSerieNo = 6;

        /// <summary>
        /// Static so that Mc5MaxBestSerieNo can be initialised from it. Static fields initialise in
        /// text order, so this line must stay above that one to give 10 * 2 = 20.
        /// </summary>
        private static int Mc5MaxRankTeiler = 10;

        private int Mc5MaxCompetionHitNo = 60;
        private static int Mc5MaxBestSerieNo = Mc5MaxRankTeiler * 2;

        private int Mc5MaxBestHitNo = Mc5MaxBestSerieNo;
        private int Mc5MaxLigaSerieNo = 4;
        private int Mc5MaxLigaStecherNo = 10;

        /// <summary>
        /// Text fields in the longer layout take these sizes plus one byte: 36 bytes for long
        /// fields and 20 for short ones.
        /// </summary>
        private int Mc5LWSize = 35;
        private int Mc5SWSize = 19;

        private bool mIsProbe = true;

        /// <summary>
        /// Reads a whole file from a fixed path into PackedDatas with a single Read call.
        /// </summary>
        public void Load()
        {
            using (FileStream fsSource = System.IO.File.Open("d:\\Package.dat", FileMode.Open, FileAccess.Read))
            {
                PackedDatas = new byte[fsSource.Length];
                fsSource.Read(PackedDatas, 0, PackedDatas.Length);
            }
        }

        /// <summary>
        /// BitConverter uses host order, so the bytes are reversed on big-endian hosts to read
        /// little-endian everywhere. Returns 0 when pos is the last index or beyond.
        /// </summary>
        private short Get2BytesValue(byte[] data, int pos)
        {
            if ((pos + 1) >= data.Length)
                return 0;

            Byte[] ret = new Byte[2];

            ret[0] = data[pos];
            ret[1] = data[pos + 1];

            if (!BitConverter.IsLittleEndian)
                Array.Reverse(ret);

            short x = BitConverter.ToInt16(ret, 0);
            
            return x;
        }

        /// <summary>
        /// Little-endian on any host, like Get2BytesValue. It returns 0 unless all four bytes
        /// exist: with length 10, pos 6 reads bytes 6 to 9, but pos 7 gives 0, which looks the same
        /// as a stored zero.
        /// </summary>
        private int Get4BytesValue(byte[] data,int pos)
        {
            if((pos + 3) >= data.Length)
                return 0;

            Byte[] ret = new Byte[4];

            ret[0] = data[pos];
            ret[1] = data[pos + 1];
            ret[2] = data[pos + 2];
            ret[3] = data[pos + 3];

            if(!BitConverter.IsLittleEndian)
                Array.Reverse(ret);
            
            var x = BitConverter.ToInt32(ret, 0);

            return x;
        }

        /// <summary>
        /// Reverses the bytes on little-endian hosts, the opposite of the number helpers. Stored
        /// bytes 0A 0B 0C 0D therefore give "0D-0C-0B-0A" there, but "0A-0B-0C-0D" on a big-endian
        /// host. Returns an empty string past the end.
        /// </summary>
        private string Get4BytesString(byte[] data, int pos)
        {
            if ((pos + 3) >= data.Length)
                return string.Empty;

            Byte[] ret = new Byte[4];

            ret[0] = data[pos];
            ret[1] = data[pos + 1];
            ret[2] = data[pos + 2];
            ret[3] = data[pos + 3];

            if (BitConverter.IsLittleEndian)
                Array.Reverse(ret);

            var x = BitConverter.ToString(ret, 0);

            return x;
        }

        /// <summary>
        /// Treats the word as unsigned seconds since the Unix epoch, so a value with the high bit
        /// set counts as a large positive number; 86400 gives one day after the epoch.
        /// </summary>
        private DateTime Get4BytedateTime(byte[] data, int pos)
        {
            uint i = (uint)Get4BytesValue(data, pos);

            return (new DateTime(1970, 1, 1)).AddSeconds((double)i);
        }

        /// <summary>
        /// After the 24-byte security block it reads the type word and skips one more word, which
        /// leaves pos at 32 for the handlers.
        /// </summary>
        private void CheckMc5MsgHead(byte[] data,ref int pos)
        {
            CheckMc5Security(data, ref pos);

            int x;

            x = Get4BytesValue(data, pos);
            pos += 4;

            mMsgTyp = (MsgTyp)x;

            pos += 4;
        }
        
        /// <summary>
        /// Both branches consume 24 bytes. A recognised version reads 4 version bytes, 4 emblem
        /// bytes and skips 16. Any other first word is recorded as "00-00-00-00", and six words
        /// starting at that same position are read as signature. This method reads PackedDatas
        /// rather than data; Convert passes that same array.
        /// </summary>
        private void CheckMc5Security(byte[] data,ref int pos)
        {
            mVersion = Get4BytesString(PackedDatas, pos);
            if(mVersion == "01-01-00-00")
            {
                pos += 4;
                mEmblem = Get4BytesString(PackedDatas, pos);
                pos += 4;
                pos += 16;
            }
            else
            {
                mVersion = "00-00-00-00";
                for (int i = 0; i < 6; i++)
                {
                    mSignature = Get4BytesString(PackedDatas, pos);
                    pos += 4;
                }
            }
        }

        /// <summary>
        /// Consumes 48 command bytes: two words, 32 skipped bytes, one skipped word and one word
        /// read and discarded. Called from Convert at 32, it starts the shorter target layout at
        /// 80.
        /// </summary>
        private void Mc5TACmd(byte[] data,ref int pos)
        {
            int iPos;

            int a, b;

            a = Get4BytesValue(data, pos);
            pos += 4;

            b = Get4BytesValue(data, pos);
            pos += 4;

            iPos = 32;
            pos += iPos;

            pos += 4;

            Get4BytesValue(data, pos);
            pos += 4;

            mIsTargetPacked = true;

            Mc5TargetData(data, ref pos);
        }

        /// <summary>
        /// Same shape as Mc5TACmd but skips 128 bytes, 144 in all, so the longer target layout
        /// starts at 176.
        /// </summary>
        private void Mc5TACmd81(byte[] data, ref int pos)
        {
            int iPos;

            int a, b;

            a = Get4BytesValue(data, pos);
            pos += 4;

            b = Get4BytesValue(data, pos);
            pos += 4;

            iPos = 128;
            pos += iPos;

            pos += 4;

            Get4BytesValue(data, pos);
            pos += 4;

            mIsTargetPacked = true;

            Mc5TargetDataD(data, ref pos);
        }

        /// <summary>
        /// Has no command bytes, so the target block starts at 32. An unrecognised header selects
        /// the shorter layout and a recognised one the longer layout.
        /// </summary>
        private void Mc5HereAmI(byte[] data,ref int pos)
        {
            mIsTargetPackedS = true;

            if(mVersion == "00-00-00-00")
            {
                Mc5TargetData(PackedDatas, ref pos);
            }
            else
            {
                Mc5TargetDataD(data, ref pos);
            }
        }

        /// <summary>
        /// The first sixteen words and the 4 x 6 series table take 160 bytes, so pos - 160 is the
        /// block start iPos. The later fields sit at fixed offsets from iPos: X at +464, Y at +468,
        /// hit seconds at +472 with milliseconds at +476, HitNo at +480 and the aiming index at
        /// +644. After Mc5TACmd, iPos is 80, so X is at 544 and the aiming index at 724.
        /// </summary>
        private void Mc5TargetData(byte[] data, ref int pos)
        {
            try
            {
                int checkLong;

                mID = Get4BytesValue(data, pos);
                pos += 4;

                mSource = Get4BytesValue(data,pos);
                pos += 4;

                mRangeNo = Get4BytesValue(data, pos);
                pos += 4;

                mStart = Get4BytedateTime(data, pos);
                pos += 4;

                checkLong = Get4BytesValue(data, pos);
                pos += 4;
                // Every time is a seconds word followed by a milliseconds word; a millisecond word
                // of 250 adds a quarter second.
                mStart = mStart.AddMilliseconds(checkLong);

                mTimeStamp = Get4BytedateTime(data, pos);
                pos += 4;
                checkLong = Get4BytesValue(data, pos);
                pos += 4;
                mTimeStamp = mTimeStamp.AddMilliseconds(checkLong);

                mTimingRepeat = Get4BytedateTime(data, pos);
                pos += 4;
                mTimingMode = Get4BytesValue(data, pos);
                pos += 4;
                mTimingModeEsc = Get4BytesValue(data, pos);
                pos += 4;

                mRemainingTime = Get4BytesValue(data, pos);
                pos += 4;
                mRemainingTimeEsc = Get4BytesValue(data, pos);
                pos += 4;

                mContext = Get4BytesValue(data, pos);
                pos += 4;
                mContextEsc = Get4BytesValue(data, pos);
                pos += 4;
                // Totals are stored in tenths, so a raw 1054 becomes 105.4.
                mTotal = (Get4BytesValue(data, pos) / 10.0);
                pos += 4;
                mLastHitResult = (Get4BytesValue(data, pos) / 10.0);
                pos += 4;

                mSerien = new int[Mc5MaxAimingNo_old + 1, Mc5MaxSerieNo];

                for (int a = 0; a < Mc5MaxAimingNo_old + 1; a++)
                {
                    for (int b = 0; b < Mc5MaxSerieNo; b++)
                    {
                        mSerien[a, b] = Get4BytesValue(data, pos);
                        pos += 4;
                    }
                }

                int iPos = pos - 160;
                pos = 464 + iPos;

                mX = Get4BytesValue(data, pos);
                pos += 4;
                mY = Get4BytesValue(data, pos);
                pos += 4;

                mHitTime = Get4BytedateTime(data, pos);
                pos += 4;
                checkLong = Get4BytesValue(data, pos);
                pos += 4;
                mHitTime = mHitTime.AddMilliseconds(checkLong);

                // Jumps absolutely rather than advancing, so HitNo is read at iPos + 480 whatever
                // the reads before it consumed.
                pos = 464 + iPos + 16;

                mHitNo = Get4BytesValue(data, pos);

                pos = 644 + iPos;

                mAimingIndex = Get4BytesValue(data, pos);
                pos += 4;

                // With bit 0 set, for example aiming index 3, IsProbe becomes false; with 2 it
                // stays true.
                if ((mAimingIndex & 0x01) == 1)
                    mIsProbe = false;
                else
                    mIsProbe = true;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reads every field in sequence, each read advancing pos. Which optional sections are
        /// present depends on comparing the block's version word with two thresholds. Any exception
        /// ends parsing and keeps what was read so far.
        /// </summary>
        private void Mc5TargetDataD(byte[] data, ref int pos)
        {
            try
            {
                int checkLong;

                // The thresholds are read through the same helper as msgVersion, so both sides of
                // each comparison use the same byte order.
                int psRaw = Get4BytesValue(new byte[] { 0, 1, 1, 1 }, 0);
                int psEsc = Get4BytesValue(new byte[] { 0, 0, 2, 1 }, 0);


                // Read without advancing; the next step reads the same four bytes as text and
                // advances past them.
                int msgVersion = Get4BytesValue(data, pos);

                {
                    mVersion = Get4BytesString(data, pos);
                    pos += 4;
                }

                mEmblem = Get4BytesString(data, pos);
                pos += 4;

                mID = Get4BytesValue(data, pos);
                pos += 4;

                mSource = Get4BytesValue(data, pos);
                pos += 4;

                mRangeNo = Get4BytesValue(data, pos);
                pos += 4;

                mCreation = Get4BytedateTime(data, pos);
                pos += 4;
                checkLong = Get4BytesValue(data, pos);
                pos += 4;
                mCreation = mCreation.AddMilliseconds(checkLong);

                mStart = Get4BytedateTime(data, pos);
                pos += 4;
                checkLong = Get4BytesValue(data, pos);
                pos += 4;
                mStart = mStart.AddMilliseconds(checkLong);

                mTimeStamp = Get4BytedateTime(data, pos);
                pos += 4;
                checkLong = Get4BytesValue(data, pos);
                pos += 4;
                mTimeStamp = mTimeStamp.AddMilliseconds(checkLong);

                mTimingRepeat = Get4BytedateTime(data, pos);
                pos += 4;
                mTimingMode = Get4BytesValue(data, pos);
                pos += 4;
                mTimingModeEsc = Get4BytesValue(data, pos);
                pos += 4;

                mRemainingTime = Get4BytesValue(data, pos);
                pos += 4;
                mRemainingTimeEsc = Get4BytesValue(data, pos);
                pos += 4;

                mContext = Get4BytesValue(data, pos);
                pos += 4;
                mContextEsc = Get4BytesValue(data, pos);
                pos += 4;
                // Only versions at or above the first threshold carry this extra word; for older
                // ones mContextEscExt keeps its previous value.
                if (msgVersion >= psRaw)
                {
                    mContextEscExt = Get4BytesValue(data, pos);
                    pos += 4;
                }

                mTotal = (Get4BytesValue(data, pos) / 10.0);
                pos += 4;
                mLastHitResult = (Get4BytesValue(data, pos) / 10.0);
                pos += 4;

                // 9 x 6 words, 216 bytes.
                mSerien = new int[Mc5MaxAimingNo + 1, Mc5MaxSerieNo];

                for (int a = 0; a < Mc5MaxAimingNo + 1; a++)
                {
                    for (int b = 0; b < Mc5MaxSerieNo; b++)
                    {
                        mSerien[a, b] = Get4BytesValue(data, pos);
                        pos += 4;
                    }
                }

                // Each of the nine rows takes 56 bytes: a 4-byte range word, 40 skipped bytes and
                // the 12-byte ring-name field, 504 bytes in all. The string is taken from a new
                // zeroed buffer, so only the advance of pos affects parsing.
                for (int a = 0; a < Mc5MaxAimingNo + 1; a++)
                {
                    int range;

                    range = Get4BytesValue(data, pos);
                    pos += 4;

                    pos += (4 * 5 * 2);

                    byte[] ringName = new byte[Mc5MaxRangRingNo + 2];
                    string rinfName = Get4BytesString(ringName, pos);
                    pos += ringName.Length;
                }

                int startTextEntry;

                startTextEntry = Get4BytesValue(data, pos);
                pos += 4;

                // A text entry is a 4-byte word followed by a 36-byte field.
                byte[] a09LongWhatever = new byte[Mc5LWSize + 1];
                string A09LongWhatever = Get4BytesString(a09LongWhatever, pos);
                pos += a09LongWhatever.Length;

                // Versions at or above the second threshold add six more 40-byte text entries,
                // then a word and 16 bytes, 260 bytes in all.
                if (msgVersion >= psEsc)
                {
                    startTextEntry = Get4BytesValue(data, pos);
                    pos += 4;

                    // baseroot of 'MessageSource'
                    a09LongWhatever = new byte[Mc5LWSize + 1];
                    A09LongWhatever = Get4BytesString(a09LongWhatever, pos);
                    pos += a09LongWhatever.Length;

                    startTextEntry = Get4BytesValue(data, pos);
                    pos += 4;

                    // 'InTransitTime'
                    a09LongWhatever = new byte[Mc5LWSize + 1];
                    A09LongWhatever = Get4BytesString(a09LongWhatever, pos);
                    pos += a09LongWhatever.Length;

                    startTextEntry = Get4BytesValue(data, pos);
                    pos += 4;

                    // timeZone: EST; CET; ...
                    a09LongWhatever = new byte[Mc5LWSize + 1];
                    A09LongWhatever = Get4BytesString(a09LongWhatever, pos);
                    pos += a09LongWhatever.Length;

                    startTextEntry = Get4BytesValue(data, pos);
                    pos += 4;

                    // name of virtual arena's range
                    a09LongWhatever = new byte[Mc5LWSize + 1];
                    A09LongWhatever = Get4BytesString(a09LongWhatever, pos);
                    pos += a09LongWhatever.Length;

                    startTextEntry = Get4BytesValue(data, pos);
                    pos += 4;

                    //location of virtual arena's range
                    a09LongWhatever = new byte[Mc5LWSize + 1];
                    A09LongWhatever = Get4BytesString(a09LongWhatever, pos);
                    pos += a09LongWhatever.Length;

                    startTextEntry = Get4BytesValue(data, pos);
                    pos += 4;
                    // NO of way from destination point to VAR (ERT - Entfernung-Ring-Trommler e.g."20m")
                    a09LongWhatever = new byte[Mc5LWSize + 1];
                    A09LongWhatever = Get4BytesString(a09LongWhatever, pos);
                    pos += a09LongWhatever.Length;

                    startTextEntry = Get4BytesValue(data, pos);
                    pos += 4;
                    pos += 4 * 4;
                }

                Get4BytesValue(data, pos);
                pos += 4;

                Get4BytesValue(data, pos);
                pos += 4;

                // Eight rows, not nine, of six 2-byte values: 96 bytes read and discarded.
                for (int aiming = 0; aiming < Mc5MaxAimingNo; aiming++)
                {
                    for (int serie = 0; serie < Mc5MaxSerieNo; serie++)
                    {
                        Get2BytesValue(data, pos);
                        pos += 2;
                    }
                }

                mX = Get4BytesValue(data, pos);
                pos += 4;

                mY = Get4BytesValue(data, pos);
                pos += 4;

                mHitTime = Get4BytedateTime(data, pos);
                pos += 4;
                checkLong = Get4BytesValue(data, pos);
                pos += 4;
                mHitTime = mHitTime.AddMilliseconds(checkLong);


                // Skips 16 bytes, made of two words and four 2-byte values.
                pos += 4;
                pos += 4;

                pos += 2;
                pos += 2;
                pos += 2;

                pos += 2;

                mHitNo = Get4BytesValue(data, pos);
                pos += 4;

                pos += 4;
                pos += 4;

                // These copies index data directly. Unlike the Get helpers, they throw when the
                // message ends early, and the catch then stops before the aiming index, leaving
                // AimingIndex and IsProbe unchanged.
                byte[] fooName = new byte[Mc5SWSize + 1];
                for (int i = 0; i < fooName.Length; i++)
                    fooName[i] = data[pos + i];
                string fooNam = System.Text.Encoding.ASCII.GetString(fooName);

                pos += fooName.Length;

                startTextEntry = Get4BytesValue(data, pos);
                pos += 4;

                byte[] a09CracyWhatever = new byte[Mc5SWSize + 1];
                for (int i = 0; i < a09CracyWhatever.Length; i++)
                    a09CracyWhatever[i] = data[pos + i];
                string A09FooWhatever = System.Text.Encoding.ASCII.GetString(a09CracyWhatever);

                pos += a09CracyWhatever.Length;

                startTextEntry = Get4BytesValue(data, pos);
                pos += 4;

                byte[] foo1Name = new byte[Mc5LWSize + 1];
                for (int i = 0; i < foo1Name.Length; i++)
                    foo1Name[i] = data[pos + i];
                string foo1Nam = System.Text.Encoding.ASCII.GetString(foo1Name);

                pos += foo1Name.Length;

                startTextEntry = Get4BytesValue(data, pos);
                pos += 4;

                byte[] foo2Name = new byte[Mc5LWSize + 1];
                for (int i = 0; i < foo2Name.Length; i++)
                    foo2Name[i] = data[pos + i];
                string foo2Nam = System.Text.Encoding.ASCII.GetString(foo2Name);

                pos += foo2Name.Length;

                startTextEntry = Get4BytesValue(data, pos);
                pos += 4;

                startTextEntry = Get4BytesValue(data, pos);
                pos += 4;

                startTextEntry = Get4BytesValue(data, pos);
                pos += 4;

                mAimingIndex = Get4BytesValue(data, pos);
                pos += 4;

                // Same bit-0 rule as in the shorter layout.
                mIsProbe = ((mAimingIndex & 0x01) != 1);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Convert resets both packed flags, parses the header from offset 0 and then dispatches on
        /// the message type. Unknown types update only the header fields.
        /// </summary>
        public void Convert()
        {
            mIsTargetPacked = false;
            mIsTargetPackedS = false;

            int pos = 0;

            CheckMc5MsgHead(PackedDatas, ref pos);

            // The emblem is checked only for a recognised version. Any unrecognised header passes,
            // and a recognised version with another emblem parses nothing beyond the header.
            if((mVersion == "01-01-00-00" && mEmblem == "19-53-08-06") || mVersion == "00-00-00-00")
            {
                switch(mMsgTyp)
                {
                    case MsgTyp.Mc5TACommand:       
                        Mc5TACmd(PackedDatas, ref pos); 
                        break;
                    case MsgTyp.Mc5TACommand81:     
                        Mc5TACmd81(PackedDatas, ref pos); 
                        break;
                    case MsgTyp.Mc5HereAmICommand:  
                        Mc5HereAmI(PackedDatas, ref pos); 
                        break;
                    default: 
                        break;
                }
            }            
        }
    }
}
