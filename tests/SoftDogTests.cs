using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using Lorririx.API;
using Lorririx.API.Security;
using Xunit;

// SoftDog keeps its state in static fields.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class SoftDogTests : IDisposable
{
    readonly string dir = Directory.CreateTempSubdirectory("softdog").FullName;
    readonly string file;

    public SoftDogTests() => file = Path.Combine(dir, "licence.dat");

    public void Dispose() => Directory.Delete(dir, true);

    static string Day(int days) => DateTime.Now.AddDays(days).ToString("yyyy-MM-dd");

    static string FileValue(string licence, string node) =>
        new FileCryptor().Read(licence).SelectSingleNode(".//" + node).Attributes["value"].Value;

    static void SetLastRunDay(string licence, string day)
    {
        FileCryptor cryptor = new FileCryptor();
        XmlDocument doc = cryptor.Read(licence);
        doc.SelectSingleNode(".//LastRunDay").Attributes["value"].Value = day;
        cryptor.Write(ref doc, licence);
    }

    static string ThisMachine()
    {
        SoftDog.CheckLicence(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".none"));
        return SoftDog.MacCode;
    }

    [Fact]
    public void CreateLicenceWritesAnEncryptedFileAndLeavesAnExistingOne()
    {
        string empty = Path.Combine(dir, "empty.dat");
        SoftDog.CreateEmptyLicence(empty, "P-1", "");
        SoftDog.CreateLicence(file, "P-1", "R", "Customer", "MAC", Day(30), "logo", "Full");
        byte[] before = File.ReadAllBytes(file);

        SoftDog.CreateLicence(file, "P-2", "R2", "Other", "MAC2", Day(1), "", "");
        SoftDog.CreateEmptyLicence(file, "P-3", "");

        Assert.Equal(before, File.ReadAllBytes(file));
        Assert.Equal("P-1", FileValue(empty, "ProductID"));
        Assert.Equal("Customer", FileValue(file, "Customer"));
        Assert.DoesNotContain("Customer", File.ReadAllText(file));
    }

    [Fact]
    public void ReadLicenceGivesTheFilesValues()
    {
        string other = Path.Combine(dir, "other.dat");
        SoftDog.CreateLicence(file, "P-1", "R-1", "Customer", "MAC-1", "2030-01-02", "logo", "Full");
        SoftDog.CreateLicence(other, "P-2", "R-2", "Other", "MAC-2", "2031-01-01", "", "");

        SoftDog.ReadLicence(file);

        Assert.Equal("P-1", SoftDog.ProdID);
        Assert.Equal("Customer", SoftDog.Customer);
        Assert.Equal("MAC-1", SoftDog.MacCode);
        Assert.Equal("R-1", SoftDog.RegCode);
        Assert.Equal("", SoftDog.ZoneCode);
        Assert.Equal("2030-01-02", SoftDog.SpairDay);
    }

    [Fact]
    public void CheckLicenceOfAMissingFileIsFalse()
    {
        Assert.False(SoftDog.CheckLicence(file));
        Assert.False(File.Exists(file));
    }

    [Fact]
    public void FirstRunStartsA90DayTrialAndWritesIt()
    {
        SoftDog.CreateEmptyLicence(file, "P-trial", "");

        Assert.True(SoftDog.CheckLicence(file));
        Assert.Equal(Day(90), SoftDog.SpairDay);
        Assert.Equal(Day(90), FileValue(file, "ExpireDay"));
        Assert.Equal(Day(0), FileValue(file, "LastRunDay"));
    }

    [Fact]
    public void InsideTheTrialHoldsAndTheLastRunDayMovesOn()
    {
        SoftDog.CreateLicence(file, "P-1", "", "", "", Day(10), "", "");
        SetLastRunDay(file, Day(-1));

        Assert.True(SoftDog.CheckLicence(file));
        Assert.Equal(Day(0), FileValue(file, "LastRunDay"));
    }

    [Fact]
    public void TrialOverDoesNotHold()
    {
        SoftDog.CreateLicence(file, "P-1", "", "", "", Day(-1), "", "");

        Assert.False(SoftDog.CheckLicence(file));
    }

    [Fact]
    public void ClockTurnedBackBeforeTheLastRunDayDoesNotHold()
    {
        SoftDog.CreateLicence(file, "P-1", "", "", "", Day(10), "", "");
        SetLastRunDay(file, Day(1));

        Assert.False(SoftDog.CheckLicence(file));
    }

    [Fact]
    public void ACodeForThisProductAndMachineIsRegisteredAndOthersAreNot()
    {
        string mac = ThisMachine();
        string foreign = Path.Combine(dir, "foreign.dat");
        SoftDog.CreateLicence(file, "P-1", SoftDog.GenRegistryCode("P-1", mac), "Customer", "", "", "", "");
        SoftDog.CreateLicence(foreign, "P-1", SoftDog.GenRegistryCode("P-1", "OTHER-MAC"), "", "", Day(-1), "", "");

        Assert.True(SoftDog.CheckLicence(file));
        Assert.Equal("", FileValue(file, "ExpireDay"));
        Assert.False(SoftDog.CheckLicence(foreign));
        Assert.Equal("", SoftDog.RegCode);
    }

    [Fact]
    public void CheckRegistCodeSavesARightCodeIntoTheLicenceFile()
    {
        string mac = ThisMachine();
        string code = SoftDog.GenRegistryCode("P-reg", mac);
        string created = Path.Combine(dir, "created.dat");
        SoftDog.CreateLicence(file, "P-reg", "", "", "", Day(-1), "", "");

        Assert.True(SoftDog.CheckRegistCode(file, "P-reg", mac, code));
        Assert.True(SoftDog.CheckRegistCode(created, "P-reg", mac, code));

        Assert.Equal(code, FileValue(file, "RegistCode"));
        Assert.True(SoftDog.CheckLicence(file));
        Assert.True(SoftDog.CheckLicence(created));
    }

    [Fact]
    public void AWrongRegistrationCodeIsRefusedAndNotSaved()
    {
        string mac = ThisMachine();
        string code = SoftDog.GenRegistryCode("P-1", mac);

        Assert.False(SoftDog.CheckRegistCode(file, "P-2", mac, code));
        Assert.False(File.Exists(file));
        Assert.False(SoftDog.CheckRegistCode("P-1", "OTHER-MAC", code));
        Assert.True(SoftDog.CheckRegistCode("P-1", mac, code));
        Assert.False(File.Exists(file));
    }

    [Fact]
    public void RegistryCodesBindProductAndMachine()
    {
        Assert.Equal("", SoftDog.GenRegistryCode("", "MAC"));
        Assert.Equal("", SoftDog.GenRegistryCode("P-1", ""));
        Assert.Equal("P-1|MAC", SoftDog.md5Decrypt(SoftDog.GenRegistryCode("P-1", "MAC")));
        Assert.NotEqual(SoftDog.GenRegistryCode("P-1", "MAC"), SoftDog.GenRegistryCode("P-1", "MAC2"));
        Assert.Equal("E-1MAC", SoftDog.md5Decrypt(SoftDog.GenExamRegistryCode("E-1", "MAC")));
    }

    [Fact]
    public void Md5EncryptAndDecryptRoundTripAndBlankGivesBlank()
    {
        string secret = SoftDog.md5Encrypt("text 1");

        Assert.NotEqual("text 1", secret);
        Assert.Equal("text 1", SoftDog.md5Decrypt(secret));
        Assert.Equal("", SoftDog.md5Encrypt(" "));
        Assert.Equal("", SoftDog.md5Decrypt(""));
        Assert.Equal("", SoftDog.md5Decrypt(" ", "key"));
    }

    [Fact]
    public void Md5DecryptWithOwnKeyReadsTextEncryptedUnderThatKey()
    {
        TripleDES des = TripleDES.Create();
        des.Key = MD5.HashData(Encoding.UTF8.GetBytes("own key"));
        des.Mode = CipherMode.ECB;
        byte[] plain = Encoding.ASCII.GetBytes("hello");
        string encrypted = Convert.ToBase64String(des.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length));

        Assert.Equal("hello", SoftDog.md5Decrypt(encrypted, "own key"));
    }

    [Fact]
    public void TextEncodeRoundTripsAndDecodeOfNonBase64IsNull()
    {
        string encoded = SoftDog.TextEncode("文本 text");

        Assert.NotEqual("文本 text", encoded);
        Assert.Equal("文本 text", SoftDog.TextDecode(encoded));
        Assert.Null(SoftDog.TextDecode("not base64!"));
    }
}
