/*
 * Wraps the OneClick server's REST endpoints for patients, today's accept list and interlock
 * program settings, and runs a background thread that keeps checking whether the server can be
 * reached. Each public call resolves the configured server address, checks the port, fills one of
 * the URL templates, then sends either a GET through OpenRead or a JSON POST through UploadString.
 * GET responses are unwrapped from a small envelope type whose Result property carries the
 * payload. Errors inside a call are caught and logged, and the call returns null, an empty string
 * or false instead of throwing. After a successful patient or accept save, a pub/sub message goes
 * out through the engine's provider. Init starts the polling thread, Term stops it, and the poll
 * result is pushed through IsConnectedServer, which raises OneClickServerConnectionChangedEvent.
 */
using System;
using System.Net;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Web;
using System.Windows;
using System.Web;
using OneClickMini.Foundation;
using OneClickMini.Utils;
using OneClickMini.Model;
using System.Threading;
using OneClickMini.Defines;

namespace OneClickMini.Infrastructure
{
    /// <summary>
    /// Each instance is bound to one engine. Every public request method does its network round
    /// trip on the calling thread and returns only after the response has been read.
    /// </summary>
    public class OneClickDataManager
    {
        /// <summary>서버 연결 상태 변경 시 알림 이벤트 핸들러 정의</summary>
        /// <param name="isConnected">연결여부</param>
        public delegate void OneClickServerConnectionChangedEventHandler(bool isConnected);
        /// <summary>서버 연결 상태 변경 이벤트 핸들러</summary>
        public event OneClickServerConnectionChangedEventHandler OneClickServerConnectionChangedEvent = null;

        private static readonly string RESTFUL_URL_ECHO = "http://{0}:{1}/REST/echo/HELLO";
        /// <summary>
        /// {2} receives the patient ID after HttpUtility.UrlEncode, so characters such as spaces or
        /// '&amp;' cannot split the query string.
        /// </summary>
        private static readonly string RESTFUL_URL_GETPATIENT_BY_ID = "http://{0}:{1}/REST/patient?pnt_uid={2}";
        /// <summary>
        /// {2} is the URL-encoded search keyword. For example, "kim lee" is sent as
        /// keyword=kim+lee, because UrlEncode turns a space into '+'.
        /// </summary>
        private static readonly string RESTFUL_URL_SEARCH_PATIENT = "http://{0}:{1}/REST/patient/search?keyword={2}";
        /// <summary>
        /// {2} is inserted exactly as the caller passes it, with no encoding. The default empty
        /// argument produces "...?date_of_birth=" with no value.
        /// </summary>
        private static readonly string RESTFUL_URL_GET_NEW_PATIENT_ID = "http://{0}:{1}/REST/patient/new_pnt_uid?date_of_birth={2}";
        /// <summary>
        /// POST target. The body is the serialized patient wrapped under the key "patientInfo".
        /// </summary>
        private static readonly string RESTFUL_URL_PATIENT_SAVE = "http://{0}:{1}/REST/patient/save";
        /// <summary>
        /// GET target with no parameters. The server decides which accept entries count as "today".
        /// </summary>
        private static readonly string RESTFUL_URL_ACCEPT_LIST = "http://{0}:{1}/REST/accept/today";
        /// <summary>
        /// POST target. The body is the serialized accept model wrapped under the key "acceptInfo".
        /// </summary>
        private static readonly string RESTFUL_URL_ACCEPT_SAVE = "http://{0}:{1}/REST/accept/save";
        /// <summary>
        /// Supported-program list. Its response has the same envelope shape as the settings list
        /// below, so both use InterlockProgramListResult.
        /// </summary>
        private static readonly string RESTFUL_URL_INTERLOCK_PROGRAM_LIST = "http://{0}:{1}/REST/interlock_program/support/list";
        private static readonly string RESTFUL_URL_INTERLOCK_PROGRAM_SETTING_LIST = "http://{0}:{1}/REST/interlock_program/setting/list";
        /// <summary>
        /// Save and delete both POST the full model under "interlockingProgramInfo". Only this URL
        /// tells the server which action to take.
        /// </summary>
        private static readonly string RESTFUL_URL_INTERLOCK_PROGRAM_SETTING_SAVE = "http://{0}:{1}/REST/interlock_program/setting/add_new";
        private static readonly string RESTFUL_URL_INTERLOCK_PROGRAM_SETTING_DELETE = "http://{0}:{1}/REST/interlock_program/setting/delete";

        /// <summary>
        /// Provides SettingInfo (server IP and port) and OnePubSubProvider. SettingInfo is read
        /// again on every request, so a changed IP or port applies to the next call without
        /// restarting anything.
        /// </summary>
        private readonly OneClickMiniEngine _engine = null;
        /// <summary>
        /// Backing field for IsConnectedServer. After Init, it is written from the polling thread.
        /// </summary>
        private bool _isConnectedServer = false;
        /// <summary>
        /// Loop condition for CheckConnectionCallback. Start resets it to false and Stop sets it to
        /// true. The thread only checks it at the top of each iteration, so a probe already running
        /// finishes first.
        /// </summary>
        private bool _isStopCheckConnection = false;
        private System.Threading.Thread _connectionCheckThread = null;
        /// <summary>
        /// Lets StopConnectionCheckThread wake the polling thread from its 30-second or 30-minute
        /// wait at once, instead of waiting for the timeout to run out.
        /// </summary>
        private AutoResetEvent _checkConnectionWaitHandle = null;

