/*
 * Small helpers of the main form. They map a category name to its id, write to the log grid,
 * relabel controls in the current language, and collect list items from the browser page. GetList
 * finds image-cut blocks whose markup contains a translate( transform and returns their parents;
 * GetDetail walks that list. Dispose frees the designer components before the base form.
 */
using Obsalin;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WebView2.DevTools.Dom;

namespace Obsalin
{
    public partial class FrmDoplimEc : FrmWithCallBack
    {
        /// <summary>
        /// A fixed chain of comparisons; a name that matches none of them gives an empty id.
        /// </summary>
        private string GetCategoryId(string Category)
        {
           string CategoryId = "";

            if (Category == Module1.SERT("", 649484097)) CategoryId = Module1.SERT("", 96428390);
            else if (Category == Module1.SERT("ẾẙẚẂẒẕẛẒẄ", 322707191)) CategoryId = Module1.SERT("", 1338378128);
            else if (Category == Module1.SERT("", 840649315)) CategoryId = Module1.SERT("", 1151232211);
            else if (Category == Module1.SERT("", 1107015358)) CategoryId = Module1.SERT("", 1984978202);
            else if (Category == Module1.SERT("", 1975558656)) CategoryId = Module1.SERT("", 701639916);
            else if (Category == Module1.SERT("ۄۨ۩۳ۦۤ۳ۨ۴", 54789767)) CategoryId = Module1.SERT("", 640907389);
            else if (Category == Module1.SERT("", 1479947658)) CategoryId = Module1.SERT("", 428798124);
            else if (Category == Module1.SERT("", 1622105172)) CategoryId = Module1.SERT("", 670843663);
            else if (Category == Module1.SERT("", 937457888)) CategoryId = Module1.SERT("⦱⦥⦤⦿⦣⧽⦽⦿⦤⦿⦣⧽⦩⧽⦲⦱⦢⦳⦿⦣⧽⦢⧽⧦", 2067081680);

          return CategoryId;
        }

        public void AddLog(string Message, string Category = "Info", bool AddToDebug = true)
        {
            // Does nothing while the Log grid does not exist. Otherwise it adds and shows the row,
            // and echoes it to the console when AddToDebug is true.
            Log?.AddData(ToolName, Message, Category, AddToDebug);
        }

        public void TranslateForm()
        {
            // Reads TranslationTexts.Current once. Call this again after the language changes so
            // the labels, tabs and both grids' headers follow.
            var T = TranslationTexts.Current;
            LblCategory.Text = T.Category;
            LblLimitResults.Text = T.LimitResults;
            LblData.Text = T.Data;
            LblSaveToList.Text = T.SaveToList;
            LblOptions.Text = T.Options;
            IsDebug.Text = T.IsDebug;
            IsLoadImages.Text = T.IsLoadImages;
            BtnProses.Text = T.Start;
            BtnContinue.Text = T.Continue;
            BtnExportToExcel.Text = T.ExportToExcel;
            BtnOtherOptions.Text = T.OtherOptions;
            BtnActions.Text = T.Actions;
            MnClearCache.Text = T.ClearCache;
            MnTest.Text = T.Test;

            TabProcess.Text = T.Process;
            TabResult.Text = T.Results;
            TabLogs.Text = T.Logs;

            Log?.Translate();
            Result?.Translate();
        }


        public async Task<List<HtmlElement>> GetList()
        {
            // Uses the shared browser when one exists; otherwise it asks clsBrowser for one.
            var Browser = Obsalin.clsBrowser.Browser ?? new Obsalin.clsBrowser().GetWebView();
            // Keeps only div.imgCut elements whose outer HTML contains translate(, takes each
            // one's parent, and drops elements that have no parent.
            var Elements = (await Browser.GetElementsAsync("div.imgCut"))
                                        .Where(element => element.OuterHTML.Contains("translate("))
                                        .Select(element => element.ParentElement)
                                        .Where(element => element != null)
                                        .ToList();

            return Elements;
        }

        public async void GetDetail()
        {            
            var Results = await GetList();

            foreach (HtmlElement Item in Results) 
            {
                // A cStatus of 99 hides the form, logs a message and leaves the loop.
                if (Program.cStatus == 99) 
                {
                    Hide();
                    AddLog("Selesai prosesnya.....");
                    break;
                }                
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Designer components such as TimerWaiting are released only on an explicit dispose,
            // never from a finalizer.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

    }
}
