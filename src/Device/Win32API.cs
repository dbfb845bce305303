using System.Runtime.InteropServices;


namespace Lorririx.API.Device
{
    /// <summary>
    /// NETAPI32 的 Netbios 调用声明
    /// </summary>

    public class Win32API
    {
        /// <summary>
        /// By reference so the native call can fill in the block's result fields.
        /// </summary>
        [DllImport("NETAPI32.DLL", EntryPoint = "Netbios")]
        public static extern char Netbios(ref NCB ncb);
    }
    
}
