/*
 * Tests OneClickFileDownloader fetching a patient's portrait from the file server on localhost
 * into PortraitImageFilePath, then checks OnePacket header encoding and the engine's cache
 * trimming. Each download test deletes the local copy first, so a passing check proves a fresh
 * download. Download creates a new downloader each time, waits until it reports it has stopped,
 * and calls Term.
 */
using System;
using System.IO;
using System.Linq;
using OneClickMini.Infrastructure;
using OneClickMini.Model;
using Xunit;

namespace OneClickMini.Tests
{
    [Collection("Server")]
    public class PortraitTests
    {
        private readonly ServerFixture _fixture;

        public PortraitTests(ServerFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// Uses the one patient with a portrait, the same one EngineTests finds, and removes any
        /// file from an earlier run.
        /// </summary>
        private PatientInfoModel PatientWithPortrait()
        {
            var patient = _fixture.Engine.OneClickDataManager.GetPatientListBySearchKeyword("0").Single(p => string.IsNullOrEmpty(p.PortraitID) == false);
            if (File.Exists(patient.PortraitImageFilePath))
                File.Delete(patient.PortraitImageFilePath);
            return patient;
        }

        /// <summary>
        /// startFirst이면 다운로드 스레드를 먼저 시작하고, 대기열이 빈 동안 환자를 추가함
        /// </summary>
        private static PatientInfoModel Download(PatientInfoModel patient, bool startFirst = false)
        {
            var downloader = new OneClickFileDownloader();
            PatientInfoModel completed = null;
            downloader.OneClickFileDownloadCompletedEvent += p => completed = p;

            Assert.True(downloader.Init("localhost"));
            // With startFirst, the worker starts on an empty queue and the 200 ms sleep lets it
            // begin waiting, so AddPatient has to wake it.
            if (startFirst)
            {
                downloader.StartImageDownloadQueueThread();
                System.Threading.Thread.Sleep(200);
            }
            downloader.AddPatient(patient);
            if (!startFirst)
                downloader.StartImageDownloadQueueThread();
            Assert.True(ServerFixture.WaitUntil(() => downloader.IsStopDownloading));
            downloader.Term();
            return completed;
        }

        [Fact]
        public void PortraitIsDownloadedByteForByte()
        {
            var patient = PatientWithPortrait();
            // The server-side copy lives under BaseFolder/portraits with the "1PMS10_" prefix
            // before the portrait ID.
            byte[] expected = File.ReadAllBytes(Path.Combine(ServerFixture.BaseFolder, "portraits", "1PMS10_" + patient.PortraitID));
            // The file must span more than two packets and end with a partial one. If MaxDataSize
            // were 1000, a 2500-byte file would pass: 2000 is less than 2500, and the remainder is
            // 500.
            Assert.True(2 * OnePacket.MaxDataSize < expected.Length && expected.Length % OnePacket.MaxDataSize != 0);

            Assert.Same(patient, Download(patient));
            Assert.Equal(expected, File.ReadAllBytes(patient.PortraitImageFilePath));
            Assert.True(patient.IsSucceededTransfer);
            Assert.Equal(100, patient.TransferPercentage);

            // The header packs the opcode and the info value, and ToOpCode and ToInfo must recover
            // both.
            byte[] header = new OnePacket(0x0102, 0x0304).Header;
            Assert.Equal(0x0102, OnePacket.ToOpCode(header));
            Assert.Equal(0x0304, OnePacket.ToInfo(header));
        }

        [Fact]
        public void PatientAddedWhileWorkerWaitsIsDownloaded()
        {
            var patient = PatientWithPortrait();

            Assert.Same(patient, Download(patient, true));
            Assert.True(File.Exists(patient.PortraitImageFilePath));
        }

        [Fact]
        public void MissingPortraitLeavesNoFile()
        {
            var patient = PatientWithPortrait();
            patient.PortraitID = "NO_SUCH_PORTRAIT";
            // The "_missing" suffix keeps an older file at the normal path from passing the
            // existence check.
            patient.PortraitImageFilePath += "_missing";

            Assert.Null(Download(patient));
            Assert.False(File.Exists(patient.PortraitImageFilePath));
            // A failed transfer must also leave no temporary "*.download" file in the portrait
            // folder.
            Assert.Empty(Directory.GetFiles(Path.GetDirectoryName(patient.PortraitImageFilePath), "*.download"));
            Assert.False(patient.IsSucceededTransfer);
        }

        [Fact]
        public void CacheTrimDeletesOldestPastLimit()
        {
            // A unique folder name keeps this test away from the real cache and from earlier runs.
            string folder = Path.Combine(_fixture.AppDataFolder, "cache_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            for (int i = 0; i < 4; i++)
            {
                string path = Path.Combine(folder, "file" + i);
                File.WriteAllBytes(path, new byte[100]);
                // Write times run from 10 minutes ago for file0 to 7 minutes ago for file3, so
                // file0 is the oldest.
                File.SetLastWriteTime(path, DateTime.Now.AddMinutes(i - 10));
            }

            // Four 100-byte files make 400 bytes, which does not exceed the 400 limit, so all are
            // kept and the call returns true.
            Assert.True(_fixture.Engine.ManageImageCacheFileFolderAsFileSize(folder, 400));
            Assert.Equal(4, Directory.GetFiles(folder).Length);

            // With a 250 limit, file0 and file1 go first as the oldest, leaving 200 bytes, and the
            // call returns false.
            Assert.False(_fixture.Engine.ManageImageCacheFileFolderAsFileSize(folder, 250));
            Assert.Equal(new[] { "file2", "file3" }, Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n));
        }
    }
}
