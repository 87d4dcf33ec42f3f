/*
 * Rebuilds JPEG frames from a byte stream that arrives in chunks. Each Update call looks for the
 * frame header and the text boundary in the chunk. It then either starts a new frame at the start
 * of ImageBuffer, appends to the frame in progress at BufferIdx, or completes the frame and hands
 * it to UpdateFrame, which raises GotFrame. ImageBuffer and BufferIdx carry the partial frame from
 * one call to the next, so chunks must be passed in arrival order by one caller at a time. Clear
 * drops the partial frame, and handlers are added and removed without locks.
 */
using System;
using System.Diagnostics;

namespace BWireless
{
    public class ImageParse
    {
        #region 回调线程（委托）处理
        /// <summary>
        /// Handlers get ImageBuffer itself, not a copy, and later Update calls overwrite it, so any
        /// bytes needed after the handler returns must be copied out.
        /// </summary>
        public delegate void GotFrameDelegate(byte[] ImageBuffer, int Size);
        public delegate void DebugDelegate(string debugmsg);

        /// <summary>
        /// When true, completed frames are dropped instead of raised, but chunks are still parsed
        /// and buffered.
        /// </summary>
        public bool Pasue
        {
            get { return _Pause; }
            set { _Pause = value; }
        }
        #endregion

        /// <summary>
        /// These eight bytes must begin every frame: Update looks for them to find where a frame
        /// starts, and UpdateFrame checks them again before raising.
        /// </summary>
        byte[] JpegHead = { 0xff, 0xd8, 0xff, 0xe0, 0x00, 0x21, 0x41, 0x56 };

        byte[] Contenthead = System.Text.Encoding.Default.GetBytes("Content-type: image/jpeg\n\n");

        /// <summary>
        /// Text marker that ends a frame; the bytes before it belong to the frame, and it is
        /// encoded with the platform default encoding.
        /// </summary>
        byte[] Boundary = System.Text.Encoding.Default.GetBytes("\n--arflebarfle\n");
 
        /// <summary>
        /// A frame may hold at most 5 MiB (5,242,880 bytes); Update throws rather than write past
        /// that.
        /// </summary>
        private const int ImageBufferSize = 5 * 1024 * 1024;
        /// <summary>
        /// Holds the frame being assembled, which always starts at index 0.
        /// </summary>
        private byte[] ImageBuffer;//存储原始数据的缓存
        private byte[] ImageToShowBuffer;//存储要显示原始数据的缓存
        /// <summary>
        /// Number of bytes of the partial frame in ImageBuffer, which is also where the next chunk
        /// is appended; 0 means no frame is in progress, and -1 is set on overflow.
        /// </summary>
        private int BufferIdx;//缓存循环下标

        private bool _Pause;

        public ImageParse()
        {
            Pasue = false;
            ImageBuffer = new byte[ImageBufferSize];
            ImageToShowBuffer = new byte[ImageBufferSize];
            for (int i = 0; i < ImageBufferSize; i++)
            {
                ImageBuffer[i] = 0;
            }
            
            BufferIdx = 0;
        }

        Stopwatch sw = new Stopwatch();

