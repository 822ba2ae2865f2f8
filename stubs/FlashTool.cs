// Stand-in for the controllers' flash tools, built as Flash/Flash147.exe (X4) and
// Flash/Flash156.exe (DL8). It takes `autostart serialnumber="..." flashfile="..."`, fails when
// the file is missing, and appends what it flashed to flash.log in its own folder.
using System;
using System.IO;
using System.Reflection;

static class FlashTool
{
    static int Main(string[] args)
    {
        string serialNumber = null, flashFile = null;
        foreach (string arg in args)
        {
            if (arg.StartsWith("serialnumber="))
                serialNumber = arg.Substring("serialnumber=".Length);
            else if (arg.StartsWith("flashfile="))
                flashFile = arg.Substring("flashfile=".Length);
        }
        if (string.IsNullOrEmpty(serialNumber) || flashFile == null || !File.Exists(flashFile.Replace('\\', Path.DirectorySeparatorChar)))
        {
            Console.Error.WriteLine("Nothing to flash: {0}", string.Join(" ", args));
            return 1;
        }
        string tool = Assembly.GetEntryAssembly().Location;
        File.AppendAllText(Path.Combine(Path.GetDirectoryName(tool), "flash.log"),
            string.Format("{0} serialnumber={1} flashfile={2}{3}", Path.GetFileName(tool), serialNumber, flashFile, Environment.NewLine));
        return 0;
    }
}
