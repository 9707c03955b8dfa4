// Stand-in for the WebView2 browser (Microsoft.Web.WebView2.WinForms/Core and its DevTools protocol
// helper), which needs Windows' Edge runtime. It is a plain browser: it loads the document of an address
// over HTTP (no scripts, no images), keeps it as an HtmlAgilityPack DOM and shows its address, title
// and text. DevTools calls are accepted; since it loads no XHR, a request pattern never pauses one.
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Forms;
using HtmlAgilityPack;
using HtmlDocument = HtmlAgilityPack.HtmlDocument;
using Microsoft.Web.WebView2.Core;

namespace Microsoft.Web.WebView2.Core
{
    public enum CoreWebView2WebResourceContext { All }

    public class CoreWebView2NavigationStartingEventArgs : EventArgs
    {
        public string Uri { get; set; }
        public bool Cancel { get; set; }
    }

    public class CoreWebView2NavigationCompletedEventArgs : EventArgs
    {
        public bool IsSuccess { get; set; }
    }

    public class CoreWebView2
    {
        private static readonly HttpClient Http = new HttpClient();

        public string Source { get; private set; } = "about:blank";
        public string DocumentTitle { get; private set; } = "";
        public HtmlDocument Document { get; private set; } = new HtmlDocument();
        public event EventHandler<CoreWebView2NavigationStartingEventArgs> NavigationStarting;
        public event EventHandler<CoreWebView2NavigationCompletedEventArgs> NavigationCompleted;

        /// <summary>Loads an address, relative ones against the current page.</summary>
        public void Navigate(string url)
        {
            var uri = new Uri(new Uri(Source), url);
            var starting = new CoreWebView2NavigationStartingEventArgs { Uri = uri.AbsoluteUri };
            NavigationStarting?.Invoke(this, starting);
            if (starting.Cancel)
                NavigationCompleted?.Invoke(this, new CoreWebView2NavigationCompletedEventArgs());
            else
                _ = LoadAsync(uri);
        }

        private async Task LoadAsync(Uri uri)
        {
            var document = new HtmlDocument();
            bool isSuccess = true;
            try
            {
                document.LoadHtml(await Http.GetStringAsync(uri));
            }
            catch (Exception)
            {
                isSuccess = false;
            }
            Source = uri.AbsoluteUri;
            Document = document;
            DocumentTitle = HtmlEntity.DeEntitize(document.DocumentNode.SelectSingleNode("//title")?.InnerText ?? "");
            NavigationCompleted?.Invoke(this, new CoreWebView2NavigationCompletedEventArgs { IsSuccess = isSuccess });
        }

        /// <summary>
        /// Answers an empty JSON object for every method without running it; the real CoreWebView2
        /// sends the call to the browser's DevTools protocol and returns its actual result.
        /// </summary>
        public Task<string> CallDevToolsProtocolMethodAsync(string methodName, string parametersAsJson) => Task.FromResult("{}");
    }
}

namespace Microsoft.Web.WebView2.WinForms
{
    public class WebView2 : Panel
    {
        private readonly Label address = new Label { Dock = DockStyle.Top, Height = 40 };
        private readonly TextBox page = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical };

        public WebView2()
        {
            Controls.Add(page);
            Controls.Add(address);
            CoreWebView2.NavigationCompleted += (s, e) =>
            {
                address.Text = CoreWebView2.Source + Environment.NewLine + CoreWebView2.DocumentTitle;
                page.Text = HtmlEntity.DeEntitize(CoreWebView2.Document.DocumentNode.InnerText).Trim();
            };
        }

        /// <summary>
        /// Exists from construction here. The real control's CoreWebView2 stays null until its
        /// initialisation completes, through EnsureCoreWebView2Async or by setting Source.
        /// </summary>
        public CoreWebView2 CoreWebView2 { get; } = new CoreWebView2();

        public Uri Source
        {
            get => new Uri(CoreWebView2.Source);
            set => CoreWebView2.Navigate(value.AbsoluteUri);
        }
    }
}

namespace Microsoft.Web.WebView2.Core.DevToolsProtocolExtension
{
    public static class DevToolsProtocolHelperExtensions
    {
        public static DevToolsProtocolHelper GetDevToolsProtocolHelper(this CoreWebView2 coreWebView2) => new DevToolsProtocolHelper();
    }

    public class DevToolsProtocolHelper
    {
        public Network Network { get; } = new Network();
        public Fetch Fetch { get; } = new Fetch();
    }

    public class Network
    {
        public Task EnableAsync() => Task.CompletedTask;
    }

    public class Fetch
    {
        public class RequestPattern
        {
            public string UrlPattern { get; set; }
            public string ResourceType { get; set; }
            public string RequestStage { get; set; }
        }

        public class RequestPausedEventArgs : EventArgs
        {
            public string RequestId { get; set; }
        }

        public event EventHandler<RequestPausedEventArgs> RequestPaused;

        public Task EnableAsync(RequestPattern[] patterns, bool handleAuthRequests) => Task.CompletedTask;

        public Task ContinueRequestAsync(string requestId) => Task.CompletedTask;
    }
}
