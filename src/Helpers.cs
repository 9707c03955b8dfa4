/*
 * Provides shared helpers for text, phone formatting, password encoding, random waits and WebView2
 * element lookup. The driver helpers swallow lookup errors and turn them into null or an empty
 * result. WaitElementsSafe polls until a timeout, and the scraping code uses it to wait for pages
 * to load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Text;
using System.Threading.Tasks;
using WebView2.DevTools.Dom;

namespace Obsalin
{
    public static class StringHelper
    {
        /// <summary>
        /// An empty string returns false, and only the ASCII digits 0 to 9 count.
        /// </summary>
        public static bool IsNumber(string text) => text.Length > 0 && text.All(c => c >= '0' && c <= '9');

        /// <summary>The text between the first start marker and the end marker after it, or "".</summary>
        public static string GetBetween(string text, string start, string end)
        {
            int from = text.IndexOf(start);
            if (from < 0)
                return "";
            // The search for the end marker starts after the start marker. For example,
            // "a/id=42/x" with start "id=" and end "/" gives "42".
            from += start.Length;
            int to = text.IndexOf(end, from);
            return to < 0 ? "" : text.Substring(from, to - from);
        }

        /// <summary>Puts the phone's digits in the format's # places, in order; a format without any keeps the phone.</summary>
        public static string FormatPhone(string phone, string format, string phoneInitials)
        {
            // Each # in the format takes the next digit of the phone. Any digits left over are
            // added at the end, and any # with no digit left becomes a space.
            var digits = new Queue<char>(phone.Where(char.IsDigit));
            if (!format.Contains('#') || digits.Count == 0)
                return phone;
            // For example, phone "0812-345" with format "(###) ###" fills "(081) 234" and appends
            // the leftover "5", giving "(081) 2345". Trim only removes spaces at the two ends.
            return new string(format.Select(c => c != '#' ? c : digits.Count > 0 ? digits.Dequeue() : ' ').ToArray()).Trim() + new string(digits.ToArray());
        }

        public static string GetAfter(this string text, string marker)
        {
            int at = text.IndexOf(marker);
            // The result is the text after the first occurrence of the marker, or "" when the
            // marker is not found.
            return at < 0 ? "" : text.Substring(at + marker.Length);
        }

        public static string ReplaceByEmpty(this string text, string[] olds) => olds.Aggregate(text, (t, old) => t.Replace(old, ""));

        public static string[] Split(this string text, string separator, StringSplitOptions options) => text.Split(new[] { separator }, options);

        /// <summary>Stores a password with the private key of App's pair; DecryptRSA reads it back.</summary>
        public static string EncryptRSA(this string text, string privateKey) =>
            Convert.ToBase64String(ModPow(Encoding.UTF8.GetBytes(text).Concat(new byte[] { 1 }).ToArray(), privateKey));

        public static string DecryptRSA(this string text, string publicKey)
        {
            byte[] data = ModPow(Convert.FromBase64String(text), publicKey);
            // The length minus one drops the marker byte that EncryptRSA added.
            return Encoding.UTF8.GetString(data, 0, data.Length - 1);
        }

        private static byte[] ModPow(byte[] data, string key)
        {
            // The key is "exponent,modulus" in decimal. BigInteger.ModPow raises the number to
            // that power modulo the modulus.
            string[] parts = key.Split(',');
            return BigInteger.ModPow(new BigInteger(data), BigInteger.Parse(parts[0]), BigInteger.Parse(parts[1])).ToByteArray();
        }
    }

    public static class ThreadingTasks
    {
        /// <summary>Waits without blocking the window.</summary>
        public static Task DelayUI(int milliseconds) => Task.Delay(milliseconds);
    }

    public class RandomGenerator
    {
        /// <summary>
        /// One shared Random avoids the same seed that instances made in quick succession would
        /// get.
        /// </summary>
        private static readonly Random Random = new Random();

        /// <summary>
        /// Random.Next excludes its upper bound, and the +1 includes max. With min 3 and max 5, the
        /// result is 3, 4 or 5. A min above max throws ArgumentOutOfRangeException.
        /// </summary>
        public int RandomNumber(int min, int max) => Random.Next(min, max + 1);
    }

    public static class WebView2Helper
    {
        /// <summary>Clears the browser's cache and gives the address to open again.</summary>
        public static async Task<string> ClearCache(Microsoft.Web.WebView2.WinForms.WebView2 webView)
        {
            // This DevTools call takes an empty parameter object.
            await webView.CoreWebView2.CallDevToolsProtocolMethodAsync("Network.clearBrowserCache", "{}");
            return webView.CoreWebView2.Source;
        }
    }

    /// <summary>The driver that GetList queries.</summary>
    public class clsBrowser
    {
        /// <summary>
        /// The field is static, so every instance and GetWebView return the same context.
        /// </summary>
        public static WebView2DevToolsContext Browser;

        public WebView2DevToolsContext GetWebView() => Browser;
    }

    public static class DriverHelper
    {
        /// <summary>The first match, or null; also for a selector that does not parse.</summary>
        public static async Task<HtmlElement> FindElementSafe(this WebView2DevToolsContext driver, string selector, bool isXPath)
        {
            try
            {
                // Both branches take only the first match. An invalid selector or any driver error
                // ends up in the catch and gives null.
                return (isXPath ? await driver.XPathAsync(selector) : await driver.GetElementsAsync(selector)).FirstOrDefault();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>Waits up to the timeout for the XPath to match; nothing then throws when asked to.</summary>
        public static async Task<HtmlElement[]> WaitElementsSafe(this WebView2DevToolsContext driver, string xpath, bool throwOnNotFound = false, int timeout = 30000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeout);
            while (true)
            {
                HtmlElement[] found;
                try
                {
                    // Query errors count as no match, so a bad XPath simply runs until the
                    // timeout.
                    found = await driver.XPathAsync(xpath);
                }
                catch (Exception)
                {
                    found = new HtmlElement[0];
                }
                if (found.Length > 0)
                    return found;
                // The check comes after a query, so even a timeout of 0 tries once. The loop polls
                // every 250 ms.
                if (DateTime.Now >= end)
                    return throwOnNotFound ? throw new TimeoutException("Not found: " + xpath) : found;
                await Task.Delay(250);
            }
        }

        public static async Task<HtmlElement> WaitElementSafe(this WebView2DevToolsContext driver, string xpath, bool throwOnNotFound = false, int timeout = 30000) =>
            (await driver.WaitElementsSafe(xpath, throwOnNotFound, timeout)).FirstOrDefault();

        public static async Task<string> GetText(this HtmlElement element, string whenEmpty)
        {
            string text = (await element.GetInnerTextAsync()).Trim();
            // Whitespace-only text counts as empty and returns whenEmpty.
            return text == "" ? whenEmpty : text;
        }
    }
}
