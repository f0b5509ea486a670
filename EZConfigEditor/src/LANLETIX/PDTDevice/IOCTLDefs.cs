using System.Runtime.InteropServices;

namespace LANLETIX.PDTDevice
{
    /// <summary>
    /// Device I/O control requests sent to the kernel (warm and cold reset).
    /// </summary>
    public class IOCTLDefs
    {
        [DllImport("coredll.dll", SetLastError = true)]
        public static extern bool KernelIoControl(uint dwIoControlCode, string lpInBuf, int nInBufSize, char[] lpOutBuf, int nOutBufSize, ref int lpBytesReturned);
    }
}
