using System;
using System.Data;
using System.IO;
using System.Xml;
using Lorririx.API;
using Xunit;

public class FileCryptorTests : IDisposable
{
    readonly string dir = Directory.CreateTempSubdirectory("cryptor").FullName;

    public void Dispose() => Directory.Delete(dir, true);

    static XmlDocument Doc(string xml)
    {
        XmlDocument doc = new XmlDocument();
        doc.LoadXml(xml);
        return doc;
    }

    [Fact]
    public void WriteThenReadGivesTheDocumentBackAndAForeignFileIsDamaged()
    {
        string file = Path.Combine(dir, "a.xml"), plain = Path.Combine(dir, "plain.xml");
        XmlDocument doc = Doc("<root><item key=\"k\" value=\"值\" /></root>");
        new FileCryptor().Write(ref doc, file);

        Assert.DoesNotContain("<root>", File.ReadAllText(file));
        Assert.Equal(doc.OuterXml, new FileCryptor().Read(file).DocumentElement.OuterXml);

        File.WriteAllText(plain, "<root />");
        Assert.Equal("文件损坏！", Assert.Throws<Exception>(() => new FileCryptor().Read(plain)).Message);
    }

    [Fact]
    public void WriteXmlThenReadXmlGivesTheDataSetBackAndAForeignFileIsDamaged()
    {
        string file = Path.Combine(dir, "ds.xml"), plain = Path.Combine(dir, "plain.xml");
        DataSet ds = new DataSet("Shop");
        DataTable table = ds.Tables.Add("Item");
        table.Columns.Add("Name", typeof(string));
        table.Columns.Add("Count", typeof(int));
        table.Rows.Add("pen", 3);
        new FileCryptor().WriteXml(ds, file);

        DataSet back = new FileCryptor().ReadXml(file);
        Assert.Equal(typeof(int), back.Tables["Item"].Columns["Count"].DataType);
        Assert.Equal("pen", back.Tables["Item"].Rows[0]["Name"]);
        Assert.Equal(3, back.Tables["Item"].Rows[0]["Count"]);

        ds.WriteXml(plain, XmlWriteMode.WriteSchema);
        Assert.Equal("文件损坏！", Assert.Throws<Exception>(() => new FileCryptor().ReadXml(plain)).Message);
    }

    [Fact]
    public void EncryptoThenDecryptoRestoresTheFile()
    {
        string file = Path.Combine(dir, "data.txt");
        File.WriteAllText(file, "some plain text");
        FileCryptor cryptor = new FileCryptor();

        cryptor.Encrypto(file);
        Assert.NotEqual("some plain text", File.ReadAllText(file));
        cryptor.Decrypto(file);
        Assert.Equal("some plain text", File.ReadAllText(file));
    }

    [Fact]
    public void OwnKeyAndIVEncryptAndOnlyTheSameKeyReads()
    {
        string file = Path.Combine(dir, "own.xml");
        XmlDocument doc = Doc("<root>secret</root>");
        FileCryptor own = new FileCryptor();
        own.SetKey("0123456789abcdef");
        own.SetIV("fedcba9876543210");
        own.Write(ref doc, file);

        Assert.Equal("<root>secret</root>", own.Read(file).DocumentElement.OuterXml);
        Assert.Equal("文件损坏！", Assert.Throws<Exception>(() => new FileCryptor().Read(file)).Message);
        FileCryptor other = new FileCryptor();
        other.SetKey("abcdef0123456789");
        other.SetIV("fedcba9876543210");
        Assert.Equal("文件损坏！", Assert.Throws<Exception>(() => other.Read(file)).Message);
    }

    [Fact]
    public void AKeyOrIVOfTheWrongLengthMakesTheCryptorRefuse()
    {
        string file = Path.Combine(dir, "bad.xml");
        XmlDocument doc = Doc("<root />");
        FileCryptor badKey = new FileCryptor();
        badKey.SetKey("short");
        FileCryptor badIV = new FileCryptor();
        badIV.SetIV("12345678");

        Assert.Equal("写入失败！", Assert.Throws<Exception>(() => badKey.Write(ref doc, file)).Message);
        Assert.Equal("写入失败！", Assert.Throws<Exception>(() => badIV.Write(ref doc, file)).Message);
    }
}
