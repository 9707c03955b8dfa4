/*
 * Runs the detail pass over the session's queued targets. Each target is opened in the browser and
 * read for its name, photo, external id, phones and profile info. The values are then normalized
 * and checked for duplicates against the results grid, and a new lead is added and the session
 * saved. Every target leaves Session.Targets once it is handled, whether kept or not, so a stopped
 * pass resumes with what remains. At the end the session is closed, pending results are given up
 * to ten seconds to be stored, and completion is logged.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Forms;
using Mapster;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using Sunny.UI;
using WebView2.DevTools.Dom;

namespace Obsalin;

public partial class FrmDoplimEc : FrmWithCallBack
{
	public async Task DetailV2()
	{
		// Updated before each stage so that the catch block can log where a failure happened.
		int step = 0;
		// Pauses for a random number of whole seconds from RandomNumber over IntervalDetailMin and
		// IntervalDetailMax and shows the countdown; 5 seconds becomes a 5000 ms delay. Every path
		// that finishes a target, whether skipped or saved, ends with this wait.
		async Task WaitIntervalAsync()
		{
			step = 22;
			int seconds = new RandomGenerator().RandomNumber(Session.Cfg.IntervalDetailMin, Session.Cfg.IntervalDetailMax);
			ShowWaiting(seconds);
			await Task.Delay(seconds * 1000);
		}
		// Marks the session as being in the detail stage; the normal end of the loop clears it
		// again.
		Session.LastProcess = global::Module1.SERT("ঐলণওলণশা\u09BB", 335677911);
		string lastUrl = "";
		try
		{
			step = 1;
			int index = 0;
			int total = Session.Targets.Count;
			// Invoke keeps access to the progress bar on the UI thread. The bar runs from 0 to the
			// target count taken before the loop.
			Invoke((Action)delegate
			{
				Progres.Value = 0;
				Progres.Visible = true;
				Progres.Minimum = 0;
				Progres.Maximum = total;
			});
			step = 2;
			// Loops over a copy because the body removes entries from Session.Targets.
			foreach (LeadTarget item in Session.Targets.ToList())
			{
				// Stopping here leaves the current target and all later ones in Session.Targets.
				if (!Session.IsProcessing)
				{
					return;
				}
				step = 3;
				// Adapt copies the LeadTarget's matching properties into a new Lead, which is
				// filled in below and, if kept, added to the results.
				Lead target = item.Adapt<Lead>();
				index++;
				lastUrl = target.Url;
				AddLog(string.Format("{0}/{1}{2}{3}", Sunny.UI.BaseConfig<TranslationTexts>.Current.GetDetail, index, total, target.Name), "", true);
				await Browser.NavigateAndWaitAsync(target.Url, 30000);
				await Task.Delay(500);
				if (!Session.IsProcessing)
				{
					return;
				}
				step = 4;
				var notFound = await base.Driver.FindElementSafe("cc(%:\u0017/#\"8-%\"?d\u000C/ -??`k)>>#>\u0013x|xke\u0011", true);
				// When this element exists, the target is logged and dropped instead of being
				// read.
				if (notFound != null)
				{
					AddLog(string.Format("㈣㈁㈐㈠㈁㈐㈅㈍㈈㉄㈗㈐㈁㈔㉄\u321F㉔㈙㉄㉞㉄\u321F㉕㈙㉄㉉㉄\u321F㉖㈙", step, target.Url, Sunny.UI.BaseConfig<TranslationTexts>.Current.DetailDataNotFound), "撝撫撸撤", true);
					Session.Targets.RemoveAll((LeadTarget x) => x.Url == target.Url);
					await WaitIntervalAsync();
					continue;
				}
				step = 12;
				var nameElement = await base.Driver.FindElementSafe("", true);
				if (nameElement != null)
				{
					target.Name = await nameElement.EvaluateFunctionAsync<string>("⾸⿽\u2FE0\u2FE3⿽⾸⿳⾴⾳⾳⾸⾯⾉⾸⾥⾩", nameElement);
				}
				var photoElement = await base.Driver.FindElementSafe("", true);
				if (photoElement != null)
				{
					target.Photo = await photoElement.EvaluateFunctionAsync<string>("", photoElement);
				}
				step = 5;
				// Uses the external id the target already carries. Otherwise it is cut from a
				// found element's base URI between two markers, and a matching profile link can
				// still replace it.
				string extId = target.ExtId;
				if (string.IsNullOrEmpty(extId))
				{
					var linkElement = await base.Driver.FindElementSafe("", true);
					if (linkElement != null)
					{
						string baseUri = await linkElement.GetBaseUriAsync();
						baseUri = StringHelper.GetBetween(baseUri, "閬閡门", "抽");
						extId = baseUri;
						target.ExtId = extId;
					}
				}
				string profileUrl = "";
				var profileLink = await base.Driver.FindElementSafe("", true);
				if (profileLink != null)
				{
					profileUrl = await profileLink.EvaluateFunctionAsync<string>("", profileLink);
					if (!string.IsNullOrEmpty(profileUrl))
					{
						if (profileUrl.Contains("蔓蔕蔃蔔蔕"))
						{
							extId = target.ExtId = profileUrl.GetAfter("");
						}
					}
				}
				step = 6;
				// A target without an external id cannot be matched against earlier results, so it
				// is dropped.
				if (string.IsNullOrEmpty(extId))
				{
					AddLog(string.Format("", step, target.Url, Sunny.UI.BaseConfig<TranslationTexts>.Current.LinkToUserNotFound), "⿈⿿⿿\u2FE2⿿", true);
					Session.Targets.RemoveAll((LeadTarget x) => x.Url == target.Url);
					await WaitIntervalAsync();
					continue;
				}
				step = 7;
				// First duplicate check: compares ExtId with the rows already in the results grid.
				Lead lead = Result.Datas.Where((Lead x) => x.ExtId == target.ExtId).FirstOrDefault();
				if (lead != null)
				{
					AddLog(string.Format("", step, target.Url, Sunny.UI.BaseConfig<TranslationTexts>.Current.DuplicateData), "", true);
					Session.Targets.RemoveAll((LeadTarget x) => x.Url == target.Url);
					await WaitIntervalAsync();
					continue;
				}
				step = 9;
				// The phone text is read only after the button is clicked. If the text contains a
				// certain character, the button is clicked again and the text re-read.
				var phoneButton = await base.Driver.FindElementSafe("", true);
				if (phoneButton != null)
				{
					await phoneButton.ScrollIntoViewIfNeededAsync();
					await phoneButton.ClickAsync();
					await Task.Delay(3000);
					var phoneElement = await base.Driver.WaitElementSafe("", throwOnNotFound: true, 30000);
					if (phoneElement != null)
					{
						target.Phone = await phoneElement.GetInnerTextAsync();
						target.Phone = target.Phone.ReplaceByEmpty(new string[4] { "炁", "䇦", "穝", "雪" }).Trim();
						if (target.Phone.Contains("\uE8F6"))
						{
							await phoneButton.ClickAsync();
							await Task.Delay(2000);
							var refreshed = await base.Driver.WaitElementSafe("", throwOnNotFound: true, 30000);
							if (refreshed != null)
							{
								target.Phone = await refreshed.GetInnerTextAsync();
								target.Phone = target.Phone.ReplaceByEmpty(new string[4] { "⨉", "鐞", "ꤽ", "֩" }).Trim();
							}
						}
						if (!string.IsNullOrEmpty(target.Phone))
						{
							// Prefix rewrites in order: a two-character prefix is swapped for
							// another string, then a single leading character is removed. Each
							// rewrite feeds the next check.
							string prefix = target.Phone.Substring(0, 2);
							if (prefix == "\uDC65\uDC65")
							{
								string rest = target.Phone.GetAfter(prefix);
								target.Phone = "\uEB63" + rest;
							}
							prefix = target.Phone.Substring(0, 1);
							if (prefix == "ቊ")
							{
								target.Phone = target.Phone.GetAfter(prefix);
							}
						}
					}
				}
				step = 10;
				var phone2Section = await base.Driver.FindElementSafe("ݹݹܷ܍ܖܿܲݫݱܴܢܸ܉ܡܾܷܢܢܥܷܦܦݱ܋", true);
				if (phone2Section != null)
				{
					await phone2Section.ScrollIntoViewIfNeededAsync();
					await Task.Delay(1000);
					var phone2Element = await base.Driver.WaitElementSafe("", throwOnNotFound: true, 30000);
					if (phone2Element != null)
					{
						target.Phone2 = await phone2Element.EvaluateFunctionAsync<string>("", phone2Element);
						target.Phone2 = StringHelper.GetBetween(target.Phone2, "꾘꾜", "旆").ReplaceByEmpty(new string[1] { "흏" }).Trim();
						if (!string.IsNullOrEmpty(target.Phone2))
						{
							// Same idea for Phone2 with three checks in order (three, two, then
							// one leading character), each working on the result of the one
							// before.
							string prefix3 = target.Phone2.Substring(0, 3);
							if (prefix3 == "툯툣툩")
							{
								target.Phone2 = target.Phone2.GetAfter(prefix3);
							}
							string prefix2 = target.Phone2.Substring(0, 2);
							if (prefix2 == "扻扻")
							{
								string rest = target.Phone2.GetAfter(prefix2);
								target.Phone2 = "ⵂ" + rest;
							}
							string prefix1 = target.Phone2.Substring(0, 1);
							if (prefix1 == "ﱠ")
							{
								target.Phone2 = target.Phone2.GetAfter(prefix1);
							}
						}
					}
				}
				step = 26;
				// When a profile URL was found, the browser moves to the profile page, so no more
				// listing-page elements are read for this target.
				if (!string.IsNullOrEmpty(profileUrl))
				{
					await Browser.NavigateAndWaitAsync(profileUrl, 30000);
					var profileReady = await base.Driver.WaitElementSafe("", throwOnNotFound: true, 30000);
					if (profileReady != null)
					{
						step = 27;
						var infoElement = await base.Driver.WaitElementSafe("", throwOnNotFound: true, 30000);
						if (infoElement != null)
						{
							string infoText = await infoElement.GetInnerTextAsync();
							if (infoText.Contains("챁챰챹쳼챳챺챻챺"))
							{
								// The info text fills only the phones that the listing page left
								// empty.
								if (string.IsNullOrEmpty(target.Phone))
								{
									target.Phone = StringHelper.GetBetween(infoText, "", "珒").TrimStart();
									if (!string.IsNullOrEmpty(target.Phone))
									{
										string prefix = target.Phone.Substring(0, 2);
										if (prefix == "噐噐")
										{
											string rest = target.Phone.GetAfter(prefix);
											target.Phone = "蒩" + rest;
										}
										prefix = target.Phone.Substring(0, 1);
										if (prefix == "꿗")
										{
											target.Phone = target.Phone.GetAfter(prefix);
										}
									}
								}
								if (string.IsNullOrEmpty(target.Phone2))
								{
									target.Phone2 = StringHelper.GetBetween(infoText, "⪙⫇⫶⫿⩺⫵⫼⫽⫼⪩", "揯").TrimStart();
									if (!string.IsNullOrEmpty(target.Phone2))
									{
										string prefix = target.Phone2.Substring(0, 2);
										if (prefix == "\uE550\uE550")
										{
											string rest = target.Phone2.GetAfter(prefix);
											target.Phone2 = "荠" + rest;
										}
										prefix = target.Phone2.Substring(0, 1);
										if (prefix == "⛢")
										{
											target.Phone2 = target.Phone2.GetAfter(prefix);
										}
									}
								}
							}
							// Website, state, address and city are cut from the same info text,
							// and each is cleared if it contains a rejecting marker.
							target.Website = StringHelper.GetBetween(infoText, "", "뗀").TrimStart();
							target.State = StringHelper.GetBetween(infoText, "", "㩃").TrimStart();
							target.Address = infoText.GetAfter("").TrimStart();
							target.City = StringHelper.GetBetween(infoText, "", "\uE3AD").TrimStart();
							if (target.Website.Contains("⦰⦑⧞⦽⦟⦌⦙⦟⦚⦑"))
							{
								target.Website = null;
							}
							if (target.State.Contains(""))
							{
								target.State = null;
							}
							if (target.Address.Contains(""))
							{
								target.Address = null;
							}
							if (target.City.Contains(""))
							{
								target.City = null;
							}
						}
					}
				}
				if (!string.IsNullOrEmpty(target.Website))
				{
					if (target.Website.Contains(""))
					{
						target.Website = null;
					}
					else if (target.Website.Contains("⣿⣸⣥⣢⣷⣱⣤⣷⣻"))
					{
						target.Website = null;
					}
					else if (target.Website.Contains(""))
					{
						target.Website = null;
					}
				}
				// Treats the two phones as one number when Phone from its sixth character on
				// equals Phone2 from its ninth. For example, "12345678901" and "ABCDEFGH678901"
				// both end in "678901", so Phone2 is cleared.
				if (!string.IsNullOrEmpty(target.Phone2) && target.Phone?.Length > 5 && target.Phone2.Length > 8)
				{
					string phoneTail = target.Phone.Substring(5);
					string phone2Tail = target.Phone2.Substring(8);
					if (phoneTail == phone2Tail)
					{
						target.Phone2 = null;
					}
				}
				step = 16;
				// phonePrefix is cut from Session.Cfg.PhoneFormat between two markers and is used
				// by both phone normalizations below.
				string phonePrefix = StringHelper.GetBetween(Session.Cfg.PhoneFormat, "ꫳ", "쯙");
				step = 17;
				if (!string.IsNullOrEmpty(target.Phone))
				{
					// When the number lacks the expected prefixed form, the characters matched by
					// a pattern built from the prefix length are removed and the prefix is put in
					// front.
					if (!Regex.IsMatch(target.Phone, "" + phonePrefix + "\uEDF7\uEDD5" + phonePrefix))
					{
						int num = phonePrefix.Replace("挈", "").Length;
						string pattern = "様榯様槠槿" + num + "幕";
						string digits = Regex.Replace(target.Phone, pattern, "");
						target.Phone = phonePrefix + digits;
					}
					target.Phone = target.Phone.ReplaceByEmpty(new string[6] { "뀍", "ﴋ", "쏜", "궴", "俓", "ᝠ" });
					string prefixPattern = "₀" + phonePrefix;
					target.Phone = Regex.Replace(target.Phone, prefixPattern, "혘");
				}
				step = 18;
				if (!string.IsNullOrEmpty(target.Phone2))
				{
					if (!Regex.IsMatch(target.Phone2, "" + phonePrefix + "㵳㵑" + phonePrefix))
					{
						int num = phonePrefix.Replace("㍕", "").Length;
						string pattern = "痹疎痹痁痞" + num + "㎅";
						string digits = Regex.Replace(target.Phone2, pattern, "");
						target.Phone2 = phonePrefix + digits;
					}
					target.Phone2 = target.Phone2.ReplaceByEmpty(new string[6] { "䭐", "肾", "懶", "\u1779", "끬", "톀" });
					string prefixPattern = "鉔" + phonePrefix;
					target.Phone2 = Regex.Replace(target.Phone2, prefixPattern, "ペ");
				}
				step = 15;
				// Every lead gets an empty country plus the session's search keyword and category.
				target.Country = "";
				target.Search = Session.SearchKeyword;
				target.Category = Session.Category;
				step = 21;
				if (!string.IsNullOrEmpty(target.Phone))
				{
					target.Phone = StringHelper.FormatPhone(target.Phone, Session.Cfg.PhoneFormat, Session.Cfg.FilterPhoneInitial);
				}
				if (!string.IsNullOrEmpty(target.Phone2))
				{
					target.Phone2 = StringHelper.FormatPhone(target.Phone2, Session.Cfg.PhoneFormat, Session.Cfg.FilterPhoneInitial);
				}
				// After formatting, two equal phones collapse to one and a lone Phone2 moves into
				// Phone. Phone is therefore empty only when both were empty.
				if (target.Phone == target.Phone2)
				{
					target.Phone2 = null;
				}
				if (string.IsNullOrEmpty(target.Phone))
				{
					target.Phone = target.Phone2;
					target.Phone2 = null;
				}
				// Second duplicate check, first by URL and then by the same name, state and city.
				// A duplicate is logged and dropped.
				lead = Result.Datas.Where((Lead x) => x.Url == target.Url).FirstOrDefault();
				if (lead != null)
				{
					AddLog(string.Format("{0}/{1}{2}", step, target.Url, Sunny.UI.BaseConfig<TranslationTexts>.Current.DuplicateData), "淃淤淬淥", true);
					Session.Targets.RemoveAll((LeadTarget x) => x.Url == target.Url);
				}
				else
				{
					lead = Result.Datas.Where((Lead x) => x.Name == target.Name && x.State == target.State && x.City == target.City).FirstOrDefault();
					if (lead != null)
					{
						AddLog(string.Format("{0}/{1}{2}", step, target.Url, Sunny.UI.BaseConfig<TranslationTexts>.Current.DuplicateData), "", true);
						Session.Targets.RemoveAll((LeadTarget x) => x.Url == target.Url);
					}
					else
					{
						step = 19;
						// Removed from the queue before the lead is added and the session saved,
						// so the saved session no longer lists it.
						Session.Targets.RemoveAll((LeadTarget x) => x.Url == target.Url);
						Result.AddData(target);
						Session.LastUpdate = DateTime.UtcNow;
						SaveSession(false);
						((dynamic)FrmMenu).AddLogWithData(Account, Result.Datas.Count.ToString());
						step = 20;
						Invoke((Action)delegate
						{
							// Counts only kept leads, so skipped targets leave the bar short of
							// its maximum.
							Progres.Value++;
						});
						step = 21;
						if (Session.IsDebug)
						{
							AddLog(JsonConvert.SerializeObject(target), "", true);
						}
						if (!Session.IsProcessing)
						{
							return;
						}
					}
				}
				await WaitIntervalAsync();
			}
			step = 23;
			// Normal end of the loop: scraping stops, the autosave timer is turned off, the
			// detail-stage mark set at the start is cleared, and the session is saved once more.
			StopScrape();
			timerSaveSetting.Enabled = false;
			Session.LastProcess = "";
			Session.LastUpdate = DateTime.UtcNow;
			SaveSession(false);
			step = 24;
			timerSaveToDb.Start();
			// Polls every 100 ms, at most 100 times (10000 / 100), until no lead has Progres below
			// 2. After ten seconds it goes on regardless.
			int timeout = 10000;
			for (int i = 0; i < timeout / 100; i++)
			{
				int unsaved = Result.Datas.Count((Lead x) => x.Progres < 2);
				if (unsaved == 0)
				{
					break;
				}
				await Task.Delay(100);
			}
			step = 25;
			if (!string.IsNullOrEmpty(lastUrl))
			{
				// Sends the browser back to the last target page without waiting for it to load.
				base.Browser.WebView.CoreWebView2.Navigate(lastUrl);
			}
			string completed = Sunny.UI.BaseConfig<TranslationTexts>.Current.Completed.Replace("$PluginName", ToolName);
			AddLog(completed, "偶偑偙偐", true);
			ShowSuccessDialog(completed, true);
		}
		catch (Exception exc)
		{
			// Any exception ends the whole pass: the stage number is logged, scraping stops, and
			// unhandled targets stay queued.
			AddLog(string.Format("", step, exc.Message), "", true);
			StopScrape();
		}
	}
}
