using System;
using System.IO;
using System.Linq;
using Lorririx.API.Device;
using Lorririx.API.Security;
using Xunit;

public class DeviceTests
{
    // This machine as /sys shows it: the first disk that has a device, and the first non-loopback interface.
    static string DiskSerial()
    {
        string disk = Directory.GetDirectories("/sys/block").Order(StringComparer.Ordinal)
            .FirstOrDefault(d => Directory.Exists(Path.Combine(d, "device")));
        string serial = disk == null ? null : new[] { "serial", "device/serial" }.Select(f => Path.Combine(disk, f))
            .Where(File.Exists).Select(File.ReadAllText).FirstOrDefault();
        return (serial ?? "").Split('\n')[0].Trim();
    }

    static string Mac() => Directory.GetDirectories("/sys/class/net").Order(StringComparer.Ordinal)
        .Where(d => (Convert.ToInt32(File.ReadAllText(Path.Combine(d, "flags")).Trim(), 16) & 0x8) == 0)
        .Select(d => File.ReadAllText(Path.Combine(d, "address")).Trim().ToUpperInvariant().Replace(':', '-'))
        .First();

    [Fact]
    public void CheckLicencePutsThisMachinesCodeInMacCode()
    {
        SoftDog.CheckLicence(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".none"));

        Assert.NotEqual("NS-Y06VRNZC", SoftDog.MacCode);
        Assert.Equal(DiskSerial() != "" ? DiskSerial() : Mac(), SoftDog.MacCode);
    }

    [Fact]
    public void GetMacAddressGivesTheFirstAdapterAndAMissingDriveThrows()
    {
        Assert.Equal(Mac(), AtapiDevice.GetMacAddress());
        Assert.ThrowsAny<Exception>(() => AtapiDevice.GetHddInfo(200));
    }
}
