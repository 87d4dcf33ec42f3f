using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace BTCP
{
    public delegate void SocketEventHandler(object sender, SocketEventArgs e);
    public delegate void ReceiveEventHandler(object sender, ReceiveEventArgs e);

    /// <summary>
    /// 连接状态事件参数
    /// </summary>
    public class SocketEventArgs : EventArgs
    {
    }

    /// <summary>
    /// 收到一段数据的事件参数
    /// </summary>
    public class ReceiveEventArgs : EventArgs
    {
        private byte[] _Data;

        public ReceiveEventArgs(byte[] data)
        {
            _Data = data;
        }

        /// <summary>
        /// 把收到的字节拷入 buffer，返回拷入的字节数（最多 buffer 的长度）
        /// </summary>
        public int Read(ref byte[] buffer)
        {
            int count = Math.Min(_Data.Length, buffer.Length);
            Buffer.BlockCopy(_Data, 0, buffer, 0, count);
            return count;
        }
    }

    /// <summary>
    /// TCP 推送链路：连接后由接收线程读取，每收到一段数据触发一次 OnReceive；
    /// 对端关闭连接时触发 OnServerClosed。文字按 Encoding.Default 发送。
    /// </summary>
    public class Client
    {
        private TcpClient _Tcp;

        public event ReceiveEventHandler OnReceive;
        public event SocketEventHandler OnServerClosed;

        public bool IsConnected
        {
            get
            {
                TcpClient tcp = _Tcp;
                return tcp != null && tcp.Connected;
            }
        }

        /// <summary>
        /// 连接服务器；已有的连接先断开。连接被拒绝时 IsConnected 保持 false，不抛异常。
        /// </summary>
        public void Connect(string ip, int port)
        {
            DisConnect();
            TcpClient tcp = new TcpClient();
            try
            {
                tcp.Connect(ip, port);
            }
            catch (SocketException)
            {
                tcp.Close();
                return;
            }
            _Tcp = tcp;
            Thread thread = new Thread(() => ReceiveLoop(tcp));
            thread.IsBackground = true;
            thread.Start();
        }

        private void ReceiveLoop(TcpClient tcp)
        {
            byte[] buffer = new byte[64 * 1024];
            try
            {
                NetworkStream stream = tcp.GetStream();
                int count;
                while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    byte[] data = new byte[count];
                    Buffer.BlockCopy(buffer, 0, data, 0, count);
                    Received(data);
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            // 仍是当前连接说明是对端关闭的，而不是 DisConnect 或重新连接
            if (Interlocked.CompareExchange(ref _Tcp, null, tcp) == tcp)
            {
                tcp.Close();
                if (OnServerClosed != null)
                {
                    OnServerClosed(this, new SocketEventArgs());
                }
            }
        }

        protected virtual void Received(byte[] data)
        {
            if (OnReceive != null)
            {
                OnReceive(this, new ReceiveEventArgs(data));
            }
        }

        /// <summary>
        /// 发送文字后立即返回；未连接时什么也不做
        /// </summary>
        public void Send(string text)
        {
            TcpClient tcp = _Tcp;
            if (tcp == null)
            {
                return;
            }
            byte[] data = Encoding.Default.GetBytes(text);
            tcp.GetStream().Write(data, 0, data.Length);
        }

        public void DisConnect()
        {
            TcpClient tcp = Interlocked.Exchange(ref _Tcp, null);
            if (tcp != null)
            {
                tcp.Close();
            }
        }

        public void Close()
        {
            DisConnect();
        }
    }
}
