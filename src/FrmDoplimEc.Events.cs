/*
 * Runs the settings dialog, saving the session on OK and rebuilding the browser when the filter
 * URLs change, and shows a timed waiting indicator.
 */
using System;
using Sunny.UI;
using static Newtonsoft.Json.JsonConvert;
using static Module1;
using Microsoft.CSharp;
using Microsoft.CSharp.RuntimeBinder;
using System.Runtime.CompilerServices;
using CallSite = System.Runtime.CompilerServices.CallSite;
using Binder = Microsoft.CSharp.RuntimeBinder.Binder;
using System.Security.Policy;

namespace Obsalin;

public partial class FrmDoplimEc
{
    private async void btnLoadSetting_Click(object sender, EventArgs e)
    {
        // The filter URLs are captured before the dialog so a change can be detected after it
        // saves.
        string before = Session.Cfg.FilterUrls;
        var frmSetting = new FrmDoplimEcSetting(Session);
        frmSetting.Render();
        frmSetting.ShowDialog();

        if (frmSetting.IsOK)
        {
            SaveSession(true);
            string after = Session.Cfg.FilterUrls;

            // The browser is torn down and rebuilt only when the filter URLs text differs.
            if (before != after)
            {
                Driver?.DisposeAsync();
                Browser?.DisposeBrowser();
                SetupBrowser();
                await Browser.InitBrowser();
            }
        }
        frmSetting.Dispose();
    }

    public void ShowWaiting(int inSecond)
    {
        Waiting.Visible = true;
        // The interval is in milliseconds, so 3 seconds becomes 3000.
        TimerWaiting.Interval = inSecond * 1000;
        TimerWaiting.Start();
    }
}
