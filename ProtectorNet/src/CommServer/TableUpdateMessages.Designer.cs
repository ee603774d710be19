namespace ProtectorNet {
    using System;
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    // The messages of the table update process sent to the realtime clients. The commit holds no
    // text for them, so each value in TableUpdateMessages.resx is its key.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class TableUpdateMessages {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal TableUpdateMessages() {
        }
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ProtectorNet.TableUpdateMessages", typeof(TableUpdateMessages).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string TableUpdateProcess_Comm_SendFailedPanelOffline {
            get {
                return ResourceManager.GetString("TableUpdateProcess_Comm_SendFailedPanelOffline", resourceCulture);
            }
        }
        
        internal static string TableUpdateProcess_Comm_SendFailedPanelOutOfDate {
            get {
                return ResourceManager.GetString("TableUpdateProcess_Comm_SendFailedPanelOutOfDate", resourceCulture);
            }
        }
        
        internal static string TableUpdateProcess_Comm_TableCommandCreateFailed {
            get {
                return ResourceManager.GetString("TableUpdateProcess_Comm_TableCommandCreateFailed", resourceCulture);
            }
        }
        
        internal static string TableUpdateProcess_Comm_TableCommandCreated {
            get {
                return ResourceManager.GetString("TableUpdateProcess_Comm_TableCommandCreated", resourceCulture);
            }
        }
        
        internal static string TableUpdateProcess_Comm_TableSendFailed {
            get {
                return ResourceManager.GetString("TableUpdateProcess_Comm_TableSendFailed", resourceCulture);
            }
        }
        
        internal static string TableUpdateProcess_Comm_TableSending {
            get {
                return ResourceManager.GetString("TableUpdateProcess_Comm_TableSending", resourceCulture);
            }
        }
        
        internal static string TableUpdateProcess_Comm_TableSent {
            get {
                return ResourceManager.GetString("TableUpdateProcess_Comm_TableSent", resourceCulture);
            }
        }
        
        internal static string TableUpdateProcess_Comm_UpdateComplete {
            get {
                return ResourceManager.GetString("TableUpdateProcess_Comm_UpdateComplete", resourceCulture);
            }
        }
        
        internal static string TableUpdateProcess_GatheringDataStarted {
            get {
                return ResourceManager.GetString("TableUpdateProcess_GatheringDataStarted", resourceCulture);
            }
        }
        
        internal static string TableUpdateProcess_GatheringTableComplete {
            get {
                return ResourceManager.GetString("TableUpdateProcess_GatheringTableComplete", resourceCulture);
            }
        }
        
        internal static string TableUpdateProcess_NotifyingCommServer {
            get {
                return ResourceManager.GetString("TableUpdateProcess_NotifyingCommServer", resourceCulture);
            }
        }
        
        internal static string TableUpdateProcess_Start {
            get {
                return ResourceManager.GetString("TableUpdateProcess_Start", resourceCulture);
            }
        }
        
        internal static string TableUpdateProcess_TableCreateFailedIOError {
            get {
                return ResourceManager.GetString("TableUpdateProcess_TableCreateFailedIOError", resourceCulture);
            }
        }
        
        internal static string TableUpdateProcess_TableCreationError {
            get {
                return ResourceManager.GetString("TableUpdateProcess_TableCreationError", resourceCulture);
            }
        }
        
        internal static string TableUpdateProcess_TableValidateFailed {
            get {
                return ResourceManager.GetString("TableUpdateProcess_TableValidateFailed", resourceCulture);
            }
        }
        
        internal static string TableUpdateProcess_TableValidated {
            get {
                return ResourceManager.GetString("TableUpdateProcess_TableValidated", resourceCulture);
            }
        }
    }
}
