using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AngleSharp;
using AngleSharp.Dom;
using AngleSharp.Io;
using Sunny.UI;
using WebView2.DevTools.Dom;

namespace Obsalin
{
    public partial class FrmDoplimEc : FrmWithCallBack
    {
        private async Task<List<HtmlElement>> GetDataDosyas()
        {
            int phase = 0;
            var _lstContactData = new List<HtmlElement>();
            try
            {
                phase = 1;
                Session.LastProcess = "";
                LstStr.Clear();

                //STEP PROCESS
                await Task.Delay(1000);
                phase = 2;

                HtmlElement[] spans = await Driver.WaitElementsSafe("//a[@class='LinkSurUnNom']", true, 30000);

                HtmlElement[] spans2 = await Driver.WaitElementsSafe("//span[@class='spanTxtLien']//a[1]", true, 30000);
                HtmlElement[] arrTarget = spans2;
                for (int i = 0; i < arrTarget.Length; i++)
                {
                    HtmlElement htmlElement = arrTarget[i];
                    await arrTarget[i].ScrollIntoViewIfNeededAsync();
                    string spanNomOnClick = await htmlElement.GetOuterHtmlAsync();
                    if (!string.IsNullOrEmpty(spanNomOnClick))
                    {
                        LstStr.Add(spanNomOnClick);
                        _lstContactData.Add(htmlElement);
                    }
                }
                phase = 3;
                if (_lstContactData.Count == 0)
                {
                    AddLog(Sunny.UI.BaseConfig<TranslationTexts>.Current.NoResultStop, "ີຂຂຟຂ", true);
                    return _lstContactData;
                }

                phase = 4;
                int _LstStrCounter = 0;
                foreach (HtmlElement current in _lstContactData)
                {
                    phase = 5;
                    if (Session.Targets.Count >= Session.TargetLimit)
                        break;

                    phase = 6;
                    string merchantDetailContent = "";

                    string merchantDetailUrl1 = LstStr[_LstStrCounter];

                    var document1 = Parser.ParseDocument(merchantDetailUrl1);

                    _LstStrCounter++;

                    phase = 7;
                    var links = document1.GetElementsByTagName("ᝧ");
                    if (links.Length > 0)
                    {
                        phase = 8;
                        string merchantLink = links[0].GetAttribute("˲˨˿˼");

                        phase = 9;
                        var textElement = await current.QuerySelectorAsync("䗚䖁");
                        if (textElement != null)
                        {
                            merchantDetailContent = await textElement.GetText("");
                        }

                        phase = 10;
                        if (!string.IsNullOrEmpty(merchantDetailContent))
                        {
                            string merchantId2 = StringHelper.GetBetween(merchantLink, "硑硜砕", "㡕");

                            if (Session.Targets.Where(a => a.ExtId == merchantId2).Count() == 0)
                            {
                                Session.Targets.Add(new LeadTarget(merchantId2, merchantDetailContent, merchantLink, this.ToolCode, Session.SearchKeyword));
                            }
                        }
                    }
                }

                Session.LastUpdate = DateTime.UtcNow;
            }
            catch (Exception ex)
            {
                AddLog(string.Format("Ex - {0} - Hata : {1}", phase, ex.Message), "펻펌펌펑펌", true);
            }
            return _lstContactData;
        }
    }
}