        /// <summary>
        /// The setter raises the event on every assignment, even when the value has not changed.
        /// Subscribers therefore hear from the polling thread every 30 seconds while the server is
        /// down and every 30 minutes while it is up. The event fires on that background thread, so
        /// a handler that touches WPF elements must marshal to the UI dispatcher itself.
        /// </summary>
        public bool IsConnectedServer {
            get { return _isConnectedServer; }
            set {
                _isConnectedServer = value;

                // The event stays null until something subscribes, and this check skips raising it
                // in that case.
                if (OneClickServerConnectionChangedEvent != null) {
                    OneClickServerConnectionChangedEvent(_isConnectedServer);
                }
            }
        }

        /// <summary>
        /// Only stores the engine. No thread runs and no request is made until Init is called.
        /// </summary>
        public OneClickDataManager(OneClickMiniEngine engine) {
            _engine = engine;
        }

        /// <summary>
        /// Returns false, without starting polling, when the engine or its SettingInfo is missing.
        /// Calling Init again restarts the thread, because StartConnectionCheckThread first stops
        /// any thread it finds.
        /// </summary>
        public bool Init() {
            if (_engine == null || _engine.SettingInfo == null) {
                return false;
            }

            ///< 연결상태 확인 쓰레드 시작
            StartConnectionCheckThread();

            return true;
        }

        /// <summary>
        /// Blocks until the polling thread exits. If an echo request is in flight, Term waits for
        /// that request to complete or fail before returning.
        /// </summary>
        public void Term() {
            StopConnectionCheckThread();
        }

        /// <summary>
        /// Passing a host overrides the configured IP for this one probe; null or empty falls back
        /// to SettingInfo.OneClickServerIP. The port always comes from settings. The result is true
        /// only when the echo endpoint answers with a non-empty body. Any exception, including a
        /// resolution failure, is logged and turns into false.
        /// </summary>
        public bool IsConnectable2OneClickServer(string serverNameOrIP = null) {
            bool ret = false;
            try {
                if (String.IsNullOrEmpty(serverNameOrIP)) {
                    serverNameOrIP = _engine.SettingInfo.OneClickServerIP;
                }

                string resolvedConnectionIPAddress = null;
                // When resolution fails, the throw jumps to the general catch below, so the caller
                // just sees false plus a log line.
                if( OneClickMini.Utils.IPAddressUtils.GetResolvedConnectionIPAddress(serverNameOrIP, out resolvedConnectionIPAddress) == false)  {
                    throw new ApplicationException("OneClick 서버 IP 주소를 찾을 수 없습니다.");
                }

                // A negative configured port is rejected here, before any request is attempted.
                if (_engine.SettingInfo.OneClickServerPort < 0 || _engine.SettingInfo.OneClickServerPort > 65536) {
                    throw new ArgumentOutOfRangeException("OneClick 서버 Port 번호가 유효하지 않습니다.");
                }

                string restfulAPIUrl = String.Format(RESTFUL_URL_ECHO, resolvedConnectionIPAddress, _engine.SettingInfo.OneClickServerPort);

                using (var client = new OneClickServerWebClient()) {
                    using (var stream = client.OpenRead(restfulAPIUrl)) {
                        // The reply body is never parsed. Any non-empty text counts as a
                        // successful echo.
                        string resultString = new StreamReader(stream).ReadToEnd();
                        if (!String.IsNullOrEmpty(resultString))
                        {
                            ret = true;
                        }
                    }
                }
            }
            catch (WebException webEx) {
                Logger._OutputErrorMsg("OneClick 서버 연결 가능 여부를 확인하는 도중 오류가 발생하였습니다.\n- 오류 : [{0}] {1}", webEx.Status, webEx.Message);
            }
            catch (Exception e) {
                Logger._OutputErrorMsg("OneClick 서버 연결 가능 여부를 확인하는 도중 오류가 발생하였습니다.\n- 오류 : {0}", e.Message);
            }
            return ret;
        }

