/*
 * Starts external viewers for one patient. One2 is started with a command line that points at an
 * XML patient file, and other viewers are started through the XRayExecutive COM object, which
 * receives two JSON strings. Each launch method first runs its availability check, IsAvailableOne2
 * or IsAvailableXRayCOM, and these checks have side effects. The One2 check writes into the engine
 * settings the executable path that LaunchOne2 then starts, and the COM check may register the
 * DLL. Each public launch method catches its own exceptions, logs them and reports failure as
 * false.
 */
using Microsoft.Win32;
using OneClickMini.Defines;
using OneClickMini.Foundation;
using OneClickMini.Model;
using OneClickMini.Utils;
using System;
using System.Diagnostics;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using XRAYEXECUTIVELib;

namespace OneClickMini.Infrastructure
{
    public class LaunchManager
    {
        /// <summary>
        /// Shared engine whose SettingInfo receives the One2 executable path from the registry
        /// check and supplies it when One2 is started.
        /// </summary>
        private readonly OneClickMiniEngine _engine;

        /// <summary>
        /// Uninstall subkey names for One2: the 32-bit name is looked up under the plain Uninstall
        /// root and the 64-bit name under the Wow6432Node root.
        /// </summary>
        private const string ONE2_INSTALL_KEY_32 = @"{AA002210-4AD1-43DB-8A2E-6FD918B3BF02}_is1";
        private const string ONE2_INSTALL_KEY_64 = @"{5311FB3C-4A52-4DFD-83C9-8C79983C5281}_is1";
        private const string ONE2_INSTALL_32BIT_REGISTRY_ROOT = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        private const string ONE2_INSTALL_64BIT_REGISTRY_ROOT = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall";

        /// <summary>
        /// The class ID and file name are handed to DllCheckUtils to test registration, and the
        /// file name also locates the DLL when it has to be registered.
        /// </summary>
        private const string XRAY_EXECUTIVE_DLL_CLSID = @"{931861D2-D8E1-11E8-B568-0800200C9A66}";
        private const string XRAY_EXECUTIVE_DLL_FILE_NAME = @"XRayExecutive.dll";

        public LaunchManager(OneClickMiniEngine engine)
        {
            _engine = engine;
        }

        /// <summary>
        /// Set only to true, by IsAvailableOne2, once an install key has been found.
        /// </summary>
        public bool IsInstalledOne2 { get; private set; }

        /// <summary>
        /// Holds the result of the last IsAvailableXRayCOM call, including true after a successful
        /// registration.
        /// </summary>
        public bool IsRegistedXRayCOM { get; private set; }

        /// <summary>
        /// Returns true once the One2 process has been started, not once it has read the file. Any
        /// failure on the way is logged and gives false.
        /// </summary>
        public bool LaunchOne2(PatientInfoModel patientInfo)
        {
            bool isSuccess = false;

            try
            {
                if(patientInfo == null)
                {
                    throw new ArgumentNullException("연동 실행할 환자 정보가 없습니다.");
                }

                // One2 설치 확인
                if(!IsAvailableOne2())
                {
                    throw new ApplicationException("현재 PC에는 One2 프로그램이 설치되어 있지 않습니다.");
                }

                // 환자 정보를 설정하는 XML문서를 작성한다.
                string folderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), OneClickMiniDefines.PROGRAM_NAME);
                // The folder is created on first use so that Save below has a directory to write
                // into.
                if (!Directory.Exists(folderPath)) Directory.CreateDirectory(folderPath);

                string fileName = "PatientInfoSetting.xml";
                // Because the file name is fixed, each launch overwrites the previous patient's
                // file.
                string filePath = Path.Combine(folderPath, fileName);

