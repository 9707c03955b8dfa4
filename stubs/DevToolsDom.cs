// Stand-in for WebView2.DevTools.Dom, which no registry here serves: queries on the document that the
// browser stand-in holds, by XPath or by simple CSS selectors (tag, #id, .class, descendants).
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using HtmlAgilityPack;
using Microsoft.Web.WebView2.Core;

namespace WebView2.DevTools.Dom
{
    public static class DevToolsContextExtensions
    {
        public static Task<WebView2DevToolsContext> CreateDevToolsContextAsync(this CoreWebView2 coreWebView2) =>
            Task.FromResult(new WebView2DevToolsContext(coreWebView2));
    }

    public class WebView2DevToolsContext
    {
        private readonly CoreWebView2 core;

        public WebView2DevToolsContext(CoreWebView2 core) => this.core = core;

        public Task<HtmlElement[]> XPathAsync(string xpath) => Task.FromResult(HtmlElement.Select(core, core.Document.DocumentNode, xpath));

        public Task<HtmlElement[]> GetElementsAsync(string selector) => XPathAsync(HtmlElement.CssToXPath(selector));

        public Task DisposeAsync() => Task.CompletedTask;
    }

    public class HtmlElement
    {
        private readonly CoreWebView2 core;
        private readonly HtmlNode node;

        private HtmlElement(CoreWebView2 core, HtmlNode node)
        {
            this.core = core;
            this.node = node;
        }

        internal static HtmlElement[] Select(CoreWebView2 core, HtmlNode from, string xpath) =>
            (from.SelectNodes(xpath) ?? Enumerable.Empty<HtmlNode>()).Select(n => new HtmlElement(core, n)).ToArray();

        internal static string CssToXPath(string selector) => string.Concat(selector.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(part =>
        {
            // Only tag, #id, .class and space-separated descendant parts are understood here, and
            // anything else (such as '>' or an attribute test) throws ArgumentException; the real
            // context hands the selector to the browser's own engine.
            var m = Regex.Match(part, @"^([\w-]*)(?:#([\w-]+))?(?:\.([\w-]+))*$");
            if (!m.Success)
                throw new ArgumentException("Unsupported selector: " + selector);
            string xpath = "//" + (m.Groups[1].Value == "" ? "*" : m.Groups[1].Value);
            if (m.Groups[2].Success)
                xpath += $"[@id='{m.Groups[2].Value}']";
            foreach (Capture c in m.Groups[3].Captures)
                xpath += $"[contains(concat(' ',normalize-space(@class),' '),' {c.Value} ')]";
            return xpath;
        }));

        public string OuterHTML => node.OuterHtml;

        public HtmlElement ParentElement => node.ParentNode?.NodeType == HtmlNodeType.Element ? new HtmlElement(core, node.ParentNode) : null;

        public Task<HtmlElement> QuerySelectorAsync(string selector) =>
            Task.FromResult(Select(core, node, "." + CssToXPath(selector)).FirstOrDefault());

        public Task<string> GetOuterHtmlAsync() => Task.FromResult(node.OuterHtml);

        public Task<string> GetInnerTextAsync() => Task.FromResult(HtmlEntity.DeEntitize(node.InnerText));

        /// <summary>
        /// Gives the address the browser shows, so a page's &lt;base&gt; element, which the real
        /// baseURI follows, has no effect here.
        /// </summary>
        public Task<string> GetBaseUriAsync() => Task.FromResult(core.Source);

        /// <summary>The page is not laid out, so there is nothing to scroll.</summary>
        public Task ScrollIntoViewIfNeededAsync() => Task.CompletedTask;

        /// <summary>The stand-in runs no scripts: a function gives the type's default.</summary>
        public Task<T> EvaluateFunctionAsync<T>(string script, params object[] args) => Task.FromResult(default(T));

        /// <summary>A click on an element with an address follows it.</summary>
        public Task ClickAsync()
        {
            string href = node.GetAttributeValue("href", null);
            if (href != null)
                core.Navigate(HtmlEntity.DeEntitize(href));
            return Task.CompletedTask;
        }
    }
}
