/*
 * One2 영상 뷰어 oov.exe 의 대역(stand-in) : 이 프로그램(OneClickMini)을 여기서 실행하고 시험하기 위한 것.
 * --inbridge_patient="파일" 로 받은 환자 정보 XML(One2PatientInfoModel)을 읽어, 열었을 환자를 한 줄로 출력함.
 * 그 밖의 인자(--inbridge_from, --splash …)는 받기만 하고 무시함.
 */
using System;
using System.IO;
using System.Xml;

namespace One2
{
    public static class Program
    {
        private const string PATIENT_ARGUMENT = "--inbridge_patient=";

        public static int Main(string[] args)
        {
            string filePath = null;
            foreach (string arg in args)
            {
                if (arg.StartsWith(PATIENT_ARGUMENT, StringComparison.Ordinal))
                    filePath = arg.Substring(PATIENT_ARGUMENT.Length).Trim('"');
            }

            if (string.IsNullOrEmpty(filePath))
            {
                Console.Error.WriteLine("oov : 환자 정보 파일이 지정되지 않았습니다. (--inbridge_patient=\"파일\")");
                return 1;
            }
            if (File.Exists(filePath) == false)
            {
                Console.Error.WriteLine("oov : 환자 정보 파일이 없습니다. : {0}", filePath);
                return 1;
            }

            XmlElement root;
            try
            {
                XmlDocument document = new XmlDocument();
                document.Load(filePath);
                root = document.DocumentElement;
            }
            catch (XmlException e)
            {
                Console.Error.WriteLine("oov : 환자 정보 파일을 읽지 못하였습니다. : {0}", e.Message);
                return 1;
            }
            if (root == null || root.Name != "One2PatientInfoModel")
            {
                Console.Error.WriteLine("oov : 환자 정보 파일의 형식이 아닙니다. : {0}", filePath);
                return 1;
            }

            // 생년월일 (yyyy-MM-dd), 없으면 빈 값
            string birth = string.Empty;
            int year, month, day;
            if (int.TryParse(Text(root, "Birth/Year"), out year) && int.TryParse(Text(root, "Birth/Month"), out month)
                && int.TryParse(Text(root, "Birth/Day"), out day))
            {
                birth = string.Format("{0:0000}-{1:00}-{2:00}", year, month, day);
            }

            Console.WriteLine("One2 환자 열기 : ID={0}, 이름={1}, 생년월일={2}, 성별={3}",
                Text(root, "PatientID"), Text(root, "Name/FirstName"), birth, Text(root, "Gender"));
            return 0;
        }

        private static string Text(XmlElement root, string path)
        {
            XmlNode node = root.SelectSingleNode(path);
            return node == null ? string.Empty : node.InnerText.Trim();
        }
    }
}
