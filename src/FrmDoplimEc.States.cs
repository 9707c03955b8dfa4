/*
 * Switches the form between a running and an idle state. ApplyProcessingState disables the option
 * controls, shows progress and starts both save timers, then calls DetailV2. ApplyIdleState
 * re-enables the controls, clears the processing flag, records the update time and saves the
 * session. Filter URLs from the session config are split and handed to the browser. Progress moves
 * forward one step per AdvanceProgress call.
 */
using System;
using Microsoft.Web.WebView2.Core;
using Sunny.UI;

namespace Obsalin
{
    public partial class FrmDoplimEc : FrmWithCallBack
    {
        private void ApplyProcessingState()
        {
            BtnContinue.Visible = false;
            // The form enters the running state only when the last process matches this value;
            // otherwise the only change is that the continue button is hidden.
            if (Session.LastProcess == global::Module1.SERT("ঐলণওলণশা\u09BB", 335677911))
            {
                Category.Enabled = false;
                LimitResults.Enabled = false;
                SaveToList.Enabled = false;
                BtnOtherOptions.Enabled = false;
                BtnActions.Enabled = false;
                Progres.Visible = true;
                BtnExportToExcel.Visible = false;
                // Flags are set before DetailV2 so the run starts with processing on and
                // scrolling stopped.
                Session.IsProcessing = true;
                Session.IsStopScroll = true;
                BtnProses.Text = BaseConfig<TranslationTexts>.Current.Stop;
                BtnProses.Enabled = true;
                timerSaveSetting.Enabled = true;
                timerSaveToDb.Enabled = true;
                DetailV2();
            }
        }

        private void HideWaitingIndicator()
        {
            TimerWaiting.Stop();
            Waiting.Visible = false;
        }

        private void ApplyFilterUrls()
        {
            if (!string.IsNullOrEmpty(Session.Cfg.FilterUrls))
            {
                string separator = global::Module1.SERT("\u0D51", 350883117);
                // Each piece between separators becomes one filter entry, and
                // StringSplitOptions.None keeps empty pieces.
                string[] urls = Session.Cfg.FilterUrls.Split(separator, StringSplitOptions.None);
                Browser.InitFilterUrl(urls, CoreWebView2WebResourceContext.All);
            }
        }

        private void ApplyIdleState()
        {
            Session.IsStopScroll = true;
            Session.IsProcessing = false;
            Category.Enabled = true;
            LimitResults.Enabled = true;
            SaveToList.Enabled = true;
            BtnAddList.Enabled = true;
            BtnRefreshList.Enabled = true;
            BtnOtherOptions.Enabled = true;
            BtnActions.Enabled = true;
            BtnProses.Text = BaseConfig<TranslationTexts>.Current.Start;
            BtnProses.Enabled = true;
            Progres.Visible = false;
            // Export is shown only when the run left at least one result row.
            BtnExportToExcel.Visible = Result.Datas.Count > 0;
            timerSaveSetting.Enabled = false;
            timerSaveToDb.Enabled = false;
            Session.LastUpdate = DateTime.UtcNow;
            // Saving comes after the timers stop and LastUpdate is set, so the stored session
            // carries the new time.
            SaveSession(false);
        }

        private void AdvanceProgress()
        {
            Progres.Value = Progres.Value + 1;
        }
    }
}
