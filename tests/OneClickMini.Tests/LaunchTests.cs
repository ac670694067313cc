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
        private const string ONE2_KEY = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{AA002210-4AD1-43DB-8A2E-6FD918B3BF02}_is1";
        private const string XRAY_KEY = @"SOFTWARE\Classes\CLSID\{931861D2-D8E1-11E8-B568-0800200C9A66}";

        private readonly ServerFixture _fixture;

        public LaunchTests(ServerFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void One2LaunchWritesPatientFileOnlyWhenInstalled()
        {
            var patient = new PatientInfoModel { ID = "00777", Name = "홍길동", Gender = "M", DateOfBirth = new DateTime(1985, 7, 9) };
            var launchManager = _fixture.Engine.LaunchManager;
            Assert.False(launchManager.LaunchOne2(patient));

            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(ONE2_KEY))
            {
                key.SetValue("InstallLocation", ServerFixture.BaseFolder.TrimEnd('/', '\\'));
            }
            try
            {
                Assert.True(launchManager.LaunchOne2(patient));
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(ONE2_KEY);
            }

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

            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(XRAY_KEY + @"\InprocServer32"))
            {
                key.SetValue(string.Empty, @"C:\Program Files\XRay\XRayExecutive.dll");
            }
            try
            {
                Assert.True(launchManager.IsAvailableXRayCOM());
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(XRAY_KEY);
            }
        }
    }
}
