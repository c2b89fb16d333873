using System.IO;
using ICSharpCode.SharpZipLib.Zip;

public class ZipFileInfo
{
    public string fileName;
    public byte[] data;

    public ZipFileInfo(string fileName, byte[] data)
    {
        this.fileName = fileName;
        this.data = data;
    }

    public void Save()
    {
        try
        {
            // File.Create overwrites any existing file; a missing parent directory makes it throw,
            // and the catch swallows that.
            FileStream fs = File.Create(fileName);
            fs.Write(data, 0, data.Length);
            if (fs != null)
            {
                fs.Close();
                fs.Dispose();
                fs = null;
            }
        }
        catch (System.Exception e)
        {

        }
    }
}