        /// <summary>
        /// Called once per received chunk. Lenght is the count of valid bytes; a marker found past
        /// it is stale data of an earlier chunk and counts as absent.
        /// </summary>
        public void Update(byte[] buffer, int Lenght)
        {
            if (buffer == null) { return; }
            // Checked against the whole chunk length before parsing, e.g. 5,000,000 pending plus a
            // 300,000-byte chunk gives 5,300,000 and throws.
            if (BufferIdx + Lenght > ImageBufferSize)
            {
                // With -1 every "BufferIdx > 0" check fails, so nothing is appended until a chunk
                // with a header starts a new frame or Clear resets the index.
                BufferIdx = -1;//写入位置无效
                throw new Exception("存储缓存溢出！");
            }
            int offset = GetTargetBytePoint(buffer, JpegHead);
            // A header that starts inside the chunk but runs past Lenght also counts as absent,
            // e.g. with Lenght 100 a header at 95 would end at 103.
            if (offset + JpegHead.Length > Lenght) { offset = -1; }
            if (offset >= 0)
            {
                // The boundary search starts at 0, so when a chunk has boundaries both before and
                // after the header, the earlier one is found and the else branch below handles it.
                int jpegEndoffset = GetTargetBytePoint(buffer, Boundary);
                if (jpegEndoffset + Boundary.Length > Lenght) { jpegEndoffset = -1; }
                if (jpegEndoffset >= 0)
                {
                    // The whole frame lies in this chunk: it is copied from the header up to the
                    // boundary, replacing any partial frame, and bytes after the boundary are not
                    // kept.
                    if (jpegEndoffset > offset)//帧尾在幅头后部
                    {
                        Buffer.BlockCopy(buffer, offset, ImageBuffer, 0, jpegEndoffset - offset);
                        UpdateFrame(ImageBuffer, jpegEndoffset - offset);
                    }
                    else //帧尾在幅头前部
                    {
                        // Example: 3000 bytes pending, a 4000-byte chunk with its boundary at 100
                        // and its header at 115: bytes 0-99 finish a 3100-byte frame, then bytes
                        // 115-3999 start a new 3885-byte frame.
                        if (BufferIdx > 0)//有之前遗留数据需要补充
                        {
                            Buffer.BlockCopy(buffer, 0, ImageBuffer, BufferIdx, jpegEndoffset);
                            BufferIdx = BufferIdx + jpegEndoffset;
                            UpdateFrame(ImageBuffer, BufferIdx);
                        }
                        // The new frame is written at index 0 whether or not an older one was just
                        // finished.
                        int RestLenght = Lenght - offset;
                        if (RestLenght > 0)
                        {
                            Buffer.BlockCopy(buffer, offset, ImageBuffer, 0, RestLenght);
                            BufferIdx = RestLenght;
                        }
                    }
                }
                else
                {
                    // Header but no boundary: a new frame starts at the header and runs to the end
                    // of the chunk, and any partial frame is discarded.
                    int RestLenght = Lenght - offset;
                    Buffer.BlockCopy(buffer, offset, ImageBuffer, 0, RestLenght);
                    BufferIdx = RestLenght;
                }
            }
            else //数据中没有Jpeg头
            {
                // Without a header the chunk can only continue a frame that is already in
                // progress.
                int jpegEndoffset = GetTargetBytePoint(buffer, Boundary);
                if (jpegEndoffset + Boundary.Length > Lenght) { jpegEndoffset = -1; }
                if (jpegEndoffset >= 0)
                {
                    // With nothing pending (BufferIdx 0 or -1) the chunk is ignored.
                    if (BufferIdx > 0)//有之前遗留数据需要补充
                    {
                        Buffer.BlockCopy(buffer, 0, ImageBuffer, BufferIdx, jpegEndoffset);
                        BufferIdx = BufferIdx + jpegEndoffset;
                        UpdateFrame(ImageBuffer, BufferIdx);
                    }
                }
                else
                {
                    // A chunk from the middle of a frame is appended whole; with nothing pending
                    // it is ignored.
                    if (BufferIdx > 0)//有之前遗留数据需要补充
                    {
                        Buffer.BlockCopy(buffer, 0, ImageBuffer, BufferIdx, Lenght);
                        BufferIdx += Lenght;
                    }
                }
            }
        }

        /// <summary>
        /// Zeroes only the bytes in use and forgets the partial frame, so a later Update needs a
        /// header before it buffers again.
        /// </summary>
        public void Clear()
        {
            for (int i = 0; i < BufferIdx; i++)
            {
                ImageBuffer[i] = 0;
            }
            BufferIdx = 0;
        }

        /// <summary>
        /// Scans left to right over the whole array and returns the first index where every byte of
        /// targetbyte matches, or -1; e.g. {1,2,3,2,3} searched for {2,3} gives 1.
        /// </summary>
        private int GetTargetBytePoint(byte[] sourcebyte, byte[] targetbyte)
        {
            if (sourcebyte == null) { return -1; }
            if (targetbyte == null) { return -1; }
            int sourcelen = sourcebyte.Length;
            int matchlen = targetbyte.Length;
            if (sourcelen <= 0) { return -1; }
            if (matchlen <= 0) { return -1; }
            if (sourcelen < matchlen) { return -1; }
            for (int k = 0; k <= (sourcelen - matchlen); k++)
            {
                bool flag = true;
                for (int i = 0; i < matchlen; i++)
                {
                    if (sourcebyte[k + i] != targetbyte[i])
                    {
                        flag = false;
                        break;
                    }
                }
                if (flag)
                {
                    return k;
                }
            }
            return -1;
        }

