// Stand-in for the vendor's ServiceAPILib COM library: the log helper and the licence dongle
// utility. The log helper is real: every instance adds to the one log of the process, which can
// be written to a file. The dongle utility opens but holds no licence: every feature is off,
// licence content is never valid and update files are never accepted.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ServiceAPILib
{
    public enum LogStringType
    {
        LOGSTRINGTYPE_INFO,
        LOGSTRINGTYPE_ERROR
    }

    public enum LicenseFileStateInfo
    {
        LFS_LicenseCheckOK,
        LFS_LicenseFileError,
        LFS_NoLicenseFile,
        LFS_NoUpdateFile,
        LFS_FileSizeError,
        LFS_FileStructureError,
        LFS_UpdateIndexError
    }

    public interface IXMLDOMNode
    {
    }

    public interface ILogHelper
    {
        void PostString(LogStringType type, string text);
        void PostData(string name, object data);
        void ExportToFile(string path);
    }

    public class CoLogHelper : ILogHelper
    {
        static readonly List<string> lines = new List<string>();

        public void PostString(LogStringType type, string text)
        {
            lock (lines)
                lines.Add(type + ": " + text);
        }

        public void PostData(string name, object data)
        {
            byte[] bytes = data as byte[];
            PostString(LogStringType.LOGSTRINGTYPE_INFO, name + ": " + (bytes == null ? Convert.ToString(data) : Encoding.UTF8.GetString(bytes)));
        }

        public void Log(LogStringType type, string text)
        {
            PostString(type, text);
        }

        public void WriteScriptFileErrorToLog(string fileName, byte[] data)
        {
            PostString(LogStringType.LOGSTRINGTYPE_ERROR, fileName + ": " + BitConverter.ToString(data));
        }

        public void ExportToFile(string path)
        {
            lock (lines)
                File.WriteAllLines(path, lines);
        }
    }

    public class CoLogHelperClass : CoLogHelper
    {
    }

    public class CoSenselockUtility
    {
        public object deviceSerial { get; private set; }

        public LicenseFileStateInfo LicenseFileState => LicenseFileStateInfo.LFS_NoLicenseFile;

        public ushort LicenseFileUpdateIndex => 0;

        public bool Open(object serial)
        {
            deviceSerial = serial;
            return true;
        }

        public void Close()
        {
        }

        public bool IsFeatureEnabled(ushort feature)
        {
            return false;
        }

        public bool LicenseContentIsValid(object content)
        {
            return false;
        }

        public bool CheckLicense(object license)
        {
            return false;
        }

        public LicenseFileStateInfo CheckUpdateFile(IXMLDOMNode update)
        {
            return LicenseFileStateInfo.LFS_NoLicenseFile;
        }

        public void UploadUpdate(IXMLDOMNode update)
        {
        }
    }

    public class CoSenselockUtilityClass : CoSenselockUtility
    {
    }
}
