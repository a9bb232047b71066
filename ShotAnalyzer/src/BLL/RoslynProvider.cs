/*
 * Compiles a C# script file kept in a Uni\Math folder beside the executing assembly at runtime,
 * keeps reflection handles to three of its methods, and calls them to compute online feedback,
 * fill a RubyConfig and run the elridex calculation. Load must run first: it checks the folder and
 * file, sets mFile and then compiles through GetCalcValues. Until both a handle and mFile are set,
 * Run and ElridexCalc return without effect and GetRubyConfig returns a new, unfilled config.
 * Failures during checking or compiling are logged, not thrown.
 */
#region Using Directives

using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows;
using Microsoft.CSharp;
using ShotAnalyzer.BE;

#endregion Using Directives

namespace ShotAnalyzer.BLL
{
    /// <summary>
    /// RubyProvider
    /// </summary>
    public class RoslynProvider
    {
        /// <summary>
        /// Dateiname
        /// </summary>
        private string mFile = String.Empty;

        /// <summary>
        /// Each handle is invoked with a null target, so the script methods are expected to be
        /// static.
        /// </summary>
        private MethodInfo mCalcMethod;
        private MethodInfo mInitChartsMethod;
        private MethodInfo mElridexCalcMethod;

        /// <summary>
        /// Lädt
        /// </summary>
        public void Load()
        {
            #region Check CalcOnlineFeedback.cs

            // mFile is set only after both checks pass; Run, GetRubyConfig and ElridexCalc do
            // nothing while it is empty.
            string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            path = Path.Combine(path, "Uni\\Math");
            if (!Directory.Exists(path))
            {
                ProviderFactory.Instance.LoggerProvider.Log("Roslyn: Directory not exists! " + path);
                return;
            }
            mFile = Path.Combine(path, "CalcOnlineFeedback.cs");
            if (!File.Exists(mFile))
            {
                ProviderFactory.Instance.LoggerProvider.Log("Roslyn: File not exists! " + mFile);
                return;
            }

            #endregion Check CalcOnlineFeedback.cs

            GetCalcValues();
        }

