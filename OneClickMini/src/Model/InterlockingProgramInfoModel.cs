using System;
using System.ComponentModel;

namespace OneClickMini.Model
{
    /// <summary>
    /// 연동 프로그램 정보를 표현하는 모델 클래스입니다.
    /// 연동 프로그램의 기본 정보, 경로 정보, 네이밍 규칙, 번호 처리 방식 등을 포함합니다.
    /// 이 클래스는 연동 프로그램의 등록, 수정, 표시, 실행에 사용됩니다.
    /// </summary>
    public class InterlockingProgramInfoModel : ICloneable
    {
        /// <summary>
        /// 연동 프로그램의 고유 식별자입니다.
        /// 데이터베이스에서 각 연동 프로그램을 구분하는데 사용됩니다.
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// 연동 프로그램의 이름입니다.
        /// XML에서 불필요한 문자가 포함될 수 있으므로 사용 시 Replace 처리가 필요합니다.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 화면에 표시할 때 사용할 처리된 프로그램 이름입니다.
        /// XML에서 사용할 수 없는 특수문자(예: '&lt;', '&gt;')를 제거하여 표시용으로 변환됩니다.
        /// Name이 null 또는 비어있으면 빈 문자열을 반환합니다.
        /// </summary>
        public string DisplayName
        {
            get
            {
                if (string.IsNullOrEmpty(Name)) return string.Empty;
                return Name.Replace("<", "").Replace(">", "");
            }
        }

        /// <summary>
        /// 연동 프로그램의 적용 범위를 나타내는 열거형입니다.
        /// 현재 PC 또는 전체 PC에 적용할지를 결정합니다.
        /// </summary>
        public enum SCOPE
        {
            /// <summary>
            /// 적용 범위 없음 (기본값)
            /// </summary>
            없음 = 0,
            /// <summary>
            /// 현재 PC에만 적용
            /// </summary>
            현재PC = 1,
            /// <summary>
            /// 전체 PC에 적용
            /// </summary>
            전체PC = 2,
        };

        /// <summary>
        /// 연동 프로그램의 적용 범위입니다.
        /// </summary>
        public SCOPE Scope { get; set; }

        /// <summary>
        /// 연동 프로그램의 표시 순서를 나타냅니다.
        /// 연동 프로그램 목록을 표시할 때 이 값을 기준으로 정렬됩니다.
        /// </summary>
        public int Seq { get; set; }

        /// <summary>
        /// 연동 프로그램 설치 경로를 사용할지 여부를 나타냅니다.
        /// true인 경우 InstallPath에 설정된 경로를 사용하고,
        /// false인 경우 기본 항목을 사용합니다.
        /// </summary>
        public bool IsUsedInstallPath { get; set; }

        /// <summary>
        /// 연동 프로그램이 설치된 폴더의 절대 경로입니다.
        /// IsUsedInstallPath가 true인 경우에만 유효합니다.
        /// </summary>
        public string InstallPath { get; set; }

        /// <summary>
        /// 연동 프로그램 DB 파일 경로를 사용할지 여부를 나타냅니다.
        /// true인 경우 DbFilePath에 설정된 경로를 사용하고,
        /// false인 경우 기본 항목을 사용합니다.
        /// </summary>
        public bool IsUsedDbFilePath { get; set; }

        /// <summary>
        /// 연동 프로그램이 사용하는 데이터베이스 파일의 절대 경로입니다.
        /// IsUsedDbFilePath가 true인 경우에만 유효합니다.
        /// </summary>
        public string DbFilePath { get; set; }

        /// <summary>
        /// 저장소(이미지) 경로를 사용할지 여부를 나타냅니다.
        /// true인 경우 RepositoryPath에 설정된 경로를 사용하고,
        /// false인 경우 기본 항목을 사용합니다.
        /// </summary>
        public bool IsUsedRepositoryPath { get; set; }

        /// <summary>
        /// 연동 프로그램이 사용하는 저장소(이미지) 폴더 경로입니다.
        /// IsUsedRepositoryPath가 true인 경우에만 유효합니다.
        /// </summary>
        public string RepositoryPath { get; set; }