        /// <summary>
        /// Same scan, but it starts at offset; a negative offset is treated as 0, and an offset
        /// beyond the array returns -1.
        /// </summary>
        private int GetTargetBytePoint(byte[] sourcebyte, byte[] targetbyte,int offset)
        {
            if (sourcebyte == null) { return -1; }
            if (targetbyte == null) { return -1; }
            int sourcelen = sourcebyte.Length;
            int matchlen = targetbyte.Length;
            if (offset < 0 ) { offset = 0; }
            if (sourcelen < offset) { return -1; }
            if (sourcelen <= 0) { return -1; }
            if (matchlen <= 0) { return -1; }
            if (sourcelen < matchlen) { return -1; }
            for (int k = offset; k <= (sourcelen - matchlen); k++)
            {
                bool flag = true;
                for (int i = 0; i < matchlen; i++)
                {
                    if (sourcebyte[k + i] != targetbyte[i])
                    {
                        flag = false;
                        break;
                    }
                }
                if (flag)
                {
                    return k;
                }
            }
            return -1;
        }

        /// <summary>
        /// True only when sourcebyte is at least as long as targetbyte and begins with exactly its
        /// bytes.
        /// </summary>
        private bool IsStartedWithTargetByte(byte[] sourcebyte, byte[] targetbyte)
        {
            if (sourcebyte == null) { return false; }
            if (targetbyte == null) { return false; }
            int sourcelen = sourcebyte.Length;
            int matchlen = targetbyte.Length;
            if (sourcelen <= 0) { return false; }
            if (matchlen <= 0) { return false; }
            if (sourcelen < matchlen) { return false; }
            for (int i = 0; i < matchlen; i++)
            {
                if (sourcebyte[i] != targetbyte[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// An exception from a handler is caught and discarded so Update goes on, though handlers
        /// later in the invocation list are then skipped for that frame.
        /// </summary>
        private void UpdateFrame(byte[] buffer,int size)
        {
            // The frame has ended whether or not it is raised, so the next chunk starts a new one.
            BufferIdx = 0;
            if (Pasue == true) { return; }
            try
            {
                if (m_gotframe_event != null)
                {
                    // Frames of 1000 bytes or less, or ones not starting with the header, are not
                    // raised.
                    if (size > 1000) //一帧数据中要包含1000byte以上的数据量
                    {
                        if (IsStartedWithTargetByte(buffer, JpegHead))//一帧数据是以JpegHead开头
                        {
                            // Handlers run on the thread that called Update, before Update
                            // returns.
                            m_gotframe_event(buffer, size);
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        #region 回调事件
        /// <summary>
        /// Compare-and-swap loop: the combined delegate is built from the value just read and
        /// stored only if the field still holds that value, otherwise the loop retries with the
        /// newer one, so concurrent subscriptions are not lost.
        /// </summary>
        public event GotFrameDelegate GotFrame
        {
            add
            {
                GotFrameDelegate oldHandler, assumed;
                oldHandler = m_gotframe_event;
                do
                {
                    assumed = oldHandler;
                    GotFrameDelegate newHandler = (GotFrameDelegate)Delegate.Combine(assumed, value);
                    oldHandler = System.Threading.Interlocked.CompareExchange<GotFrameDelegate>(ref m_gotframe_event, newHandler, assumed);
                } while (oldHandler != assumed);
            }
            remove
            {
                GotFrameDelegate oldHandler, assumed;
                oldHandler = m_gotframe_event;
                do
                {
                    assumed = oldHandler;
                    GotFrameDelegate newHandler = (GotFrameDelegate)Delegate.Remove(assumed, value);
                    oldHandler = System.Threading.Interlocked.CompareExchange<GotFrameDelegate>(ref m_gotframe_event, newHandler, assumed);
                } while (oldHandler != assumed);
            }
        }
        /// <summary>
        /// Same lock-free pattern as GotFrame.
        /// </summary>
        public event DebugDelegate Debug
        {
            add
            {
                DebugDelegate oldHandler, assumed;
                oldHandler = m_debug_event;
                do
                {
                    assumed = oldHandler;
                    DebugDelegate newHandler = (DebugDelegate)Delegate.Combine(assumed, value);
                    oldHandler = System.Threading.Interlocked.CompareExchange<DebugDelegate>(ref m_debug_event, newHandler, assumed);
                } while (oldHandler != assumed);
            }
            remove
            {
                DebugDelegate oldHandler, assumed;
                oldHandler = m_debug_event;
                do
                {
                    assumed = oldHandler;
                    DebugDelegate newHandler = (DebugDelegate)Delegate.Remove(assumed, value);
                    oldHandler = System.Threading.Interlocked.CompareExchange<DebugDelegate>(ref m_debug_event, newHandler, assumed);
                } while (oldHandler != assumed);
            }
        }

        /// <summary>
        /// Backing fields of the two events; null means there are no subscribers.
        /// </summary>
        private GotFrameDelegate m_gotframe_event;
        private DebugDelegate m_debug_event;
        #endregion
    }
}
