using System;
using System.Collections.Generic;
using System.Linq;
using PrilaDex.Automation;
using Symfonia.Framework;
using Symfonia.Common.Defs;

namespace PrilaDex.BankTransfer.Service.Automation
{    
    /// <summary>
    /// Podstawowa klasa implementujaca wspolne metody na potrzeby harmonogramu.
    /// </summary>
    public abstract class BankExecutorBase<T> : Executor<T>            
    {
        /// <summary>
        /// Ogolna informacja o zakonczeniu pracy.
        /// </summary>
        protected string endInfo = AutomationRes.EndedCorrectly;
        /// <summary>
        /// Backs the scheduler's end report. It starts as the success text and is overwritten by
        /// HandleResult.
        /// </summary>
        protected override String _EndInfo { get { return endInfo; } }

        /// <summary>
        /// Sprawdz status podanego wyniku
        /// Ustaw informacje poczatkowa (endInfo)
        /// Rzuca wyjatek, jesli wynik jest z bledem
        /// </summary>       
        protected void HandleResult(IResult res)
        {
            // Ok resets the report to the success text. An error result builds a report and then
            // throws. Attention keeps the short result text. Any other state leaves endInfo
            // unchanged.
            if (res.State == EResultStatus.Ok)
            {
                endInfo = AutomationRes.EndedCorrectly;
            }
            else if (res.Error)
            {
                // ** Wyciagnij wyjątki walidacji
                string desc = null;
                var errorsDesc = res.GetErrors(true, typeof(ObjectValidationException));
                if (errorsDesc != null && errorsDesc.Length > 0)
                {
                    desc = string.Join(Environment.NewLine,
                        errorsDesc.Select(i => i.Message)).Trim();
                }
                
                // ** Wyciągnij infa ze wszystkich wyników końcówek ("Dokument - XYZ")
                string shortInfo = res.ToStringShort().Trim(' ', '\t', '\n', '\r', '.');
                // displayedLines starts with the summary lines. JoinNotShownLines adds to this
                // list, so a user info or validation message already shown, exactly or as "...:
                // line", is not repeated.
                List<string> displayedLines = new List<string>(SplitLines(shortInfo));
                string usersInfo = JoinNotShownLines(res.GetUsersInfos(Environment.NewLine), displayedLines);

                // ok, wyjatki walidacji rzadko sie gdzies dodaja w tym modelu, 
                // ale je dodaj, jak juz jest je jak obsluzyc
                desc = JoinNotShownLines(new string[] { desc }, displayedLines);
                
                // Blank parts are dropped so the report has no empty lines. For example, with the
                // summary "Dokument - X: brak konta" and the user info "brak konta", only the
                // summary is kept.
                endInfo = string.Join(Environment.NewLine,
                         new string[] { shortInfo, usersInfo, desc }.Where(s => !string.IsNullOrWhiteSpace(s)).ToArray());

                // ok, to ma być raport, a nie exception, ale inne automaty w PL też tak mają,
                // żeby harmonogram rozpoznał, że task się nie zakończył poprawnie.
                throw new BankTransferException(" " + endInfo);
            }
            else if (res.State == EResultStatus.Attention)
            {
                endInfo = res.ToStringShort();
            }
        }

        private static IEnumerable<string> SplitLines(string text)
        {
            // Null text gives no lines. Spaces, tabs and dots are trimmed, so "Brak konta."
            // matches "Brak konta".
            return (text ?? string.Empty).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => s.Trim(' ', '\t', '.'))
                .Where(s => s.Length > 0);
        }

        private static string JoinNotShownLines(IEnumerable<string> texts, List<string> shownLines)
        {
            var notShown = new List<string>();
            foreach (string line in texts.SelectMany(SplitLines))
            {
                if (!shownLines.Any(
                    shown => shown == line ||
                        shown.EndsWith(": " + line)))
                {
                    // The line is also added to shownLines, so a repeat within texts itself is
                    // skipped.
                    shownLines.Add(line);
                    notShown.Add(line);
                }
            }
            return string.Join(Environment.NewLine, notShown);
        }
    }
}
