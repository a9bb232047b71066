// Replaces ElridexPlugIn.dll, the trainer's shooting-document component (QUAVIRIA typelib) that the
// ElridexConverter (010) loads by reflection: the six classes and the members it reads. The vendor's
// file format is not known; this stand-in reads a plain text format of its own:
//
//   # comment                            lines starting with '#' and empty lines are skipped
//   Shooter <name>                       the shooter's name (rest of the line)
//   Event <ShortName> <Caliber> <Distance>   e.g. "Event AR10 4.5 10" (AR10, AR103P, AP10, SBR50, BBR300)
//   Sighting                             the shots below are sighting shots
//   Match                                the shots below are match shots
//   Shot <time> <result> <x> <y>         a shot: time yyyy-MM-ddTHH:mm:ss.fff, result (e.g. 10.3), hit in mm from the centre
//   Aim <seconds> <x> <y>                a point of the aiming trace of the shot above, seconds from the shot (negative before it)
//
// Numbers are written with a dot. A shot's trace is its Aim points and its hit (at 0 s), sorted by time.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace ElridexPlugIn
{
    /// <summary>
    /// The shooting document: Load reads the file named by FileName.
    /// </summary>
    public class QuaviRiaumentClass
    {
        public string FileName { get; set; }

        public string ShooterName { get; private set; }

        public AimingCollectionClass Aimings { get; private set; }

        public void Load()
        {
            var aimings = new AimingCollectionClass { Event = new EventParamsClass() };
            aimings.Sighting = new AimingCollectionClass { Event = aimings.Event };
            aimings.Match = new AimingCollectionClass { Event = aimings.Event };
            AimingCollectionClass part = aimings.Match;
            ShotClass shot = null;

            foreach (string line in File.ReadAllLines(FileName))
            {
                string text = line.Trim();
                if (text.Length == 0 || text.StartsWith("#"))
                    continue;

                string[] f = text.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                switch (f[0])
                {
                    case "Shooter":
                        ShooterName = text.Substring(f[0].Length).Trim();
                        break;
                    case "Event":
                        aimings.Event.ShortName = f[1];
                        aimings.Event.Caliber = Number(f[2]);
                        aimings.Event.Distance = Number(f[3]);
                        break;
                    case "Sighting":
                        part = aimings.Sighting;
                        break;
                    case "Match":
                        part = aimings.Match;
                        break;
                    case "Shot":
                        shot = new ShotClass(DateTime.ParseExact(f[1], "yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture), Number(f[2]));
                        shot.Trace.Add(new[] { 0f, Number(f[3]), Number(f[4]) });
                        part.Shots.Add(shot);
                        aimings.Shots.Add(shot);
                        break;
                    case "Aim":
                        if (shot == null)
                            throw new InvalidDataException("Aim before the first Shot: " + text);
                        shot.Trace.Add(new[] { Number(f[1]), Number(f[2]), Number(f[3]) });
                        break;
                    default:
                        throw new InvalidDataException("Unknown line: " + text);
                }
            }

            foreach (ShotClass s in aimings.Shots)
                s.Trace.Sort((a, b) => a[0].CompareTo(b[0]));

            Aimings = aimings;
        }

        private static float Number(string text)
        {
            return float.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// The aimings of a document (all shots) or of its sighting or match part.
    /// </summary>
    public class AimingCollectionClass
    {
        internal readonly List<ShotClass> Shots = new List<ShotClass>();

        public AimingCollectionClass Sighting { get; internal set; }

        public AimingCollectionClass Match { get; internal set; }

        public EventParamsClass Event { get; internal set; }

        /// <summary>
        /// The shots in file order; this format holds no hidden shots.
        /// </summary>
        public ShotCollectionClass get_Shots(bool IncludeHidden)
        {
            return new ShotCollectionClass(Shots);
        }
    }

    /// <summary>
    /// The event (discipline) of the document.
    /// </summary>
    public class EventParamsClass
    {
        public string ShortName { get; internal set; }

        /// <summary>Calibre in mm.</summary>
        public float Caliber { get; internal set; }

        /// <summary>Distance in m.</summary>
        public float Distance { get; internal set; }
    }

    /// <summary>
    /// Shots, numbered from 1.
    /// </summary>
    public class ShotCollectionClass
    {
        private readonly List<ShotClass> mShots;

        public ShotCollectionClass()
            : this(new List<ShotClass>())
        {
        }

        internal ShotCollectionClass(List<ShotClass> shots)
        {
            mShots = shots;
        }

        public int Count
        {
            get { return mShots.Count; }
        }

        public ShotClass this[int index]
        {
            get { return mShots[index - 1]; }
        }
    }

    public class ShotClass
    {
        /// <summary>
        /// The aiming trace: seconds from the shot, x, y.
        /// </summary>
        internal readonly List<float[]> Trace = new List<float[]>();

        public ShotClass()
        {
        }

        internal ShotClass(DateTime shotTime, float result)
        {
            ShotTime = shotTime;
            Result = result;
        }

        public DateTime ShotTime { get; private set; }

        public float Result { get; private set; }

        /// <summary>
        /// The part of the trace from First up to (not including) Last, in seconds from the shot.
        /// </summary>
        public RangeClass Range(float First, float Last)
        {
            return new RangeClass(Trace, Trace.Count(p => p[0] < First), Trace.Count(p => p[0] < Last));
        }
    }

    /// <summary>
    /// A window of a shot's trace: the sample indices First to Last (exclusive) of that trace.
    /// </summary>
    public class RangeClass
    {
        private readonly List<float[]> mTrace;

        public RangeClass()
            : this(new List<float[]>(), 0, 0)
        {
        }

        internal RangeClass(List<float[]> trace, int first, int last)
        {
            mTrace = trace;
            First = first;
            Last = last;
        }

        public int First { get; private set; }

        public int Last { get; private set; }

        public float get_x(int nIndex)
        {
            return mTrace[nIndex][1];
        }

        public float get_y(int nIndex)
        {
            return mTrace[nIndex][2];
        }

        /// <summary>
        /// Seconds from the shot of the sample nIndex.
        /// </summary>
        public float Index2Sec(int nIndex)
        {
            return mTrace[nIndex][0];
        }
    }
}
