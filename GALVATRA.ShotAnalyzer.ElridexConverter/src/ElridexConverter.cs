/*
 * Reads a shot recording through a plug-in assembly loaded at run time and turns it into per-shot
 * lists of trace points. LoadElridexReference loads ElridexPlugIn.dll from the executable's folder
 * into a field. Convert calls it first, looks up the plug-in's types, properties and methods by
 * name, and drives them only through reflection. Convert also writes caliber and target type into
 * the injected TargetProvider, so callers read those values from that provider after Convert
 * returns. MakeCSV writes one trace list as X;Y rows to a fixed file.
 */
namespace GALVATRA.ShotAnalyzer.ElridexConverter
{
    using BLL.Provider;
    using BE;
    using BE.Enums;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Reflection;

    public class ElridexConverter : BaseProvider
    {
        /// <summary>
        /// Holds the loaded plug-in assembly. Only LoadElridexReference sets it, and it is
        /// reassigned on each call, so Convert uses whatever the load inside Convert produced.
        /// </summary>
        private Assembly mQuaviRiaAssembly;

        public ElridexConverter(LoggerProvider loggerProvider, ConfigurationProvider configurationProvider, TargetProvider targetProvider)
            : base(loggerProvider, configurationProvider)
        {
            TargetProvider = targetProvider;
        }

        /// <summary>
        /// Receives ActualKaliber and ActualTargetType from Convert, chosen from the recording's
        /// event short name.
        /// </summary>
        private TargetProvider TargetProvider { get; set; }

        /// <summary>
        /// Returns 1 on success, -3 if the executable's folder is missing, -2 if ElridexPlugIn.dll is
        /// not beside the executable, -66 if loading throws, and -1 if the load yields null.
        /// </summary>
        public int LoadElridexReference()
        {
            string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            // The trailing backslash is needed because the DLL name is appended by plain string
            // concatenation below.
            if (!path.EndsWith("\\"))
            {
                path += "\\";
            }

            if (!Directory.Exists(path))
            {
                return -3;
            }

            if (!File.Exists(path + "ElridexPlugIn.dll"))
            {
                return -2;
            }

            try
            {
                mQuaviRiaAssembly = Assembly.LoadFrom(path + "ElridexPlugIn.dll");
            }
            catch
            {
                return -66;
            }

            if (mQuaviRiaAssembly == null)
            {
                return -1;
            }

            return 1;
        }

