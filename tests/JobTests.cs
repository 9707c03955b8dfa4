/*
 * End-to-end tests that drive the real FrmMenu and its tool window through Harness. Each test
 * opens a host on a fresh sessions folder and works on controls, which it finds by their private
 * field names, on the window thread. It then checks the log, the session, the saved JSON, the
 * database and the pages the site served. A click that opens a modal window goes through Post, and
 * Answer or Dialog then handles that window, because Ui would block until it closes.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using MiniExcelLibs;
using Newtonsoft.Json;
using Sunny.UI;
using Xunit;
using static Obsalin.Tests.Harness;

namespace Obsalin.Tests
{
    public class JobTests
    {
        private static readonly TranslationTexts T = TranslationTexts.Current;

        /// <summary>
        /// Copies the entries on the window thread, so assertions never read the list while the
        /// tool is adding to it.
        /// </summary>
        private static List<Log> Logs(FrmDoplimEc tool) => Ui(() => F<AxLog>(tool, "Log").Datas.ToList());

        /// <summary>
        /// Runs the query on the thread pool and blocks the test thread until its rows arrive.
        /// </summary>
        private static List<string> Rows(string sql) => Task.Run(() => NDb.QueryAsync(sql)).Result;

        private static AppSession Session(FrmDoplimEc tool) => F<AppSession>(tool, "Session");

        /// <summary>
        /// For example, NewLead("detail1.html") gives Url Site + "detail1.html", with ExtId and
        /// Name both "detail1.html" and no phone.
        /// </summary>
        private static Lead NewLead(string page, string phone = null) => new Lead { Url = Site + page, ExtId = page, Name = page, Phone = phone };

        [Fact]
        public void Start_shows_the_tool_on_the_sites_first_page_ready_to_start()
        {
            var host = OpenHost();
            Assert.Equal("Listings - page 1", Ui(() => F<AxBrowser>(host.Tool, "Browser").WebView.CoreWebView2.DocumentTitle));
            Assert.Contains(Logs(host.Tool), l => l.Message == T.ReadyToStart);
            Close(host);
        }

        [Fact]
        public void A_run_goes_through_both_list_pages_and_ends_idle()
        {
            var host = OpenHost();
            var tool = host.Tool;
            // The chained assignment sets both maximum intervals to 1, because an assignment's
            // value is the value assigned.
            Ui(() => Session(tool).Cfg.IntervalNextPageMax = Session(tool).Cfg.IntervalListMax = 1);
            Ui(() => F<Button>(tool, "BtnProses").PerformClick());
            // The button already reads Stop right after the click, before the run finishes.
            Assert.Equal(T.Stop, Ui(() => F<Button>(tool, "BtnProses").Text));
            // The run's completion box appears only once both list pages are done, so each check
            // after this sees the finished run.
            Answer("OK");
            // Requests holds paths without their query, so a load of page2.html?c= is recorded as
            // /page2.html.
            Assert.Contains("/page2.html", Requests);
            Assert.Contains(Logs(tool), l => l.Message == T.GoToPage + " 2");
            // The Completed text carries a $PluginName placeholder, which is filled with the
            // tool's name.
            Assert.Contains(Logs(tool), l => l.Message == T.Completed.Replace("$PluginName", tool.ToolName));
            Assert.Equal(T.Start, Ui(() => F<Button>(tool, "BtnProses").Text));
            Assert.False(Session(tool).IsProcessing);
            Close(host);
        }

        [Fact]
        public void Stop_during_a_run_returns_to_idle()
        {
            var host = OpenHost();
            var button = F<Button>(host.Tool, "BtnProses");
            // Two clicks in a row: the first starts a run and the second stops it.
            Ui(() => button.PerformClick());
            Ui(() => button.PerformClick());
            Assert.Equal(T.Start, Ui(() => button.Text));
            Assert.False(Session(host.Tool).IsProcessing);
            Assert.Contains(Logs(host.Tool), l => l.Message == T.StopByUser);
            Close(host);
        }

        [Fact]
        public void An_unfinished_run_resumes_into_results_and_database()
        {
            string sessions = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "obsalin-resume-" + System.Guid.NewGuid())).FullName + "/";
            // The session is written under 843_1.json, the same file name the settings test reads
            // back, so the host finds an unfinished run with two targets when it opens.
            var saved = new AppSession("local", "DoplimEc", new AppSettings { IntervalDetailMax = 1 })
            {
                LastProcess = global::Module1.SERT("ঐলণওলণশা\u09BB", 335677911),
                Targets = { new LeadTarget("1", "Flat", Site + "detail1.html", "", ""), new LeadTarget("2", "House", Site + "detail2.html", "", "") },
            };
            File.WriteAllText(sessions + "843_1.json", JsonConvert.SerializeObject(saved));
            var host = OpenHost(sessions);
            // Accepts the host's question about the unfinished run.
            Answer("Yes");
            Until(() => F<Control>(host.Tool, "BtnContinue").Visible);
            // Posted, because the click ends in a message box that Answer has to close.
            Post(() => F<Button>(host.Tool, "BtnContinue").PerformClick());
            Answer("OK");
            // Both targets were read from their detail pages, saved to the database and removed
            // from the session file.
            Assert.Equal(new[] { "Flat", "House" }, Ui(() => F<AxScrape>(host.Tool, "Result").Datas.Select(l => l.Name).ToArray()));
            Assert.Equal(2, Rows("SELECT Url FROM Leads").Count);
            Assert.Empty(JsonConvert.DeserializeObject<AppSession>(File.ReadAllText(sessions + "843_1.json")).Targets);
            Close(host);
        }

        [Fact]
        public void The_database_timer_leaves_out_leads_without_a_phone_when_asked()
        {
            var host = OpenHost();
            var result = F<AxScrape>(host.Tool, "Result");
            Ui(() => Session(host.Tool).Cfg.IsSaveOnlyHasPhone = true);
            // Only the first lead has a phone, so IsSaveOnlyHasPhone lets the database timer save
            // it alone.
            Ui(() => result.AddData(NewLead("detail1.html", "020 7946 0000")));
            Ui(() => result.AddData(NewLead("detail2.html")));
            // Progres 2 marks a lead saved; the second lead keeps 0 because it was left out.
            Until(() => result.Datas[0].Progres == 2, 10);
            Assert.Equal(new[] { Site + "detail1.html" }, Rows("SELECT Url FROM Leads"));
            Assert.Equal(0, result.Datas[1].Progres);
            Close(host);
        }

        [Fact]
        public void Settings_confirmed_are_kept_and_a_blocked_address_is_not_loaded()
        {
            var host = OpenHost();
            // Posted, because the settings dialog is modal.
            Post(() => F<Button>(host.Tool, "btnLoadSetting").PerformClick());
            var dialog = Dialog<FrmDoplimEcSetting>();
            Ui(() =>
            {
                F<TextBox>(dialog, "IntervalDetailMax").Text = "7";
                F<TextBox>(dialog, "Password").Text = "secret";
                F<TextBox>(dialog, "FilterUrls").Text = "*detail2*";
                ((Button)dialog.AcceptButton).PerformClick();
            });
            // Confirming reloads the tool. The wait ends when the browser is placed in a window
            // again and a second ready entry has been logged.
            Until(() => F<AxBrowser>(host.Tool, "Browser").WebView.Parent != null && Logs(host.Tool).Count(l => l.Message == T.ReadyToStart) == 2);
            var saved = JsonConvert.DeserializeObject<AppSession>(File.ReadAllText(App.PathSessions + "843_1.json")).Cfg;
            Assert.Equal(7, saved.IntervalDetailMax);
            Assert.Equal("*detail2*", saved.FilterUrls);
            // The password is not stored as typed; DecryptRSA with App.AuthorPubKey turns the
            // stored value back into the text.
            Assert.Equal("secret", saved.Password.DecryptRSA(App.AuthorPubKey));
            var browser = F<AxBrowser>(host.Tool, "Browser");
            // Only the task is created on the window thread. Waiting on it from the test thread
            // leaves the window thread free to run the navigation's events.
            Ui(() => browser.NavigateAndWaitAsync(Site + "detail2.html", 5000)).Wait();
            // The *detail2* filter blocked the load, so the first list page is still shown.
            Assert.Equal("Listings - page 1", Ui(() => browser.WebView.CoreWebView2.DocumentTitle));
            Close(host);
        }

        [Fact]
        public void Settings_cancelled_leave_the_session_as_it_was()
        {
            var host = OpenHost();
            string before = JsonConvert.SerializeObject(Session(host.Tool).Cfg);
            Post(() => F<Button>(host.Tool, "btnLoadSetting").PerformClick());
            var dialog = Dialog<FrmDoplimEcSetting>();
            Ui(() =>
            {
                F<TextBox>(dialog, "IntervalListMin").Text = "4";
                // Neither the typed value nor the reset may reach the session once the dialog is
                // cancelled.
                F<Button>(dialog, "BtnReset").PerformClick();
                ((Button)dialog.CancelButton).PerformClick();
            });
            Until(() => !dialog.Visible);
            Assert.Equal(before, JsonConvert.SerializeObject(Session(host.Tool).Cfg));
            Close(host);
        }

        [Fact]
        public void Export_writes_a_workbook_row_for_each_lead()
        {
            var host = OpenHost();
            var result = F<AxScrape>(host.Tool, "Result");
            Ui(() => result.AddData(NewLead("detail1.html")));
            Ui(() => result.AddData(NewLead("detail2.html")));
            Post(() => F<Button>(host.Tool, "BtnExportToExcel").PerformClick());
            // The box's text is the path of the written workbook.
            string file = Answer("OK");
            // MiniExcel maps the first row's headers to Lead properties, so the workbook holds one
            // row per lead, in the order the leads were added.
            Assert.Equal(new[] { Site + "detail1.html", Site + "detail2.html" }, MiniExcel.Query<Lead>(file).Select(l => l.Url));
            Close(host);
        }

        [Fact]
        public void Save_to_list_without_a_list_warns_and_writes_nothing()
        {
            var host = OpenHost();
            Ui(() => F<AxScrape>(host.Tool, "Result").AddData(NewLead("detail1.html")));
            Post(() => F<Button>(host.Tool, "BtnAddList").PerformClick());
            Assert.Equal(R.MsgMyListEmpty, Answer("OK"));
            // sqlite_master lists every table, so an empty result means that nothing at all was
            // created.
            Assert.Empty(Rows("SELECT name FROM sqlite_master"));
            Close(host);
        }

        [Fact]
        public void Changing_the_category_keeps_the_window_working_and_starts_the_save_timers()
        {
            var host = OpenHost();
            Ui(() => F<ComboBox>(host.Tool, "Category").SelectedIndex = 1);
            // The box is disabled while the change is handled; once it is enabled again, the
            // timers are checked.
            Until(() => F<Control>(host.Tool, "Category").Enabled);
            Assert.True(F<System.Timers.Timer>(host.Tool, "timerSaveToDb").Enabled);
            Assert.True(F<System.Timers.Timer>(host.Tool, "timerSaveSetting").Enabled);
            Close(host);
        }

        [Fact]
        public void A_double_click_on_a_result_opens_it_in_the_browser()
        {
            var host = OpenHost();
            var result = F<AxScrape>(host.Tool, "Result");
            Ui(() => result.AddData(NewLead("detail2.html")));
            // Calls the protected handler directly for row 0, column 0, the single lead added.
            Ui(() => Call(result, "OnCellDoubleClick", new DataGridViewCellEventArgs(0, 0)));
            // The title of detail2.html, which shows that the browser followed the lead's Url.
            Until(() => F<AxBrowser>(host.Tool, "Browser").WebView.CoreWebView2.DocumentTitle == "House in Leeds");
            Close(host);
        }

        [Fact]
        public void Clear_cache_tells_the_user_it_is_done()
        {
            var host = OpenHost();
            Post(() => F<ToolStripMenuItem>(host.Tool, "MnClearCache").PerformClick());
            Assert.Equal(T.ActionProcessed, Answer("OK"));
            Close(host);
        }

        [Fact]
        public void Other_options_confirmed_reload_the_tool_on_the_new_address()
        {
            var host = OpenHost();
            var old = host.Tool;
            Post(() => F<Button>(old, "BtnOtherOptions").PerformClick());
            var dialog = Dialog<FrmOptDoplimEc>();
            Ui(() =>
            {
                F<TextBox>(dialog, "SiteUrl").Text = Site + "page2.html?c=";
                ((Button)dialog.AcceptButton).PerformClick();
            });
            // The tool is replaced: host.Tool changes, the old window is disposed and the new
            // window has written its first log entries.
            Until(() => host.Tool != old && old.IsDisposed && F<AxLog>(host.Tool, "Log")?.Datas.Count > 0);
            Assert.Equal("Listings - page 2", Ui(() => F<AxBrowser>(host.Tool, "Browser").WebView.CoreWebView2.DocumentTitle));
            Close(host);
        }

        [Fact]
        public void The_limit_box_keeps_numbers_only_and_shows_the_limit_again_at_the_next_start()
        {
            var host = OpenHost();
            var limit = F<TextBox>(host.Tool, "LimitResults");
            Ui(() => limit.Text = "25");
            // "2x" is rejected, so TargetLimit keeps the last number accepted, 25.
            Ui(() => limit.Text = "2x");
            Assert.Equal(25, Session(host.Tool).TargetLimit);
            Close(host);
            // The same sessions folder is reopened, so the limit comes back from the saved
            // session.
            var again = OpenHost(App.PathSessions);
            Assert.Equal("25", Ui(() => F<TextBox>(again.Tool, "LimitResults").Text));
            Close(again);
        }
    }
}
