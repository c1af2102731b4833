/*
 * Reads a count-and-currency field such as ":90C:" or ":90D:" into an intra-day document. The
 * inherited Parse(input) supplies the field text, and a regex splits it into count, three-letter
 * currency and amount. The two subclasses differ only in the field tag they pass to the base
 * constructor.
 */
using PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.Interfaces;
using PrilaDex.BankTransfer.Service;
using System;
using System.Text.RegularExpressions;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.FieldParsers
{
    public class Field90CDParser : ParsableField, IFieldParser<BankIntraDayDocument>
    {
        public int Count { get; set; }
        public string Currency { get; set; }
        public decimal Amount { get; set; }

        /// <summary>
        /// Unanchored, so Match takes the first matching run anywhere in the text, e.g.
        /// "12PLN1500,00" gives COUNT "12" and CURRENCY "PLN".
        /// </summary>
        protected Regex regex = new Regex(@"(?<COUNT>\d{1,5})(?<CURRENCY>[A-Z]{3})(?<AMOUNT>\d*([,\.]\d*)?)");

        public Field90CDParser(string[] fieldIds)
            : base(fieldIds)
        {
        }

        public void Parse(IBufferedTextReader input, BankIntraDayDocument statementDocument)
        {
            var priceStr = Parse(input);
            // Empty or non-matching text leaves the properties and the document unchanged.
            if (priceStr != String.Empty)
            {
                var match = regex.Match(priceStr);
                if (match.Success)
                {
                    // At most five digits, so Int32.Parse cannot overflow here.
                    Count = Int32.Parse(match.Groups["COUNT"].Value);
                    Currency = match.Groups["CURRENCY"].Value;
                    statementDocument.Currency = Currency;
                }
            }
        }
    }

    public class Field90CParser : Field90CDParser
    {
        public Field90CParser() : base(new string[] { ":90C:" }) { }
    }

    public class Field90DParser : Field90CDParser
    {
        public Field90DParser() : base(new string[] { ":90D:" }) { }
    }
}
