/*
 * Enumerations for the bank transfer service: operation kinds, flag sets for entry scope and
 * parameter features, source and target text encodings, escaping modes and transfer charge
 * options.
 */
using System;
using System.ComponentModel;

namespace PrilaDex.BankTransfer.Service
{
	public enum BankOperationType
	{
		// uznania
		C,
		// obciążenia
		D,
		// odwołania po stronie Banku
		RD,
		// odwołania po stronie klienta
		RC,
		empty
	}

    [Flags]
    public enum EntryScopeEnum
    {
        Database = 0,
        User = 1
    }
	
    /// <summary>
    /// Each feature is a distinct power of two, so features combine with bitwise OR; for example,
    /// ReadOnly | Password is 5.
    /// </summary>
    [Flags]
    public enum BankSystemParameterFeatureEnum
	{
        ReadOnly = 1,
        Hidden = 2,
        Password = 4,
        Event = 8
    }

	public enum SourceEncodingEnum
	{
		[Description("UTF8 with BOM")]
		UTF8_BOM = 0,
		[Description("UTF8 without BOM")]
		UTF8 = 1,
		[Description("Windows-1250")]
		Windows_1250 = 2,
		[Description("CP-852")]
		CP_852 = 3,
		[Description("ISO-8859-2")]
		ISO_8859_2 = 4,
		[Description("CP-790 Mazovia")]
		CP_790_Mazovia = 5
	}

	/// <summary>
	/// Matches the source encodings without Mazovia and with the same numeric values, so a shared
	/// value names the same encoding in both enums.
	/// </summary>
	public enum TargetEncodingEnum
	{
		[Description("UTF8 with BOM")]
		UTF8_BOM = 0,
		[Description("UTF8 without BOM")]
		UTF8 = 1,
		[Description("Windows-1250")]
		Windows_1250 = 2,
		[Description("CP-852")]
		CP_852 = 3,
		[Description("ISO-8859-2")]
		ISO_8859_2 = 4
	}

	public enum EscapeTypeEnum
	{
		EscapeNone,
		EscapeString,
		EscapeRegex
	}

    public enum TransferCharge
    {
        [Description("")]
        None,
        [Description("Koszty dzielone (SHA)")]
        SHA,
        [Description("Całkowicie przez odbiorcę (BEN)")]
        BEN,
        [Description("Całkowicie przez nadawcę (OUR)")]
        OUR
    }
}
