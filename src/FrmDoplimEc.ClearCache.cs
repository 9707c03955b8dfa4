/*
 * Handles the clear-cache button. After the user confirms, WebView2Helper.ClearCache runs on the
 * browser control. When it returns an address, a success tip is shown and that address is opened
 * again.
 */
using Newtonsoft.Json;
using Sunny.UI;
using System;
using WebView2.DevTools.Dom;
using static Obsalin.FrmDoplimEc;

namespace Obsalin
{
    public partial class FrmDoplimEc : FrmWithCallBack
    {
        /// <summary>
        /// Clears the browser cache, then opens the page again.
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
    }
}
