namespace PrilaDex.BankTransfer.Service {
    /// <summary>
    ///   Klasa zasobu wymagająca określenia typu itd.
    /// </summary>
    // Ta klasa została wygenerowana automatycznie przez klasę StronglyTypedResourceBuilder
    // narzędzia takiego jak ResGen lub Visual Studio.
    // Aby dodać lub usunąć członka, wystarczy zedytować plik .ResX, a następnie
    // ponownie uruchomić, używając opcji /str programu ResGen
    // z plikiem Strings.Designer.cs jako danymi wejściowymi.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class MessageResource {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal MessageResource() {
        }
        
        /// <summary>
        ///   Zwraca buforowane wystąpienie elementu ResourceManager używane przez tę klasę.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("PrilaDex.BankTransfer.Service.MessageResource", typeof(MessageResource).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Przesłania bieżącą właściwość CurrentUICulture bieżącego wątku dla wszystkich
        ///   przypadków przeszukiwania zasobów przy użyciu tej silnie typowanej klasy zasobu.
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
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do: Pole &apos;Numer decyzji&apos; może przyjmować tylko 13-znakowe łańcuchy cyfr.
        /// </summary>
        internal static string BadDecisionNumber {
            get {
                return ResourceManager.GetString("BadDecisionNumber", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do: Pole &apos;Numer Deklaracji&apos; może przyjmować tylko 21-znakowe łańcuchy znaków.
        /// </summary>
        internal static string BadDeclarationNumber {
            get {
                return ResourceManager.GetString("BadDeclarationNumber", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do: Pole &apos;Symbol formularza&apos; może przyjmować tylko 4-znakowe łańcuchy cyfr.
        /// </summary>
        internal static string BadFormSymbol {
            get {
                return ResourceManager.GetString("BadFormSymbol", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do: Pole &apos;Identyfikator płatnika&apos; dla tego typu identyfikacji ma wartość &quot;NIP&quot;. Pole to może przyjmować max. 10-znakowe I-cyfrowe łańcuchy cyfr.
        /// </summary>
        internal static string BadNIPIdentifier {
            get {
                return ResourceManager.GetString("BadNIPIdentifier", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do: Pole &apos;Identyfikacja zobowiązania&apos; może przyjmować tylko 1-znakowe łańcuchy cyfr ze zbioru {1..4}.
        /// </summary>
        internal static string BadObligationIdentification {
            get {
                return ResourceManager.GetString("BadObligationIdentification", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do: Pole &apos;Identyfikator płatnika&apos; może przyjmować tylko 17-znakowe łańcuchy znaków.
        /// </summary>
        internal static string BadPayerIdentifier {
            get {
                return ResourceManager.GetString("BadPayerIdentifier", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do: Pole &apos;Identyfikator płatnika&apos; może przyjmować tylko 17-znakowe łańcuchy znaków lub Id. typu NIP.
        /// </summary>
        internal static string BadPayerIdentifierType {
            get {
                return ResourceManager.GetString("BadPayerIdentifierType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do: Pole &apos;Rodzaj płatności&apos; może przyjmować tylko 2-znakowe łańcuchy cyfr.
        /// </summary>
        internal static string BadPaymentType {
            get {
                return ResourceManager.GetString("BadPaymentType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do: Okres zapłaty podatku ma nieprawidłowy format rrrrnn.
        /// </summary>
        internal static string BadPeriodFormatUS {
            get {
                return ResourceManager.GetString("BadPeriodFormatUS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do: Okres zapłaty należności ma nieprawidłowy format mmrrrr.
        /// </summary>
        internal static string BadPeriodFormatZUS {
            get {
                return ResourceManager.GetString("BadPeriodFormatZUS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do: Pole &apos;Rodzaj okresu&apos; może przyjmować tylko 1 znak ze zbioru (M,Q,K,R,P).
        /// </summary>
        internal static string BadPeriodType {
            get {
                return ResourceManager.GetString("BadPeriodType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do: Pole &apos;Identyfikator podmiotu&apos; może przyjmować tylko 15-znakowe łańcuchy cyfr.
        /// </summary>
        internal static string BadPrincipalIdentifier {
            get {
                return ResourceManager.GetString("BadPrincipalIdentifier", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do: Pole &apos;Identyfikator podmiotu&apos; może przyjmować tylko 7-znakowe, lub 15-znakowe łańcuchy cyfr.
        /// </summary>
        internal static string BadPrincipalIdentifierType {
            get {
                return ResourceManager.GetString("BadPrincipalIdentifierType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do: Pole &apos;Numer referencyjny&apos; może zawierać tylko cyfry.
        /// </summary>
        internal static string BadReferenceNumber {
            get {
                return ResourceManager.GetString("BadReferenceNumber", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do: Nie można usunąć rachunku używanego w dokumentach (na liście są tylko rachunki, które nie są używane w żadnym dokumencie).
        /// </summary>
        internal static string CannotRemoveAccountUsedInDocs {
            get {
                return ResourceManager.GetString("CannotRemoveAccountUsedInDocs", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do: Nie można usunąć elementu używanego w dokumentach. Aby usunąć element należy usunąć wszystkie dokumenty przed usunięciem elementu.
        /// </summary>
        internal static string CannotRemoveElementUsedInDocs {
            get {
                return ResourceManager.GetString("CannotRemoveElementUsedInDocs", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do: Pole &quot;{0}&quot; może przyjmować tylko od 1 do 3 znaków.
        /// </summary>
        internal static string StringLengthCantExceed3 {
            get {
                return ResourceManager.GetString("StringLengthCantExceed3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do: Długość pierwszego wiersza pola &apos;Odbiorca&apos; przekracza {0}..
        /// </summary>
        internal static string StringLine1LengthCantExceed3 {
            get {
                return ResourceManager.GetString("StringLine1LengthCantExceed3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do: Pole &apos;Odbiorca&apos; zawiera więcej niż tylko jeden wiersz.
        /// </summary>
        internal static string StringLine2LengthCantExceed3 {
            get {
                return ResourceManager.GetString("StringLine2LengthCantExceed3", resourceCulture);
            }
        }
    }
}
