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
        FileStream fs = null;
        try
        {
            // File.Create overwrites any existing file. A failed save logs an error and leaves no
            // partly written file behind.
            fs = File.Create(fileName);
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
            if (fs != null)
            {
                fs.Dispose();
                File.Delete(fileName);
            }
            UnityEngine.Debug.LogError("ZipFileInfo.Save " + fileName + ":" + e.Message);
        }
    }
}
