// Stand-in for the online bank converter service (the "Serwis Bankowy" that BankService calls): a small HTTP server on
// 127.0.0.1. It serves the compatibility matrix from compatibility.json beside it and converts the posted
// pain.001.001.12 JSON into the target formats that file lists. Written from the callers (BankService, CompatibilityMatrix,
// BankServiceErrorHandling), not from the real service.
//
// Usage: mono BankConverter.exe [port] [--matrix FILE] [--busy N]
//   port          default 5080 (the host's App.config setting CloudDeclarationBaseUrl is http://127.0.0.1:5080)
//   --matrix FILE the compatibility matrix to serve instead of compatibility.json beside the exe
//   --busy N      the first N conversions answer 503 Service Unavailable with Retry-After: 1, as an overloaded service does
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BankConverter
{
    internal static class Program
    {
        private const string ApiPath = "/bankstatement-converter/api/v1";
        private static JObject matrix;
        private static int busy;

        private static int Main(string[] args)
        {
            int port = 5080;
            var matrixFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "compatibility.json");
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--busy" && i + 1 < args.Length) busy = int.Parse(args[++i]);
                else if (args[i] == "--matrix" && i + 1 < args.Length) matrixFile = Path.GetFullPath(args[++i]);
                else port = int.Parse(args[i]);
            }
            matrix = JObject.Parse(File.ReadAllText(matrixFile, Encoding.UTF8));

            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("BankConverter: http://127.0.0.1:" + port + ApiPath + " (" + matrixFile + ")");
            Console.Out.Flush();
            while (listener.IsListening)
            {
                var context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
            return 0;
        }

        private static void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var path = request.Url.AbsolutePath.TrimEnd('/');
            int status;
            string body;
            try
            {
                if (!Regex.IsMatch(request.Headers["Authorization"] ?? "", @"^Bearer BankService\.[0-9a-f]{32}$"))
                {
                    status = 401;
                    body = Problem("Unauthorized", "authorization", "Brak lub nieprawidłowy token Bearer.");
                }
                else if (request.HttpMethod == "GET" && path == ApiPath + "/banks/compatibility")
                {
                    status = 200;
                    body = matrix.ToString(Formatting.Indented);
                }
                else if (request.HttpMethod == "POST" && path == ApiPath + "/convert/payment")
                {
                    if (Interlocked.Decrement(ref busy) >= 0)
                    {
                        context.Response.AddHeader("Retry-After", "1");
                        status = 503;
                        body = Problem("Service Unavailable", null, null);
                    }
                    else
                    {
                        string text;
                        using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                            text = reader.ReadToEnd();
                        status = ConvertPayment(request.ContentType, text, out body);
                    }
                }
                else
                {
                    status = 404;
                    body = Problem("Not Found", null, null);
                }
            }
            catch (Exception ex)
            {
                status = 500;
                body = Problem("Internal Server Error", "exception", ex.Message);
            }
            Console.WriteLine(request.HttpMethod + " " + path + " -> " + status);
            var bytes = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = status;
            context.Response.ContentType = status == 200 && path.EndsWith("/compatibility") || status >= 400 ? "application/json; charset=utf-8" : "text/plain; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        /// <summary>An error body as the client reads it (BankServiceErrorHandling.GetResponseDetails): title and errors.</summary>
        private static string Problem(string title, string field, string message)
        {
            var problem = new JObject { ["title"] = title };
            if (field != null) problem["errors"] = new JObject { [field] = new JArray(message) };
            return problem.ToString(Formatting.None);
        }

        private static int ConvertPayment(string contentType, string text, out string body)
        {
            var form = ParseMultipart(contentType, text);
            var missing = new[] { "bankId", "sourceFormat", "targetFormat", "file" }.Where(f => !form.ContainsKey(f) || string.IsNullOrWhiteSpace(form[f])).ToList();
            if (missing.Count > 0)
            {
                body = Problem("One or more validation errors occurred.", missing[0], "Pole " + missing[0] + " jest wymagane.");
                return 400;
            }

            var bank = matrix.SelectToken("endpoints.payment.supportedBanks")?.FirstOrDefault(b => string.Equals((string)b["bankId"], form["bankId"], StringComparison.OrdinalIgnoreCase));
            var combination = bank?["supportedCombinations"]?.FirstOrDefault(c => !(bool)c["isDeprecated"]
                && string.Equals((string)c["sourceFormat"], form["sourceFormat"], StringComparison.OrdinalIgnoreCase)
                && string.Equals((string)c["targetFormat"], form["targetFormat"], StringComparison.OrdinalIgnoreCase));
            if (combination == null)
            {
                body = Problem("Unsupported bank format", "targetFormat", "Bank '" + form["bankId"] + "' nie obsługuje konwersji " + form["sourceFormat"] + " → " + form["targetFormat"] + ".");
                return 422;
            }

            JObject pain;
            try
            {
                pain = JObject.Parse(form["file"]);
            }
            catch (JsonException ex)
            {
                body = Problem("One or more validation errors occurred.", "file", "Niepoprawny JSON: " + ex.Message);
                return 400;
            }

            var errors = Pain.Validate(pain);
            if (errors.Count > 0)
            {
                body = new JObject { ["title"] = "One or more validation errors occurred.", ["errors"] = JObject.FromObject(errors) }.ToString(Formatting.None);
                return 400;
            }

            body = ((string)combination["targetFormat"]).ToLowerInvariant() == "elixir" ? Pain.ToElixir(pain) : Pain.ToPain00100103(pain);
            return 200;
        }

        /// <summary>The fields of a multipart/form-data body (all parts are text).</summary>
        private static Dictionary<string, string> ParseMultipart(string contentType, string text)
        {
            var form = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var boundary = Regex.Match(contentType ?? "", @"boundary=""?([^"";]+)""?").Groups[1].Value;
            if (boundary.Length == 0) return form;
            foreach (var part in text.Split(new[] { "--" + boundary }, StringSplitOptions.None))
            {
                int headerEnd = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                if (headerEnd < 0) continue;
                var name = Regex.Match(part.Substring(0, headerEnd), @"name=""?([^"";\r\n]+)""?", RegexOptions.IgnoreCase).Groups[1].Value;
                var value = part.Substring(headerEnd + 4);
                if (value.EndsWith("\r\n")) value = value.Substring(0, value.Length - 2);
                if (name.Length > 0) form[name] = value;
            }
            return form;
        }
    }
}
