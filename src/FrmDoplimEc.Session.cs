/*
 * Keeps a run's state on disk and starts or saves runs. Load reads the saved session file for this
 * tool and account, or creates a new one. It builds the log and result grids and wires two
 * UI-thread timers, plus a save on closing. StartScrape locks the inputs, resets the paging
 * counters, marks the session as processing and starts the driver. SaveSession writes the grids
 * back into the session and serializes it to the same file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Web.WebView2.Core.DevToolsProtocolExtension;
using Newtonsoft.Json;
using Sunny.UI;

namespace Obsalin
{
    public partial class FrmDoplimEc
    {
        /// <summary>
        /// Concat adds no separator, so App.PathSessions must end with one. For example, ToolId 843
        /// and Account.Id 1 give the file name "843_1.json".
        /// </summary>
        private string SessionFile => string.Concat(App.PathSessions, ToolId, "_", Account.Id, ".json");

        private void FrmDoplimEc_Load(object sender, EventArgs e)
        {
            Session = File.Exists(SessionFile)
                ? JsonConvert.DeserializeObject<AppSession>(File.ReadAllText(SessionFile))
                : new AppSession(Account.Code, ToolName, new AppSettings());
            // Only a session saved with LastProcess equal to this fixed marker counts as
            // unfinished. CollectTargets and ScrollAndNextPage set LastProcess to "".
            IsLastSessionNotCompleted = Session.LastProcess == global::Module1.SERT("ঐলণওলণশা\u09BB", 335677911);
            // A loaded session never starts out processing, so the timers and the ScanWorker do
            // nothing until StartScrape runs.
            Session.IsProcessing = false;

            Log = new AxLog();
            TabLogs.Controls.Add(Log);
            Result = new AxScrape(Path.GetFileName(SessionFile));
            Result.OpenUrl += OnResultOpenUrl;
            TabResult.Controls.Add(Result);

            // With SynchronizingObject set to the form, the Elapsed handlers run on the UI thread
            // and can read the grids directly.
            timerSaveSetting.SynchronizingObject = timerSaveToDb.SynchronizingObject = this;
            timerSaveSetting.Elapsed += (s, a) =>
            {
                if (Session.IsProcessing) SaveSession(false);
            };
            timerSaveToDb.Elapsed += OnTimerSaveToDb;
            FormClosing += (s, a) => SaveSession(false);
            // Adding the timers to components makes the form dispose them along with itself.
            components.Add(timerSaveSetting);
            components.Add(timerSaveToDb);

            Category.Items.AddRange(new[] { Module1.SERT("ẾẙẚẂẒẕẛẒẄ", 322707191), Module1.SERT("ۄۨ۩۳ۦۤ۳ۨ۴", 54789767) });
            Category.SelectedIndex = 0;
            TranslateForm();
            SetupBrowser();
            Browser.InitBrowser();
        }

        private async void StartScrape()
        {
            Category.Enabled = false;
            LimitResults.Enabled = false;
            SaveToList.Enabled = false;
            BtnAddList.Enabled = false;
            BtnRefreshList.Enabled = false;
            BtnOtherOptions.Enabled = false;
            BtnActions.Enabled = false;
            BtnContinue.Visible = false;
            BtnExportToExcel.Visible = false;
            Progres.Visible = true;
            BtnProses.Text = BaseConfig<TranslationTexts>.Current.Stop;

            // Targets are reset here, but Session.Results and Logs are kept, so earlier results
            // stay in the grid.
            Session.Page = 1;
            Session.ScrollKe = 1;
            Session.Targets = new List<LeadTarget>();
            Session.IsStopScroll = false;
            Session.IsProcessing = true;
            timerSaveSetting.Enabled = true;
            timerSaveToDb.Enabled = true;
            await Browser.InitDriver(Browser.Cfg.OpeningUrl);
        }

        private void SaveSession(bool notify)
        {
            Session.SetData(Result.Datas, Log.Datas);
            // The file name of the results is recorded only when there is at least one result;
            // otherwise it is cleared.
            Session.LimitFile = Result.Datas.Count > 0 ? Result.FileName : "";
            // CreateDirectory does nothing when the folder already exists, so calling it on every
            // save is harmless.
            Directory.CreateDirectory(App.PathSessions);
            File.WriteAllText(SessionFile, JsonConvert.SerializeObject(Session));
            if (notify)
                UIMessageTip.ShowOk(BaseConfig<TranslationTexts>.Current.Successfully, -1, null, null, false);
        }

        /// <summary>Fills the list box with the lists kept in the database for this tool.</summary>
        private async Task SetDataList(bool notify = false)
        {
            // ToolId is passed as the @p0 parameter, not pasted into the SQL text. Only the table
            // name is built by concatenation.
            var lists = await NDb.QueryAsync("SELECT DISTINCT \"Category\" FROM \"" + JNokaa.ESRT("⮑⮬⯟⯽⯩⯤⯧⯣⮕⮡⯢⯨⯣⯪") + "\" WHERE \"ToolId\" = @p0", ToolId);
            SaveToList.Items.Clear();
            SaveToList.Items.AddRange(lists.ToArray());
            // The category box stays locked while a run is going on.
            Category.Enabled = !Session.IsProcessing;
            if (notify)
                UIMessageTip.ShowOk(BaseConfig<TranslationTexts>.Current.Successfully, -1, null, null, false);
        }

        /// <summary>Shows the session's target limit in the limit box.</summary>
        private Task GetLimitResults()
        {
            LimitResults.Text = Session.TargetLimit.ToString();
            return Task.CompletedTask;
        }

        /// <summary>Writes the new leads to the database and marks them saved.</summary>
        private void SaveToMyObsaLin()
        {
            // Rows with Progres below 2 are the unsaved ones. When IsSaveOnlyHasPhone is set, rows
            // without a phone are left out.
            var leads = Result.Datas.Where(x => x.Progres < 2 && (!Session.Cfg.IsSaveOnlyHasPhone || !string.IsNullOrEmpty(x.Phone))).ToList();
            // Rows are marked saved only when the upsert reports every row written. A partial
            // write leaves them all at their old Progres, so the next call sends them again.
            if (leads.Count > 0 && EntityHelper.UpsertRange(leads, "Leads") == leads.Count)
                leads.ForEach(x => x.Progres = 2);
        }

        private async void Fetch_RequestPaused(object sender, Fetch.RequestPausedEventArgs e)
        {
            // Each paused request is continued without any change.
            await ((Fetch)sender).ContinueRequestAsync(e.RequestId);
        }

        /// <summary>Starts the scan once the driver is there, when a run is on.</summary>
        private class ScanWorker
        {
            public FrmDoplimEc Owner;
            public int Step;

            public void Start()
            {
                // Step shows the path taken: 1 means it was started, and 2 means a run was on and
                // paging began.
                Step = 1;
                if (Owner.Session.IsProcessing)
                {
                    Step = 2;
                    Owner.ScrollAndNextPage();
                }
            }
        }
    }
}
