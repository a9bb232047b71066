/*
 * Wraps a native eyepiece/trigger library through P/Invoke and turns its samples into shot events.
 * Device indices come from enumeration in GetAllScatts, and Init and StartDevice each open,
 * configure and fetch from a device apart from the worker. Start launches a worker thread running
 * DoWork, which re-opens the library and claims the first eyepiece and trigger. Per sample it
 * pushes a Config whenever Brightness, Contrast or Modus changed, massages the frame around the
 * stored reference status, detects and debounces shots, and raises OnConfigReceived and
 * OnPointReceived. Stop flags the loop, joins the thread and closes the library; Load and Save
 * persist ActualConfig as XML.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Drawing;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Xml.Serialization;
using System.Linq;
using ShotAnalyzer.BE;
namespace ShotAnalyzer.BLL
{
    #region Elridex.mx wrapper

    public class ElridexMXProvider
    {
        #region DLL Imports

        /// <summary>
        /// Every entry point uses the cdecl convention and addresses a device by its index in
        /// elridex_init's enumeration (the prog argument); each method here calls elridex_init
        /// before using an index.
        /// </summary>
        [DllImport("libispw_elridex.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int elridex_init();
        [DllImport("libispw_elridex.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int elridex_close();
        /// <summary>
        /// Fills the four ref outputs for device prog; callers here read only type.
        /// </summary>
        [DllImport("libispw_elridex.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int elridex_get_dev_info(int prog, ref byte bus, ref byte port, ref byte address, ref devtype type);
        [DllImport("libispw_elridex.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int elridex_gain_access(int prog);
        /// <summary>
        /// Every caller passes 1 and 1 for the two flags, 0 for wait_for_valid, and a Config whose
        /// recenter arrays hold exactly three bytes.
        /// </summary>
        [DllImport("libispw_elridex.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int elridex_set_operative_condition(int prog, ref Config data, byte init_flg, byte closeold_flg, int wait_for_valid);

        /// <summary>
        /// Writes one status record into s and image bytes into frame, which callers size to
        /// ELRIDEX_FRAME_SIZE; StartDevice and DoWork pass -1 for an absent side and treat only 0
        /// as success.
        /// </summary>
        [DllImport("libispw_elridex.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int elridex_fetch_next_status(int prog, int tprog, ref ElridexStatus s, byte[] frame, ref byte frame_complete, uint timeout);
        [DllImport("libispw_elridex.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int elridex_bright(int prog, float br);
        /// <summary>
        /// m is passed by ref, so the rot_angle DoWork presets reaches the native side; frame and
        /// massaged_frame are both ELRIDEX_FRAME_SIZE bytes in DoWork.
        /// </summary>
        [DllImport("libispw_elridex.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void elridex_massage_data(ref ElridexStatus s, int centerX, int centerY, ref ElridexMassagedData m, byte[] frame, byte[] massaged_frame);

        #endregion
        #region consts
        /// <summary>
        /// Timeout argument for every elridex_fetch_next_status call; Init passes it through a
        /// local copy.
        /// </summary>
        public const uint TIMEOUT = 100;
        /// <summary>
        /// Frames are square and row-major: pixel (x, y) is byte x + y × 80, so (3, 2) is byte 163.
        /// </summary>
        public const int ELRIDEX_FRAME_SIDE = 80;
        /// <summary>
        /// Must equal ELRIDEX_FRAME_SIDE squared (80 × 80 = 6400). Every frame buffer handed to the
        /// native calls has this length.
        /// </summary>
        public const int ELRIDEX_FRAME_SIZE = 6400;
        #endregion
        #region needed Stuff

        /// <summary>
        /// The integer values are cast straight into Config.Zoom1/Zoom2; Init and StartDevice send
        /// ZOOM_1 (4) for both, DoWork sends ZOOM_2 (2) and ZOOM_1 (4).
        /// </summary>
        public enum zoom_value
        {
            ZOOM_1 = 4,
            ZOOM_2 = 2,
            ZOOM_3 = 1,
        }
        /// <summary>
        /// Turns a row-major 8-bit buffer into a 24-bpp grey bitmap in which byte value v becomes
        /// colour (v, v, v). The 8-bpp indexed bitmap exists only to obtain a 256-entry
        /// ColorPalette, which is taken from an image's Palette property. Any exception, for
        /// example DATA shorter than width × height, yields null instead of a partial image.
        /// </summary>
        Bitmap Convert2Bitmap(byte[] DATA, int width, int height)
        {
            try
            {
                
                Bitmap Bitm = new Bitmap(width, height, PixelFormat.Format24bppRgb);
                Bitmap BMTemp = new Bitmap(width, height, PixelFormat.Format8bppIndexed);
                ColorPalette ColPal = BMTemp.Palette;
                for (int i = 0; i < 256; i++)
                {
                    // Index i maps to opaque grey (i, i, i), so intensity passes through
                    // unchanged.
                    ColPal.Entries[i] = Color.FromArgb(255, i, i, i);
                }

                for (int Y = 0; Y < height; Y++)
                {
                    for (int X = 0; X < width; X++)
                    {
                        //fill with data, set Colors by palette
                        int P = DATA[X + Y * width];
                        Color PixCol = ColPal.Entries[P];
                        // One SetPixel call per pixel, 6400 for an 80 × 80 frame.
                        Bitm.SetPixel(X, Y, PixCol);
                    }
                }
                BMTemp.Dispose();
                return Bitm;
            }
            catch (Exception)
            {
                return null;

            }
        }

        public delegate void ElridexCalcDataHandler(object sender, ElridexCalcData e);
        public delegate void ElridexReceiveHandler(object sender, ElridexData e);

        /// <summary>
        /// Multicast delegate fields, not events: subscribers must use +=, because = replaces every
        /// earlier handler.
        /// </summary>
        public ElridexCalcDataHandler OnBeginReceived;
        public ElridexCalcDataHandler OnPointReceived;
        public ElridexCalcDataHandler OnShotReceived;
        public ElridexCalcDataHandler OnEndReceived;

        #endregion
        #region Config



        /// <summary>
        /// Passed by ref to elridex_set_operative_condition; with no StructLayout attribute the C#
        /// default sequential layout applies. The recenter arrays are marshalled inline as exactly
        /// 3 bytes each (ByValArray, SizeConst 3), so every builder allocates new byte[3].
        /// </summary>
        public struct Config
        {
            public int Zoom1;
            public int Zoom2;
            /// <summary>
            /// Holds an operative_condition value cast to int.
            /// </summary>
            public int Op;
            public float x_offset;
            public float y_offset;
            /// <summary>
            /// Init and StartDevice always send 0.2 and 0.8 here; DoWork sends the current
            /// Brightness and Contrast properties.
            /// </summary>
            public float brightness;
            public float contrast;
            public float target_size;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public byte[] recenter_1;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public byte[] recenter_2;
        }

        /// <summary>
        /// Field order and types must match the native status record, because it is filled in place
        /// by elridex_fetch_next_status.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Size = 33)]
        public struct ElridexStatus
        {
            public byte pos_valid; /* airgun position valid */
            public int xpos; /* x position of target centre*/
            public int ypos; /* y position of target centre*/
            public float lumi; /* overall light intensity normalised to >100% */
            public float incl_x; /* inclinations ( X, Y, Z) */
            public float incl_y;
            public float incl_z;
            /// <summary>
            /// DoWork compares shake, not trigger, against the Trigger threshold to detect a shot.
            /// </summary>
            public float shake;
            /// <summary>
            /// Copied unchanged into ElridexCalcData.Trigger.
            /// </summary>
            public float trigger; /* operative condition */
        }

        /// <summary>
        /// Type reported by elridex_get_dev_info; enumeration sorts devices by it, and a device
        /// reporting neither value lands in no list.
        /// </summary>
        public enum devtype
        {
            DEV_EYP = 0,
            DEV_TRG = 1,
        }

        /// <summary>
        /// Sent as Config.Op. Start picks OC_CALIB_MEASURE_AND_IMAGE for config mode and OC_OPERATE
        /// otherwise, and only those two let a kept shot replace the reference status.
        /// </summary>
        public enum operative_condition
        {
            OC_CALIB_IMAGE = 0,
            OC_CALIB_MEASURE = 1,
            OC_CALIB_MEASURE_AND_IMAGE = 2,
            OC_OPERATE = 3
        }

        /// <summary>
        /// Filled by elridex_massage_data; 12 bytes are two 32-bit ints and one float, matching
        /// Size.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Size = 12)]
        public struct ElridexMassagedData
        {
            public Int32 xoffs_rot; /* translated x origin */
            public Int32 yoffs_rot; /* translated y origin */
            public float rot_angle; /* rotation angle */
        }

        /// <summary>
        /// Managed-only result per sample, never passed to native code. DoWork fills pos_valid,
        /// Trigger, IsShot and time; xpos and ypos stay 0 unless RoslynProvider.ElridexCalc writes
        /// them through its ref parameter.
        /// </summary>
        public struct ElridexCalcData
        {
            public byte pos_valid; /* airgun position valid */
            public bool IsShot;    /* Geschossen Confirmed*/
            public double xpos; /* x position of target centre*/
            public double ypos; /* y position of target centre*/
            public double Trigger;
            public DateTime time;
        }
        #endregion

        /// <summary>
        /// Reference status whose xpos and ypos are the centre handed to elridex_massage_data. It
        /// starts zeroed, so until the first kept shot the centre is (0, 0).
        /// </summary>
        ElridexStatus mCalibreStatus;
        bool mHasCalibreStatus = false;
        public ElridexReceiveHandler OnConfigReceived;

        /// <summary>
        /// Each setting has its own lock object; setting Brightness, Contrast or Modus also raises
        /// HasChanges, so the worker re-sends Config on its next iteration.
        /// </summary>
        private object mBrightnessLockObj = new object();
        float mBrightness = 0.2f;
        public float Brightness
        {
            get
            {
                lock (mBrightnessLockObj)
                {
                    return mBrightness;
                }
            }
            set
            {
                lock (mBrightnessLockObj)
                {
                    mBrightness = value;
                }
                HasChanges = true;
            }
        }

        private object mContrastLockObj = new object();
        float mContrast = 0.8f;
        public float Contrast
        {
            get
            {
                lock (mContrastLockObj)
                {
                    return mContrast;
                }
            }
            set
            {
                lock (mContrastLockObj)
                {
                    mContrast = value;
                }
                HasChanges = true;
            }
        }

        private object mTriggerLockObj = new object();
        float mTrigger = 0.6f;
        /// <summary>
        /// Threshold on ElridexStatus.shake. Unlike the other settings it does not set HasChanges,
        /// because it is applied in managed code and is not part of Config. DoWork reads it from
        /// ProviderFactory.Instance.ElridexMXProvider, not from this object.
        /// </summary>
        public float Trigger
        {
            get
            {
                lock (mTriggerLockObj)
                {
                    return mTrigger;
                }
            }
            set
            {
                lock (mTriggerLockObj)
                {
                    mTrigger = value;
                }
            }
        }

        private object mModusLockObj = new object();
        /// <summary>
        /// Default before Start; Start always overwrites it.
        /// </summary>
        operative_condition mModus = operative_condition.OC_CALIB_MEASURE;
        public operative_condition Modus
        {
            get
            {
                lock (mModusLockObj)
                {
                    return mModus;
                }
            }
            set
            {
                lock (mModusLockObj)
                {
                    mModus = value;
                }
                HasChanges = true;
            }
        }

        bool mHasConfigChanges = false;
        private object mHasChangesLockObj = new object();
        /// <summary>
        /// Dirty flag between the setters and the worker: set by Brightness, Contrast and Modus,
        /// cleared by DoWork right after it sends a Config.
        /// </summary>
        private bool HasChanges
        {
            get
            {
                lock (mHasChangesLockObj)
                {
                    return mHasConfigChanges;
                }
            }
            set
            {
                lock (mHasChangesLockObj)
                {
                    mHasConfigChanges = value;
                }
            }
        }
        /// <summary>
        /// Last configuration read by Load and the object Save writes; null until something assigns
        /// it.
        /// </summary>
        public ElridexConfig ActualConfig
        {
            get;
            set;
        }

        /// <summary>
        /// True once a shot has been kept as reference since construction or the last Reset.
        /// </summary>
        public bool CaibreStatus
        {
            get
            {
                return mHasCalibreStatus;
            }
        }

        /// <summary>
        /// Clears only the flag; mCalibreStatus keeps its value, so massaging continues around the
        /// old centre until the next kept shot.
        /// </summary>
        public void Reset()
        {
            mHasCalibreStatus = false;
        }

        /// <summary>
        /// Capture run: opens the library, configures the first eyepiece found, then for about 5
        /// seconds fetches samples, prints inclinations and saves each frame as an image file in a
        /// fixed folder that is wiped first. Returns early, closing the library, when no eyepiece
        /// is listed; a missing trigger stays -1 and is passed as such to the fetch.
        /// </summary>
        public void Init(operative_condition operativeCondition = operative_condition.OC_CALIB_MEASURE)
        {
            int devs = elridex_init();
            byte bus = 0;
            byte port = 0;
            byte address = 0;
            devtype type = devtype.DEV_EYP;
            int eyepiece_dev = -1;
            int trigger_dev = -1;
            // Keeps the first device of each type and ignores later ones of the same type.
            // Example: types [TRG, EYP, EYP] give trigger_dev 0 and eyepiece_dev 1.
            for (int i = 0; i < devs; i++)
            {
                elridex_get_dev_info(i, ref bus, ref port, ref address, ref type);
                if (type == devtype.DEV_EYP && eyepiece_dev < 0)
                {
                    eyepiece_dev = i;
                }
                else if (type == devtype.DEV_TRG && trigger_dev < 0)
                {
                    trigger_dev = i;
                }
            }

            if (eyepiece_dev < 0)
            {
                Console.WriteLine("No ELRIDEX eyepieces found!");
                elridex_close();
                return;
            }

            // Only the eyepiece is claimed here; trigger_dev reaches only the fetch call.
            elridex_gain_access(eyepiece_dev);

            Config actualConfig = new Config()
            {
                Zoom1 = (int)zoom_value.ZOOM_1,
                Zoom2 = (int)zoom_value.ZOOM_1,
                Op = (int)operativeCondition,
                x_offset = 0,
                y_offset = 0,
                brightness = 0.2f,
                contrast = 0.8f,
                target_size = 0.5f,
                recenter_1 = new byte[3],
                recenter_2 = new byte[3]
            };
            actualConfig.recenter_1[0] = 5; // Zeit in Sekunden
            actualConfig.recenter_1[1] = 13; // kreisförmige Fläche muss nach z.B. 5 Schüssen (=Zeitdauer) komplett getroffen sein
            actualConfig.recenter_1[2] = 9;
            actualConfig.recenter_2[0] = 2;
            actualConfig.recenter_2[1] = 7;
            actualConfig.recenter_2[2] = 5;

            elridex_set_operative_condition(eyepiece_dev, ref actualConfig, 1, 1, 0);

            DateTime start = DateTime.Now;
            uint timeout = TIMEOUT;
            byte[] timeouts = new byte[1];
            timeouts[0] = 100;
            Console.WriteLine("Now starting");
            string imagePath = @"d:\ElridexImages";
            // Deletes the folder recursively, with all files from earlier runs, and recreates it
            // empty.
            if (Directory.Exists(imagePath))
                Directory.Delete(imagePath, true);

            Directory.CreateDirectory(imagePath);

            int fetchedPackets = 0;
            while (true)
            {

                DateTime actual = DateTime.Now;
                // Wall-clock bound checked before each fetch, so the last iteration can run past 5
                // s by one fetch plus the image save.
                if (actual.Subtract(start).TotalSeconds >= 5)
                    break;
                ElridexStatus stat = new ElridexStatus();
                byte[] frame = new byte[ELRIDEX_FRAME_SIZE];
                byte complete = 0;
                int res = elridex_fetch_next_status(eyepiece_dev, trigger_dev, ref stat, frame, ref complete, timeout);

                // Printed for every fetch, whatever res holds.
                Console.WriteLine(string.Format("x: {0}, y: {1}, z: {2}", stat.incl_x, stat.incl_y, stat.incl_z));
                for (int y = 0; y < ELRIDEX_FRAME_SIDE; y++)
                {
                    string row = string.Empty;
                    for (int x = 0; x < ELRIDEX_FRAME_SIDE; x++)
                    {
                        byte blobPixel = frame[(int)(x + y * ELRIDEX_FRAME_SIDE)];
                        if (blobPixel == 255)
                            row += "@";
                        else
                            row += (char)blobPixel;
                    }
                }
                // Name is the local time to the millisecond (HHmmssfff), so two frames in the same
                // millisecond share a name.
                string path = Path.Combine(imagePath, DateTime.Now.ToString("HHmmssfff") + ".jpg");
                Bitmap img = Convert2Bitmap(frame, ELRIDEX_FRAME_SIDE, ELRIDEX_FRAME_SIDE);
                img.Save(path);
                fetchedPackets++;
            }

            elridex_close();

        }

        /// <summary>
        /// Indices refer to this enumeration order. The library is closed afterwards, so callers
        /// must call elridex_init again before gain_access. Both lists are always replaced, so they
        /// are never null, even if enumeration throws.
        /// </summary>
        public void GetAllScatts(ref List<int> scatts, ref List<int> trigger)
        {
            scatts = new List<int>();
            trigger = new List<int>();
            try
            {
                int devs = elridex_init();
                byte bus = 0;
                byte port = 0;
                byte address = 0;
                devtype type = devtype.DEV_EYP;
                // A device goes to scatts for DEV_EYP and to trigger for DEV_TRG; an exception
                // mid-loop leaves the lists partly filled and skips elridex_close.
                for (int i = 0; i < devs; i++)
                {
                    elridex_get_dev_info(i, ref bus, ref port, ref address, ref type);
                    if (type == devtype.DEV_EYP)
                    {
                        scatts.Add(i);
                    }
                    if (type == devtype.DEV_TRG)
                    {
                        trigger.Add(i);
                    }
                }
                elridex_close();
            }catch{}
        }

        /// <summary>
        /// Probe: returns true only if access, configuration and one fetch all return 0. isElridex
        /// decides whether devNbr goes in the eyepiece or the trigger slot, and the other slot gets
        /// -1.
        /// </summary>
        public bool StartDevice(int devNbr,operative_condition operativeCondition = operative_condition.OC_CALIB_MEASURE_AND_IMAGE, bool isElridex = true)
        {
            try
            {
                elridex_init();

                int res = elridex_gain_access(devNbr);
                if (res != 0)
                    return false;

                // Same Config as Init: ZOOM_1 for both zooms, brightness 0.2, contrast 0.8, with
                // only Op taken from the argument.
                Config actualConfig = new Config()
                {
                    Zoom1 = (int)zoom_value.ZOOM_1,
                    Zoom2 = (int)zoom_value.ZOOM_1,
                    Op = (int)operativeCondition,
                    x_offset = 0,
                    y_offset = 0,
                    brightness = 0.2f,
                    contrast = 0.8f,
                    target_size = 0.5f,
                    recenter_1 = new byte[3],
                    recenter_2 = new byte[3]
                };
                actualConfig.recenter_1[0] = 5; // Zeit in Sekunden
                actualConfig.recenter_1[1] = 13; // kreisförmige Fläche muss nach z.B. 5 Schüssen (=Zeitdauer) komplett getroffen sein
                actualConfig.recenter_1[2] = 9;
                actualConfig.recenter_2[0] = 2;
                actualConfig.recenter_2[1] = 7;
                actualConfig.recenter_2[2] = 5;

                res = elridex_set_operative_condition(devNbr, ref actualConfig, 1, 1, 0);
                if (res != 0)
                    return false;
                ElridexStatus stat = new ElridexStatus();
                byte[] frame = new byte[ELRIDEX_FRAME_SIZE];
                byte complete = 0;
                if(isElridex)
                    res = elridex_fetch_next_status(devNbr, -1, ref stat, frame, ref complete, TIMEOUT);
                else
                    res = elridex_fetch_next_status(-1,devNbr, ref stat, frame, ref complete, TIMEOUT);
                if (res != 0)
                    return false;
            }
            catch
            {
                return false;
            }
            return true;

        }

        private bool mIsConfigModus = false;
        /// <summary>
        /// Stop flag, set by Stop and checked once per iteration by DoWork.
        /// </summary>
        private bool mStopReceiving = false;
        Thread mWorkerThread;
        AutoResetEvent mStopWorker;

        /// <summary>
        /// True from the moment DoWork holds device access until its loop ends.
        /// </summary>
        private bool mIsStarted = false;
        
        
        /// <summary>
        /// Resets the flags, applies default brightness and contrast, picks Modus from
        /// isConfigModus, then runs DoWork on a new thread with this instance as argument. Settings
        /// reach the device only later, from the worker.
        /// </summary>
        public void Start(bool isConfigModus = false)
        {
            mIsConfigModus = false;
            mStopReceiving = false;
            mHasConfigChanges = false;
            mIsStarted = false;
            Brightness = 0.2f;
            Contrast = 0.8f;
            if (isConfigModus)
                Modus = operative_condition.OC_CALIB_MEASURE_AND_IMAGE;
            else
                Modus = operative_condition.OC_OPERATE;
            
            mWorkerThread = new Thread(new ParameterizedThreadStart(DoWork));
            mWorkerThread.Start(this);
        }

        /// <summary>
        /// Sets the flag, then blocks in Join until DoWork has left its loop and closed the
        /// library. elridex_close is then called once more with its exceptions swallowed, so Stop
        /// can also be called when no worker exists.
        /// </summary>
        public void Stop()
        {
            if (mWorkerThread != null)
            {
                mStopReceiving = true;
                mWorkerThread.Join();
                mWorkerThread = null;
            }
            try
            {
                elridex_close();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Worker body. GetAllScatts closes the library after enumerating, which is why
        /// elridex_init is called again before gain_access. Returns silently, with mIsStarted still
        /// false, when no eyepiece is found or a gain_access fails.
        /// </summary>
        private void DoWork(object param)
        {
            ElridexMXProvider provider = param as ElridexMXProvider;
            if (provider == null) return;
            provider.mStopReceiving = false;

            List<int> scatts = new List<int>();
            List<int> triggers = new List<int>();
            provider.GetAllScatts(ref scatts, ref triggers);
            if (scatts.Count == 0)
            {
                return;
            }
            // Only the first eyepiece and the first trigger in enumeration order are used.
            int elridexEye = scatts.First();

            int elridexTrigger = -1;
            elridex_init();
            int res = elridex_gain_access(elridexEye);
            if (res != 0)
            {
                return;
            }
            // With no trigger listed, elridexTrigger stays -1 and the fetch receives -1; a listed
            // trigger that cannot be claimed ends the worker.
            if (triggers.Count > 0)
            {
                elridexTrigger = triggers.First();
                res = elridex_gain_access(elridexTrigger);
                if (res != 0)
                {
                    return;
                }
            }

            provider.mIsStarted = true;
            // Forces the first iteration to send a Config even if no setting changed since Start.
            provider.mHasConfigChanges = true;
            // Debounce clock starts at loop entry, so no shot within the first 2000 ms counts.
            DateTime timeCalib = DateTime.Now;
            while (!provider.mStopReceiving)
            {
                try
                {
                    ElridexStatus status = new ElridexStatus();
                    ElridexMassagedData massData = new ElridexMassagedData();
                    ElridexCalcData calcData = new ElridexCalcData();
                    byte isComplete = 0;
                    // New buffers every iteration, so nothing from the previous sample carries
                    // into this one.
                    byte[] frame = new byte[ELRIDEX_FRAME_SIZE];
                    byte[] massagedFrame = new byte[ELRIDEX_FRAME_SIZE];
                    if (provider.HasChanges)
                    {
                        // Unlike Init and StartDevice, sends Zoom1 = ZOOM_2 (2) and takes Op from
                        // Modus and brightness and contrast from the live properties.
                        Config actualConfig = new Config()
                        {
                            Zoom1 = (int)zoom_value.ZOOM_2,
                            Zoom2 = (int)zoom_value.ZOOM_1,
                            Op = (int)Modus,
                            x_offset = 0,
                            y_offset = 0,
                            brightness = provider.Brightness,
                            contrast = provider.Contrast,
                            target_size = 0.5f,
                            recenter_1 = new byte[3],
                            recenter_2 = new byte[3]
                        };
                        actualConfig.recenter_1[0] = 5; // Zeit in Sekunden
                        actualConfig.recenter_1[1] = 13; //1 bis N, wie lange kreisförmige Fläche getroffen sein muss Empfehlung 20 Schuss
                        actualConfig.recenter_1[2] = 9;
                        actualConfig.recenter_2[0] = 2;
                        actualConfig.recenter_2[1] = 7;
                        actualConfig.recenter_2[2] = 5;
                        res = elridex_set_operative_condition(elridexEye, ref actualConfig, 1, 1, 0);
                        // Cleared whatever res holds, so a rejected Config is sent again only
                        // after another setting change.
                        provider.HasChanges = false;
                    }
                    // On a non-zero result the sample is dropped silently and the loop tries again
                    // after its short sleep.
                    res = elridex_fetch_next_status(elridexEye, elridexTrigger, ref status, frame, ref isComplete, TIMEOUT);

                    if (res == 0 && !provider.mStopReceiving)
                    {
                        calcData.time = DateTime.Now;
                        // Preset before the call because m goes by ref: the negated X inclination
                        // is the rotation the native side receives.
                        massData.rot_angle = -status.incl_x;
                        // The reference is read before this sample's shot test, so a kept shot
                        // moves the centre from the next sample on.
                        elridex_massage_data(ref status, mCalibreStatus.xpos, mCalibreStatus.ypos, ref massData, frame, massagedFrame);
                        
                        calcData.pos_valid = status.pos_valid;
                        calcData.Trigger = status.trigger;
                        // A raw shot needs shake at or above Trigger and a valid position.
                        // Example: Trigger 0.6, shake 0.65, pos_valid 1 gives true; the same shake
                        // with pos_valid 0 gives false.
                        calcData.IsShot = status.shake >= ProviderFactory.Instance.ElridexMXProvider.Trigger && status.pos_valid == 1;
                        if(calcData.IsShot)
                        {
                            // A shot counts only if more than 2000 ms passed since the last
                            // counted shot or loop start; rejected shots leave the clock alone.
                            // Trace: raw shots at 1.5 s dropped, 2.5 s kept and clock reset, 3.9 s
                            // dropped (1.4 s), 4.6 s kept (2.1 s).
                            if (DateTime.Now.Subtract(timeCalib).TotalMilliseconds > 2000)
                            {
                                timeCalib = DateTime.Now;
                            }
                            else
                            {
                                calcData.IsShot = false;
                            }
                            
                        }

                        if(calcData.IsShot)
                        {
                            if (Modus == operative_condition.OC_OPERATE || Modus == operative_condition.OC_CALIB_MEASURE_AND_IMAGE) //calculate|operative
                            {
                                // The kept shot's status becomes the reference centre passed to
                                // elridex_massage_data on every later sample. This happens only in
                                // OC_OPERATE or OC_CALIB_MEASURE_AND_IMAGE.
                                mCalibreStatus = status;
                                mHasCalibreStatus = true;
                            }
                            
                        }
                        // Runs after the reference update with all four records by reference, so
                        // it sees this sample's kept shot as the reference and can rewrite any
                        // record before it is copied into data.
                        ProviderFactory.Instance.RoslynProvider.ElridexCalc(ref status, ref massData, ref mCalibreStatus, ref calcData);

                        
                        // Struct values are copied into data, giving listeners a snapshot; Image
                        // comes from the massaged frame, not the raw one, and is null if
                        // conversion failed.
                        ElridexData data = new ElridexData();
                        data.Status = status;
                        data.MassageData = massData;
                        data.SaveStatus = mCalibreStatus;
                        data.ImageComplete = isComplete;
                        data.CalcElridex = calcData;
                        data.Image = provider.Convert2Bitmap(massagedFrame, ELRIDEX_FRAME_SIDE, ELRIDEX_FRAME_SIDE);

                      

                        // Both handlers run synchronously on the worker thread, OnConfigReceived
                        // first; slow handlers delay the next fetch, and anything they throw is
                        // swallowed by the catch below.
                        if (OnConfigReceived != null)
                        {
                            OnConfigReceived(this, data);
                        }
                        if (OnPointReceived != null)
                        {
                            OnPointReceived(this, calcData);
                        }
                    }
                }
                catch
                {
                }
                // Short pause each iteration, whether or not a sample was delivered.
                Thread.Sleep(1);
            }
            // Reached only after the stop flag is set; closes the library this worker opened.
            provider.mIsStarted = false;
            try
            {
                elridex_close();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reads ElridexSetting.cfg as XML from CommonApplicationData\ShotAnalyzer. Returns false,
        /// leaving ActualConfig untouched, if a folder or the file is missing or parsing fails.
        /// </summary>
        public bool Load()
        {
            try
            {
                String tARPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                if (!tARPath.EndsWith(@"\"))
                {
                    tARPath += @"\";
                }
                

                if (!Directory.Exists(tARPath))
                {
                    return false;
                }
                // Load never creates this folder; Save does.
                tARPath += @"ShotAnalyzer\";
                if (!Directory.Exists(tARPath))
                {
                    return false;
                }
                tARPath += "ElridexSetting.cfg";
                if (!File.Exists(tARPath))
                {
                    return false;
                }
                using (StreamReader mStreamReader = new StreamReader(tARPath))
                {
                    XmlSerializer mXmlSerializer = new XmlSerializer(typeof(ElridexConfig));
                    ElridexConfig mElridexConfig =
                        (ElridexConfig) mXmlSerializer.Deserialize(mStreamReader);
                    this.ActualConfig = mElridexConfig;
                    return true;
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Writes ActualConfig as XML to the path Load reads, creating the ShotAnalyzer folder if
        /// needed and overwriting an existing file. Returns false only when CommonApplicationData
        /// itself is missing; with no try block, I/O errors and a null ActualConfig surface as
        /// exceptions.
        /// </summary>
        public bool Save()
        {
            String tARPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            if (!tARPath.EndsWith(@"\"))
            {
                tARPath += @"\";
            }
            

            if (!Directory.Exists(tARPath))
            {
                return false;
            }
            tARPath += @"ShotAnalyzer\";
            if (!Directory.Exists(tARPath))
            {
                Directory.CreateDirectory(tARPath);
            }
            tARPath += "ElridexSetting.cfg";
            // Serializer built from the runtime type of ActualConfig, whereas Load deserialises as
            // ElridexConfig.
            XmlSerializer mXmlSerializer = new XmlSerializer(this.ActualConfig.GetType());
            using (StreamWriter mStreamWriter = new StreamWriter(tARPath))
            {
                mXmlSerializer.Serialize(mStreamWriter, this.ActualConfig);
                return true;
            }

        }
    }

    #endregion
}