        /// <summary>
        /// Returns null in three cases: the keyword is empty, the request fails, or nothing
        /// matches. Only the log tells these cases apart. On success, the deserialized list is
        /// returned with portrait paths filled in.
        /// </summary>
        public List<PatientInfoModel> GetPatientListBySearchKeyword(string searchKeyword) {
            List<PatientInfoModel> ret_val = null;
            try {
                if (String.IsNullOrEmpty(searchKeyword)) {
                    // This exception does not escape the method. It goes to the general catch,
                    // gets logged, and the method returns null.
                    throw new ArgumentNullException("검색어가 없습니다.");
                }

                string resolvedConnectionIPAddress = null;
                if (OneClickMini.Utils.IPAddressUtils.GetResolvedConnectionIPAddress(_engine.SettingInfo.OneClickServerIP, out resolvedConnectionIPAddress) == false) {
                    throw new ApplicationException("OneClick 서버 IP 주소를 찾을 수 없습니다.");
                }

                if (_engine.SettingInfo.OneClickServerPort < 0 || _engine.SettingInfo.OneClickServerPort > 65536) {
                    throw new ArgumentOutOfRangeException("OneClick 서버 Port 번호가 유효하지 않습니다.");
                }

                string restfulAPIUrl = String.Format(RESTFUL_URL_SEARCH_PATIENT, resolvedConnectionIPAddress, _engine.SettingInfo.OneClickServerPort, HttpUtility.UrlEncode(searchKeyword));

                using (var client = new OneClickServerWebClient()) {
                    using (var stream = client.OpenRead(restfulAPIUrl)) {
                        string jsonString = new StreamReader(stream).ReadToEnd();
                        PatientInfoListResult wrappedResult = JsonUtils.Deserialize<PatientInfoListResult>(jsonString);
                        // A missing envelope, a null list and an empty list are all treated as "no
                        // patients found", so the method never returns an empty list.
                        if (wrappedResult == null || wrappedResult.Result == null || wrappedResult.Result.Count < 1) {
                            Logger._OutputErrorMsg("OneClick 서버에서 검색어 [{0}]에 해당 하는 환자 정보가 없습니다.", searchKeyword);
                        }
                        else {
                            ret_val = wrappedResult.Result;

                            // For each patient with a PortraitID, the portrait path is set to
                            // <AppData>\<PROGRAM_NAME>\<PORTRAIT_FOLDER>\<PortraitID>. For
                            // example, ID "123" ends in ...\<PORTRAIT_FOLDER>\123. Nothing checks
                            // whether that file exists. The backslash in the format string makes
                            // this a Windows-style path.
                            foreach (var item in ret_val) {
                                if (String.IsNullOrEmpty(item.PortraitID) == false) {
                                    string appDataFolder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), OneClickMiniDefines.PROGRAM_NAME);
                                    item.PortraitImageFilePath = System.IO.Path.Combine(appDataFolder, String.Format(@"{0}\{1}", OneClickMiniDirectoryNames.PORTRAIT_FOLDER, item.PortraitID));
                                }
                            }
                        }
                    }
                }
            }
            catch (WebException webEx) {
                Logger._OutputErrorMsg("OneClick 서버로부터 환자를 검색하는 도중 오류가 발생하였습니다.\n- 오류 : [{0}] {1}", webEx.Status, webEx.Message);
            }
            catch (Exception e) {
                Logger._OutputErrorMsg("OneClick 서버로부터 환자를 검색하는 도중 오류가 발생하였습니다.\n- 오류 : {0}", e.Message);
            }

