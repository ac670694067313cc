/*
 * Checks that the shared engine's LaunchManager reports One2 and the XRay COM viewer as usable
 * only while their HKLM registry entries exist. WithRegistryValue creates the entries for the
 * length of one action and then removes every key it created, so running these tests needs rights
 * to write under HKLM. Without the entries, both checks must give false.
 */
using System;
using System.IO;
using System.Xml.Linq;
using Microsoft.Win32;
using OneClickMini.Model;
using Xunit;

namespace OneClickMini.Tests
{
    [Collection("Server")]
    public class LaunchTests
    {
        /// <summary>
        /// Registry paths these tests create so LaunchManager finds One2 installed and the XRay COM
        /// server registered.
        /// </summary>
        private const string ONE2_KEY = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{AA002210-4AD1-43DB-8A2E-6FD918B3BF02}_is1";
        private const string XRAY_KEY = @"SOFTWARE\Classes\CLSID\{931861D2-D8E1-11E8-B568-0800200C9A66}\InprocServer32";

        private readonly ServerFixture _fixture;

        public LaunchTests(ServerFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// HKLM에 값을 쓰고 action을 실행한 뒤, 새로 만든 키를 모두 지움
        /// </summary>
        private static void WithRegistryValue(string keyPath, string name, string value, Action action)
        {
            string createdKeyPath = null;
            string[] parts = keyPath.Split('\\');
            // Each pass tries one more path segment from the top and stops at the first one
            // missing. For "SOFTWARE\Classes\CLSID\{…}\InprocServer32", if CLSID exists but the
            // GUID key does not, the GUID key becomes createdKeyPath.
            for (int i = 1; i <= parts.Length && createdKeyPath == null; i++)
            {
                string path = string.Join("\\", parts, 0, i);
                using (RegistryKey existing = Registry.LocalMachine.OpenSubKey(path))
                {
                    if (existing == null)
                        createdKeyPath = path;
                }
            }
            // If the whole path already exists there is no created key to remove, so the test
            // fails instead of writing into existing keys.
            Assert.NotNull(createdKeyPath);

            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(keyPath))
            {
                key.SetValue(name, value);
            }
            try
            {
                action();
            }
            finally
            {
                // Deleting the tree of the first created key removes every key CreateSubKey made,
                // even when the action's asserts throw.
                Registry.LocalMachine.DeleteSubKeyTree(createdKeyPath);
            }
        }

        [Fact]
        public void One2LaunchWritesPatientFileOnlyWhenInstalled()
        {
            var patient = new PatientInfoModel { ID = "00777", Name = "홍길동", Gender = "M", DateOfBirth = new DateTime(1985, 7, 9) };
            var launchManager = _fixture.Engine.LaunchManager;
            Assert.False(launchManager.LaunchOne2(patient));

            // InstallLocation points at the test output folder with its trailing separator
            // trimmed, and with it LaunchOne2 must return true.
            WithRegistryValue(ONE2_KEY, "InstallLocation", ServerFixture.BaseFolder.TrimEnd('/', '\\'),
                () => Assert.True(launchManager.LaunchOne2(patient)));

            // The patient file goes into ProgramFolder, and month 7 and day 9 must be written
            // zero-padded as "07" and "09".
            XElement root = XDocument.Load(Path.Combine(_fixture.ProgramFolder, "PatientInfoSetting.xml")).Root;
            Assert.Equal("00777", root.Element("PatientID").Value);
            Assert.Equal("홍길동", root.Element("Name").Element("FirstName").Value);
            Assert.Equal("1985", root.Element("Birth").Element("Year").Value);
            Assert.Equal("07", root.Element("Birth").Element("Month").Value);
            Assert.Equal("09", root.Element("Birth").Element("Day").Value);
            Assert.Equal("M", root.Element("Gender").Value);
        }

        [Fact]
        public void XRayComIsAvailableOnlyWhenRegistered()
        {
            var launchManager = _fixture.Engine.LaunchManager;
            Assert.False(launchManager.IsAvailableXRayCOM());

            var patient = new PatientInfoModel { ID = "00777", Name = "홍길동", Gender = "M" };
            var program = new InterlockingProgramInfoModel { ID = 1, Name = "<Viewer>" };
            // An empty value name sets the key's default value, the one an InprocServer32 key uses
            // for the DLL path.
            WithRegistryValue(XRAY_KEY, string.Empty, @"C:\Program Files\XRay\XRayExecutive.dll", () =>
            {
                Assert.True(launchManager.IsAvailableXRayCOM());
                // 이 PC에는 COM 서버가 없으므로 실행 실패가 호출자에게 돌아와야 함
                Assert.False(launchManager.LaunchOtherViewer(patient, program));
            });
        }
    }
}
