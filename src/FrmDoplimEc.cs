/*
 * Hosts a WebView2 browser in a form and gathers results from a site by intercepting its XHR
 * responses through the DevTools Fetch domain. The shared Session object holds processing state,
 * category, target limit and result file, and the buttons, timers and browser callbacks all read
 * or change it. SetupBrowser builds the browser with automatic initialisation switched off and
 * wires its callbacks. OnBrowserInitiated applies URL filters, OnBrowserReady loads limits and
 * then initialises the form, and OnDriverInitiated opens a DevTools context, arms response
 * interception and starts a ScanWorker. Stop clears the processing flag and tears down the log,
 * results, driver and browser.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using System.Timers;
using System.Dynamic;
using System.Linq.Expressions;
using System.Windows.Forms;
using WebView2.DevTools.Dom;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Core.DevToolsProtocolExtension;
using Sunny.UI;
using Newtonsoft.Json.Linq;
using AngleSharp;
using AngleSharp.Dom;
using AngleSharp.Html.Parser;
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json;

#pragma warning disable 1591

namespace Obsalin
{
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public partial class FrmDoplimEc : FrmWithCallBack
    {
        public Account Account;
        public object FrmMenu;
        /// <summary>
        /// Written into every MyList row built by BtnAddList_Click, and passed to FrmOptDoplimEc
        /// and FrmMenu.ReloadTool.
        /// </summary>
        public int ToolId = 843;
        public string ToolCode = "", ToolName = "";
        /// <summary>
        /// Base URL. SetupBrowser appends a separator and the category id to build the opening
        /// page, and BtnAddList_Click appends each file's id part to build the row Url.
        /// </summary>
        public string UrlUtama = Module1.SERT("⢏⢓⢓⢗⢔⣝⣈⣈⢐⢐⢐⣉⢃⢈⢗⢋⢎⢊⣉⢂⢄", 399845607);
        private static string Url;
        public int CountNewMessage = 0;
        private AxLog Log;
        private AxScrape Result;
        private AppSession Session;
        private bool IsLastSessionNotCompleted = false;
        private DateTime LastUpdateSession = DateTime.Now;
        private List<string> LstStr = new List<string>();
        private readonly HtmlParser Parser = new HtmlParser();
        /// <summary>
        /// Fires every 30 seconds but starts disabled; in this file it is started only after a
        /// category change.
        /// </summary>
        private readonly System.Timers.Timer timerSaveSetting = new System.Timers.Timer() { Interval = 30000, Enabled = false };
        /// <summary>
        /// Starts disabled with a 3-second interval. OnTimerSaveToDb stops it while SaveToMyObsaLin
        /// runs and restarts it afterwards, so one save never runs over the next tick.
        /// </summary>
        private readonly System.Timers.Timer timerSaveToDb = new System.Timers.Timer() { Interval = 3000, Enabled = false };

        private IContainer components = null;
        private UISplitContainer MainContainer;
        private UITabControl Tab1;
        private TabPage TabProcess;
        private TabPage TabResult;
        private TabPage TabLogs;
        private UIButton BtnProses;
        private UICheckBox IsLoadImages;
        private UIButton BtnExportToExcel;
        private UILabel LblOptions;
        private UILabel LblLimitResults;
        private UITextBox LimitResults;
        private UILabel LblData;
        private UICheckBox IsDebug;
        private UIButton BtnActions;
        private UIProcessBar Progres;
        private UIButton BtnOtherOptions;
        private UIProgressIndicator Waiting;
        private System.Windows.Forms.Timer TimerWaiting;
        private UIComboBox Category;
        private UILabel LblCategory;
        private UIButton BtnContinue;
        private UILabel LblSaveToList;
        private UIComboTreeView SaveToList;
        private UISymbolButton BtnAddList;
        private UISymbolButton BtnRefreshList;
        private UIContextMenuStrip MnActions;
        private ToolStripMenuItem MnClearCache;
        private ToolStripMenuItem MnTest;

        /// <summary>
        /// Stores the account and menu form after the designer controls exist. The account later
        /// names the session folder, and both values are passed on to FrmOptDoplimEc.
        /// </summary>
        public FrmDoplimEc(Account account, object frmMenu)
        {
            InitializeComponent();
            this.Account = account;
            this.FrmMenu = frmMenu;
        }

        /// <summary>
        /// The same button starts and stops the run, chosen by Session.IsProcessing. A stop made
        /// here is also logged as a user stop.
        /// </summary>
        private void BtnProses_Click(object sender, EventArgs e)
        {
            if (Session.IsProcessing == false)
            {
                StartScrape();
            }
            else
            {
                StopScrape();
                AddLog(Sunny.UI.BaseConfig<TranslationTexts>.Current.StopByUser, Module1.SERT("홬홋홃홊", 650565157), true);
            }
        }

        private void BtnContinue_Click(object sender, EventArgs e)
        {
            // Invoke runs ApplyProcessingState on the UI thread, so the state change never touches
            // controls from another thread.
            Invoke(new Action(ApplyProcessingState));
        }

        /// <summary>
        /// Needs both a target list name and a Session.LimitFile; if either is empty, it shows a
        /// message and stops before touching the disk.
        /// </summary>
        private async void BtnAddList_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(this.SaveToList.Text))
            {
                NText.MsgBoxWanRunIndo(JNokaa.ESRT("⯉⮙⯱⮴⮏⯒⯱⮠⯊⯎⯢⯙⯣⮎⯗⯵⯩⯾⮋⯉⯵⯥⮃⯦⮿⯚⮴⯎⯧⮴⯞⯵"), R.MsgMyListEmpty);
                return;
            }

            if (string.IsNullOrEmpty(Session.LimitFile))
            {
                NText.MsgBoxWanRunIndo(JNokaa.ESRT("⯉⮙⯱⮴⮏⯒⯱⮠⯊⯎⯡⯜⯤⮏⯇⯵⯦⯁⮃⯅⯧⯅⮏⯗⯴⮤⮆⮵⯧"), R.MsgResultsEmpty);
                return;
            }

            var lst = new List<MyList>();
            // Lists result files in Result.GetPath() whose names are built from LimitFile, keeping
            // only each base name. Every base name is expected to hold at least three separated
            // parts.
            IEnumerable<string> fileLinkedProfile = from x in Directory.EnumerateFiles(Result.GetPath(), JNokaa.ESRT("⮅⮆⯛⯺⯐⮹⯖⮰⯕⯱⯑⯺⮿⯕⯱⯐⯺⮴⮽⯛⯃") + Session.LimitFile.Replace(JNokaa.ESRT("⮺⯕ ⮷⮲⮱⮶"), JNokaa.ESRT("⮉⮊⮊⮍⯱⮾⯣⮍⯲⯤⮍⯾⯣⮍⮗⮛⯬⯼⯨⯣⯪⯜⯨⯢⯤⯪⯜⯩⯢⯘⯜⯶⯥⯢⯨⯜⯛⯩⯩⮐⮜⯖⯣⯩⯮⯮⮔")))
                             select Path.GetFileNameWithoutExtension(x);

            foreach (string item in fileLinkedProfile)
            {
                // Traced example: base name "3<sep>profileA<sep>abc" gives Rank 3, ProfileName
                // "profileA", PicPath of the result path plus "abc" plus a suffix, and Url of
                // UrlUtama plus "abc". A non-numeric first part makes Convert.ToInt32 throw, and
                // fewer than three parts throws on indexing.
                string[] parts = item.Split(char.Parse(JNokaa.ESRT("⮃")));
                lst.Add(new MyList
                {
                    ToolId = ToolId,
                    Category = Session.Category,
                    Rank = Convert.ToInt32(parts[0]),
                    ProfileName = parts[1],
                    PicPath = Result.GetPath() + parts[2] + JNokaa.ESRT("⮡⮲⮶⮙⮮⮶⮸⯭⮮⮲⮶"),
                    Url = UrlUtama + parts[2],
                    Status = R.ByEntry,
                    UpdatedDate = DateTime.Now,
                    Category2 = 0
                });
            }

            // The rows are written in one call, then SetDataList reloads the lists so the new
            // entries show up. If no file matched, an empty range is passed.
            EntityHelper.UpsertRange(lst, JNokaa.ESRT("⮑⮬⯟⯽⯩⯤⯧⯣⮕⮡⯢⯨⯣⯪"));
            await SetDataList();
        }

        private async void BtnRefreshList_Click(object sender, EventArgs e)
        {
            // The waiting indicator wraps the forced reload. If SetDataList throws, HideWaiting is
            // not reached.
            BtnRefreshList.ShowWaiting();
            await SetDataList(true);
            BtnRefreshList.HideWaiting();
        }

        /// <summary>
        /// Export is handed entirely to the result scraper.
        /// </summary>
        private void BtnExportToExcel_Click(object sender, EventArgs e) => Result.ExportData(JNokaa.ESRT("⮽⮄⮻⮟⯘⯒⯟⯺⮿⯕⯧⯩⯩⯾"));

        /// <summary>
        /// Opens the actions menu directly under the button, at x 0 and y equal to the button
        /// height.
        /// </summary>
        private void BtnActions_Click(object sender, EventArgs e) => BtnActions.ShowContextMenuStrip(MnActions, 0, BtnActions.Height);

        private async void BtnOtherOptions_Click(object sender, EventArgs e)
        {
            BtnOtherOptions.ShowWaiting();
            // The short delay gives the waiting indicator a chance to paint before ShowDialog
            // blocks the UI thread.
            await ThreadingTasks.DelayUI(300);

            using var frm = new FrmOptDoplimEc(ToolId) { FrmMenu = FrmMenu, Account = Account };

            // When the options are accepted, the menu form reloads this tool and this form closes.
            // The cast expects FrmMenu to hold a FrmMenu instance.
            if (frm.ShowDialog() == DialogResult.OK)
            {
                ((FrmMenu)FrmMenu).ReloadTool(ToolId);
                Close();
            }

            BtnOtherOptions.HideWaiting();
        }

        /// <summary>
        /// Runs the DevTools command Network.clearBrowserCache with empty parameters. The menu item
        /// stays disabled until the call finishes, which prevents overlapping clears.
        /// </summary>
        private async void MnClearCache_Click(object sender, EventArgs e)
        {
            MnClearCache.Enabled = false;
            await Browser.WebView.CoreWebView2.CallDevToolsProtocolMethodAsync("Network.clearBrowserCache", "{}");
            MnClearCache.Enabled = true;
            NText.MsgBoxRunInfo(Sunny.UI.BaseConfig<TranslationTexts>.Current.ActionProcessed, JNokaa.ESRT("⮣⮬⯥⯢⮶⮥⮰⮔⯔⯻⯇⯋⯃⯦⯜⯨⯔⯨⯂⮒⯌⯷⯺⮃⯳⯚⯃⯪⯃⯊⯭⯞⯶⯚⯙⯱⯱⯻⯯⯲⮎⮦⯕⯰⯨⯜⯰"));
        }

        private void MnTest_Click(object sender, EventArgs e)     
        {
        }

        /// <summary>
        /// Halts result saving and locks the combo before switching category. The combo is not
        /// re-enabled here.
        /// </summary>
        private async void Category_SelectedIndexChanged(object sender, EventArgs e)
        {
            Result.StopSave = true;
            this.Waiting.Visible = false;
            Category.Enabled = false;

            await SetDataList();
            // The category id is stored only after the lists are reloaded. The database statement
            // then receives that id appended to its text, and both save timers restart afterwards.
            Session.Category = GetCategoryId(Category.Text);
            await NDb.ExecuteAsync(JNokaa.ESRT("⯳⯰⯱⯞⯸⯉⯷⯞⮑⯺⯞⯘⯳⯯⯚⯐⯨⯬⯀⯵⯲⯛⯙⯷⮅⯽⯙⯴⮬⮈⯧⯺⯤⯬⯮⮔⯝⯣⯞⯹⯘⯰⯗⮑⯺⯞⯘⯳⯯") + Session.Category);

            timerSaveToDb.Start();
            timerSaveSetting.Start();
        }

        private void LimitResults_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter in the limit box acts as a click on the process button. Handled keeps the key
            // from being processed further.
            if (e.KeyCode == Keys.Enter)
            {
                e.Handled = true;
                BtnProses_Click(this, e);
            }
        }

        private void LimitResults_TextChanged(object sender, EventArgs e)
        {
            // Empty or non-numeric text leaves the previous Session.TargetLimit unchanged.
            if (string.IsNullOrEmpty(LimitResults.Text) == false)
                if (StringHelper.IsNumber(LimitResults.Text)) Session.TargetLimit = Convert.ToInt32(LimitResults.Text);
        }

        private void IsDebug_CheckedChanged(object sender, EventArgs e)
        {
            // The flag always goes into the session. It goes into the browser config only once the
            // browser exists.
            Session.IsDebug = IsDebug.Checked;
            if (this.Browser != null) Browser.Cfg.IsDebug = IsDebug.Checked;
        }

        private void IsLoadImages_CheckedChanged(object sender, EventArgs e)
        {
            if (this.Browser != null) Browser.Cfg.IsAllowImages = IsLoadImages.Checked;
        }

        private void TimerWaiting_Tick(object sender, EventArgs e)
        {
            // The tick marshals to the UI thread to hide the indicator.
            Invoke(new Action(HideWaitingIndicator));
        }

        private void OnBrowserInitiated()
        {
            try
            {
                // Any exception from the Invoke, such as one thrown after the form handle is gone,
                // is ignored.
                Invoke(new Action(ApplyFilterUrls));
            }
            catch { }
        }

        private async void OnBrowserReady()
        {
            // The limits are loaded before Initialize runs. Exceptions from GetLimitResults fall
            // outside the try below.
            await GetLimitResults();
            try
            {
                this.Invoke(new Action(() => Initialize()));
            }
            catch (Exception ex)
            {
                AddLog(Module1.SERT("", 734879817) + ex.Message, Module1.SERT("ﲣﲔﲔﲉﲔ", 977468646), true);
            }
        }

        private async void OnDriverInitiated()
        {
            // The DevTools context is kept in Driver for page access. The protocol helper is used
            // separately for the Network and Fetch domains.
            Driver = await Browser.WebView.CoreWebView2.CreateDevToolsContextAsync();
            var helper = Browser.WebView.CoreWebView2.GetDevToolsProtocolHelper();
            await helper.Network.EnableAsync();

            // Both patterns pause only XHR requests and only at the Response stage, so the body is
            // available to Fetch_RequestPaused. Under the DevTools protocol, a paused request
            // waits until a Fetch continue or fulfil command is sent. The false argument leaves
            // auth challenges unhandled by Fetch.
            await helper.Fetch.EnableAsync(new[]
            {
                new Fetch.RequestPattern
                {
                    UrlPattern = JNokaa.ESRT("⮡⮙⮙⮪⮵⯐⯺⯣⯥⯵⯶⯩⯣⯶⯩⯊⯤⯦⯼⯅⯳⯋⯤⯩⯯⯇⯄⯛⯜⯞⯊⯰⯡⯇⯰⯂⯌⯋⯢⯨⯏⯥⯛⯚⯌⯤⯩⯛⯚⯮⯮⯮"),
                    RequestStage = "Response",
                    ResourceType = "XHR"
                },
                new Fetch.RequestPattern
                {
                    UrlPattern = JNokaa.ESRT("⮡⮙⮙⮪⮵⯐⯺⯣⯥⯵⯶⯩⯣⯶⯩⯊⯤⯦⯼⯅⯳⯋⯤⯩⯯⯇⯄⯛⯜⯞⯊⯮⯭⯟⯃⯕⯨⯹⯺⯽⯏⯚⯃⯨⯌⯛⯛⯜⯜⯋⯐⯐⯝⯃⯰⯋⯛⯄⯧⯜⯚⯟⯩⯁⯻⯜⯨⯡⯤⯍⯃⯭⯢⯥⯸⯫⯏⯤⯛⯭⯯⯰⯒⯵⯶⯷⯉⯜⯟⯥⯦⯲⯈⯴⯩⯰⯏⯩⯩⯨⯳⯜⯢⯁⯧⯢⯌⯚⯏⯱⯨⯟⯃⯴⯳⯑⯈⯢⯑⯬⯔⯗⯬⯦⯰⯓⯚⯕⯈⯷⯁⮰⮜⯨⯗⯚⯚⯣⯋⯕⯽⯜⯰⯸⯛⯚⯑⯩⯩⯕⮲⮲⯗⯱⯲⯾⯜⯞⯨⯯⯟⯎⯊⯣⯬⯈⯗⯢⯉⯜⯋⯲⯰⯏⯨⯯⯤⯔⮈⯧⯝⯱⯗⯊⯭⯠⯒⯗⯥⯍⯳⯣⯁⯊⯟⯝⯴⯧⯚⯙⯳⯎⯟⯛⯚⯘⯵⯡⯀⯒⯱⯑⯸⯇⯘⯀⯿⯚⯼⮆⮽⯉⯬⯤⯜⯛⯜⯽⯴⯱⯏⯱⯎⯟⯾⯏⯻⯹⯥⯠⯱⯜⯤⮈⯧⯝⯱⯗⯊⯭⯠⯒⯗⯥⯍⯯⯒⯺⯧⯗⯞⯜⯢⯲⯻⯁⯡⯛⯥⯴⯥⯛⯗⯤⯭⯂⯬⯡⯖⯟⯮⯚⯦⯋⯑⯞⯝⮗⯛⯦⯩⯦⯭⯰⯧⯘⯖⯫⯏⯨⯝⯴⯘⯩⯨⯤⯝⯽⯡⯀⯁⯇⯗⯎⯊⯱⯴⯮⯾⮆⯛⯝⯯⯖⯬⯧⯤⯱⯚⯬⯰⯨⯇⯵⯤⯽⯉⯛⯮⯻⯀⯣⯱⯎⯟⯘⯻⯜⯧⯚⯾⯣⯉⯒⯢⯞⯍⯧⯪⯱⯯⯵⯶⯘⯚⯢⯵⯜⯛⯨⯧⯢⯙⯣⯤⯞⯯⯞⯢⯩⯣⯱⯩⯱⯁⯤⯎⯊⮲⯝⯟⮮⯞⯥⯘⯤⯊⯠⯀⯲⯙⯛⯃⯾⯧⯘⯥⯨⯶⯐⯢⯝⯟⯤⯙⯴⯅⯘⮇⯱⯱⯨⯼⯗⯚⯴⯵⯝⯢⯀⯚⯘⯭⯯⯣⯣⯤⯦⮑⮮⯖⯱⯾⯀⮒⯢⯏⮃⮡⯢⯁⯩⯨⯡⯘⯜⯊⯣⯡⯄⯵⯟⯚⯳⯤⯎⯚⯬⯗⯐⯗⯧⯭⯧⯺⯲⯪⯯⯯⯚⯭⯚⯜⯱⯹⯵⯈⯳⯯⯱⯤⯨⯥⯢⯞⯚⯨⯜⯧⯤⯝⯖⯫⯮⯖⯠⯭⯕⯏⯊⯠⯸⯩⯨⯅⯩⯬⯢⯥⯝⯙⯗⯙⯥⯡⯁⯨⯔⯊⯐⯖⯔⯏⯑⯊⯗⯩⯡⯧⯌⯡⯯⯗⯝⯡⯌⯐⯔⯂⯕⯑⯗⯯⯙⯰⯯⯽⯜⯻⯤⯜⯊⯠⯁⯒⯓⯂⯔⯪⯐⯊⯢⯚⯚⯵⯥⯟⯛⯮⯱⯛⯄⯶"),
                    ResourceType = "XHR",
                    RequestStage = "Response"
                }
            }, false);

            // The handler is attached after Fetch is enabled. The worker then starts on the UI
            // thread, and any failure is logged together with the step the worker had reached.
            helper.Fetch.RequestPaused += Fetch_RequestPaused;
            ScanWorker worker = new ScanWorker();
            worker.Owner = this;
            worker.Step = 0;
            try
            {
                this.Invoke(new Action(worker.Start));
            }
            catch (Exception ex)
            {
                AddLog(string.Format(Module1.SERT("", 748451380), worker.Step, ex.Message), Module1.SERT("ᅢᅕᅕᅈᅕ", 1413746983), true);
            }
        }

        private void OnResponseFiltered(object sender, ObsalinEventArgs e)
        {
        }

        private void OnResultOpenUrl(object sender, string e)
        {
            // Navigates the embedded browser. The string must be an absolute URI, or the Uri
            // constructor throws.
            Browser.WebView.Source = new Uri(e);
        }

        private void OnTimerSaveToDb(System.Object source, EventArgs e)
        {
            try
            {
                timerSaveToDb.Stop();
                SaveToMyObsaLin();
            }
            catch { }
            finally
            {
                timerSaveToDb.Start();
            }
        }

        private void SetupBrowser()
        {
            int step = 0;
            try
            {
                step = 1;
                // Builds one browser profile folder per account from the account code and id, so
                // each account keeps its own cookies and cache.
                string sessionFolder = string.Concat(App.PathSessions, this.Account.Code, Module1.SERT("湥", 1716678216), this.Account.Id, Module1.SERT("\uE34A", 1140712214));
                string categoryId = GetCategoryId(Session.Category);
                string openingUrl = string.Concat(UrlUtama, Module1.SERT("\uE874", 247654491), categoryId);

                // Auto-initialisation of browser and driver is turned off, so creating the browser
                // does not start it; the Initiated, Ready and Driver callbacks wired below drive
                // the later stages.
                var config = new ObsalinBrowserConfig
                {
                    IsDefaultImageDetection = true,
                    SessionFolder = sessionFolder,
                    OpeningUrl = openingUrl,
                    AutoInitBrowser = false,
                    AutoInitDriver = false,
                    AutoOpenDevTools = false,
                    IsAllowImages = IsLoadImages.Checked,
                    DeleteFolderBeforeStart = false,
                    IsDebug = IsDebug.Checked
                };

                Browser = new AxBrowser(config);
                // The step value tells the error log how far setup got: 1 while building the
                // config and browser, 2 while wiring events, 3 while adding the WebView to the
                // left panel.
                step = 2;
                Browser.BrowserInitiated += OnBrowserInitiated;
                Browser.BrowserReady += OnBrowserReady;
                Browser.DriverInitiated += OnDriverInitiated;
                Browser.ResponseFiltered += OnResponseFiltered;
                step = 3;
                MainContainer.Panel1.Controls.Add(Browser.WebView);
            }
            catch (Exception ex)
            {
                AddLog(string.Format(Module1.SERT("", 559534050), step, ex.Message), Module1.SERT("幞幩幩年幩", 6118939), true);
            }
        }

        private void StopScrape()
        {
            // Only switches the UI to idle on the UI thread. Browser teardown is in Stop.
            Invoke(new Action(ApplyIdleState));
        }

        public void Stop()
        {
            // The processing flag is cleared first, and then the log, the result scraper, the
            // DevTools context and the browser are shut down in that order.
            Session.IsProcessing = false;
            this.Log?.Stop();
            Result?.Stop();
            Driver?.DisposeAsync();
            Browser?.DisposeBrowser();
        }

        public void ResetCount()
        {
            // Clears the new-message counter.
            CountNewMessage = 0;
        }
    }
}