            return ret_val;
        }

        /// <summary>
        /// Fetches one patient by chart number. On success it returns the object produced by Clone
        /// on the deserialized model, with the same portrait-path rule as the search. On an empty
        /// ID, a failed request or a missing result, it returns null.
        /// </summary>
        public PatientInfoModel GetPatientByID(string patientID) {
            PatientInfoModel ret_val = null;
            try {
                if (String.IsNullOrEmpty(patientID)) {
                    throw new ArgumentNullException("환자 차트번호가 없습니다.");
                }

                string resolvedConnectionIPAddress = null;
                if( OneClickMini.Utils.IPAddressUtils.GetResolvedConnectionIPAddress(_engine.SettingInfo.OneClickServerIP, out resolvedConnectionIPAddress) == false)
                {
                    throw new ApplicationException("OneClick 서버 IP 주소를 찾을 수 없습니다.");
                }

                if (_engine.SettingInfo.OneClickServerPort < 0 || _engine.SettingInfo.OneClickServerPort > 65536) {
                    throw new ArgumentOutOfRangeException("OneClick 서버 Port 번호가 유효하지 않습니다.");
                }

                string restfulAPIUrl = String.Format(RESTFUL_URL_GETPATIENT_BY_ID, resolvedConnectionIPAddress, _engine.SettingInfo.OneClickServerPort, HttpUtility.UrlEncode(patientID));

                using (var client = new OneClickServerWebClient()) {
                    using (var stream = client.OpenRead(restfulAPIUrl)) {
                        string jsonString = new StreamReader(stream).ReadToEnd();
                        PatientInfoResult wrappedResult = JsonUtils.Deserialize<PatientInfoResult>(jsonString);
                        if (wrappedResult == null || wrappedResult.Result == null) {
                            Logger._OutputErrorMsg("OneClick 서버에서 환자 차트번호가 [{0}]에 해당 하는 환자 정보가 없습니다.", patientID);
                        }
                        else {
                            // The portrait path is set on the object returned by Clone, not on the
                            // deserialized envelope's instance.
                            ret_val = wrappedResult.Result.Clone() as PatientInfoModel;
                            if( String.IsNullOrEmpty(ret_val.PortraitID) == false) {
                                string appDataFolder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), OneClickMiniDefines.PROGRAM_NAME);
                                ret_val.PortraitImageFilePath = System.IO.Path.Combine(appDataFolder, String.Format(@"{0}\{1}", OneClickMiniDirectoryNames.PORTRAIT_FOLDER, ret_val.PortraitID));
                            }
                        }
                    }
                }
            }
            catch (WebException webEx) {
                Logger._OutputErrorMsg("OneClick 서버로부터 환자를 검색하는 도중 오류가 발생하였습니다.\n- 오류 : [{0}] {1}", webEx.Status, webEx.Message);
            }
            catch (Exception e) {
                Logger._OutputErrorMsg("OneClick 서버로부터 환자를 검색하는 도중 오류가 발생하였습니다.\n- 오류 : {0}", e.Message);
            }

            return ret_val;
        }

        /// <summary>
        /// Unlike the other getters, this one returns String.Empty rather than null on any failure.
        /// Callers should test with String.IsNullOrEmpty.
        /// </summary>
        public string GetNewPatientID(string dateOfBirthString = "") {
            string ret_val = String.Empty;
            try {
                string resolvedConnectionIPAddress = null;
                if( OneClickMini.Utils.IPAddressUtils.GetResolvedConnectionIPAddress(_engine.SettingInfo.OneClickServerIP, out resolvedConnectionIPAddress) == false)
                {
                    throw new ApplicationException("OneClick 서버 IP 주소를 찾을 수 없습니다.");
                }

                if (_engine.SettingInfo.OneClickServerPort < 0 || _engine.SettingInfo.OneClickServerPort > 65536) {
                    throw new ArgumentOutOfRangeException("OneClick 서버 Port 번호가 유효하지 않습니다.");
                }

                // The date-of-birth text goes into the query unencoded. Its expected format is
                // whatever the server parses; nothing here checks it.
                string restfulAPIUrl = String.Format(RESTFUL_URL_GET_NEW_PATIENT_ID, resolvedConnectionIPAddress, _engine.SettingInfo.OneClickServerPort, dateOfBirthString);

                using (var client = new OneClickServerWebClient()) {
                    using (var stream = client.OpenRead(restfulAPIUrl)) {
                        string jsonString = new StreamReader(stream).ReadToEnd();
                        NewPatientIdResult wrappedResult = JsonUtils.Deserialize<NewPatientIdResult>(jsonString);
                        if (wrappedResult == null || wrappedResult.Result == null) {
                            Logger._OutputErrorMsg("OneClick 서버에서 신규 차트번호를 조회할 수 없습니다.");
                        }
                        else {
                            // The new ID is passed back exactly as the server sent it. Nothing
                            // here reserves the ID or keeps it locally.
                            ret_val = wrappedResult.Result;
                        }
                    }
                }
            }
            catch (WebException webEx) {
                Logger._OutputErrorMsg("OneClick 서버로부터 신규 차트번호를 검색하는 도중 오류가 발생하였습니다.\n- 오류 : [{0}] {1}", webEx.Status, webEx.Message);
            }
            catch (Exception e) {
                Logger._OutputErrorMsg("OneClick 서버로부터 신규 차트번호를 검색하는 도중 오류가 발생하였습니다.\n- 오류 : {0}", e.Message);
            }
            return ret_val;
        }

        /// <summary>
        /// Posts the patient as JSON. It returns true only when the response text contains "true",
        /// and in that case also publishes an insert notification. A null argument, a failed
        /// request or any other response gives false.
        /// </summary>
        public bool SavePatientInfo(PatientInfoModel patientInfo) {
            bool ret_val = false;
            try {
                if (patientInfo == null) {
                    throw new ArgumentNullException("저장할 환자 정보가 없습니다.");
                }

                string resolvedConnectionIPAddress = null;
                if( OneClickMini.Utils.IPAddressUtils.GetResolvedConnectionIPAddress(_engine.SettingInfo.OneClickServerIP, out resolvedConnectionIPAddress) == false)
                {
                    throw new ApplicationException("OneClick 서버 IP 주소를 찾을 수 없습니다.");
                }

                if (_engine.SettingInfo.OneClickServerPort < 0 || _engine.SettingInfo.OneClickServerPort > 65536) {
                    throw new ArgumentOutOfRangeException("OneClick 서버 Port 번호가 유효하지 않습니다.");
                }

                string restfulAPIUrl = String.Format(RESTFUL_URL_PATIENT_SAVE, resolvedConnectionIPAddress, _engine.SettingInfo.OneClickServerPort);

                using (var client = new OneClickServerWebClient()) {
                    string patientJson = JsonUtils.Serialize<PatientInfoModel>(patientInfo);
                    // The wrapper key must match what the server reads. The result looks like
                    // {"patientInfo":{...model fields...}}.
                    string body = "{\"patientInfo\":" + patientJson + "}";
                    // The JSON content type and UTF-8 are set before UploadString, so the body is
                    // sent as UTF-8 JSON and non-ASCII text in the model keeps its characters.
                    client.Headers[HttpRequestHeader.ContentType] = @"application/json";
                    client.Encoding = Encoding.UTF8;
                    string resultString = client.UploadString(restfulAPIUrl, @"POST", body);
                    // Success is decided by substring: the reply is not deserialized, and "true"
                    // anywhere in the text counts.
                    if (resultString.Contains("true")) {
                        ret_val = true;

                        // Runs only after the server accepts the save. Its return value is
                        // ignored, so a failed publish still leaves the method returning true.
                        SyncPatientData2Others(patientInfo);
                    }
                }
            }
            catch (WebException webEx) {
                Logger._OutputErrorMsg("OneClick 서버로부터 환자 정보를 저장하는 도중 오류가 발생하였습니다.\n- 오류 : [{0}] {1}", webEx.Status, webEx.Message);
            }
            catch (Exception e) {
                Logger._OutputErrorMsg("OneClick 서버로부터 환자 정보를 저장하는 도중 오류가 발생하였습니다.\n- 오류 : {0}", e.Message);
            }

            return ret_val;
        }

        /// <summary>환자 저장이 성공 했을 때 다른 프로그램에 Sync 시키기</summary>
        /// <param name="patientInfo">환자 정보</param>
        /// <returns>성공여부</returns>
        private bool SyncPatientData2Others(PatientInfoModel patientInfo) {
            if (patientInfo == null || _engine == null || _engine.OnePubSubProvider == null || _engine.OnePubSubProvider.IsInit == false) {
                return false;
            }

            OnePubSubDataModel data = new OnePubSubDataModel() {
                WorkMessageType = OneClickPubSubMessage.PubSubIdentifiers.PUBSUB_DATA_PNT_INSERT,
                PntUID = patientInfo.ID,
            };

            // Patient and accept notifications share this channel constant. Receivers tell them
            // apart by WorkMessageType: PNT_INSERT here, and PNT_ACCEPT_STATE for accepts.
            return _engine.OnePubSubProvider.PublishData(OnePubSubProvider.원클릭_환자정보_동기화_메시지, data);
        }

        /// <summary>
        /// Returns the accept entries from the server. An empty or missing list gives null without
        /// a log entry, unlike the other list getters, so only request errors show up in the log.
        /// </summary>
        public List<AcceptInfoModel> GetAcceptInfoList() {
            List<AcceptInfoModel> ret_val = null;
            try {
                string resolvedConnectionIPAddress = null;
                if( OneClickMini.Utils.IPAddressUtils.GetResolvedConnectionIPAddress(_engine.SettingInfo.OneClickServerIP, out resolvedConnectionIPAddress) == false)
                {
                    throw new ApplicationException("OneClick 서버 IP 주소를 찾을 수 없습니다.");
                }

                if (_engine.SettingInfo.OneClickServerPort < 0 || _engine.SettingInfo.OneClickServerPort > 65536) {
                    throw new ArgumentOutOfRangeException("OneClick 서버 Port 번호가 유효하지 않습니다.");
                }

                string restfulAPIUrl = String.Format(RESTFUL_URL_ACCEPT_LIST, resolvedConnectionIPAddress, _engine.SettingInfo.OneClickServerPort);

                using (var client = new OneClickServerWebClient()) {
                    using (var stream = client.OpenRead(restfulAPIUrl)) {
                        string jsonString = new StreamReader(stream).ReadToEnd();
                        AcceptInfoListResult wrappedResult = JsonUtils.Deserialize<AcceptInfoListResult>(jsonString);
                        if (wrappedResult != null && wrappedResult.Result != null && 0 < wrappedResult.Result.Count) {
                            ret_val = wrappedResult.Result;
                        }
                    }
                }
            }
            catch (WebException webEx) {
                Logger._OutputErrorMsg("OneClick 서버로부터 접수 환자 목록을 검색하는 도중 오류가 발생하였습니다.\n- 오류 : [{0}] {1}", webEx.Status, webEx.Message);
            }
            catch (Exception e) {
                Logger._OutputErrorMsg("OneClick 서버로부터 접수 환자 목록을 검색하는 도중 오류가 발생하였습니다.\n- 오류 : {0}", e.Message);
            }

            return ret_val;
        }

        /// <summary>
        /// Same POST flow as SavePatientInfo, with the key "acceptInfo". On a reply containing
        /// "true", it publishes the accept-state notification.
        /// </summary>
        public bool SaveAcceptInfo(AcceptInfoModel acceptInfo) {
            bool ret_val = false;
            try {
                string resolvedConnectionIPAddress = null;
                if( OneClickMini.Utils.IPAddressUtils.GetResolvedConnectionIPAddress(_engine.SettingInfo.OneClickServerIP, out resolvedConnectionIPAddress) == false)
                {
                    throw new ApplicationException("OneClick 서버 IP 주소를 찾을 수 없습니다.");
                }

                if (_engine.SettingInfo.OneClickServerPort < 0 || _engine.SettingInfo.OneClickServerPort > 65536) {
                    throw new ArgumentOutOfRangeException("OneClick 서버 Port 번호가 유효하지 않습니다.");
                }

                string restfulAPIUrl = String.Format(RESTFUL_URL_ACCEPT_SAVE, resolvedConnectionIPAddress, _engine.SettingInfo.OneClickServerPort);

                using (var client = new OneClickServerWebClient()) {
                    string acceptInfoJson = JsonUtils.Serialize<AcceptInfoModel>(acceptInfo);
                    string body = "{\"acceptInfo\":" + acceptInfoJson + "}";
                    client.Headers[HttpRequestHeader.ContentType] = @"application/json";
                    client.Encoding = Encoding.UTF8;
                    string resultString = client.UploadString(restfulAPIUrl, @"POST", body);
                    if (resultString.Contains("true")) {
                        ret_val = true;

                        SyncAcceptData2Others(acceptInfo);
                    }
                }
            }
            catch (WebException webEx) {
                Logger._OutputErrorMsg("OneClick 서버에 접수 정보를 저장하는 도중 오류가 발생하였습니다.\n- 오류 : [{0}] {1}", webEx.Status, webEx.Message);
            }
            catch (Exception e) {
                Logger._OutputErrorMsg("OneClick 서버에 접수 정보를 저장하는 도중 오류가 발생하였습니다.\n- 오류 : {0}", e.Message);
            }

            return ret_val;
        }

        /// <summary>환자 접수 정보 저장이 성공 했을 때 다른 프로그램에 Sync 시키기</summary>
        /// <param name="acceptInfo">접수 정보</param>
        /// <returns>성공여부</returns>
        private bool SyncAcceptData2Others(AcceptInfoModel acceptInfo) {
            if (acceptInfo == null || _engine == null || _engine.OnePubSubProvider == null || _engine.OnePubSubProvider.IsInit == false) {
                return false;
            }

            OnePubSubDataModel data = new OnePubSubDataModel() {
                WorkMessageType = OneClickPubSubMessage.PubSubIdentifiers.PUBSUB_DATA_PNT_ACCEPT_STATE,
                PntUID = acceptInfo.PatientID,
                DataUID = acceptInfo.ID
            };

            return _engine.OnePubSubProvider.PublishData(OnePubSubProvider.원클릭_환자정보_동기화_메시지, data);
        }

        /// <summary>
        /// Lists the external programs the server supports. The list is returned only when it has
        /// at least one item; otherwise the method logs and returns null.
        /// </summary>
        public List<InterlockingProgramInfoModel> GetInterlockProgramList() {
            List<InterlockingProgramInfoModel> ret_val = null;
            try {
                string resolvedConnectionIPAddress = null;
                if( OneClickMini.Utils.IPAddressUtils.GetResolvedConnectionIPAddress(_engine.SettingInfo.OneClickServerIP, out resolvedConnectionIPAddress) == false)
                {
                    throw new ApplicationException("OneClick 서버 IP 주소를 찾을 수 없습니다.");
                }

                if (_engine.SettingInfo.OneClickServerPort < 0 || _engine.SettingInfo.OneClickServerPort > 65536) {
                    throw new ArgumentOutOfRangeException("OneClick 서버 Port 번호가 유효하지 않습니다.");
                }

                string restfulAPIUrl = String.Format(RESTFUL_URL_INTERLOCK_PROGRAM_LIST, resolvedConnectionIPAddress, _engine.SettingInfo.OneClickServerPort);

                using (var client = new OneClickServerWebClient()) {
                    using (var stream = client.OpenRead(restfulAPIUrl)) {
                        string jsonString = new StreamReader(stream).ReadToEnd();
                        InterlockProgramListResult wrappedResult = JsonUtils.Deserialize<InterlockProgramListResult>(jsonString);
                        if (wrappedResult == null || wrappedResult.Result == null || wrappedResult.Result.Count < 1) {
                            Logger._OutputErrorMsg("OneClick 서버에서 외부 프로그램 목록 정보가 없습니다.");
                        }
                        else {
                            ret_val = wrappedResult.Result;
                        }
                    }
                }
            }
            catch (WebException webEx) {
                Logger._OutputErrorMsg("OneClick 서버로부터 외부 프로그램 목록을 검색하는 도중 오류가 발생하였습니다.\n- 오류 : [{0}] {1}", webEx.Status, webEx.Message);
            }
            catch (Exception e) {
                Logger._OutputErrorMsg("OneClick 서버로부터 외부 프로그램 목록을 검색하는 도중 오류가 발생하였습니다.\n- 오류 : {0}", e.Message);
            }

            return ret_val;
        }

        /// <summary>
        /// Lists the interlock settings stored on the server. It uses the same envelope and model
        /// type as GetInterlockProgramList, but a different endpoint.
        /// </summary>
        public List<InterlockingProgramInfoModel> GetInterlockProgramSettings() {
            List<InterlockingProgramInfoModel> ret_val = null;
            try {
                string resolvedConnectionIPAddress = null;
                if( OneClickMini.Utils.IPAddressUtils.GetResolvedConnectionIPAddress(_engine.SettingInfo.OneClickServerIP, out resolvedConnectionIPAddress) == false)
                {
                    throw new ApplicationException("OneClick 서버 IP 주소를 찾을 수 없습니다.");
                }

                if (_engine.SettingInfo.OneClickServerPort < 0 || _engine.SettingInfo.OneClickServerPort > 65536) {
                    throw new ArgumentOutOfRangeException("OneClick 서버 Port 번호가 유효하지 않습니다.");
                }

                string restfulAPIUrl = String.Format(RESTFUL_URL_INTERLOCK_PROGRAM_SETTING_LIST, resolvedConnectionIPAddress, _engine.SettingInfo.OneClickServerPort);

                using (var client = new OneClickServerWebClient()) {
                    using (var stream = client.OpenRead(restfulAPIUrl)) {
                        string jsonString = new StreamReader(stream).ReadToEnd();
                        InterlockProgramListResult wrappedResult = JsonUtils.Deserialize<InterlockProgramListResult>(jsonString);
                        if (wrappedResult == null || wrappedResult.Result == null || wrappedResult.Result.Count < 1) {
                            Logger._OutputErrorMsg("OneClick 서버에서 외부 프로그램 설정 정보가 없습니다.");
                        }
                        else {
                            ret_val = wrappedResult.Result;
                        }
                    }
                }
            }
            catch (WebException webEx) {
                Logger._OutputErrorMsg("OneClick 서버로부터 외부 프로그램 설정을 검색하는 도중 오류가 발생하였습니다.\n- 오류 : [{0}] {1}", webEx.Status, webEx.Message);
            }
            catch (Exception e) {
                Logger._OutputErrorMsg("OneClick 서버로부터 외부 프로그램 설정을 검색하는 도중 오류가 발생하였습니다.\n- 오류 : {0}", e.Message);
            }

            return ret_val;
        }

        /// <summary>
        /// Posts the model to the add_new endpoint and returns true when the reply contains "true".
        /// No pub/sub notification follows, unlike the patient and accept saves.
        /// </summary>
        public bool SaveOrUpdateInterlockProgramSetting(InterlockingProgramInfoModel interlockingProgramInfo) {
            bool ret_val = false;
            try {
                if (interlockingProgramInfo == null) {
                    throw new ArgumentNullException("저장할 외부 프로그램 설정 정보가 없습니다.");
                }

                string resolvedConnectionIPAddress = null;
                if( OneClickMini.Utils.IPAddressUtils.GetResolvedConnectionIPAddress(_engine.SettingInfo.OneClickServerIP, out resolvedConnectionIPAddress) == false)
                {
                    throw new ApplicationException("OneClick 서버 IP 주소를 찾을 수 없습니다.");
                }

                if (_engine.SettingInfo.OneClickServerPort < 0 || _engine.SettingInfo.OneClickServerPort > 65536) {
                    throw new ArgumentOutOfRangeException("OneClick 서버 Port 번호가 유효하지 않습니다.");
                }

                string restfulAPIUrl = String.Format(RESTFUL_URL_INTERLOCK_PROGRAM_SETTING_SAVE, resolvedConnectionIPAddress, _engine.SettingInfo.OneClickServerPort);

                using (var client = new OneClickServerWebClient()) {
                    string settingModelJson = JsonUtils.Serialize<InterlockingProgramInfoModel>(interlockingProgramInfo);
                    string body = "{\"interlockingProgramInfo\":" + settingModelJson + "}";
                    client.Headers[HttpRequestHeader.ContentType] = @"application/json";
                    client.Encoding = Encoding.UTF8;
                    string resultString = client.UploadString(restfulAPIUrl, @"POST", body);
                    if (resultString.Contains("true")) {
                        ret_val = true;
                    }
                }
            }
            catch (WebException webEx) {
                Logger._OutputErrorMsg("OneClick 서버로부터 외부 프로그램 설정을 저장하는 도중 오류가 발생하였습니다.\n- 오류 : [{0}] {1}", webEx.Status, webEx.Message);
            }
            catch (Exception e) {
                Logger._OutputErrorMsg("OneClick 서버로부터 외부 프로그램 설정을 저장하는 도중 오류가 발생하였습니다.\n- 오류 : {0}", e.Message);
            }

            return ret_val;
        }

        /// <summary>
        /// Sends the whole model, not just an identifier, to the delete endpoint. The server
        /// decides which record matches.
        /// </summary>
        public bool DeleteInterlockProgramSetting(InterlockingProgramInfoModel interlockingProgramInfo) {
            bool ret_val = false;
            try {
                if (interlockingProgramInfo == null) {
                    throw new ArgumentNullException("삭제할 외부 프로그램 설정 정보가 없습니다.");
                }

                string resolvedConnectionIPAddress = null;
                if( OneClickMini.Utils.IPAddressUtils.GetResolvedConnectionIPAddress(_engine.SettingInfo.OneClickServerIP, out resolvedConnectionIPAddress) == false)
                {
                    throw new ApplicationException("OneClick 서버 IP 주소를 찾을 수 없습니다.");
                }

                if (_engine.SettingInfo.OneClickServerPort < 0 || _engine.SettingInfo.OneClickServerPort > 65536) {
                    throw new ArgumentOutOfRangeException("OneClick 서버 Port 번호가 유효하지 않습니다.");
                }

                string restfulAPIUrl = String.Format(RESTFUL_URL_INTERLOCK_PROGRAM_SETTING_DELETE, resolvedConnectionIPAddress, _engine.SettingInfo.OneClickServerPort);

                using (var client = new OneClickServerWebClient()) {
                    string settingModelJson = JsonUtils.Serialize<InterlockingProgramInfoModel>(interlockingProgramInfo);
                    string body = "{\"interlockingProgramInfo\":" + settingModelJson + "}";
                    client.Headers[HttpRequestHeader.ContentType] = @"application/json";
                    client.Encoding = Encoding.UTF8;
                    string resultString = client.UploadString(restfulAPIUrl, @"POST", body);
                    if (resultString.Contains("true")) {
                        ret_val = true;
                    }
                }
            }
            catch (WebException webEx) {
                Logger._OutputErrorMsg("OneClick 서버로부터 외부 프로그램 설정을 삭제하는 도중 오류가 발생하였습니다.\n- 오류 : [{0}] {1}", webEx.Status, webEx.Message);
            }
            catch (Exception e) {
                Logger._OutputErrorMsg("OneClick 서버로부터 외부 프로그램 설정을 삭제하는 도중 오류가 발생하였습니다.\n- 오류 : {0}", e.Message);
            }

            return ret_val;
        }

        #region 서버 연결 상태 확인 쓰레드
        /// <summary>
        /// 서버 연결 상태 확인 쓰레드 시작
        /// </summary>
        private void StartConnectionCheckThread() {
            // Starting while a thread exists stops that thread first, so at most one polling loop
            // runs per instance.
            if (_connectionCheckThread != null) {
                StopConnectionCheckThread();
            }

            // The flag is cleared before the new thread starts so its loop runs. The event is
            // created unsignaled, so the first WaitOne really waits instead of returning at once.
            _isStopCheckConnection = false;
            _checkConnectionWaitHandle = new AutoResetEvent(false);
            _connectionCheckThread = new System.Threading.Thread(this.CheckConnectionCallback);

            // Lowest priority keeps the periodic probe from competing with UI work.
            _connectionCheckThread.SetApartmentState(ApartmentState.MTA);
            _connectionCheckThread.Priority = ThreadPriority.Lowest;
            _connectionCheckThread.IsBackground = true; // 프로그램 종료 시 죽이지 않으면 프로그램이 종료되지 않는다.
            _connectionCheckThread.Start();
        }

        /// <summary>
        /// 서버 연결 상태 확인 쓰레드 종료
        /// </summary>
        private void StopConnectionCheckThread() {
            if (_connectionCheckThread == null) {
                return;
            }
            // The order matters. Setting the flag before the signal guarantees that the woken
            // thread sees the stop request at the top of its loop. The handle is closed only after
            // Join, so the thread can never wait on a closed handle.
            _isStopCheckConnection = true;
            if (_checkConnectionWaitHandle != null) {
                _checkConnectionWaitHandle.Set();
            }
            // Join blocks until the loop exits. This method must therefore not be reached from the
            // polling thread itself, for example from a connection-changed handler calling Term,
            // because the thread would wait on itself.
            _connectionCheckThread.Join();
            _connectionCheckThread = null;
            if (_checkConnectionWaitHandle != null) {
                _checkConnectionWaitHandle.Close();
                _checkConnectionWaitHandle = null;
            }
        }

        /// <summary>
        /// 서버 연결 상태 확인 쓰레드 함수
        /// </summary>
        private void CheckConnectionCallback() {
            // Each pass probes the server, publishes the result through the property (which raises
            // the event), and then sleeps. For example, if the server is down at startup, it is
            // retried every 30 seconds. Once it answers, the next check is 30 minutes later, so
            // this loop may take up to 30 minutes to notice a drop.
            while (_isStopCheckConnection == false) {
                this.IsConnectedServer = IsConnectable2OneClickServer();
                TimeSpan waitTimeSpan = TimeSpan.FromSeconds(30);
                // The property is read back here, not the probe's return value. Both hold the same
                // value unless another thread assigned IsConnectedServer in between.
                if (this.IsConnectedServer == false)
                {
                    Logger._OutputMsg(Logger.LOG_LEVEL.WarningLevel, "원클릭 서버와의 연결은 [불가능] 합니다. 30초 후 다시 연결을 확인합니다.");
                }
                else
                {
                    waitTimeSpan = TimeSpan.FromMinutes(30);
                    Logger._OutputMsg(Logger.LOG_LEVEL.DebugLevel, "원클릭 서버와의 연결은 [가능] 합니다. 30분 후 다시 연결을 확인합니다.");
                }
                if (_checkConnectionWaitHandle != null) {
                    // The AutoResetEvent returns early when Stop signals it, and otherwise after
                    // the timeout. The return value is ignored because the loop condition checks
                    // the stop flag anyway.
                    _checkConnectionWaitHandle.WaitOne(waitTimeSpan);
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// Envelope for the by-ID response. The patient is in Result, and a null Result is treated as
    /// "not found".
    /// </summary>
    public class PatientInfoResult {
        public PatientInfoModel Result {
            get;
            set;
        }
    }
    /// <summary>
    /// Envelope for the new chart number request. Result holds the ID text that GetNewPatientID
    /// returns.
    /// </summary>
    public class NewPatientIdResult {
        public string Result {
            get;
            set;
        }
    }
    /// <summary>
    /// Envelope for search results. A null or empty Result means no matches.
    /// </summary>
    public class PatientInfoListResult {
        public List<PatientInfoModel> Result {
            get;
            set;
        }
    }
    /// <summary>
    /// Envelope for today's accept list, unwrapped by GetAcceptInfoList.
    /// </summary>
    public class AcceptInfoListResult {
        public List<AcceptInfoModel> Result {
            get;
            set;
        }
    }
    /// <summary>
    /// Shared by the supported-program list and the settings list, since both endpoints reply with
    /// the same shape.
    /// </summary>
    public class InterlockProgramListResult {
        public List<InterlockingProgramInfoModel> Result {
            get;
            set;
        }
    }

}