        /// <summary>
        /// Holt die Config
        /// </summary>
        private void GetCalcValues()
        {
            // The folder and file checks are repeated here on their own, without reading mFile.
            try
            {
                #region Check CalcOnlineFeedback.cs

                string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                path = Path.Combine(path, "Uni\\Math");
                if (!Directory.Exists(path))
                {
                    ProviderFactory.Instance.LoggerProvider.Log("Roslyn: Directory not exists! " + path);
                    return;
                }
                string file = Path.Combine(path, "CalcOnlineFeedback.cs");
                if (!File.Exists(file))
                {
                    ProviderFactory.Instance.LoggerProvider.Log("Roslyn: File not exists! " + file);
                    return;
                }

                #endregion Check CalcOnlineFeedback.cs

                string src = File.ReadAllText(file);
                CSharpCodeProvider pro = new CSharpCodeProvider();
                CompilerParameters compilerParams = new CompilerParameters
                {
                    OutputAssembly =
                        Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                            "OnlineFeedback.dll"),
                };

                compilerParams.ReferencedAssemblies.Add("System.dll");
                compilerParams.ReferencedAssemblies.Add("System.Core.dll");
                compilerParams.ReferencedAssemblies.Add("System.Data.dll");
                compilerParams.ReferencedAssemblies.Add("System.Drawing.dll");
                compilerParams.ReferencedAssemblies.Add("System.Xml.dll");
                compilerParams.ReferencedAssemblies.Add("mscorlib.dll");
                // Referencing the program itself lets the script use its types, such as
                // OnlineFeedBackProvider and RubyConfig, which appear in the call arguments.
                compilerParams.ReferencedAssemblies.Add("ShotAnalyzer.exe");
                compilerParams.ReferencedAssemblies.Add("System.Windows.Forms.dll");

                string testPresentationCore = @"PresentationCore.dll";
                // PresentationCore.dll is looked for in the 32-bit WPF folder first, then the
                // 64-bit one; the first file found is referenced and the search stops.
                List<string> list = new List<string>();
                list.Add(@"" + Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows),
                    @"Microsoft.NET\Framework\v4.0.30319\WPF"));
                list.Add(@"" + Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows),
                    @"Microsoft.NET\Framework64\v4.0.30319\WPF"));
                bool boolean = false;
                foreach (string s in list)
                {
                    string s1 = Path.Combine(s, testPresentationCore);
                    if (!File.Exists(s1))
                    {
                        continue;
                    }

                    compilerParams.ReferencedAssemblies.Add(s1);
                    boolean = true;
                    break;
                }
                // If neither folder holds the file, nothing is compiled and the method handles
                // keep their earlier values (null on a first load).
                if (!boolean)
                {
                    ProviderFactory.Instance.LoggerProvider.Log("Konnte die PresentationCore.dll nicht laden.");
                    return;
                }

                compilerParams.WarningLevel = 3;
                compilerParams.CompilerOptions = "/target:library /optimize";
                compilerParams.GenerateExecutable = false;
                // The assembly is produced in memory and read back through
                // results.CompiledAssembly below.
                compilerParams.GenerateInMemory = true;

                CompilerResults results = pro.CompileAssemblyFromSource(compilerParams, new[] { src });
                // The script must declare a type named exactly OnlineFeedback with no namespace;
                // otherwise GetType returns null, the next GetMethod throws, and the catch below
                // logs it.
                Type type = results.CompiledAssembly.GetType("OnlineFeedback");
                this.mCalcMethod = type.GetMethod("CalcValues");
                this.mInitChartsMethod = type.GetMethod("OnlineCharts");
                // Must match the script's signature exactly, four by-ref parameters; otherwise
                // this stays null and ElridexCalc does nothing.
                this.mElridexCalcMethod = type.GetMethod("ElridexCalc", new Type[] { typeof(ElridexMXProvider.ElridexStatus).MakeByRefType(), typeof(ElridexMXProvider.ElridexMassagedData).MakeByRefType(), typeof(ElridexMXProvider.ElridexStatus).MakeByRefType(), typeof(ElridexMXProvider.ElridexCalcData).MakeByRefType() });
            }
            catch (Exception ex)
            {
                ProviderFactory.Instance.LoggerProvider.Log(ex.Message);
                ProviderFactory.Instance.LoggerProvider.Log(ex.StackTrace);
            }
        }

        /// <summary>
        /// Runs CalcValues once on a 48-slot array whose first two values are 1 and shows the last
        /// slot; the script changes the passed array in place, so the clone is copied back into
        /// data before reading.
        /// </summary>
        public void Test()
        {
            double[] data = new double[48];
            data[0] = 1;
            data[1] = 1;
            double[] backup = data.Clone() as double[];

            OnlineFeedBackProvider input = new OnlineFeedBackProvider();
            RubyOutput output = new RubyOutput();

            List<object> param = new List<object> { backup, input, output };
            this.mCalcMethod.Invoke(null, param.ToArray());
            backup?.CopyTo(data, 0);

            MessageBox.Show($"{data[data.Length - 1]}");
        }

        /// <summary>
        /// Führt den Calc aus.
        /// </summary>
        public void Run(Feedback feedback, OnlineFeedBackProvider input, RubyConfig rubyConfig)
        {
            // CalcValues writes its results into feedback.Values in place; OnTimerTick then reads
            // the last four slots as sound frequency, left and right volume and amplitude.
            if (this.mCalcMethod == default(MethodInfo) || String.IsNullOrEmpty(mFile))
            {
                return;
            }
            List<object> param = new List<object> { feedback.Values, input, rubyConfig };
            this.mCalcMethod.Invoke(null, param.ToArray());
        }

        /// <summary>
        /// Holt das RubyConfig
        /// </summary>
        /// <returns></returns>
        public RubyConfig GetRubyConfig()
        {
            // The config is created before the check, so callers get a non-null RubyConfig even
            // when no script is loaded.
            RubyConfig config = new RubyConfig();
            if (this.mCalcMethod == default(MethodInfo) || String.IsNullOrEmpty(mFile))
            {
                return config;
            }

            List<object> param = new List<object> { config };
            // OnlineCharts gets the config as its only argument and fills it in place; the same
            // object is returned.
            this.mInitChartsMethod.Invoke(null, param.ToArray());

            return config;
        }

        public void ElridexCalc(ref ElridexMXProvider.ElridexStatus fetchStatus, ref ElridexMXProvider.ElridexMassagedData massageData, ref ElridexMXProvider.ElridexStatus afterShotStatus, ref ElridexMXProvider.ElridexCalcData calcData)
        {
            if (this.mElridexCalcMethod == default(MethodInfo) || string.IsNullOrEmpty(this.mFile))
            {
                return;
            }

            // Reflection writes by-ref results back into the argument array, not into the caller's
            // variables, so the array must be kept in a variable.
            List<object> param = new List<object> { fetchStatus, massageData, afterShotStatus, calcData };
            object[] paramArray = param.ToArray();

            this.mElridexCalcMethod.Invoke(null, paramArray);

            // Copying each slot back into the ref parameters passes the script's changes to the
            // caller; skipping this leaves the caller with its original values.
            fetchStatus = (ElridexMXProvider.ElridexStatus)paramArray[0];
            massageData = (ElridexMXProvider.ElridexMassagedData)paramArray[1];
            afterShotStatus = (ElridexMXProvider.ElridexStatus)paramArray[2];
            calcData = (ElridexMXProvider.ElridexCalcData)paramArray[3];
        }
    }
}
