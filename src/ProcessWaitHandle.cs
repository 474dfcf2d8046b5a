using System.Threading;
using Microsoft.Win32.SafeHandles;
using System.Runtime.CompilerServices;

namespace XenGuestLib
{
    /// <summary>
    /// An effective wrapper around a native windows handle, passing through the underlying 
    /// wait handle, so that the process can have an event handle set.
    /// </summary>
    internal class ProcessWaitHandle : System.Threading.WaitHandle
    {
        /// <summary>
        /// Adopts the given handle so the process can be waited on through the standard WaitHandle
        /// methods.
        /// </summary>
        public ProcessWaitHandle(SafeWaitHandle process)
        {
            // The wrapper now holds this SafeWaitHandle, and disposing the wrapper acts on it too.
            this.SafeWaitHandle = process;
        }   
    }
}
