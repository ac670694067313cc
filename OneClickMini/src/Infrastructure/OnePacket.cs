using OneClickMini.Foundation;
using System;
using System.Collections.Generic;
using System.Linq;

namespace OneClickMini.Infrastructure
{
    /// <summary>
    /// 원클릭 통신에 사용되는 통신 패킷를 지칭하는 데이터 모델
    /// </summary>
    public class OnePacket
    {
        // definitions..
        protected const int HEADER_SIZE = 4;                        // OpCode(2) + ExtraInput(2) 
        protected const int DATA_SIZE = 1020;                       // 패킷을 전송할 때 HEADER를 제외한 전송할 데이터 바디의 길이
        protected const int PACKET_SIZE = DATA_SIZE + HEADER_SIZE;  // 하나의 원클릭 서버 전송 패킷의 길이

        // members..
        protected int _operationCode;   // Operation code(Packet Code)
        protected int _extraInformation;   // Extra input value
        protected byte[] _body;         // body of packet

        /// <summary>
        /// 빈 패킷을 생성함
        /// </summary>
        public OnePacket()
        {
        }

        /// <summary>
        /// 바이트 배열을 패킷으로 변환함
        /// </summary>
        public OnePacket(byte[] bytes)
        {
            int dataLength = bytes.Length;
            if(dataLength < 1)
            {
                return;
            }

            // 패킷의 첫 4바이트(헤더)는 명령 코드
            byte[] headerBuffer = new byte[HEADER_SIZE];
            Array.Copy(bytes, headerBuffer, HEADER_SIZE);
            Header = headerBuffer;
            
            // 헤더 이후부터는 패킷의 바디(실제 데이터)임
            _body = new byte[dataLength - HEADER_SIZE];
            Array.Copy(bytes, HEADER_SIZE, _body, 0, dataLength - HEADER_SIZE);
        }

        /// <summary>
        /// 패킷 명령 코드, 추가정보를 지정하여 패킷을 생성함
        /// </summary>
        public OnePacket(int operationCode, int information)
        {
            _operationCode = operationCode;
            _extraInformation = information;
        }

        /// <summary>
        /// 패킷 명령 코드, 추가정보, 바디를 지정하여 패킷을 생성함
        /// </summary>
        public OnePacket(int operationCode, int information, byte[] body)
        {
            _operationCode = operationCode;
            _extraInformation = information;

            if(body == null)
            {
                if(_body == null)
                {
                    _body = new byte[DATA_SIZE];
                }

                return;
            }

            if(body.Length < DATA_SIZE)
            {
                // 패킷을 구성하기 위해 빈 바이트 배열을 채움 0x00, null
                byte[] padding = new byte[DATA_SIZE - body.Length];
                _body = body.Concat(padding).ToArray();
            }
            else
            {
                // 전송하려는 데이터가 패킷의 데이터 길이보다 같거나 긴 경우
                _body = body;
            }
        }

        /// <summary>
        /// 패킷 헤더를 바이트 배열로 가져오거나 지정함
        /// </summary>
        public byte[] Header
        {
            get
            {
                return new byte[] { Convert.ToByte(OperationCode / 256),
                                    Convert.ToByte(OperationCode % 256),
                                    Convert.ToByte(ExtraInformation / 256),
                                    Convert.ToByte(ExtraInformation % 256) };
            }
            set
            {
                _operationCode = (value[0] << 8) | value[1];
                _extraInformation = (value[2] << 8) | value[3];
            }
        }

        /// <summary>
        /// 패킷 명령 코드를 가져오거나 지정함
        /// </summary>
        public int OperationCode
        {
            get
            {
                return _operationCode;
            }
            set
            {
                _operationCode = value;
            }
        }

        /// <summary>
        /// 패킷의 추가 정보를 가져오거나 지정함
        /// </summary>
        public int ExtraInformation
        {
            get
            {
                return _extraInformation;
            }
            set
            {
                _extraInformation = value;
            }
        }

        /// <summary>
        /// 패킷의 데이터 바디를 바이트 배열로 가져옴
        /// </summary>
        public byte[] Body
        {
            get
            {
                return _body;
            }
        }

        /// <summary>
        /// 패킷의 헤더 부분의 사이즈를 가져옴(바이트 단위)
        /// </summary>
        public static int HeaderSize
        {
            get
            {
                return HEADER_SIZE;
            }
        }

        /// <summary>
        /// 패킷의 최대 길이를 가져옴(바이트 단위)
        /// </summary>
        public static int MaxPacketSize
        {
            get
            {
                return PACKET_SIZE;
            }
        }

        /// <summary>
        /// 패킷의 바디 부분의 최대 길이를 가져옴(바이트 단위)
        /// </summary>
        public static int MaxDataSize
        {
            get
            {
                return DATA_SIZE;
            }
        }

        /// <summary>
        /// 패킷의 현재 바디 길이를 가져옴
        /// </summary>
        public int BodySize
        {
            get
            {
                return _body == null ? 0 : _body.Length;
            }
        }

        /// <summary>
        /// 패킷의 바디 부분의 내용을 지정함
        /// </summary>
        public bool CopyBody(byte[] data)
        {
            try
            {
                // 패킷 바디의 사이즈가 다를 경우 지정할 수 없음
                if (data.Length != this.BodySize)
                {
                    return false;
                }

                // 바디 부분에 데이터를 복사함
                data.CopyTo(_body, 0);
            }
            catch (Exception e)
            {
                Logger._OutputErrorMsg(e.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// 패킷의 헤더 부분에서 명령 코드를 가져옴
        /// </summary>
        public static int ToOpCode(byte[] header)
        {
            return (header[0] << 8) | header[1];
        }

        /// <summary>
        /// 패킷의 헤더 부분에서 추가 정보를 가져옴
        /// </summary>
        public static int ToInfo(byte[] header)
        {
            return (header[2] << 8) | header[3];
        }

        /// <summary>
        /// 패킷을 바이트 배열로 가져옴
        /// </summary>
        /// <returns></returns>
        public byte[] GetBytes()
        {
            // 바디가 없다면 바디 길이만큼 할당함
            if(this._body == null)
            {
                this._body = new byte[DATA_SIZE];
            }

            return this.Header.Concat(_body).ToArray();
        }
    }
}
