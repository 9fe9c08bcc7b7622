// Stand-in for the Windows Runtime's Bluetooth API: Windows.Foundation and Windows.Storage.Streams,
// with only the members that BatteryGadget calls. Devices come from the file named by BLE_DEVICES_FILE.
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);

    /// <summary>An operation that runs without the caller's thread; it is awaited or turned into a Task.</summary>
    public interface IAsyncOperation<TResult>
    {
        Task<TResult> AsTask();
        TaskAwaiter<TResult> GetAwaiter();
    }

    internal class AsyncOperation<TResult> : IAsyncOperation<TResult>
    {
        private readonly Task<TResult> task;

        internal AsyncOperation(System.Func<TResult> work)
        {
            task = Task.Run(work);
        }

        public Task<TResult> AsTask()
        {
            return task;
        }

        public TaskAwaiter<TResult> GetAwaiter()
        {
            return task.GetAwaiter();
        }
    }
}

namespace Windows.Storage.Streams
{
    public interface IBuffer
    {
        uint Length { get; }
    }

    public class Buffer : IBuffer
    {
        internal readonly byte[] Bytes;

        internal Buffer(byte[] bytes)
        {
            Bytes = bytes;
        }

        public uint Length
        {
            get { return (uint)Bytes.Length; }
        }
    }

    public class DataReader
    {
        private readonly Buffer buffer;
        private int position;

        private DataReader(Buffer buffer)
        {
            this.buffer = buffer;
        }

        public static DataReader FromBuffer(IBuffer buffer)
        {
            return new DataReader((Buffer)buffer);
        }

        public void ReadBytes(byte[] value)
        {
            System.Array.Copy(buffer.Bytes, position, value, 0, value.Length);
            position += value.Length;
        }
    }
}
