using System;

namespace OneClickMini.Infrastructure
{
    /// <summary>
    /// 원클릭 서버에 대한 웹 요청 클래스, HTTP 요청 타임아웃을 증가시키기 위해 지속시간을 20초로 설정함
    /// </summary>
    public class OneClickServerWebClient : System.Net.WebClient
    {
        protected override System.Net.WebRequest GetWebRequest(System.Uri address)
        {
            System.Net.WebRequest request = base.GetWebRequest(address);
            request.Timeout = 20 * 1000;
            return request;
        }
    }
}
