/*
 * Drives a run page by page. It waits a random interval and checks the page for its list and
 * pager. It gathers targets with CollectTargets, then either clicks the Next link and calls itself
 * again or ends the scroll. Ending hands off to DetailV2 or stops the scrape. Session.IsStopScroll
 * and Session.IsProcessing are shared with the rest of the form: the first ends the page loop, and
 * the second lets a stop requested during any wait take effect at the next check.
 */
using System;
using System.Linq;
using Sunny.UI;
using WebView2.DevTools.Dom;
using System.Threading.Tasks;

namespace Obsalin
{
    public partial class FrmDoplimEc : FrmWithCallBack
    {

        public async void ScrollAndNextPage()
        {
            // Idx marks the step reached, and the catch block logs it. Some values are used at
            // more than one step.
            var idx = 0;
            try
            {
                idx = 1;

                Session.LastProcess = "";

                idx = 2;
                if (Session.IsStopScroll == false)
                {
                    idx = 3;

                    // RandomNumber includes both bounds, so with IntervalListMin 3 and
                    // IntervalListMax 5 the wait is 3, 4 or 5 seconds, which is 3000 to 5000 ms.
                    var interval = new RandomGenerator().RandomNumber(Session.Cfg.IntervalListMin, Session.Cfg.IntervalListMax);
                    ShowWaiting(interval);
                    await Task.Delay(interval * 1000);
                    idx = 4;
                    var divList = await Driver.FindElementSafe(XpDiv.List, true);

                    if (divList != null)
                    {
                        idx = 6;
                        var items = await Driver.FindElementSafe(XpDiv.ListItems, true);
                        if (items != null)
                        {
                            idx = 7;
                            // This branch stops the whole scrape, shows the no-result message, and
                            // returns without collecting anything.
                            StopScrape();
                            AddLog(BaseConfig<TranslationTexts>.Current.NoResultStop, Module1.SERT("\uFFC9￮￦\uFFEF", 2009333632), true);
                            ShowWarningDialog(BaseConfig<TranslationTexts>.Current.NoResultStop, true);
                            return;
                        }
                        else
                        {
                            idx = 11;
                            var pager = await Driver.FindElementSafe(Module1.SERT("孀孀嬎嬴嬌嬀嬁嬛嬎嬆嬁嬜孇嬛嬊嬗嬛孇孆孃孈嬹嬊嬝孏嬂宎嬜孈孆嬲", 581065583), true);
                            // When there is no pager, the current page is the only one. It is
                            // collected once, and the run moves straight to DetailV2.
                            if (pager == null)
                            {
                                idx = 12;
                                Session.IsStopScroll = true;
                                AddLog(BaseConfig<TranslationTexts>.Current.ReachedLimitList, "", true);
                                await CollectTargets();
                                DetailV2();
                                return;
                            }
                            else
                            {
                                idx = 13;
                                // More than 1000 scrolls ends the page loop, with the targets
                                // collected so far.
                                if (Session.ScrollKe > 1000)
                                {
                                    idx = 11;
                                    Session.IsStopScroll = true;
                                    AddLog(string.Format("{0} {1}", BaseConfig<TranslationTexts>.Current.ReachedLimitScroll, Session.ScrollKe), Module1.SERT("鱅鱢鱪鱣", 1771281420), true);
                                    await CollectTargets();
                                    DetailV2();
                                    return;
                                }
                                else
                                {
                                    // A stop requested during the earlier wait ends the method
                                    // here, and it does not call itself again.
                                    if (!Session.IsProcessing)
                                        return;

                                    idx = 12;
                                    if (pager != null)
                                        await pager.ScrollIntoViewIfNeededAsync();
                                }
                            }
                        }
                    }

                    idx = 13;
                    // Count is the number of link elements on the page, not the number of new
                    // targets, so a page of repeats still counts as a page with results.
                    var data = await CollectTargets();
                    var count = data.Count;

                    if (Session.IsDebug)
                    {
                        AddLog(string.Format(Module1.SERT("\u202A‛”‟⁚\u2001⁊\u2007⁚⁗⁚\u2001⁋\u2007⁚‟‖‟‗‟—\u200E\u2009⁚⁗⁚\u202B\u200F‟\u200F‟⁚\u2001⁈\u2007⁚„‛\u200E‛", 374939770), Session.Page, count, Session.Targets.Count), Module1.SERT("焺焝焕焜", 1811444083), true);
                    }


                    idx = 14;
                    if (count > 0)
                    {

                        // CollectTargets runs a second time on the same page, and any new IDs from
                        // this pass are added too. The count and the elements used below still
                        // come from the first pass.
                        idx = 15;
                        await CollectTargets();
                        if (!Session.IsProcessing)
                            return;

                        idx = 16;
                        // Scrolling to the last collected element brings the pager area into view
                        // before the Next link is looked up.
                        var lastList = data.LastOrDefault();
                        if (lastList != null)
                            await lastList.ScrollIntoViewIfNeededAsync();


                        idx = 17;
                        if (Session.Targets.Count < Session.TargetLimit)
                        {
                            idx = 18;
                            // [last()] picks the final matching link inside the pagination
                            // container, so when several "Next" links match, the one at the end is
                            // clicked.
                            var nextPgLink = await Driver.FindElementSafe("(//*[@id='pagination-container']/descendant::*/a[@href][contains(text(),'Next')])[last()]", true);
                            if (nextPgLink == null)
                            {
                                // No Next link means this was the last page, so scrolling ends and
                                // detail processing starts.
                                idx = 19;
                                Session.IsStopScroll = true;
                                DetailV2();
                                return;
                            }

                            idx = 20;
                            // Page only advances when the page had at least 3 links. With fewer,
                            // the method calls itself again and works on the same page without
                            // clicking.
                            if (count >= 3)
                            {
                                Session.Page += 1;
                                // ScrollKe starts again at 1 for each new page, so the 1000 limit
                                // applies per page.
                                Session.ScrollKe = 1;
                                idx = 21;
                                if (nextPgLink != null)
                                {
                                    idx = 22;
                                    var intervalNextPage = new RandomGenerator().RandomNumber(Session.Cfg.IntervalNextPageMin, Session.Cfg.IntervalNextPageMax);
                                    ShowWaiting(intervalNextPage);
                                    await Task.Delay(intervalNextPage * 1000);
                                    if (!Session.IsProcessing)
                                        return;

                                    idx = 23;
                                    AddLog(string.Format(Lang.lkgotopage, BaseConfig<TranslationTexts>.Current.GoToPage, Session.Page), Module1.SERT("옱옖옞옗", 440256120), true);


                                    // The link is scrolled into view before the click, and a
                                    // second random wait follows so the next page can load before
                                    // the recursive call.
                                    await nextPgLink.ScrollIntoViewIfNeededAsync();
                                    await nextPgLink.ClickAsync();

                                    idx = 24;
                                    intervalNextPage = new RandomGenerator().RandomNumber(Session.Cfg.IntervalNextPageMin, Session.Cfg.IntervalNextPageMax);
                                    ShowWaiting(intervalNextPage);
                                    await Task.Delay(intervalNextPage * 1000);
                                }
                                else
                                    AddLog(BaseConfig<TranslationTexts>.Current.LinkNextPageNotFound, Module1.SERT("龑龶龾龷", 1941413848), true);
                            }
                        }
                        else
                        {
                            // Reaching the target limit ends paging and hands the collected
                            // targets to DetailV2.
                            Session.IsStopScroll = true;
                            AddLog(string.Format("{0} {1} {2}", BaseConfig<TranslationTexts>.Current.ReachedLimitTarget, Session.TargetLimit, BaseConfig<TranslationTexts>.Current.Data), Module1.SERT("蔳蔔蔜蔕", 1406436730), true);
                            DetailV2();
                            return;
                        }
                    }
                    else
                    {
                        // A page with no links ends the whole scrape, not only the paging.
                        Session.IsStopScroll = true;
                        AddLog(BaseConfig<TranslationTexts>.Current.NoResultStop, Module1.SERT("촮촉촁초", 181718375), true);
                        StopScrape();
                    }

                    idx = 25;
                    // The recursive call is not awaited, and the current call returns right away.
                    // Each page is handled by a fresh call, and the chain ends when IsStopScroll
                    // becomes true or IsProcessing becomes false.
                    if (Session.IsStopScroll == false) ScrollAndNextPage();
                }
            }
            catch (Exception ex)
            {
                var msg = string.Format("idx:{0}, msg:{1}", idx, ex.Message);
                AddLog(msg, Module1.SERT("⢌⢻⢻⢦⢻", 115353801), true);

                StopScrape();

            }
        }

    }
}
