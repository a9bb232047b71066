/*
 * Reads a shot recording file through a plug-in assembly loaded by reflection from the
 * application's own folder, and turns each shot into a list of trace points keyed by a running
 * shot number. Convert reloads the plug-in through LoadElridexReference and looks up the plug-in's
 * types, properties and methods by name. It then sets the file name and calls Load on the document
 * object, fills in the shooter's name, and sets the shared target provider's calibre and target
 * type from the event's short name. Finally it walks the sighting shots and then the match shots.
 * MakeCSV separately writes the X and negated Y of a trace list to a semicolon-separated file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ShotAnalyzer.BE;
using System.IO;
using System.Reflection;
using System.Drawing;
using Microsoft.Scripting.Hosting;
using IronRuby;
using ShotAnalyzer.BLL;
using System.Windows;
using ShotAnalyzer.Utilities;

namespace ShotAnalyzer.Converter
{
    /// <summary>
    /// The only state is the loaded assembly, and each Convert call starts from a fresh result
    /// dictionary, so instances can be reused.
    /// </summary>
    class ElridexConverter
    {
        /// <summary>
        /// Set by LoadElridexReference, which Convert calls again on every conversion.
        /// </summary>
        Assembly mQuaviRiaAssembly;

        /// <returns>
        ///  1 => success
        ///  -1 => reference could not be loaded
        ///  -2 => missing reference file
        ///  -3 => missing application directory
        ///  -66 => loading the reference failed
        /// </returns>
        public int LoadElridexReference()
        {
            // The trailing backslash is added so that appending the DLL name gives a full path.
            // The directory is checked before the file, so -3 takes precedence over -2.
            string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            if (!path.EndsWith("\\"))
                path += "\\";

            if (!Directory.Exists(path))
                return -3;

            if (!File.Exists(path + "ElridexPlugIn.dll"))
                return -2;

            try
            {
                // Any exception from LoadFrom maps to -66 and skips the assignment, so the field
                // keeps whatever an earlier call loaded. Convert does not use it in that case
                // because it stops on any result other than 1.
                mQuaviRiaAssembly = Assembly.LoadFrom(path + "ElridexPlugIn.dll");
            }
            catch
            {
                return -66;
            }

            if (mQuaviRiaAssembly == null)
                return -1;

            return 1;
        }


        /// <summary>
        /// On a load failure the result is an empty dictionary and shooter keeps the caller's
        /// value, because the assignment comes later. Otherwise shooter is replaced by a new
        /// object, and keys start at 1.
        /// </summary>
        public Dictionary<int, List<ElementTrace>> Convert(string file, ref Shooter shooter)
        {
            Dictionary<int, List<ElementTrace>> dict = new Dictionary<int, List<ElementTrace>>();

            if (LoadElridexReference() != 1)
                return dict;

            // Types are matched by simple name with FirstOrDefault. A missing type gives null,
            // which throws a NullReferenceException at its first use, and nothing in this method
            // catches it.
            var types = mQuaviRiaAssembly.GetExportedTypes();
            Type t_doc = types.Where(n => n.Name == "QuaviRiaumentClass").FirstOrDefault();
            object quaviRia = mQuaviRiaAssembly.CreateInstance(t_doc.FullName);
            Type t_shotCollection = types.Where(n => n.Name == "ShotCollectionClass").FirstOrDefault();
            object shotCollection = mQuaviRiaAssembly.CreateInstance(t_shotCollection.FullName);
            Type t_shot = types.Where(n => n.Name == "ShotClass").FirstOrDefault();
            Type t_range = types.Where(n => n.Name == "RangeClass").FirstOrDefault();
            Type t_aimings = types.Where(n => n.Name == "AimingCollectionClass").FirstOrDefault();
            Type t_event = types.Where(n => n.Name == "EventParamsClass").FirstOrDefault();

            PropertyInfo shotCount = t_shotCollection.GetProperty("Count");
            t_shotCollection.GetProperty("Item");
            PropertyInfo shottime = t_shot.GetProperty("ShotTime");
            PropertyInfo result = t_shot.GetProperty("Result");
            PropertyInfo rangeFirst = t_range.GetProperty("First");
            PropertyInfo rangeLast = t_range.GetProperty("Last");

            PropertyInfo fileName = t_doc.GetProperty("FileName");
            PropertyInfo vorname = t_doc.GetProperty("ShooterName");
            PropertyInfo aimings = t_doc.GetProperty("Aimings");
            PropertyInfo sighting = t_aimings.GetProperty("Sighting");
            PropertyInfo match = t_aimings.GetProperty("Match");
            PropertyInfo events = t_aimings.GetProperty("Event");
            t_event.GetProperty("Caliber");
            t_event.GetProperty("Distance");
            PropertyInfo dsname = t_event.GetProperty("ShortName");

            // get_x, get_y, get_Item and get_Shots are property accessor names, so invoking them
            // through MethodInfo reads indexed or parameterised properties with the arguments
            // supplied.
            MethodInfo mrange = t_shot.GetMethods().Where(n => n.Name == "Range").FirstOrDefault();
            MethodInfo mgetX = t_range.GetMethods().Where(n => n.Name == "get_x").FirstOrDefault();
            MethodInfo mgetY = t_range.GetMethods().Where(n => n.Name == "get_y").FirstOrDefault();
            MethodInfo mindex2Sec = t_range.GetMethods().Where(n => n.Name == "Index2Sec").FirstOrDefault();
            MethodInfo mitem = t_shotCollection.GetMethods().Where(n => n.Name == "get_Item").FirstOrDefault();
            MethodInfo mload = t_doc.GetMethods().Where(n => n.Name == "Load").FirstOrDefault();
            MethodInfo mshots = t_aimings.GetMethods().Where(n => n.Name == "get_Shots").FirstOrDefault();

            // FileName has to be set before Load is invoked, because everything read afterwards
            // comes from the loaded document.
            fileName.SetValue(quaviRia, file, null);
            mload.Invoke(quaviRia, null);

            shooter = new Shooter()
            {
                Vorname = (string)vorname.GetValue(quaviRia, null)
            };

            object oaims = aimings.GetValue(quaviRia, null);
            object oevent = events.GetValue(oaims, null);
            string sechalname = (string)dsname.GetValue(oevent, null);

            // "AR10" and "AP10" both set the LG calibre, with the Luftgewehr_10m and
            // Luftpistole_10m targets respectively. "SBR50" sets KK and Kleinkaliber_50m, and any
            // other name leaves the provider as it was. The provider is shared through
            // ProviderFactory.Instance, so later code sees these values.
            if (sechalname == "AR10")
            {
                ProviderFactory.Instance.TargetProvider.ActualKaliber = ShotAnalyzer.BE.Enums.Kaliber.LG;
                ProviderFactory.Instance.TargetProvider.ActualTargetType = ShotAnalyzer.BE.Enums.Target.Luftgewehr_10m;
            }

            if (sechalname == "AP10")
            {
                ProviderFactory.Instance.TargetProvider.ActualKaliber = ShotAnalyzer.BE.Enums.Kaliber.LG;
                ProviderFactory.Instance.TargetProvider.ActualTargetType = ShotAnalyzer.BE.Enums.Target.Luftpistole_10m;
            }
            else if (sechalname == "SBR50")
            {
                ProviderFactory.Instance.TargetProvider.ActualKaliber = ShotAnalyzer.BE.Enums.Kaliber.KK;
                ProviderFactory.Instance.TargetProvider.ActualTargetType = ShotAnalyzer.BE.Enums.Target.Kleinkaliber_50m;
            }

            bool isMatch = false;

            int line = 1;
            // The same single-argument array, holding false, is passed to get_Shots for both
            // collections.
            object[] param = new object[] { false };
            // Pass 0 reads the sighting shots and pass 1 reads the match shots. Only pass 1 sets
            // isMatch, so every point from it is flagged. line keeps counting across both passes,
            // so match shots are numbered after the sighting shots.
            for (int forI = 0; forI < 2; forI++)
            {
                if (forI == 0)
                {
                    object o = sighting.GetValue(oaims, null);
                    shotCollection = mshots.Invoke(o, param);
                }
                else
                {
                    object o = match.GetValue(oaims, null);
                    shotCollection = mshots.Invoke(o, param);
                    isMatch = true;
                }

                int count = (int)shotCount.GetValue(shotCollection, null);

                // Items are fetched with indexes running from 1 to Count inclusive. A count of 0
                // adds nothing for that collection.
                for (int i = 1; i <= count; i++)
                {
                    List<ElementTrace> list = new List<ElementTrace>();

                    object oelm = mitem.Invoke(shotCollection, new object[] { i });
                    DateTime shottme = (DateTime)shottime.GetValue(oelm, null);

                    // Three windows, (-60,-1), (-1,0) and (0,60), are read in turn into the same
                    // list. Each point's time is the shot time plus the Index2Sec value multiplied
                    // by 1000 as milliseconds, so -0.25 gives the shot time minus 250 ms.
                    object optr = mrange.Invoke(oelm, new object[] { -60, -1 });
                    int first = (int)rangeFirst.GetValue(optr, null);
                    int last = (int)rangeLast.GetValue(optr, null);

                    // r walks ten times the index in steps of 10 and is divided back, so each
                    // index is read once; first 3, last 5 gives indices 3,4.
                    for (int r = first * 10; r < (last * 10); r += 10)
                    {
                        float x = (float)mgetX.Invoke(optr, new object[] { r / 10 });
                        float y = (float)mgetY.Invoke(optr, new object[] { r / 10 });
                        float sec = (float)mindex2Sec.Invoke(optr, new object[] { r / 10 });
                        // pos packs y*20 into the upper 16 bits and x*20 into the lower, each
                        // truncated toward zero. For x 1.5 and y 2.0 this is (40<<16)+30 =
                        // 2621470. A negative x subtracts from the packed value instead.
                        int pos = (int)(y * 20.0) << 16;
                        pos += (int)(x * 20.0);

                        ElementTrace let = new ElementTrace(shottme.AddMilliseconds(sec * 1000f), x, y, Color.Green, false, -1, (IntPtr)pos);
                        let.IsMatch = isMatch;

                        list.Add(let);
                    }

                    optr = mrange.Invoke(oelm, new object[] { -1, 0 });
                    first = (int)rangeFirst.GetValue(optr, null);
                    last = (int)rangeLast.GetValue(optr, null);

                    for (int r = first * 10; r < (last * 10); r += 10)
                    {
                        float x = (float)mgetX.Invoke(optr, new object[] { r / 10 });
                        float y = (float)mgetY.Invoke(optr, new object[] { r / 10 });
                        float sec = (float)mindex2Sec.Invoke(optr, new object[] { r / 10 });
                        int pos = (int)(y * 20.0) << 16;
                        pos += (int)(x * 20.0);

                        ElementTrace let = new ElementTrace(shottme.AddMilliseconds(sec * 1000f), x, y, Color.Green, false, -1, (IntPtr)pos);
                        let.IsMatch = isMatch;

                        list.Add(let);
                    }

                    optr = mrange.Invoke(oelm, new object[] { 0, 60 });
                    first = (int)rangeFirst.GetValue(optr, null);
                    last = (int)rangeLast.GetValue(optr, null);

                    for (int r = first * 10; r < (last * 10); r += 10)
                    {
                        float x = (float)mgetX.Invoke(optr, new object[] { r / 10 });
                        float y = (float)mgetY.Invoke(optr, new object[] { r / 10 });
                        float sec = (float)mindex2Sec.Invoke(optr, new object[] { r / 10 });
                        int pos = (int)(y * 20.0) << 16;
                        pos += (int)(x * 20.0);

                        ElementTrace let = new ElementTrace(shottme.AddMilliseconds(sec * 1000f), x, y, Color.Green, false, -1, (IntPtr)pos);
                        let.IsMatch = isMatch;

                        // Only the first point of the third window becomes the shot point: it is
                        // drawn in white, takes the shot's Result rounded to one decimal place
                        // (for example 10.46 becomes 10.5) and gets IsShot set to true.
                        if (r == first * 10)
                        {
                            let.RGB = Color.FromArgb(255, 255, 255);

                            float res = (float)result.GetValue(oelm, null);
                            let.Result = Math.Round((double)res, 1);
                            let.IsShot = true;
                        }

                        list.Add(let);
                    }


                    // When none of the three windows yielded a point, a single shot point is built
                    // from the third window's First index. It uses the shot time without any
                    // offset.
                    if (list.Count == 0)
                    {
                        int r = first * 10;
                        float x = (float)mgetX.Invoke(optr, new object[] { r / 10 });
                        float y = (float)mgetY.Invoke(optr, new object[] { r / 10 });
                        int pos = (int)(y * 20.0) << 16;
                        pos += (int)(x * 20.0);

                        ElementTrace let = new ElementTrace(shottme, x, y, Color.Green, false, -1, (IntPtr)pos);
                        let.IsMatch = isMatch;

                        let.RGB = Color.FromArgb(255, 255, 255);

                        float res = (float)result.GetValue(oelm, null);
                        let.Result = Math.Round((double)res, 1);
                        let.IsShot = true;

                        list.Add(let);
                    }


                    // A shot's list is added only when at least one point has a Result other than
                    // -1. line advances only then, so keys stay consecutive with no gaps for
                    // dropped shots.
                    if (list.Where(n => n.Result != -1).FirstOrDefault() != null) // abbruch schüsse rauslöschen
                    {
                        dict.Add(line, list);
                        line++;
                    }
                }
            }


            return dict;
        }

        /// <summary>
        /// Any existing file at the fixed path is deleted first. The header "X;Y" is followed by
        /// one line per point with six decimals and Y negated, so X 1.5 and Y 2.25 become
        /// "1.500000;-2.250000". String.Format uses the thread's current culture, so the decimal
        /// separator follows it.
        /// </summary>
        public void MakeCSV(List<ElementTrace> let)
        {
            if (File.Exists("d:\\elridex.csv"))
                File.Delete("d:\\elridex.csv");

            using (StreamWriter w = File.CreateText("d:\\elridex.csv"))
            {
                w.WriteLine(String.Format("X;Y"));

                foreach (ElementTrace elm in let)
                {
                    w.WriteLine(String.Format("{0:F6};{1:F6}", elm.X, (elm.Y * -1.0)));
                }

            }

        }
    }
}