        /// <summary>
        /// 환자 번호 앞에 채우기할 0의 개수를 지정하는 플래그 열거형입니다.
        /// 설정없음, 채우기_없음, 일곱자리_채우기, 여덟자리_채우기, 영_삭제의 값으로
        /// 환자 번호 처리 방식을 결정합니다.
        /// </summary>
        [System.Flags]
        public enum ZERO_PADDING_MODE
        {
            설정없음 = 0,
            채우기_없음 = 1,
            일곱자리_채우기 = 1 << 1,
            여덟자리_채우기 = 1 << 2,
            영_삭제 = 1 << 3,
        };

        /// <summary>
        /// 환자 번호 앞에 채우기할 0의 개수를 지정합니다.
        /// 연동 실행 시 채우기_없음/설정없음은 0, 일곱자리_채우기는 7, 여덟자리_채우기는 8,
        /// 영_삭제는 -1 값으로 연동 프로그램 DLL에 전달됩니다.
        /// </summary>
        public ZERO_PADDING_MODE ZeroPaddingMode { get; set; }

        /// <summary>
        /// 첫 번째 네이밍 출력순서를 사용할지 여부를 나타냅니다.
        /// true인 경우 FirstNameOrderMode에 설정된 값을 사용하고,
        /// false인 경우 기본 항목을 사용합니다.
        /// </summary>
        public bool IsUsedFirstNameOrderMode { get; set; }

        /// <summary>
        /// 첫 번째 네이밍 출력순서입니다.
        /// </summary>
        public NAME_ORDER_MODE FirstNameOrderMode { get; set; }

        /// <summary>
        /// 연동 프로그램 네이밍 모드를 정의하는 열거형입니다.
        /// </summary>
        public enum NAME_ORDER_MODE
        {
            /// <summary>
            /// 네이밍 순서 없음 (기본값)
            /// </summary>
            없음 = 0,
            /// <summary>
            /// 성씨만 사용
            /// </summary>
            성씨 = 1,
            /// <summary>
            /// 이름만 사용
            /// </summary>
            이름 = 2,
            /// <summary>
            /// 성별만 사용
            /// </summary>
            성별 = 3,
            /// <summary>
            /// 성씨 + 이름 조합
            /// </summary>
            성씨_이름 = 4,
            /// <summary>
            /// 마침표 구분자 사용
            /// </summary>
            마침표 = 5,
            /// <summary>
            /// 차트번호 사용
            /// </summary>
            차트번호 = 6,
            /// <summary>
            /// 공백 구분자 사용
            /// </summary>
            공백 = 7,
        }

        /// <summary>
        /// 두 번째 네이밍 출력순서를 사용할지 여부를 나타냅니다.
        /// true인 경우 SecondNameOrderMode에 설정된 값을 사용하고,
        /// false인 경우 기본 항목을 사용합니다.
        /// </summary>
        public bool IsUsedSecondNameOrderMode { get; set; }
        
        /// <summary>
        /// 두 번째 네이밍 출력순서입니다.
        /// </summary>
        public NAME_ORDER_MODE SecondNameOrderMode { get; set; }

        /// <summary>
        /// 연동 프로그램이 현재 사용 중인지 여부를 나타냅니다.
        /// true이면 연동 프로그램이 활성 상태임을 의미합니다.
        /// 기본값은 true입니다.
        /// </summary>
        public bool IsUsed { get; set; } = true;

        /// <summary>
        /// InterlockingProgramInfoModel의 새 인스턴스를 초기화합니다.
        /// 기본값으로 Scope가 현재PC로 설정됩니다.
        /// </summary>
        public InterlockingProgramInfoModel()
        {
            Scope = SCOPE.현재PC;
        }

        /// <summary>
        /// 현재 객체의 복사본을 생성합니다.
        /// MemberwiseClone을 사용한 얕은 복사입니다.
        /// </summary>
        /// <returns>현재 객체의 복사본</returns>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
