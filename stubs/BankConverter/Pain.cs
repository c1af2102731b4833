// Stand-in for the online bank converter service: checks the posted pain.001.001.12 JSON and converts it into
// pain.001.001.03 XML or Elixir-0 (PLI) records.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Newtonsoft.Json.Linq;

namespace BankConverter
{
    internal static class Pain
    {
        /// <summary>The errors of the message by field path; empty when it can be converted.</summary>
        public static Dictionary<string, List<string>> Validate(JObject pain)
        {
            var errors = new Dictionary<string, List<string>>();
            Action<string, string> add = (field, message) =>
            {
                if (!errors.TryGetValue(field, out var list)) errors[field] = list = new List<string>();
                list.Add(message);
            };
            Func<JToken, string, string> required = (parent, path) =>
            {
                var value = (string)parent?.SelectToken(path);
                return string.IsNullOrWhiteSpace(value) ? null : value;
            };

            var header = pain["groupHeader"];
            foreach (var field in new[] { "messageId", "creationDateTime", "numberOfTransactions", "initiatingParty.name" })
                if (required(header, field) == null) add("groupHeader." + field, "Pole jest wymagane.");

            var payments = pain["paymentInformation"] as JArray;
            if (payments == null || payments.Count == 0)
            {
                add("paymentInformation", "Brak informacji o płatnościach.");
                return errors;
            }
            int count = 0;
            decimal sum = 0;
            for (int p = 0; p < payments.Count; p++)
            {
                var payment = payments[p];
                var prefix = "paymentInformation[" + p + "].";
                foreach (var field in new[] { "paymentInformationId", "requestedExecutionDate.date", "debtor.name" })
                    if (required(payment, field) == null) add(prefix + field, "Pole jest wymagane.");
                if (Account(payment["debtorAccount"]) == null) add(prefix + "debtorAccount", "Brak numeru rachunku zleceniodawcy.");
                var transactions = payment["creditTransferTransactionInformation"] as JArray;
                if (transactions == null || transactions.Count == 0)
                {
                    add(prefix + "creditTransferTransactionInformation", "Brak transakcji.");
                    continue;
                }
                for (int t = 0; t < transactions.Count; t++)
                {
                    var tx = transactions[t];
                    var txPrefix = prefix + "creditTransferTransactionInformation[" + t + "].";
                    if (required(tx, "paymentId.endToEndId") == null) add(txPrefix + "paymentId.endToEndId", "Pole jest wymagane.");
                    if (!Regex.IsMatch(required(tx, "amount.instructedAmount.currency") ?? "", "^[A-Z]{3}$")) add(txPrefix + "amount.instructedAmount.currency", "Niepoprawny kod waluty.");
                    var amount = (decimal?)tx.SelectToken("amount.instructedAmount.value");
                    if (amount == null || amount <= 0) add(txPrefix + "amount.instructedAmount.value", "Kwota musi być większa od zera.");
                    if (required(tx, "creditor.name") == null) add(txPrefix + "creditor.name", "Pole jest wymagane.");
                    if (Account(tx["creditorAccount"]) == null) add(txPrefix + "creditorAccount", "Brak numeru rachunku odbiorcy.");
                    count++;
                    sum += amount ?? 0;
                }
            }
            if (required(header, "numberOfTransactions") is string number && number != count.ToString(CultureInfo.InvariantCulture))
                add("groupHeader.numberOfTransactions", "Liczba transakcji " + number + " różni się od liczby przelewów " + count + ".");
            var controlSum = (decimal?)header?["controlSum"];
            if (controlSum != null && controlSum != sum)
                add("groupHeader.controlSum", "Suma kontrolna " + controlSum.Value.ToString(CultureInfo.InvariantCulture) + " różni się od sumy kwot " + sum.ToString(CultureInfo.InvariantCulture) + ".");
            return errors;
        }

