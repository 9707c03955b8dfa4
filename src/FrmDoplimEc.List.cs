/*
 * Collects candidate leads from the result page currently shown. It waits for the link elements to
 * appear and keeps the outer HTML of each one. It then parses each element's HTML, reads a link
 * and a text from it, and adds a LeadTarget to Session.Targets for every new ID, up to
 * Session.TargetLimit. A phase counter records how far it got, so an error log names the step that
 * failed.
 */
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
        private async Task<List<HtmlElement>> CollectTargets()
        {
            // Phase is only used in the catch block, where it identifies the last step that was
            // reached.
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

                // With throwOnNotFound true, finding nothing within 30 s throws a
                // TimeoutException. The catch below logs it as phase 2, and the method returns the
                // empty list.
                HtmlElement[] spans = await Driver.WaitElementsSafe("//a[@class='LinkSurUnNom']", true, 30000);

                HtmlElement[] itemLinks = await Driver.WaitElementsSafe("//span[@class='spanTxtLien']//a[1]", true, 30000);
                for (int i = 0; i < itemLinks.Length; i++)
                {
                    HtmlElement htmlElement = itemLinks[i];
                    await htmlElement.ScrollIntoViewIfNeededAsync();
                    string outerHtml = await htmlElement.GetOuterHtmlAsync();
                    // LstStr and _lstContactData only ever get entries together, so index i in one
                    // matches index i in the other. The loop below depends on this when it reads
                    // LstStr with a counter.
                    if (!string.IsNullOrEmpty(outerHtml))
                    {
                        LstStr.Add(outerHtml);
                        _lstContactData.Add(htmlElement);
                    }
                }
                phase = 3;
                if (_lstContactData.Count == 0)
                {
                    AddLog(Sunny.UI.BaseConfig<TranslationTexts>.Current.NoResultStop, "ີຂຂຟຂ", true);
                    // An empty list tells ScrollAndNextPage that the page had no results.
                    return _lstContactData;
                }

                phase = 4;
                int _LstStrCounter = 0;
                foreach (HtmlElement current in _lstContactData)
                {
                    phase = 5;
                    // Once the limit is reached, the remaining elements are skipped, but they
                    // still count in the returned list.
                    if (Session.Targets.Count >= Session.TargetLimit)
                        break;

                    phase = 6;
                    string merchantDetailContent = "";

                    string itemHtml = LstStr[_LstStrCounter];

                    var document = Parser.ParseDocument(itemHtml);

                    // The counter goes up before any skip below, so it stays in step with the
                    // foreach even when an element adds no target.
                    _LstStrCounter++;

                    phase = 7;
                    var links = document.GetElementsByTagName("ᝧ");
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
                            // GetBetween returns "" when either marker is missing, so a link
                            // without the expected shape gives the ID "".
                            string merchantId = StringHelper.GetBetween(merchantLink, "硑硜砕", "㡕");

                            // A target is added only when no existing target has the same ExtId.
                            // Repeats seen on this page or on earlier pages are dropped.
                            if (Session.Targets.Where(a => a.ExtId == merchantId).Count() == 0)
                            {
                                Session.Targets.Add(new LeadTarget(merchantId, merchantDetailContent, merchantLink, this.ToolCode, Session.SearchKeyword));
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
            // The method returns every element it collected, not only those that became targets,
            // so the caller's count is the number of links on the page.
            return _lstContactData;
        }
    }
}
