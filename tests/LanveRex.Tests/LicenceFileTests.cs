using System;
using System.IO;
using System.Reflection;
using LanveRex;
using Xunit;

namespace LanveRex.Tests
{
    public class LicenceFileTests
    {
        static readonly Type Program = Assembly.Load("SetAllRights").GetType("SetAllRights.Program");

        static object Call(string name, params object[] args) =>
            Program.GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);

        [Fact]
        public void TrialFileIsHexOfEncryptedXmlAndReadsBack()
        {
            var file = Path.GetTempFileName();
            try
            {
                Program.GetField("produktname", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, "Shot Analyzer");
                Program.GetField("produktversion", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, "01.00.00");
                File.Delete(file);
                Call("WriteLic", file);

                var hex = File.ReadAllText(file);
                Assert.Matches("^[0-9A-F]+$", hex);
                var xml = EncDec.Decrypt((string)Call("HexStringToString", hex), "LICENCE_PASSWORD_PLACEHOLDER");
                Assert.Contains("<Shot_Analyzer01.00.00 ProduktName=\"Shot Analyzer\" ProduktVersion=\"01.00.00\"", xml);
                Assert.Contains("MaxTrialDays=\"30\"", xml);

                string wrong = null;
                try { wrong = EncDec.Decrypt((string)Call("HexStringToString", hex), "another password"); }
                catch (System.Security.Cryptography.CryptographicException) { }
                Assert.NotEqual(xml, wrong);
            }
            finally { File.Delete(file); }
        }
    }
}
