/*
 * 병원의 OneClick 서버 대역(stand-in)의 실행 진입점 : 이 프로그램(OneClickMini)을 여기서 실행하고 시험하기 위한 것.
 * 사용법 : mono OneClickServer.exe [restPort pullPushPort pubSubPort]   (Enter 또는 Ctrl+C로 종료)
 */
using System;
using System.Threading;
using OneClickMini.Model;

namespace OneClickServer
{
    public static class Program
    {
        private const int FILE_SERVER_PORT = 19136;

        public static int Main(string[] args)
        {
            int restPort = SettingInfoModel.DEFAULT_SERVER_PORT;
            int pullPushPort = SettingInfoModel.DEFAULT_PULL_PUSH_PORT;
            int pubSubPort = SettingInfoModel.DEFAULT_PUB_SUB_PORT;
            if (args.Length == 3)
            {
                if (!int.TryParse(args[0], out restPort) || !int.TryParse(args[1], out pullPushPort) || !int.TryParse(args[2], out pubSubPort))
                {
                    Console.Error.WriteLine("사용법 : OneClickServer.exe [restPort pullPushPort pubSubPort]");
                    return 1;
                }
            }
            else if (args.Length != 0)
            {
                Console.Error.WriteLine("사용법 : OneClickServer.exe [restPort pullPushPort pubSubPort]");
                return 1;
            }

            string dataFolder = AppDomain.CurrentDomain.BaseDirectory;
            using (ManualResetEvent stopEvent = new ManualResetEvent(false))
            using (new OneClickServerHost(restPort, pullPushPort, pubSubPort, FILE_SERVER_PORT, dataFolder))
            {
                Console.WriteLine("OneClick 서버 대역 시작 (데이터 : {0})", dataFolder);
                Console.WriteLine("  REST      http://127.0.0.1:{0}/REST/", restPort);
                Console.WriteLine("  PULL      tcp://127.0.0.1:{0}", pullPushPort);
                Console.WriteLine("  PUB       tcp://127.0.0.1:{0}", pubSubPort);
                Console.WriteLine("  파일서버  tcp://127.0.0.1:{0}", FILE_SERVER_PORT);
                Console.WriteLine("Enter 또는 Ctrl+C로 종료합니다.");

                Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stopEvent.Set(); };
                // 표준 입력이 닫혀 있으면(백그라운드 실행) Enter를 기다리지 않음
                Thread inputThread = new Thread(() => { if (Console.ReadLine() != null) stopEvent.Set(); }) { IsBackground = true };
                inputThread.Start();

                stopEvent.WaitOne();
                Console.WriteLine("종료합니다.");
            }
            return 0;
        }
    }
}
