namespace PrilaDex.BankTransfer.Resources.Messages {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class SperatoryRes {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811")]
        internal SperatoryRes() {
        }
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("PrilaDex.BankTransfer.Resources.Messages.SperatoryRes", typeof(SperatoryRes).Assembly);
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
        internal static string Operation_ReadRemovedStatement {
            get {
                return ResourceManager.GetString("Operation_ReadRemovedStatement", resourceCulture);
            }
        }
        internal static string Operation_RemoveBankOperations {
            get {
                return ResourceManager.GetString("Operation_RemoveBankOperations", resourceCulture);
            }
        }
        internal static string Operation_RemoveOperationsFromStatements {
            get {
                return ResourceManager.GetString("Operation_RemoveOperationsFromStatements", resourceCulture);
            }
        }
        internal static string Operation_RemoveStatements {
            get {
                return ResourceManager.GetString("Operation_RemoveStatements", resourceCulture);
            }
        }
    }
}
