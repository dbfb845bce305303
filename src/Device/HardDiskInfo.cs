namespace Lorririx.API.Device
{
    /// <summary>
    /// 硬盘信息
    /// </summary>
    public class HardDiskInfo
    {
        /// <summary>
        /// 硬盘序列号
        /// </summary>
        public string SerialNumber { get; set; }
    }
}
