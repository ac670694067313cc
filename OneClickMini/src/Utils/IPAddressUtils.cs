/*
 * Turns a server name or literal IP into an IP string for connecting. A literal is returned in its
 * parsed form without a DNS lookup. A name is resolved through DNS, taking the first IPv4 address
 * or, if there is none, the first address of any family. Empty input, an empty lookup result or a
 * resolution error give false with ip left null, and only errors are logged.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using OneClickMini.Foundation;

namespace OneClickMini.Utils
{
    public static class IPAddressUtils
    {
        /// <summary>
        /// IP 주소는 그대로, 서버 이름은 IP 주소(IPv4 우선)로 변환함
        /// </summary>
        public static bool GetResolvedConnectionIPAddress(string serverNameOrIP, out string ip)
        {
            ip = null;

            try
            {
                if (string.IsNullOrEmpty(serverNameOrIP))
                    return false;

                IPAddress address;
                if (IPAddress.TryParse(serverNameOrIP, out address) == false)
                {
                    IPAddress[] addressList = Dns.GetHostAddresses(serverNameOrIP);
                    address = addressList.FirstOrDefault(addr => addr.AddressFamily == AddressFamily.InterNetwork) ?? addressList.FirstOrDefault();
                }

                if (address == null)
                    return false;

                ip = address.ToString();
                return true;
            }
            catch (Exception e)
            {
                Logger._OutputErrorMsg("서버 주소 [{0}]를 확인하지 못하였습니다.\n- 오류 : {1}", serverNameOrIP, e.Message);
                return false;
            }
        }
    }
}
