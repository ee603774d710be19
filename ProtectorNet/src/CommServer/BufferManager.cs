using System.Collections.Generic;
using System.Net.Sockets;

namespace ProtectorNet.CommonDataStructures
{
    /// <summary>
    /// One large byte block divided into equal buffers for the socket args, so that the buffers do
    /// not fragment the heap.
    /// </summary>
    public class BufferManager
    {
        private readonly int numBytes;
        private readonly int bufferSize;
        private byte[] buffer;

        public BufferManager( int totalBytes, int bufferSize )
        {
            this.numBytes = totalBytes;
            this.bufferSize = bufferSize;
        }

        public void InitBuffer()
        {
            buffer = new byte[numBytes];
        }

        /// <summary>
        /// Takes the buffer off the args of a closed session.
        /// </summary>
        public void FreeBuffer( SocketAsyncEventArgs args )
        {
            args.SetBuffer( null, 0, 0 );
        }
    }

    /// <summary>
    /// Pool of reusable SocketAsyncEventArgs (the accept args of the listener).
    /// </summary>
    public class SocketAsyncEventArgsPool
    {
        private readonly Stack<SocketAsyncEventArgs> pool;

        public SocketAsyncEventArgsPool( int capacity )
        {
            pool = new Stack<SocketAsyncEventArgs>( capacity );
        }

        public int Count
        {
            get { lock ( pool ) return pool.Count; }
        }

        public void Push( SocketAsyncEventArgs item )
        {
            lock ( pool )
                pool.Push( item );
        }

        public SocketAsyncEventArgs Pop()
        {
            lock ( pool )
                return pool.Pop();
        }
    }
}
