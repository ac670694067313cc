/*
 * Builds the shared test environment once for the "Server" collection. It sets up a temporary
 * config folder, an in-process server host on the default REST, pull/push and pub/sub ports plus
 * file port 19136 serving data from the output folder, and an engine initialized and waited on
 * until connected. Dispose stops the engine, then the server, then deletes the folder. The
 * assembly attribute turns off parallel running, so tests that use fixed ports, files and registry
 * keys never overlap.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using OneClickMini;
using OneClickMini.Defines;
using OneClickMini.Model;
using OneClickServer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OneClickMini.Tests
{
    /// <summary>
    /// 테스트 공용 환경 : 임시 AppData 폴더, 127.0.0.1의 OneClick 서버 대역, 초기화한 엔진
    /// </summary>
    public class ServerFixture : IDisposable
    {
        public static readonly string BaseFolder = AppDomain.CurrentDomain.BaseDirectory;

        public string AppDataFolder { get; private set; }
        public OneClickServerHost Server { get; private set; }
        public OneClickMiniEngine Engine { get; private set; }

        public ServerFixture()
        {
            // Mono는 ApplicationData를 XDG_CONFIG_HOME에서 찾음
            AppDataFolder = Path.Combine(Path.GetTempPath(), "OneClickMiniTests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(AppDataFolder);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", AppDataFolder);

            // The same port constants the engine reads from its settings are used here, so a
            // freshly created engine finds this server.
            Server = new OneClickServerHost(SettingInfoModel.DEFAULT_SERVER_PORT, SettingInfoModel.DEFAULT_PULL_PUSH_PORT,
                SettingInfoModel.DEFAULT_PUB_SUB_PORT, 19136, BaseFolder);

            Engine = new OneClickMiniEngine();
            Assert.True(Engine.Init());
            Assert.True(WaitUntil(() => Engine.OneClickDataManager.IsConnectedServer));
        }

        public string ProgramFolder
        {
            get { return Path.Combine(AppDataFolder, OneClickMiniDefines.PROGRAM_NAME); }
        }

        /// <summary>
        /// The condition is checked every 20 ms and at least once, so an already true condition
        /// returns true at once. The method gives false only after more than the timeout has
        /// passed, 10 s by default.
        /// </summary>
        public static bool WaitUntil(Func<bool> condition, int timeoutMilliseconds = 10000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (condition() == false)
            {
                if (timeoutMilliseconds < watch.ElapsedMilliseconds)
                    return false;
                Thread.Sleep(20);
            }
            return true;
        }

        public void Dispose()
        {
            // The engine is stopped before the server it is connected to, and the temporary folder
            // and all its contents are removed last.
            Engine.Term();
            Server.Dispose();
            Directory.Delete(AppDataFolder, true);
        }
    }

    /// <summary>
    /// This empty class only ties the "Server" collection name to ServerFixture, so xUnit builds
    /// one shared fixture for that collection.
    /// </summary>
    [CollectionDefinition("Server")]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }
}