        /// <summary>
        /// Keys run 1, 2, 3 in the order shots are kept, sighting shots before match shots, and
        /// each value is that shot's trace points. If the plug-in does not load, the dictionary
        /// comes back empty. The shooter reference is replaced by a new Shooter that holds only the
        /// name.
        /// </summary>
        public Dictionary<int, List<ElementTrace>> Convert(string file, ref Shooter shooter)
        {
            Dictionary<int, List<ElementTrace>> result = new Dictionary<int, List<ElementTrace>>();

            if (LoadElridexReference() != 1)
            {
                return result;
            }

            Type[] exportedTypes = mQuaviRiaAssembly.GetExportedTypes();
            Type quaviRiaument = exportedTypes.FirstOrDefault(n => n.Name == "QuaviRiaumentClass");
            var quaviRiaumentInstance = mQuaviRiaAssembly.CreateInstance(quaviRiaument.FullName);
            Type shotCollection = exportedTypes.FirstOrDefault(n => n.Name == "ShotCollectionClass");
            var shotCollectionInstance = mQuaviRiaAssembly.CreateInstance(shotCollection.FullName);
            Type shot = exportedTypes.FirstOrDefault(n => n.Name == "ShotClass");
            Type range = exportedTypes.FirstOrDefault(n => n.Name == "RangeClass");

            Type aimingCollection = exportedTypes.FirstOrDefault(n => n.Name == "AimingCollectionClass");
            Type events = exportedTypes.FirstOrDefault(n => n.Name == "EventParamsClass");

            PropertyInfo countPropertyInfo = shotCollection.GetProperty("Count");
            PropertyInfo itemPropertyInfo = shotCollection.GetProperty("Item");
            PropertyInfo shotTimePropertyInfo = shot.GetProperty("ShotTime");
            PropertyInfo resultPropertyInfo = shot.GetProperty("Result");
            PropertyInfo firstPropertyInfo = range.GetProperty("First");
            PropertyInfo lastPropertyInfo = range.GetProperty("Last");
            PropertyInfo fileNamePropertyInfo = quaviRiaument.GetProperty("FileName");
            PropertyInfo shooterNamePropertyInfo = quaviRiaument.GetProperty("ShooterName");
            PropertyInfo aimingsPropertyInfo = quaviRiaument.GetProperty("Aimings");
            PropertyInfo sightingPropertyInfo = aimingCollection.GetProperty("Sighting");
            PropertyInfo matchPropertyInfo = aimingCollection.GetProperty("Match");
            PropertyInfo eventPropertyInfo = aimingCollection.GetProperty("Event");
            PropertyInfo caliberPropertyInfo = events.GetProperty("Caliber");
            PropertyInfo distancePropertyInfo = events.GetProperty("Distance");
            PropertyInfo shortNamePropertyInfo = events.GetProperty("ShortName");

            MethodInfo rangeMethodInfo = shot.GetMethods().Where(n => n.Name == "Range").FirstOrDefault();
            MethodInfo getXMethodInfo = range.GetMethods().Where(n => n.Name == "get_x").FirstOrDefault();
            MethodInfo getYMethodInfo = range.GetMethods().Where(n => n.Name == "get_y").FirstOrDefault();
            MethodInfo index2SecInfo = range.GetMethods().Where(n => n.Name == "Index2Sec").FirstOrDefault();
            MethodInfo getItemMethodInfo = shotCollection.GetMethods().Where(n => n.Name == "get_Item").FirstOrDefault();
            MethodInfo loadMethodInfo = quaviRiaument.GetMethods().Where(n => n.Name == "Load").FirstOrDefault();
            MethodInfo getShotsInfo = aimingCollection.GetMethods().Where(n => n.Name == "get_Shots").FirstOrDefault();

            // Load is invoked with no arguments, so the source file reaches the plug-in only
            // through this FileName property, and it must be set before the call.
            fileNamePropertyInfo.SetValue(quaviRiaumentInstance, file);
            loadMethodInfo.Invoke(quaviRiaumentInstance, null);

            shooter = new Shooter();
            shooter.Vorname = (string)shooterNamePropertyInfo.GetValue(quaviRiaumentInstance);

            var aiming = aimingsPropertyInfo.GetValue(quaviRiaumentInstance);
            var eventsInfo = eventPropertyInfo.GetValue(aiming);
            string shortName = (string)shortNamePropertyInfo.GetValue(eventsInfo);

            // A short name not listed here matches no case, so TargetProvider keeps whatever
            // caliber and target type it already held.
            switch (shortName)
            {
                case "AR10":
                case "AR103P":
                    TargetProvider.ActualKaliber = Kaliber.Nr45;
                    TargetProvider.ActualTargetType = Target.Luftgewehr10m;
                    break;
                case "AP10":
                    TargetProvider.ActualKaliber = Kaliber.Nr45;
                    TargetProvider.ActualTargetType = Target.Luftpistole10m;
                    break;
                case "SBR50":
                    TargetProvider.ActualKaliber = Kaliber.Nr56;
                    TargetProvider.ActualTargetType = Target.Kleinkaliber50m;
                    break;
                case "BBR300":
                    TargetProvider.ActualKaliber = Kaliber.Nr762;
                    TargetProvider.ActualTargetType = Target.Bbr300;
                    break;
            }

            bool isMatch = false;
            int shotNo = 1;

            // The same single false argument is passed to get_Shots for both the sighting and the
            // match collection.
            object[] paramLoadWideRange = { false };

            // Round 0 reads the sighting shots and round 1 the match shots. isMatch turns true in
            // round 1 and stays true, so every point built in that round is flagged as match.
            for (int runde = 0; runde < 2; runde++)
            {
                if (runde == 0)
                {
                    var sighting = sightingPropertyInfo.GetValue(aiming);

                    shotCollectionInstance = getShotsInfo.Invoke(sighting, paramLoadWideRange);
                }
                else
                {
                    var match = matchPropertyInfo.GetValue(aiming);

                    shotCollectionInstance = getShotsInfo.Invoke(match, paramLoadWideRange);
                    isMatch = true;
                }

                int count = (int)countPropertyInfo.GetValue(shotCollectionInstance);

                // Shots are fetched through get_Item with indexes 1 to count inclusive. A count of
                // 0 adds nothing for that round.
                for (int i = 1; i <= count; i++)
                {
                    List<ElementTrace> let = new List<ElementTrace>();

                    var valueShot = getItemMethodInfo.Invoke(shotCollectionInstance, new object[] { i });
                    DateTime shotTime = (DateTime)shotTimePropertyInfo.GetValue(valueShot);

                    // Three windows are queried per shot, in this order: before, just before, and
                    // after the shot. Their points are appended in that same order.
                    var valueRange = rangeMethodInfo.Invoke(valueShot, new object[] { -60, -1 });

                    int first = (int)firstPropertyInfo.GetValue(valueRange);
                    int last = (int)lastPropertyInfo.GetValue(valueRange);

                    //Vor dem Schuss
                    for (int ring = first * 10; ring < last * 10; ring += 10)
                    {
                        // ring steps by 10 from first*10 up to but excluding last*10, so ring/10
                        // visits indexes first to last-1. For first 3 and last 6 that gives 3, 4,
                        // 5. If first is not below last, the window adds no points.
                        float x = ((float)getXMethodInfo.Invoke(valueRange, new object[] { ring / 10 }));
                        float y = ((float)getYMethodInfo.Invoke(valueRange, new object[] { ring / 10 }));
                        float time = ((float)index2SecInfo.Invoke(valueRange, new object[] { ring / 10 }));
                        // Packs the position into one int, with y*20 in the high 16 bits and x*20
                        // in the low bits. For x 1.5 and y 2.0 that gives (40<<16)+30 = 2621470,
                        // which is passed on as an IntPtr.
                        int rgb = (int)(y * 20d) << 16;
                        rgb += (int)(x * 20d);

                        // The time is treated as a seconds offset from ShotTime and turned into
                        // milliseconds. An offset of -0.25 places the point 250 ms before the
                        // shot.
                        var item = new ElementTrace(shotTime.AddMilliseconds(time * 1000), x, y, Color.Green, false, -1, (IntPtr)rgb);

                        item.IsMatch = isMatch;

                        let.Add(item);
                    }

                    // The second window is read with the same index loop and packing as the first.
                    valueRange = rangeMethodInfo.Invoke(valueShot, new object[] { -1, 0 });
                    first = (int)firstPropertyInfo.GetValue(valueRange);
                    last = (int)lastPropertyInfo.GetValue(valueRange);

                    //Kurz vor dem Schuss
                    for (int ring = first * 10; ring < last * 10; ring += 10)
                    {
                        float x = (float)getXMethodInfo.Invoke(valueRange, new object[] { ring / 10 });
                        float y = (float)getYMethodInfo.Invoke(valueRange, new object[] { ring / 10 });
                        float time = (float)index2SecInfo.Invoke(valueRange, new object[] { ring / 10 });
                        int rgb = (int)(y * 20d) << 16;
                        rgb += (int)(x * 20d);

                        var item = new ElementTrace(shotTime.AddMilliseconds(time * 1000), x, y, Color.Green, false, -1, (IntPtr)rgb);

                        item.IsMatch = isMatch;

                        let.Add(item);
                    }

                    // The third window is where the shot itself is marked: its first index becomes
                    // the shot point.
                    valueRange = rangeMethodInfo.Invoke(valueShot, new object[] { 0, 60 });

                    first = (int)firstPropertyInfo.GetValue(valueRange);
                    last = (int)lastPropertyInfo.GetValue(valueRange);

                    //Nach dem Schuss
                    for (int ring = first * 10; ring < last * 10; ring += 10)
                    {

                        float x = (float)getXMethodInfo.Invoke(valueRange, new object[] { ring / 10 });
                        float y = (float)getYMethodInfo.Invoke(valueRange, new object[] { ring / 10 });
                        float time = (float)index2SecInfo.Invoke(valueRange, new object[] { ring / 10 });
                        int rgb = (int)(y * 20d) << 16;
                        rgb += (int)(x * 20d);

                        var item = new ElementTrace(shotTime.AddMilliseconds(time * 1000), x, y, Color.Green, false, -1, (IntPtr)rgb);

                        item.IsMatch = isMatch;

                        // Only the first iteration, at index first, gets the white colour, the
                        // shot result and IsShot. The result is rounded to one decimal, so 8.96
                        // becomes 9.0.
                        if (ring == first * 10)
                        {
                            item.RGB = Color.FromArgb(255, 255, 255);
                            float shotResult = (float)resultPropertyInfo.GetValue(valueShot);
                            item.Result = Math.Round(shotResult, 1);
                            item.IsShot = true;
                        }
                        let.Add(item);
                    }

                    // When all three windows produced no points, a single shot point is built at
                    // index first of the third window. Its timestamp is exactly ShotTime, with no
                    // offset added.
                    if (let.Count == 0)
                    {
                        int ring = first * 10;
                        float x = ((float)getXMethodInfo.Invoke(valueRange, new object[] { ring / 10 }));
                        float y = ((float)getYMethodInfo.Invoke(valueRange, new object[] { ring / 10 }));
                        int rgb = (int)(y * 20d) << 16;
                        rgb += (int)(x * 20d);

                        var item = new ElementTrace(shotTime, x, y, Color.Green, false, -1, (IntPtr)rgb);

                        item.IsMatch = isMatch;
                        item.RGB = Color.FromArgb(255, 255, 255);
                        float shotResult = (float)resultPropertyInfo.GetValue(valueShot);
                        item.Result = Math.Round(shotResult, 1);
                        item.IsShot = true;

                        let.Add(item);
                    }

                    // A list is kept only if some element has a Result other than -1. shotNo
                    // advances only for kept lists, so dropped shots leave no gaps in the keys.
                    if (let.Where(n => n.Result != -1).FirstOrDefault() != null)
                    {
                        result.Add(shotNo, let);
                        shotNo++;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Deletes any existing file at the fixed path, then writes an X;Y header and one row per
        /// item with six decimals and Y negated. For X 1.5 and Y 2.0 the row is 1.500000;-2.000000,
        /// with the current culture's decimal separator.
        /// </summary>
        public void MakeCSV(List<ElementTrace> let)
        {
            if (File.Exists(@"d:\elridex.csv"))
            {
                File.Delete(@"d:\elridex.csv");
            }

            using (StreamWriter sw = File.CreateText(@"d:\elridex.csv"))
            {
                sw.WriteLine(string.Format("X;Y"));
                foreach (var item in let)
                {
                    sw.WriteLine(string.Format("{0:F6};{1:F6}", item.X, item.Y * -1.0d));
                }
            }
        }
    }
}
