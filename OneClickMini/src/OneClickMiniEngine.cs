/*
 * Loads and saves the JSON settings, owns the pub/sub sync provider, and passes itself to the data
 * manager and launch manager it creates on first use. Init loads settings and logs warnings for
 * missing One2 or XRay COM support. It then requires the data manager to initialize and starts the
 * pub/sub provider with the server IP and ports from the settings. Only a data manager failure or
 * an exception leaves IsInit false. Term disposes the provider, terminates the data manager and
 * saves settings, and a separate helper trims an image folder to a size limit by deleting the
 * oldest files.
 */
using OneClickMini.Defines;
using OneClickMini.Foundation;
using OneClickMini.Infrastructure;
using OneClickMini.Model;
using OneClickMini.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace OneClickMini
{
    /// <summary>
    /// OneClickMini 엔진을 관리하는 클래스
    /// </summary>
    public class OneClickMiniEngine
    {
        // members..
        private OneClickDataManager _oneClickDataManager;
        private LaunchManager _launchManager;

        /// <summary>
        /// 데이터 변경 통지 이벤트 관리자를 가져옴
        /// </summary>
        public NotifyManager NotifyManager { get; private set; } = new NotifyManager();
        public OnePubSubProvider OnePubSubProvider { get; private set; } = new OnePubSubProvider();

        /// <summary>
        /// 원클릭 설정 정보를 가져옴
        /// </summary>
        public SettingInfoModel SettingInfo { get; private set; } = new SettingInfoModel();

        /// <summary>
        /// 객체 초기화를 완료하였는지를 알려주는 속성
        /// </summary>
        public bool IsInit { get; private set; } = false;

        /// <summary>
        /// 원클릭 데이터 관리자를 가져옴
        /// </summary>
        public OneClickDataManager OneClickDataManager
        {
            get
            {
                if(this._oneClickDataManager == null)
                {
                    // Created on first access with a reference back to this engine, and later
                    // reads return the same instance.
                    this._oneClickDataManager = new OneClickDataManager(this);
                }

                return this._oneClickDataManager;
            }
        }

        /// <summary>
        /// 원클릭 연동 실행 관리자를 가져옴
        /// </summary>
        public LaunchManager LaunchManager
        {
            get
            {
                if(this._launchManager == null)
                {
                    this._launchManager = new LaunchManager(this);
                }

                return this._launchManager;
            }
        }

        /// <summary>
        /// 객체를 초기화함
        /// </summary>
        public bool Init()
        {
            try
            {
                // 환경 설정 파일을 로딩함
                if(this.LoadSettings() == false)
                {
                    // LoadSettings returns false only on an exception, so a missing file alone
                    // does not reach this log.
                    Logger._OutputErrorMsg("설정 파일을 로딩할 수 없습니다. 기본 설정값을 사용합니다.");
                }

                // 원 프로그램 연동 지원 여부를 체크
                if(this.LaunchManager.IsAvailableOne2() == false)
                {
                    Logger._OutputMsg(Logger.LOG_LEVEL.WarningLevel, "현재 PC에는 One2 프로그램을 설치하지 않았습니다. One2 연동 실행은 지원하지 않습니다.");
                }

                // 외부 XRAY 연동을 위한 XRayExecutive Dypa COM DLL 지원 여부 체크
                if(this.LaunchManager.IsAvailableXRayCOM(true) == false)
                {
                    Logger._OutputMsg(Logger.LOG_LEVEL.WarningLevel, "현재 PC에는 XRayExecutive COM DLL을 레지스트리 등록하지 않았습니다. 외부 XRAY 연동 실행은 지원하지 않습니다.");
                }

                // 원클릭 데이터 매니저 초기화
                if(this.OneClickDataManager.Init() == false)
                {
                    // Throwing here skips the pub/sub setup and the IsInit assignment; the catch
                    // below logs the error and Init returns the unchanged IsInit.
                    throw new ApplicationException("원클릭 데이터 관리자를 초기화할 수 없습니다.");
                }

                // 실시간 원클릭 DB 동기화 제공자 초기화
                if(this.OnePubSubProvider.Init(this.SettingInfo.OneClickServerIP, 
                    this.SettingInfo.OneClickPullPushPort,
                    this.SettingInfo.OneClickPubSubPort) == false)
                {
                    Logger._OutputErrorMsg("원클릭 서버와의 데이터 동기화(PUBSUB) 제공자를 초기화하지 못하였습니다. 실시간 접수 정보를 반영할 수 없습니다.");
                }

                this.IsInit = true;
            }
            catch(Exception e)
            {
                Logger._OutputErrorMsg("OneClick Mini 엔진을 초기화하는 도중 오류가 발생하였습니다.\n- 오류 : {0}\n- StackTrace : {1}", e.Message, e.StackTrace);
            }

            // Because IsInit is returned, a repeat call that throws after an earlier success still
            // returns true.
            return this.IsInit;
        }

        /// <summary>
        /// 객체를 종료함
        /// </summary>
        public void Term()
        {
            if(this.OnePubSubProvider != null)
            {
                this.OnePubSubProvider.Dispose();
                this.OnePubSubProvider = null;
            }

			// The getter creates the manager when none exists, so this branch always runs and Term
			// reaches a manager even if Init never did.
			if (this.OneClickDataManager != null)
			{
				this.OneClickDataManager.Term();
			}

			// 환경 설정 파일을 저장함
			if (this.SaveSettings() == false)
            {
                Logger._OutputErrorMsg("설정 파일을 저장하지 못하였습니다.");
            }
        }

        public void RefreshOnePubSubProvider()
        {
            // The same provider object is terminated and initialized again with the current
            // settings, so a changed server IP or port takes effect.
            this.OnePubSubProvider.Term();

            // 실시간 원클릭 DB 동기화 제공자 초기화
            if (this.OnePubSubProvider.Init(this.SettingInfo.OneClickServerIP,
                this.SettingInfo.OneClickPullPushPort,
                this.SettingInfo.OneClickPubSubPort) == false)
            {
                Logger._OutputErrorMsg("원클릭 서버와의 데이터 동기화(PUBSUB) 제공자를 초기화하지 못하였습니다. 실시간 접수 정보를 반영할 수 없습니다.");
            }
        }
        /// <summary>
        /// 환경 설정 정보를 파일로부터 읽음
        /// </summary>
        public bool LoadSettings()
        {
            bool returnValue = false;

            try
            {
                // 원클릭 환경 설정 정보 파일을 읽음 (ApplicationData 폴더)
                string programPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), OneClickMiniDefines.PROGRAM_NAME);
                // The settings folder under ApplicationData is created when missing, before the
                // file check.
                if (Directory.Exists(programPath) == false)
                {
                    Directory.CreateDirectory(programPath);
                }

                string jsonFilePath = Path.Combine(programPath, OneClickMiniDefines.SETTING_FILE_NAME);
                if (File.Exists(jsonFilePath) == true)
                {
                    // JsonUtil를 통해 파일로부터 JSON 형식으로 로딩함
                    string jsonString = File.ReadAllText(jsonFilePath);
                    // The loaded object replaces the default SettingInfo entirely, and OldDataSync
                    // runs on it before it is used.
                    this.SettingInfo = JsonUtils.Deserialize<SettingInfoModel>(jsonString);
                    this.SettingInfo.OldDataSync();
                }
                else
                {
                    Logger._OutputErrorMsg("JSON 파일을 찾을 수 없습니다. (1) : {0}", jsonFilePath);
                    // If the file is missing, this waits 3 seconds and checks once more; if it is
                    // still missing, the defaults stay and the method still returns true.
                    System.Threading.Thread.Sleep(3 * 1000);

                    if (File.Exists(jsonFilePath) == true)
                    {
                        string jsonString = File.ReadAllText(jsonFilePath);
                        this.SettingInfo = JsonUtils.Deserialize<SettingInfoModel>(jsonString);
                        this.SettingInfo.OldDataSync();
                    }
                    else
                    {
                        Logger._OutputErrorMsg("JSON 파일을 찾을 수 없습니다. (2) : {0}", jsonFilePath);
                    }
                }

                returnValue = true;
            }
            catch (Exception e)
            {
                Logger._OutputErrorMsg("설정 파일을 로딩하는 도중 오류가 발생하였습니다.\n- 오류 : {0}", e.Message);
            }
            
            return returnValue;
        }

        /// <summary>
        /// 환경 설정 정보를 파일에 저장시킴
        /// </summary>
        public bool SaveSettings()
        {
            bool returnValue = false;

            try
            {
                // Before a successful Init nothing is written and true is returned, so a failed
                // start does not write the current, possibly default, settings over the file.
                if(this.IsInit == false)
                {
                    return true;
                }

                string jsonString = JsonUtils.Serialize(this.SettingInfo);
                // Each serialized null becomes an empty JSON string in the saved file.
                jsonString = jsonString.Replace("null", "\"\"");

                string programPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), OneClickMiniDefines.PROGRAM_NAME);
                if (Directory.Exists(programPath) == false)
                {
                    Directory.CreateDirectory(programPath);
                }

                File.WriteAllText(Path.Combine(programPath, OneClickMiniDefines.SETTING_FILE_NAME), jsonString);
                Logger._OutputMsg(Logger.LOG_LEVEL.InfoLevel, "JSON 파일을 수정 합니다, Server IP = {0}", this.SettingInfo.OneClickServerIP);

                returnValue = true;
            }
            catch (Exception e)
            {
                Logger._OutputErrorMsg("설정 파일을 저장하는 도중 오류가 발생하였습니다.\n- 오류 : {0}", e.Message);
            }

            return returnValue;
        }

        /// <summary>
        /// Keeps the newest files whose running total fits within limitFolderSize (by default 300 *
        /// 1024 * 1024 = 314,572,800 bytes) and deletes the rest when isDeleteIfInvalid is set.
        /// Returns true when the folder was within the limit and false when it was over, even after
        /// trimming.
        /// </summary>
        public bool ManageImageCacheFileFolderAsFileSize(String folderPath, long limitFolderSize = 300 * 1024 * 1024, bool isDeleteIfInvalid = true)
        {
            if(Directory.Exists(folderPath) == false)
            {
                Directory.CreateDirectory(folderPath);
            }

            bool isMatchSize = true;
            DirectoryInfo di = new DirectoryInfo(folderPath);
            FileInfo[] fileInfos = di.GetFiles();

            // An empty folder, including one just created, is within the limit.
            if(fileInfos == null || fileInfos.Count() < 1)
            {
                return isMatchSize;
            }

            long currentFolderSize = 0;
            // Holds the full paths of files to keep, which Except later removes from the delete
            // list by string comparison.
            List<String> exceptFileList = new List<string>();

            // 캐쉬 폴더의 전체 크기가 제한용량보다 큰지 체크 (최신 파일부터 유지 대상으로 포함)
            foreach(FileInfo info in fileInfos.OrderByDescending(f => f.LastWriteTime))
            {
                // Files are summed newest first, and the file that pushes the sum past the limit
                // is left out of the keep list along with every older file. With a 300 MB limit
                // and files of 200, 90 and 50 MB from newest to oldest, the sums 200 and 290 are
                // kept and 340 exceeds the limit, so the 50 MB file is deleted.
                currentFolderSize += info.Length;
                if(limitFolderSize < currentFolderSize)
                {
                    isMatchSize = false;
                    break;
                }

                exceptFileList.Add(info.FullName);
            }

            if(isMatchSize == false)
            {
                // 캐쉬 폴더가 제한용량보다 크기 때문에, 생성된 날짜를 기준으로 최대 용량포 미만까지 줄일 때까지 오래된 파일을 지움
                if (isDeleteIfInvalid)
                {
                    Logger._OutputMsg(Logger.LOG_LEVEL.DebugLevel, "다음의 캐쉬 파일 폴더의 전체 크기는 {0} MB이며, 제한 크기인 {1} MB 를 초과합니다.\n- 경로 : {2}", currentFolderSize / 1024 / 1024, limitFolderSize / 1024 / 1024, folderPath);

                    // 실제 캐쉬 파일들을 시간 순으로 정렬
                    var files = fileInfos.OrderBy(d => { return d.LastWriteTime; }).Select(f => f.FullName).ToList();

                    // 시간순으로 정렬되어 있는 실제 파일들의 패스에서 제외대상 파일들을 제거, 삭제 대상 파일만 걸러냄
                    IEnumerable<String> deleteFileEnumerable = files.Except(exceptFileList);

                    // 모든 파일 크기를 합쳤더니 크기 제한보다 크니까 오래된 순으로 파일을 삭제함
                    foreach(string deleteFilePath in deleteFileEnumerable)
                    {
                        try
                        {
                            // A file that cannot be deleted is skipped silently, and the loop
                            // moves on to the next one.
                            File.Delete(deleteFilePath);
                        }
                        catch
                        {
                        }
                    }

                    // Count() enumerates the lazy Except again, so it counts every deletion
                    // candidate, including any whose Delete failed.
                    if(0 < deleteFileEnumerable.Count())
                    {
                        Logger._OutputMsg(Logger.LOG_LEVEL.DebugLevel, "캐쉬 파일 {0} 개를 삭제하였습니다.", deleteFileEnumerable.Count());
                    }
                }
            }

            return isMatchSize;
        }
    }
}
