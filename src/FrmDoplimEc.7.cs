using Microsoft.Web.WebView2.DevToolsProtocolExtension;
using Newtonsoft.Json;
using Serenity.Services;
using Sunny.UI;
using System;
using WebView2.DevTools.Dom;
using Z.ExtensionMethods;
using static Obsalin.FrmDoplimEc;

namespace Obsalin
{
    public partial class FrmDoplimEc : FrmWithCallBack
    {
        /// <summary>
        /// 清除浏览器缓存后重新打开页面
        /// </summary>
        private async void ClearCacheButton_Click(object sender, EventArgs e)
        {
            bool askResult = ShowAskDialog(Module1.SERT("⛫⛄⛍⛉⛚⚈⛋⛉⛋⛀⛍", 789980840), Module1.SERT("", 762973345), UIStyle.Orange, false);
            if (!askResult)
            {
                return;
            }
            string url = await WebView2Helper.ClearCache(Browser.WebView);
            if (!string.IsNullOrEmpty(url))
            {
                UIMessageTip.ShowOk(BaseConfig<TranslationTexts>.Current.Successfully, -1, null, null, false);
                await Browser.NavigateToAsync(url);
            }
        }

        private async void OnBrowserReady()
        {
            try
            {
                this.Invoke(new Action(() => StartAsync()));
            }
            catch (Exception ex)
            {
                AddLog(Module1.SERT("", 734879817) + ex.Message, Module1.SERT("ﲣﲔﲔﲉﲔ", 977468646), true);
            }
        }

        private async void OnDriverInitiated()
        {
            ScanWorker worker = new ScanWorker();
            worker.Owner = this;
            worker.Step = 0;
            try
            {
                this.Invoke(new Action(worker.Start2));
            }
            catch (Exception ex)
            {
                AddLog(string.Format(Module1.SERT("", 748451380), worker.Step, ex.Message), Module1.SERT("ᅢᅕᅕᅈᅕ", 1413746983), true);
            }
        }
    }
}
