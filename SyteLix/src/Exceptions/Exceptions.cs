using System.ComponentModel;
using System.Globalization;
using System.Resources;
using System.Reflection;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Threading;

namespace SyteLix.Exceptions
{
    [GeneratedCode("DMKSoftware.CodeGenerators.Tools.StronglyTypedResourceBuilderEx", "2.7.0.0")]
    [DebuggerNonUserCode()]
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public class Exceptions
    {
        static ResourceManager _resourceManager;
        static object _internalSyncObject;
        static CultureInfo _resourceCulture;

        public Exceptions() { }

        public static object InternalSyncObject
        {
            get
            {
                if (object.ReferenceEquals(_internalSyncObject, null))
                {
                    object newObject = new object();
                    Interlocked.CompareExchange(ref _internalSyncObject, newObject, null);
                }
                return _internalSyncObject;
            }
        }
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        public static ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(_resourceManager, null))
                {
                    Monitor.Enter(InternalSyncObject);
                    try
                    {
                        if (object.ReferenceEquals(_resourceManager, null))
                            Interlocked.Exchange(ref _resourceManager, new ResourceManager("SyteLix.Exceptions.Exceptions", typeof(Exceptions).Assembly));
                    }
                    finally
                    {
                        Monitor.Exit(InternalSyncObject);
                    }
                }
                return _resourceManager;
            }
        }
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        public static CultureInfo Culture
        {
            get { return _resourceCulture; }
            set { _resourceCulture = value; }
        }

        public static string HEADER_DATA_RESTORATION_CANCELLED_BY_USER
        {
            get { return ResourceManager.GetString("HEADER_DATA_RESTORATION_CANCELLED_BY_USER", _resourceCulture); }
        }
        public static string HEADER_ERROR_APP_DATA_SOFTWARE_FILE_NOT_FOUND
        {
            get { return ResourceManager.GetString("HEADER_ERROR_APP_DATA_SOFTWARE_FILE_NOT_FOUND", _resourceCulture); }
        }
        public static string HEADER_ERROR_APP_DATA_SOFTWARE_FOLDER_EMPTY
        {
            get { return ResourceManager.GetString("HEADER_ERROR_APP_DATA_SOFTWARE_FOLDER_EMPTY", _resourceCulture); }
        }
        public static string HEADER_ERROR_FOLDER_BELOW_APP_DATA_NOT_FOUND
        {
            get { return ResourceManager.GetString("HEADER_ERROR_FOLDER_BELOW_APP_DATA_NOT_FOUND", _resourceCulture); }
        }
        public static string HEADER_ERROR_INVALID_CHECKSUM_BIN_MEMORY_FILE
        {
            get { return ResourceManager.GetString("HEADER_ERROR_INVALID_CHECKSUM_BIN_MEMORY_FILE", _resourceCulture); }
        }
        public static string HEADER_ERROR_INVALID_VERSION_FEEDER_BACKUP_FILE
        {
            get { return ResourceManager.GetString("HEADER_ERROR_INVALID_VERSION_FEEDER_BACKUP_FILE", _resourceCulture); }
        }
        public static string HEADER_ERROR_MISSING_DEF_FILE
        {
            get { return ResourceManager.GetString("HEADER_ERROR_MISSING_DEF_FILE", _resourceCulture); }
        }
        public static string HEADER_MESSAGE_BOX_CONNECTION_FAILED
        {
            get { return ResourceManager.GetString("HEADER_MESSAGE_BOX_CONNECTION_FAILED", _resourceCulture); }
        }
        public static string HEADER_WARNING_INVALID_NAME_SOFTWARE_FILE
        {
            get { return ResourceManager.GetString("HEADER_WARNING_INVALID_NAME_SOFTWARE_FILE", _resourceCulture); }
        }
        public static string TEXT_DATA_RESTORATION_CANCELLED_BY_USER
        {
            get { return ResourceManager.GetString("TEXT_DATA_RESTORATION_CANCELLED_BY_USER", _resourceCulture); }
        }
        public static string TEXT_ERROR_APP_DATA_SOFTWARE_FILE_NOT_FOUND
        {
            get { return ResourceManager.GetString("TEXT_ERROR_APP_DATA_SOFTWARE_FILE_NOT_FOUND", _resourceCulture); }
        }
        public static string TEXT_ERROR_APP_DATA_SOFTWARE_FOLDER_EMPTY
        {
            get { return ResourceManager.GetString("TEXT_ERROR_APP_DATA_SOFTWARE_FOLDER_EMPTY", _resourceCulture); }
        }
        public static string TEXT_ERROR_FOLDER_BELOW_APP_DATA_NOT_FOUND
        {
            get { return ResourceManager.GetString("TEXT_ERROR_FOLDER_BELOW_APP_DATA_NOT_FOUND", _resourceCulture); }
        }
        public static string TEXT_ERROR_INVALID_CHECKSUM_BIN_MEMORY_FILE
        {
            get { return ResourceManager.GetString("TEXT_ERROR_INVALID_CHECKSUM_BIN_MEMORY_FILE", _resourceCulture); }
        }
        public static string TEXT_ERROR_INVALID_VERSION_FEEDER_BACKUP_FILE
        {
            get { return ResourceManager.GetString("TEXT_ERROR_INVALID_VERSION_FEEDER_BACKUP_FILE", _resourceCulture); }
        }
        public static string TEXT_ERROR_MISSING_DEF_FILE
        {
            get { return ResourceManager.GetString("TEXT_ERROR_MISSING_DEF_FILE", _resourceCulture); }
        }
        public static string TEXT_MESSAGE_BOX_CONNECTION_FAILED
        {
            get { return ResourceManager.GetString("TEXT_MESSAGE_BOX_CONNECTION_FAILED", _resourceCulture); }
        }
        public static string TEXT_WARNING_INVALID_NAME_SOFTWARE_FILE
        {
            get { return ResourceManager.GetString("TEXT_WARNING_INVALID_NAME_SOFTWARE_FILE", _resourceCulture); }
        }
        public static string HEADER_ERROR_MISSING_DEF_FILEFormat(object arg0)
        {
            return string.Format(_resourceCulture, HEADER_ERROR_MISSING_DEF_FILE, arg0);
        }
        public static string TEXT_ERROR_APP_DATA_SOFTWARE_FILE_NOT_FOUNDFormat(object arg0, object arg1)
        {
            return string.Format(_resourceCulture, TEXT_ERROR_APP_DATA_SOFTWARE_FILE_NOT_FOUND, arg0, arg1);
        }
        public static string TEXT_ERROR_APP_DATA_SOFTWARE_FOLDER_EMPTYFormat(object arg0)
        {
            return string.Format(_resourceCulture, TEXT_ERROR_APP_DATA_SOFTWARE_FOLDER_EMPTY, arg0);
        }
        public static string TEXT_ERROR_FOLDER_BELOW_APP_DATA_NOT_FOUNDFormat(object arg0)
        {
            return string.Format(_resourceCulture, TEXT_ERROR_FOLDER_BELOW_APP_DATA_NOT_FOUND, arg0);
        }
        public static string TEXT_ERROR_INVALID_CHECKSUM_BIN_MEMORY_FILEFormat(object arg0, object arg1)
        {
            return string.Format(_resourceCulture, TEXT_ERROR_INVALID_CHECKSUM_BIN_MEMORY_FILE, arg0, arg1);
        }
        public static string TEXT_ERROR_INVALID_VERSION_FEEDER_BACKUP_FILEFormat(object arg0)
        {
            return string.Format(_resourceCulture, TEXT_ERROR_INVALID_VERSION_FEEDER_BACKUP_FILE, arg0);
        }
        public static string TEXT_ERROR_MISSING_DEF_FILEFormat(object arg0, object arg1)
        {
            return string.Format(_resourceCulture, TEXT_ERROR_MISSING_DEF_FILE, arg0, arg1);
        }
        public static string TEXT_WARNING_INVALID_NAME_SOFTWARE_FILEFormat(object arg0, object arg1)
        {
            return string.Format(_resourceCulture, TEXT_WARNING_INVALID_NAME_SOFTWARE_FILE, arg0, arg1);
        }
        public class ResourceNames
        {
            public const string HEADER_DATA_RESTORATION_CANCELLED_BY_USER = "HEADER_DATA_RESTORATION_CANCELLED_BY_USER";
            public const string HEADER_ERROR_APP_DATA_SOFTWARE_FILE_NOT_FOUND = "HEADER_ERROR_APP_DATA_SOFTWARE_FILE_NOT_FOUND";
            public const string HEADER_ERROR_APP_DATA_SOFTWARE_FOLDER_EMPTY = "HEADER_ERROR_APP_DATA_SOFTWARE_FOLDER_EMPTY";
            public const string HEADER_ERROR_FOLDER_BELOW_APP_DATA_NOT_FOUND = "HEADER_ERROR_FOLDER_BELOW_APP_DATA_NOT_FOUND";
            public const string HEADER_ERROR_INVALID_CHECKSUM_BIN_MEMORY_FILE = "HEADER_ERROR_INVALID_CHECKSUM_BIN_MEMORY_FILE";
            public const string HEADER_ERROR_INVALID_VERSION_FEEDER_BACKUP_FILE = "HEADER_ERROR_INVALID_VERSION_FEEDER_BACKUP_FILE";
            public const string HEADER_ERROR_MISSING_DEF_FILE = "HEADER_ERROR_MISSING_DEF_FILE";
            public const string HEADER_MESSAGE_BOX_CONNECTION_FAILED = "HEADER_MESSAGE_BOX_CONNECTION_FAILED";
            public const string HEADER_WARNING_INVALID_NAME_SOFTWARE_FILE = "HEADER_WARNING_INVALID_NAME_SOFTWARE_FILE";
            public const string TEXT_DATA_RESTORATION_CANCELLED_BY_USER = "TEXT_DATA_RESTORATION_CANCELLED_BY_USER";
            public const string TEXT_ERROR_APP_DATA_SOFTWARE_FILE_NOT_FOUND = "TEXT_ERROR_APP_DATA_SOFTWARE_FILE_NOT_FOUND";
            public const string TEXT_ERROR_APP_DATA_SOFTWARE_FOLDER_EMPTY = "TEXT_ERROR_APP_DATA_SOFTWARE_FOLDER_EMPTY";
            public const string TEXT_ERROR_FOLDER_BELOW_APP_DATA_NOT_FOUND = "TEXT_ERROR_FOLDER_BELOW_APP_DATA_NOT_FOUND";
            public const string TEXT_ERROR_INVALID_CHECKSUM_BIN_MEMORY_FILE = "TEXT_ERROR_INVALID_CHECKSUM_BIN_MEMORY_FILE";
            public const string TEXT_ERROR_INVALID_VERSION_FEEDER_BACKUP_FILE = "TEXT_ERROR_INVALID_VERSION_FEEDER_BACKUP_FILE";
            public const string TEXT_ERROR_MISSING_DEF_FILE = "TEXT_ERROR_MISSING_DEF_FILE";
            public const string TEXT_MESSAGE_BOX_CONNECTION_FAILED = "TEXT_MESSAGE_BOX_CONNECTION_FAILED";
            public const string TEXT_WARNING_INVALID_NAME_SOFTWARE_FILE = "TEXT_WARNING_INVALID_NAME_SOFTWARE_FILE";
        }
    }
}