        /// <summary>pain.001.001.03 XML (Customer Credit Transfer Initiation).</summary>
        public static string ToPain00100103(JObject pain)
        {
            var header = pain["groupHeader"];
            var settings = new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false) };
            var text = new StringWriter();
            using (var xml = XmlWriter.Create(text, settings))
            {
                xml.WriteStartElement("Document", "urn:iso:std:iso:20022:tech:xsd:pain.001.001.03");
                xml.WriteStartElement("CstmrCdtTrfInitn");
                xml.WriteStartElement("GrpHdr");
                xml.WriteElementString("MsgId", (string)header["messageId"]);
                xml.WriteElementString("CreDtTm", ((DateTimeOffset)header["creationDateTime"]).ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture));
                xml.WriteElementString("NbOfTxs", (string)header["numberOfTransactions"]);
                if (header["controlSum"] != null) xml.WriteElementString("CtrlSum", Amount(header["controlSum"]));
                Party(xml, "InitgPty", header["initiatingParty"]);
                xml.WriteEndElement();
                foreach (var payment in pain["paymentInformation"])
                {
                    xml.WriteStartElement("PmtInf");
                    xml.WriteElementString("PmtInfId", (string)payment["paymentInformationId"]);
                    xml.WriteElementString("PmtMtd", (string)payment["paymentMethod"] ?? "TRF");
                    if (payment["batchBooking"] != null) xml.WriteElementString("BtchBookg", ((bool)payment["batchBooking"]) ? "true" : "false");
                    var transactions = payment["creditTransferTransactionInformation"];
                    xml.WriteElementString("NbOfTxs", transactions.Count().ToString(CultureInfo.InvariantCulture));
                    xml.WriteElementString("CtrlSum", Amount(transactions.Sum(t => (decimal)t.SelectToken("amount.instructedAmount.value"))));
                    xml.WriteElementString("ReqdExctnDt", Date(payment.SelectToken("requestedExecutionDate.date")));
                    Party(xml, "Dbtr", payment["debtor"]);
                    CashAccount(xml, "DbtrAcct", payment["debtorAccount"]);
                    Agent(xml, "DbtrAgt", payment["debtorAgent"]);
                    foreach (var tx in transactions)
                    {
                        xml.WriteStartElement("CdtTrfTxInf");
                        xml.WriteStartElement("PmtId");
                        if (tx.SelectToken("paymentId.instructionId") != null) xml.WriteElementString("InstrId", (string)tx.SelectToken("paymentId.instructionId"));
                        xml.WriteElementString("EndToEndId", (string)tx.SelectToken("paymentId.endToEndId"));
                        xml.WriteEndElement();
                        if (tx.SelectToken("paymentTypeInformation.categoryPurpose.code") is JToken purpose)
                        {
                            xml.WriteStartElement("PmtTpInf");
                            xml.WriteStartElement("CtgyPurp");
                            xml.WriteElementString("Cd", (string)purpose);
                            xml.WriteEndElement();
                            xml.WriteEndElement();
                        }
                        xml.WriteStartElement("Amt");
                        xml.WriteStartElement("InstdAmt");
                        xml.WriteAttributeString("Ccy", (string)tx.SelectToken("amount.instructedAmount.currency"));
                        xml.WriteString(Amount(tx.SelectToken("amount.instructedAmount.value")));
                        xml.WriteEndElement();
                        xml.WriteEndElement();
                        if (tx["chargeBearer"] != null) xml.WriteElementString("ChrgBr", (string)tx["chargeBearer"]);
                        Agent(xml, "CdtrAgt", tx["creditorAgent"]);
                        Party(xml, "Cdtr", tx["creditor"]);
                        CashAccount(xml, "CdtrAcct", tx["creditorAccount"]);
                        if (tx.SelectToken("remittanceInformation.unstructured") is JArray lines && lines.Count > 0)
                        {
                            xml.WriteStartElement("RmtInf");
                            foreach (var line in lines) xml.WriteElementString("Ustrd", Cut((string)line, 140));
                            xml.WriteEndElement();
                        }
                        xml.WriteEndElement();
                    }
                    xml.WriteEndElement();
                }
                xml.WriteEndElement();
                xml.WriteEndElement();
            }
            return text.ToString().Replace("encoding=\"utf-16\"", "encoding=\"UTF-8\"");
        }

        /// <summary>Elixir-0 (PLI): one record of 16 comma-separated fields per transfer, lines ended with CR LF.</summary>
        public static string ToElixir(JObject pain)
        {
            var records = new StringBuilder();
            foreach (var payment in pain["paymentInformation"])
            {
                var debtorAccount = Nrb(Account(payment["debtorAccount"]));
                foreach (var tx in payment["creditTransferTransactionInformation"])
                {
                    var creditorAccount = Nrb(Account(tx["creditorAccount"]));
                    var title = string.Join(" ", ((tx.SelectToken("remittanceInformation.unstructured") as JArray) ?? new JArray()).Select(l => (string)l));
                    var fields = new[]
                    {
                        "110",
                        Date(payment.SelectToken("requestedExecutionDate.date")).Replace("-", ""),
                        ((long)Math.Round((decimal)tx.SelectToken("amount.instructedAmount.value") * 100)).ToString(CultureInfo.InvariantCulture),
                        debtorAccount.Length == 26 ? debtorAccount.Substring(2, 8) : "",
                        "0",
                        Quote(debtorAccount),
                        Quote(creditorAccount),
                        Quote(Lines(NameAndAddress(payment["debtor"]))),
                        Quote(Lines(NameAndAddress(tx["creditor"]))),
                        "0",
                        creditorAccount.Length == 26 ? creditorAccount.Substring(2, 8) : "",
                        Quote(Lines(title)),
                        Quote(""),
                        Quote(""),
                        Quote("51"),
                        Quote(Cut((string)tx.SelectToken("paymentId.endToEndId"), 35))
                    };
                    records.Append(string.Join(",", fields)).Append("\r\n");
                }
            }
            return records.ToString();
        }

        private static string Account(JToken cashAccount)
        {
            var account = (string)cashAccount?.SelectToken("identification.iban") ?? (string)cashAccount?.SelectToken("identification.other.identification");
            return string.IsNullOrWhiteSpace(account) ? null : account.Replace(" ", "");
        }

        private static string Nrb(string account) => account != null && account.StartsWith("PL") ? account.Substring(2) : account ?? "";

        private static string NameAndAddress(JToken party)
        {
            var address = party?["postalAddress"];
            return string.Join(" ", new[] { (string)party?["name"], (string)address?["streetName"], (string)address?["postCode"], (string)address?["townName"] }.Where(s => !string.IsNullOrWhiteSpace(s)));
        }

        /// <summary>Text in at most 4 lines of 35 characters joined with '|', as Elixir-0 has them.</summary>
        private static string Lines(string text)
        {
            text = (text ?? "").Replace("\"", "").Replace("|", " ");
            var lines = new List<string>();
            for (int i = 0; i < text.Length && lines.Count < 4; i += 35) lines.Add(text.Substring(i, Math.Min(35, text.Length - i)));
            return string.Join("|", lines);
        }

        private static string Quote(string text) => "\"" + text + "\"";

        private static string Cut(string text, int length) => text == null || text.Length <= length ? text : text.Substring(0, length);

        private static string Amount(JToken value) => Amount((decimal)value);

        private static string Amount(decimal value) => value.ToString("0.00", CultureInfo.InvariantCulture);

        private static string Date(JToken value) => ((DateTime)value).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

        private static void Party(XmlWriter xml, string element, JToken party)
        {
            if (party == null) return;
            xml.WriteStartElement(element);
            if (party["name"] != null) xml.WriteElementString("Nm", Cut((string)party["name"], 140));
            var address = party["postalAddress"];
            if (address != null && address.Any())
            {
                xml.WriteStartElement("PstlAdr");
                foreach (var field in new[] { "streetName:StrtNm", "buildingNumber:BldgNb", "postCode:PstCd", "townName:TwnNm", "country:Ctry" })
                {
                    var names = field.Split(':');
                    if (address[names[0]] != null) xml.WriteElementString(names[1], (string)address[names[0]]);
                }
                xml.WriteEndElement();
            }
            xml.WriteEndElement();
        }

        private static void CashAccount(XmlWriter xml, string element, JToken cashAccount)
        {
            xml.WriteStartElement(element);
            xml.WriteStartElement("Id");
            if (cashAccount.SelectToken("identification.iban") is JToken iban)
                xml.WriteElementString("IBAN", (string)iban);
            else
            {
                xml.WriteStartElement("Othr");
                xml.WriteElementString("Id", Account(cashAccount));
                xml.WriteEndElement();
            }
            xml.WriteEndElement();
            if (cashAccount["currency"] != null) xml.WriteElementString("Ccy", (string)cashAccount["currency"]);
            xml.WriteEndElement();
        }

        private static void Agent(XmlWriter xml, string element, JToken agent)
        {
            var institution = agent?["financialInstitutionId"];
            if (institution == null) return;
            xml.WriteStartElement(element);
            xml.WriteStartElement("FinInstnId");
            if (institution["bicfi"] != null) xml.WriteElementString("BIC", (string)institution["bicfi"]);
            if (institution["clearingSystemMemberId"] is JToken member)
            {
                xml.WriteStartElement("ClrSysMmbId");
                xml.WriteStartElement("ClrSysId");
                xml.WriteElementString("Cd", (string)member.SelectToken("clearingSystemId.code"));
                xml.WriteEndElement();
                xml.WriteElementString("MmbId", (string)member["memberId"]);
                xml.WriteEndElement();
            }
            xml.WriteEndElement();
            xml.WriteEndElement();
        }
    }
}
