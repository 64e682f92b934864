namespace ML2Mini.Properties {
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal partial class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ML2Mini.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to DeviceData.
        /// </summary>
        internal static string addDeviceDataRootNode {
            get {
                return ResourceManager.GetString("addDeviceDataRootNode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Copy serial.
        /// </summary>
        internal static string copySerialLink {
            get {
                return ResourceManager.GetString("copySerialLink", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to &lt;?xml version="1.0" encoding="utf-8"?&gt;.
        /// </summary>
        internal static string deviceDataRootNodePrefix {
            get {
                return ResourceManager.GetString("deviceDataRootNodePrefix", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 0.
        /// </summary>
        internal static string devicePosDefault {
            get {
                return ResourceManager.GetString("devicePosDefault", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to DISCO.
        /// </summary>
        internal static string deviceSerialDefault {
            get {
                return ResourceManager.GetString("deviceSerialDefault", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error.
        /// </summary>
        internal static string errorCaption {
            get {
                return ResourceManager.GetString("errorCaption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Device .
        /// </summary>
        internal static string errorPrefix {
            get {
                return ResourceManager.GetString("errorPrefix", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to  not found. Please check the installation..
        /// </summary>
        internal static string installationCheck {
            get {
                return ResourceManager.GetString("installationCheck", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The update file has a wrong update index..
        /// </summary>
        internal static string invalidUpdateFileError {
            get {
                return ResourceManager.GetString("invalidUpdateFileError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to License OK.
        /// </summary>
        internal static string licenseCheckOK {
            get {
                return ResourceManager.GetString("licenseCheckOK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No license file.
        /// </summary>
        internal static string licenseFileEmpty {
            get {
                return ResourceManager.GetString("licenseFileEmpty", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to License file error.
        /// </summary>
        internal static string licenseFileError {
            get {
                return ResourceManager.GetString("licenseFileError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The dongle holds no license file..
        /// </summary>
        internal static string licenseFileMissingError {
            get {
                return ResourceManager.GetString("licenseFileMissingError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to  / update .
        /// </summary>
        internal static string licenseIndex {
            get {
                return ResourceManager.GetString("licenseIndex", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The license dongle could not be opened..
        /// </summary>
        internal static string licensePathError {
            get {
                return ResourceManager.GetString("licensePathError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error while opening the license dongle..
        /// </summary>
        internal static string licensePathException {
            get {
                return ResourceManager.GetString("licensePathException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to License file state:.
        /// </summary>
        internal static string licenseStatusCaption {
            get {
                return ResourceManager.GetString("licenseStatusCaption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The file could not be loaded..
        /// </summary>
        internal static string loadError {
            get {
                return ResourceManager.GetString("loadError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The update file is not valid..
        /// </summary>
        internal static string loadFileError {
            get {
                return ResourceManager.GetString("loadFileError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Log file.
        /// </summary>
        internal static string logFileSavedTitle {
            get {
                return ResourceManager.GetString("logFileSavedTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to /ML2Mini.log.
        /// </summary>
        internal static string logfile {
            get {
                return ResourceManager.GetString("logfile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Log file saved to .
        /// </summary>
        internal static string logfilesaved {
            get {
                return ResourceManager.GetString("logfilesaved", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to There is no serial to copy..
        /// </summary>
        internal static string noSerialToCopy {
            get {
                return ResourceManager.GetString("noSerialToCopy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to -.
        /// </summary>
        internal static string noValue {
            get {
                return ResourceManager.GetString("noValue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The update file is for another dongle..
        /// </summary>
        internal static string notSameDongleFileError {
            get {
                return ResourceManager.GetString("notSameDongleFileError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pick license update file.
        /// </summary>
        internal static string pickFileLink {
            get {
                return ResourceManager.GetString("pickFileLink", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Dongle serial:.
        /// </summary>
        internal static string safeSerialCaption {
            get {
                return ResourceManager.GetString("safeSerialCaption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Copied to the clipboard: .
        /// </summary>
        internal static string serialCopied {
            get {
                return ResourceManager.GetString("serialCopied", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Serial: .
        /// </summary>
        internal static string serialPrefix {
            get {
                return ResourceManager.GetString("serialPrefix", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to .
        /// </summary>
        internal static string serialSuffix {
            get {
                return ResourceManager.GetString("serialSuffix", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to TEMP.
        /// </summary>
        internal static string temparypath {
            get {
                return ResourceManager.GetString("temparypath", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Update file corrupt.
        /// </summary>
        internal static string updateFileCorrupt {
            get {
                return ResourceManager.GetString("updateFileCorrupt", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No update file.
        /// </summary>
        internal static string updateFileEmpty {
            get {
                return ResourceManager.GetString("updateFileEmpty", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The license was updated..
        /// </summary>
        internal static string updateSuccess {
            get {
                return ResourceManager.GetString("updateSuccess", resourceCulture);
            }
        }
    }
}