                One2PatientInfoModel patientInfoModel = new One2PatientInfoModel();
                patientInfoModel.FolderPath = folderPath;
                patientInfoModel.XmlFileName = fileName;
                patientInfoModel.PatientID = patientInfo.ID;
                patientInfoModel.Name = new One2PatientName() { FirstName = patientInfo.Name };
                // Birth stays unset when no date is known. Otherwise each part is zero-padded, so
                // 7 March 1985 becomes Year 1985, Month 03 and Day 07.
                if (patientInfo.DateOfBirth.HasValue)
                {
                    patientInfoModel.Birth = new One2PatientBirth()
                    {
                        Year = string.Format("{0:0000}", patientInfo.DateOfBirth.Value.Year),
                        Month = string.Format("{0:00}", patientInfo.DateOfBirth.Value.Month),
                        Day = string.Format("{0:00}", patientInfo.DateOfBirth.Value.Day),
                    };
                }
                patientInfoModel.Gender = patientInfo.Gender;                

                // The model is serialized into memory and reloaded as an XmlDocument, so the file
                // on disk is written by XmlDocument.Save rather than directly by the serializer.
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(One2PatientInfoModel));
                    serializer.Serialize(memoryStream, patientInfoModel);

                    memoryStream.Position = 0;

                    XmlDocument document = new XmlDocument();
                    document.Load(memoryStream);
                    document.Save(filePath);
                }

                // The file path is quoted so that a folder containing spaces reaches One2 as a
                // single argument.
                string args = string.Format("--inbridge_patient=\"{0}\" --inbridge_from=\"OneClick\" --splash off", filePath);

                // One2 실행
                // args -> --inbridge_patient="{파일경로}" --inbridge_from="OneClick" --splash off
                Process process = new Process()
                {
                    StartInfo = new ProcessStartInfo(_engine.SettingInfo.One2ExeFilePath, args),
                };
                // The executable path used here was filled in from the registry install location
                // by the IsAvailableOne2 call above.
                process.Start();
                // Dispose releases only this process handle; the started One2 keeps running.
                process.Dispose();

                isSuccess = true;
            }
            catch(Exception ex)
            {
                Logger._OutputErrorMsg("One2 프로그램을 실행하는 도중 오류가 발생하였습니다.\n- 오류 : {0}", ex.Message);
            }

            return isSuccess;
        }

        /// <summary>
        /// 현재 PC의 레지스트리 HKLM에서 One2 설치 정보를 확인합니다.
        /// </summary>
        /// <returns>One2 설치 유무</returns>
        public bool IsAvailableOne2()
        {
            // A registry exception is logged, and the method then returns whatever the property
            // already holds.
            try
            {
                // 1. 32비트 체크
                // 레지스트리 경로 : HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{AA002210-4AD1-43DB-8A2E-6FD918B3BF02}_is1
                bool isResult = this.CheckupOne2InstallationFromRegistry(string.Format("{0}\\{1}",
                    ONE2_INSTALL_32BIT_REGISTRY_ROOT,
                    ONE2_INSTALL_KEY_32));

                // 32비트에서 확인하지 못하였다면
                // 2. 64비트 체크
                // 레지스트리 경로 : HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall\{5311FB3C-4A52-4DFD-83C9-8C79983C5281}_is1
                if (isResult == false)
                {
                    // IntPtr.Size is 8 only in a 64-bit process, so a 32-bit process never checks
                    // the Wow6432Node key.
                    if(8 == IntPtr.Size)                        // 64비트 프로세스인 경우
                    {
                        isResult = this.CheckupOne2InstallationFromRegistry(string.Format("{0}\\{1}",
                            ONE2_INSTALL_64BIT_REGISTRY_ROOT,
                            ONE2_INSTALL_KEY_64));
                    }
                }

                if (isResult == false)
                {
                    Logger._OutputErrorMsg("One2 설치 정보를 레지스트리 정보에서 확인하지 못하였습니다.");
                    return false;
                }

                // Reached only when one of the keys was found; the property then supplies the
                // return value below.
                IsInstalledOne2 = true;
            }
            catch(Exception ex)
            {
                Logger._OutputErrorMsg("현재 PC에 One2 설치하였는지 확인하는 도중 예외가 발생하였습니다.\n - 오류 : {0}", ex.Message);
            }

            return IsInstalledOne2;
        }

        /// <summary>
        /// 지정하는 레지스트리 경로에서 One2 설치 정보를 확인하여 결과를 반환합니다.
        /// </summary>
        /// <param name="regPath">레지스트리 경로</param>
        /// <returns>One2 설치 유무</returns>
        private bool CheckupOne2InstallationFromRegistry(string regPath)
        {
            // HKLM에 지정한 레지스트리 경로의 키
            RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(regPath);

            if (registryKey != null)
            {
                // The key's presence alone counts as installed: without InstallLocation the method
                // still returns true and leaves the executable path unchanged. With
                // InstallLocation C:\One2, the path becomes C:\One2\oov.exe.
                if (registryKey.GetValue("InstallLocation") is object installLocation)
                {
                    this._engine.SettingInfo.One2ExeFilePath = installLocation.ToString() + @"\oov.exe";
                }

                registryKey.Dispose();
                return true;
            }

            return false;
        }        

        /// <summary>
        /// Returns true once ExecuteForOneClick returns. Because IsAvailableXRayCOM is called with
        /// true, the COM DLL may be registered on the way.
        /// </summary>
        public bool LaunchOtherViewer(PatientInfoModel patientInfo, InterlockingProgramInfoModel interlockingProgramInfoModel)
        {
            bool isSuccess = false;

            try
            {
                if(patientInfo == null)
                {
                    throw new ArgumentNullException("연동 실행할 환자 정보가 없습니다.");
                }

                if(_engine.SettingInfo == null || interlockingProgramInfoModel == null)
                {
                    throw new ApplicationException("연동 실행할 외부 프로그램 설정 정보가 없습니다.");
                }

                // 연동 프로그램 DLL 등록 확인
                if(!IsAvailableXRayCOM(true))
                {
                    throw new ApplicationException("현재 PC에는 XRayExecutive COM DLL을 레지스트리 등록하지 않았습니다.");
                }

                // 연동 프로그램 설정 정보
                ExternalProgramInfoModel externalProgramInfoModel = new ExternalProgramInfoModel()
                {
                    lProgramType = interlockingProgramInfoModel.ID,
                    strProgramName = interlockingProgramInfoModel.Name.Replace("<", "").Replace(">", ""),
                    strProgramPath = interlockingProgramInfoModel.InstallPath,
                    strDBPath = interlockingProgramInfoModel.DbFilePath,
                    strImagePath = interlockingProgramInfoModel.RepositoryPath,
                    lNameOrder1 = (int)interlockingProgramInfoModel.FirstNameOrderMode,
                    lNameOrder2 = (int)interlockingProgramInfoModel.SecondNameOrderMode,
                };

                // Maps the padding mode to the number sent as lOption0: unset or no padding gives
                // 0, seven digits 7, eight digits 8, and zero removal -1. Because the enum is
                // marked Flags, a combined value matches no case, and lOption0 keeps the
                // constructor's 0.
                switch(interlockingProgramInfoModel.ZeroPaddingMode)
                {
                    case InterlockingProgramInfoModel.ZERO_PADDING_MODE.설정없음:
                    case InterlockingProgramInfoModel.ZERO_PADDING_MODE.채우기_없음:

                        externalProgramInfoModel.lOption0 = 0;

                        break;

                    case InterlockingProgramInfoModel.ZERO_PADDING_MODE.일곱자리_채우기:

                        externalProgramInfoModel.lOption0 = 7;

                        break;

                    case InterlockingProgramInfoModel.ZERO_PADDING_MODE.여덟자리_채우기:

                        externalProgramInfoModel.lOption0 = 8;

                        break;

                    case InterlockingProgramInfoModel.ZERO_PADDING_MODE.영_삭제:

                        externalProgramInfoModel.lOption0 = -1;

                        break;
                }

                // 환자 정보
                ExternalPatientInfoModel externalPatientInfoModel = new ExternalPatientInfoModel()
                {
                    pstrPatientID = patientInfo.ID,
                    pstrPatientName = patientInfo.Name,
                    pstrRegistrationNo = patientInfo.ResiNumber + "000000",
                    pstrBirthday = patientInfo.BirthDateString2,
                    pnSex = (patientInfo.Gender == "M" ? 1 : 2),
                    pstrDoctorID = patientInfo.DoctorID,
                    pstrDoctorName = patientInfo.DoctorName
                };

                // JSON 직렬화
                string programJsonData = JsonUtils.Serialize(externalProgramInfoModel);
                string patientJsonData = JsonUtils.Serialize(externalPatientInfoModel);

                // A null or empty result from either serialization stops the launch before the COM
                // object is created.
                if(string.IsNullOrEmpty(programJsonData) || string.IsNullOrEmpty(patientJsonData))
                {
                    throw new ApplicationException("연동 프로그램 정보와 환자 정보를 JSON으로 직렬화하지 못하였습니다.");
                }

                // JSON 데이터를 전달하여 연동 프로그램을 실행합니다.
                XRayExec xrayExec = new XRayExec();
                // The COM object receives the program settings and the patient as two separate
                // JSON strings.
                xrayExec.ExecuteForOneClick(programJsonData, patientJsonData);

                isSuccess = true;
            }
            catch(Exception ex)
            {
                Logger._OutputErrorMsg("외부 프로그램을 실행하는 도중 오류가 발생하였습니다.\n- 오류 : {0}", ex.Message);
            }

            return isSuccess;
        }

        /// <summary>
        /// Checks COM registration and, when isRegistedIfNot is true, tries to register the DLL;
        /// with false, an unregistered DLL simply gives false.
        /// </summary>
        public bool IsAvailableXRayCOM(bool isRegistedIfNot = true)
        {
            this.IsRegistedXRayCOM = DllCheckUtils.IsRegistThisDllInRegistry(XRAY_EXECUTIVE_DLL_CLSID, XRAY_EXECUTIVE_DLL_FILE_NAME);

            if(this.IsRegistedXRayCOM == false)
            {
                Logger._OutputErrorMsg("XRayExecutive.dll 파일이 레지스트리에 등록되어 있지 않습니다.");

                if (isRegistedIfNot == true)
                {
                    // 레지스트리에 등록되어있지 않으며, 레지스트리 등록 인자가 true라면 Dll 파일을 등록한다.
                    Logger._OutputMsg(Logger.LOG_LEVEL.DebugLevel, $"XRayExecutive.dll 파일이 레지스트리에 등록합니다.");

                    // HKEY_LOCAL_MACHINE\SOFTWARE\Classes\CLSID\{931861D2-D8E1-11E8-B568-0800200C9A66}\
                    string xrayExecDllPath = Path.Combine(Directory.GetParent(AppDomain.CurrentDomain.BaseDirectory).ToString(), XRAY_EXECUTIVE_DLL_FILE_NAME);
                    // With a base directory that ends in a separator, such as C:\App\bin\,
                    // GetParent returns C:\App\bin, so the DLL is looked for beside the running
                    // program.
                    if(!File.Exists(xrayExecDllPath))
                    {
                        Logger._OutputErrorMsg("XRayExecutive.dll 파일이 존재하지 않습니다.\n- 경로 : {0}", xrayExecDllPath);
                        // Each early return leaves IsRegistedXRayCOM false.
                        return false;
                    }

                    if(!DllCheckUtils.RegistDLL(xrayExecDllPath))
                    {
                        Logger._OutputMsg(Logger.LOG_LEVEL.DebugLevel, $"XRayExecutive.dll 파일이 레지스트리에 등록하지 못하였습니다.");
                        return false;
                    }

                    // The flag is set from RegistDLL's success alone; the registry is not queried
                    // again.
                    this.IsRegistedXRayCOM = true;
                }
            }

            return this.IsRegistedXRayCOM;
        }
    }
}
