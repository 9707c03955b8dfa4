/*
 * Wraps a WebView2 control for the tool. It owns the control, cancels any navigation whose address
 * matches a user-given wildcard pattern, and opens pages while waiting for them to finish loading.
 * Callers build it from an ObsalinBrowserConfig and call InitBrowser to load the opening page;
 * InitDriver can then move to another address. Start-up progress is reported through
 * BrowserInitiated, BrowserReady and DriverInitiated, and refused addresses through
 * ResponseFiltered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;

namespace Obsalin
{
    /// <summary>
    /// Of these settings, AxBrowser itself reads only OpeningUrl.
    /// </summary>
    public class ObsalinBrowserConfig
    {
        public bool IsDefaultImageDetection { get; set; }
        public string SessionFolder { get; set; }
        public string OpeningUrl { get; set; }
        public bool AutoInitBrowser { get; set; }
        public bool AutoInitDriver { get; set; }
        public bool AutoOpenDevTools { get; set; }
        public bool IsAllowImages { get; set; }
        public bool DeleteFolderBeforeStart { get; set; }
        public bool IsDebug { get; set; }
    }

    public class ObsalinEventArgs : EventArgs
    {
        public ObsalinEventArgs(string url) => Url = url;

        public string Url { get; }
    }

    /// <summary>The tool's browser: the WebView2 control, its address filter and its start-up events.</summary>
    public class AxBrowser
    {
        /// <summary>
        /// Starts empty, so no navigation is cancelled until InitFilterUrl replaces the whole list.
        /// </summary>
        private List<Regex> filters = new List<Regex>();

        public AxBrowser(ObsalinBrowserConfig cfg)
        {
            Cfg = cfg;
            WebView = new Microsoft.Web.WebView2.WinForms.WebView2 { Dock = DockStyle.Fill };
            // Runs on every navigation start. The first matching pattern cancels the load and
            // raises ResponseFiltered with the refused address.
            WebView.CoreWebView2.NavigationStarting += (s, e) =>
            {
                if (filters.Any(f => f.IsMatch(e.Uri)))
                {
                    e.Cancel = true;
                    ResponseFiltered?.Invoke(this, new ObsalinEventArgs(e.Uri));
                }
            };
        }

        public ObsalinBrowserConfig Cfg { get; }
        public Microsoft.Web.WebView2.WinForms.WebView2 WebView { get; }
        public event Action BrowserInitiated;
        public event Action BrowserReady;
        public event Action DriverInitiated;
        public event EventHandler<ObsalinEventArgs> ResponseFiltered;

        /// <summary>Raises BrowserInitiated, opens the opening page and raises BrowserReady once it is loaded.</summary>
        public async Task InitBrowser()
        {
            BrowserInitiated?.Invoke();
            // Waits at most 30 seconds, so BrowserReady is raised even after a slow or failed
            // load.
            await NavigateAndWaitAsync(Cfg.OpeningUrl, 30000);
            BrowserReady?.Invoke();
        }

        /// <summary>Opens the address first when one is given, then raises DriverInitiated.</summary>
        public async Task InitDriver(string url)
        {
            if (!string.IsNullOrEmpty(url))
                await NavigateAndWaitAsync(url, 30000);
            DriverInitiated?.Invoke();
        }

        public async Task NavigateAndWaitAsync(string url, int timeout)
        {
            var completed = new TaskCompletionSource<bool>();
            // TrySetResult ignores any further completions that arrive before the handler is
            // detached.
            EventHandler<CoreWebView2NavigationCompletedEventArgs> onCompleted = (s, e) => completed.TrySetResult(e.IsSuccess);
            WebView.CoreWebView2.NavigationCompleted += onCompleted;
            try
            {
                WebView.CoreWebView2.Navigate(url);
                // Returns on whichever comes first, the completion or the timeout. Neither the
                // success flag nor the timeout is passed back to the caller.
                await Task.WhenAny(completed.Task, Task.Delay(timeout));
            }
            finally
            {
                // Detached in finally so that handlers do not pile up across the many calls
                // DetailV2 makes for each target.
                WebView.CoreWebView2.NavigationCompleted -= onCompleted;
            }
        }

        public Task NavigateToAsync(string url)
        {
            // Starts the navigation and returns at once, without waiting for the page to load.
            WebView.CoreWebView2.Navigate(url);
            return Task.CompletedTask;
        }

        /// <summary>An address matching one of the patterns (* for any text) is not loaded.</summary>
        public void InitFilterUrl(string[] urls, CoreWebView2WebResourceContext context)
        {
            // Each pattern is trimmed, escaped, has * turned into .*, and is anchored at both
            // ends. For example, "*.png" becomes ^.*\.png$, which matches any address ending in
            // .png regardless of case.
            filters = urls.Select(u => u.Trim()).Where(u => u != "")
                .Select(u => new Regex("^" + Regex.Escape(u).Replace("\\*", ".*") + "$", RegexOptions.IgnoreCase)).ToList();
        }

        public void DisposeBrowser()
        {
            // Removed from its parent first so the form no longer holds a disposed control.
            WebView.Parent?.Controls.Remove(WebView);
            WebView.Dispose();
        }
    }
}
