using System;
using System.Collections.Concurrent;

namespace BTCP
{
    /// <summary>
    /// TCP 请求/应答链路：SendAndRecive 发出一条请求并等待一段应答。
    /// </summary>
    public class ClientSAR : Client
    {
        private BlockingCollection<byte[]> _Replies = new BlockingCollection<byte[]>();

        private uint _TimeOut = 10;
        /// <summary>
        /// SendAndRecive 等待应答的秒数
        /// </summary>
        public uint TimeOut { get { return _TimeOut; } set { _TimeOut = value; } }

        protected override void Received(byte[] data)
        {
            _Replies.Add(data);
        }

        /// <summary>
        /// 先丢弃已到而未读的数据（之前 Send 的应答），再发送并返回应答的字节；
        /// 超时或链路断开时返回 null。
        /// </summary>
        public byte[] SendAndRecive(string text)
        {
            if (!IsConnected)
            {
                return null;
            }
            byte[] reply;
            while (_Replies.TryTake(out reply))
            {
            }
            Send(text);
            if (_Replies.TryTake(out reply, TimeSpan.FromSeconds(TimeOut)))
            {
                return reply;
            }
            return null;
        }
    }
}
