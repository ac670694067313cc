/*
 * Checks and performs COM DLL registration: one method compares the file name registered as a
 * CLSID's in-process server under HKLM, and the other runs regsvr32 silently and judges success by
 * its exit code. Both log exceptions through Logger and return false instead of throwing.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Microsoft.Win32;
using OneClickMini.Foundation;

namespace OneClickMini.Utils
{
    public static class DllCheckUtils
    {
        /// <summary>
        /// HKLM\SOFTWARE\Classes\CLSID\{clsid}\InprocServer32 의 기본값이 지정한 DLL 파일인지 확인함
        /// </summary>
        public static bool IsRegistThisDllInRegistry(string clsid, string dllFileName)
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(string.Format(@"SOFTWARE\Classes\CLSID\{0}\InprocServer32", clsid)))
                {
                    // An absent key leaves key null, so the ?. yields null and an unregistered
                    // CLSID returns false; string.Empty reads the key's default value.
                    string dllPath = key?.GetValue(string.Empty) as string;
                    if (string.IsNullOrEmpty(dllPath))
                        return false;

                    // Only the file name is compared, so any install folder matches: a quoted
                    // value "C:\App\Foo.dll" is trimmed and split to Foo.dll, which equals foo.dll
                    // when case is ignored.
                    string registeredFileName = dllPath.Trim('"').Split('\\', '/').Last();
                    return string.Equals(registeredFileName, dllFileName, StringComparison.OrdinalIgnoreCase);
                }
            }
            catch (Exception e)
            {
                Logger._OutputErrorMsg("COM DLL 등록 정보를 확인하는 도중 오류가 발생하였습니다.\n- 오류 : {0}", e.Message);
                return false;
            }
        }

        /// <summary>
        /// regsvr32로 COM DLL을 레지스트리에 등록함
        /// </summary>
        public static bool RegistDLL(string dllFilePath)
        {
            try
            {
                // The /s switch suppresses regsvr32's dialogs, and the quotes keep a path that has
                // spaces as one argument; WaitForExit blocks until registration finishes, so the
                // exit code is final.
                using (Process process = Process.Start(new ProcessStartInfo("regsvr32", string.Format("/s \"{0}\"", dllFilePath)) { UseShellExecute = false, CreateNoWindow = true }))
                {
                    process.WaitForExit();
                    return process.ExitCode == 0;
                }
            }
            catch (Exception e)
            {
                Logger._OutputErrorMsg("COM DLL을 레지스트리에 등록하지 못하였습니다.\n- 경로 : {0}\n- 오류 : {1}", dllFilePath, e.Message);
                return false;
            }
        }
    }
}
