using System;
using System.IO;
using System.Windows;

using OneClickMini.Defines;
using OneClickMini.Foundation;

namespace OneClickMini
{
    /// <summary>
    /// App.xaml에 대한 상호 작용 논리 (프로그램 시작과 종료)
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// 로그 출력 객체 (종료자가 log4net을 종료하므로 프로그램이 끝날 때까지 참조를 유지함)
        /// </summary>
        private Logger _logger;

        /// <summary>
        /// 모든 뷰가 공유하는 엔진
        /// </summary>
        public OneClickMiniEngine Engine { get; private set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // 로거 설정 (실행 파일 옆의 log4net 설정 파일)
            _logger = new Logger();
            string configPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, OneClickMiniDefines.LOG4NET_CONFIG_FILE_NAME);
            if (File.Exists(configPath))
            {
                _logger.Init(configPath);
            }
            _logger.SetType(typeof(App));
            Logger.SetLogger(_logger);

            Logger._OutputMsg(Logger.LOG_LEVEL.InfoLevel, "{0} 프로그램을 시작합니다.", OneClickMiniDefines.PROGRAM_NAME);

            // 엔진 생성 및 초기화
            Engine = new OneClickMiniEngine();
            if (Engine.Init() == false)
            {
                Logger._OutputErrorMsg("OneClick Mini 엔진을 초기화하지 못하였습니다.");
            }

            // 환자 사진 캐쉬 폴더 용량 관리
            try
            {
                string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                Engine.ManageImageCacheFileFolderAsFileSize(Path.Combine(appDataPath, OneClickMiniDefines.PROGRAM_NAME, OneClickMiniDirectoryNames.PORTRAIT_FOLDER));
            }
            catch (Exception ex)
            {
                Logger._OutputErrorMsg("환자 사진 캐쉬 폴더를 정리하지 못하였습니다. - 오류 : {0}", ex.Message);
            }

            // 메인 화면 표시
            var mainWindow = new MainWindow();
            MainWindow = mainWindow;
            mainWindow.Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // 엔진 종료 (설정 저장 포함)
            if (Engine != null)
            {
                Engine.Term();
            }

            Logger._OutputMsg(Logger.LOG_LEVEL.InfoLevel, "{0} 프로그램을 종료합니다.", OneClickMiniDefines.PROGRAM_NAME);

            base.OnExit(e);
        }
    }
}
