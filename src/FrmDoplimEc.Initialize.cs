/*
 * Gets the tool window ready to start and deals with an unfinished previous run. It enables the
 * start and action buttons, then asks once whether to resume. Resuming puts the saved logs and
 * results back into the two grids. Declining empties the session's lists and resets its page
 * counters. Either way the periodic session save is switched on and the browser driver is started
 * with an empty address.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.CSharp;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using Sunny.UI;
using WebView2.DevTools.Dom;
using static Newtonsoft.Json.JsonConvert;

namespace Obsalin;

public partial class FrmDoplimEc : FrmWithCallBack
{
    public new async void Initialize()
    {
        BtnProses.Enabled = true;
        BtnActions.Enabled = true;

        AddLog(BaseConfig<TranslationTexts>.Current.ReadyToStart, "Target tercapai", AddToDebug: true);

        if (IsLastSessionNotCompleted)
        {
            // The flag is cleared before the dialog so that a later call to Initialize does not
            // ask again.
            IsLastSessionNotCompleted = false;

            if (ShowAskDialog(Module1.SERT("ㆽ㆜ㆱ㆜ㆋ㇓ㆷ㆖ㆀ㆘ㆇ㆜ㆃ", 1169764851), BaseConfig<TranslationTexts>.Current.SessionNotCompleted.Replace("$PluginName", ToolName), UIStyle.Orange, true))
            {
                BtnContinue.Visible = true;

                // Log and Result now point at the very lists held by Session, so the grids and the
                // saved session share the same data.
                Log.Datas = Session.Logs;
                Log.AdaPerubahan = true;
                Result.Datas = Session.Results;
                Result.AdaPerubahan = true;

                ((dynamic)FrmMenu).SetText(Account, $"{Result.Datas.Count}");
                // The timer saves only while Session.IsProcessing is true, and FrmDoplimEc_Load
                // sets that to false, so nothing is written until a run starts.
                timerSaveSetting.Enabled = true;
                await Browser.InitDriver("");
            }
            else
            {
                BtnContinue.Visible = false;
                // Page and ScrollKe go back to 1, the same starting values StartScrape uses, so a
                // fresh run begins on the first page.
                Session.Page = 1;
                Session.ScrollKe = 1;
                Session.IsProcessing = false;
                Session.IsStopScroll = false;
                Session.Targets = new List<LeadTarget>();
                Session.Logs = new List<Log>();
                Session.Results = new List<Lead>();
                Log.Datas = Session.Logs;
                Log.AdaPerubahan = true;
                Result.Datas = Session.Results;
                Result.AdaPerubahan = true;
                Session.LastUpdate = DateTime.UtcNow;
                timerSaveSetting.Enabled = true;
                await Browser.InitDriver("");
            }
        }
    }
}
