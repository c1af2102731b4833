namespace PrilaDex.BankTransfer.Service {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class ServicesRes {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811")]
        internal ServicesRes() {
        }
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("PrilaDex.BankTransfer.Service.ServicesRes", typeof(ServicesRes).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        internal static string Deinitialize_FBankAccount {
            get {
                return ResourceManager.GetString("Deinitialize_FBankAccount", resourceCulture);
            }
        }
        internal static string Deinitialize_FBankFileFormat {
            get {
                return ResourceManager.GetString("Deinitialize_FBankFileFormat", resourceCulture);
            }
        }
        internal static string Deinitialize_FBankOperations {
            get {
                return ResourceManager.GetString("Deinitialize_FBankOperations", resourceCulture);
            }
        }
        internal static string Deinitialize_FBankStatement {
            get {
                return ResourceManager.GetString("Deinitialize_FBankStatement", resourceCulture);
            }
        }
        internal static string Deinitialize_FBankSystem {
            get {
                return ResourceManager.GetString("Deinitialize_FBankSystem", resourceCulture);
            }
        }
        internal static string Initialize_FBankAccount {
            get {
                return ResourceManager.GetString("Initialize_FBankAccount", resourceCulture);
            }
        }
        internal static string Initialize_FBankFileFormat {
            get {
                return ResourceManager.GetString("Initialize_FBankFileFormat", resourceCulture);
            }
        }
        internal static string Initialize_FBankOperations {
            get {
                return ResourceManager.GetString("Initialize_FBankOperations", resourceCulture);
            }
        }
        internal static string Initialize_FBankStatement {
            get {
                return ResourceManager.GetString("Initialize_FBankStatement", resourceCulture);
            }
        }
        internal static string Initialize_FBankSystem {
            get {
                return ResourceManager.GetString("Initialize_FBankSystem", resourceCulture);
            }
        }
        internal static string Install_FBankAccount {
            get {
                return ResourceManager.GetString("Install_FBankAccount", resourceCulture);
            }
        }
        internal static string Install_FBankSystem {
            get {
                return ResourceManager.GetString("Install_FBankSystem", resourceCulture);
            }
        }
    }
}
