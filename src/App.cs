/*
 * Holds the program-wide pieces the other classes share: the site address, the per-user folder
 * where sessions and results are written, a list of forms, the RSA key texts and a console logger.
 * NText wraps MessageBox with either a warning or an information icon. Account, R, Lang and XpDiv
 * are plain data or constants. TranslationTexts carries every interface string with its English
 * default; the grids and the form read it through TranslationTexts.Current to label headers and
 * controls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Sunny.UI;

namespace Obsalin
{
    public static class App
    {
        /// <summary>The site's address, given by the program's first argument; null keeps the tool's own.</summary>
        public static string SiteUrl;
        /// <summary>
        /// Computed once when the type loads as the local application data folder plus
        /// Obsalin\Sessions. It always ends in a separator so callers can append names directly,
        /// for example PathSessions + "Results" in AxScrape.GetPath. The folder itself is not
        /// created here.
        /// </summary>
        public static string PathSessions = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Obsalin", "Sessions") + Path.DirectorySeparatorChar;
        /// <summary>
        /// Because the field is readonly, the same list instance lasts for the whole run, but forms
        /// can still be added to it and removed from it.
        /// </summary>
        public static readonly List<Form> TranslateForms = new List<Form>();
        /// <summary>RSA keys ("exponent,modulus") of the stored passwords: DecryptRSA reads with the public one.</summary>
        public const string AuthorPubKey = "65537,6790568054369985835308425611150150151355495872276694847223543173658993354964321681739306226860712586278172250343665387794464922108013170032134279069043183";
        public const string AuthorPrivKey = "5931709415697589897305899711416814865874230246976459505528989724974137534293422716438331383881713114347736492545140240728143694087173724230943924609675265,6790568054369985835308425611150150151355495872276694847223543173658993354964321681739306226860712586278172250343665387794464922108013170032134279069043183";

        /// <summary>
        /// Writes "[category] message" to standard output, so Debug("Saved", "Info") prints "[Info]
        /// Saved". AxLog.AddData calls it only when addToDebug is true.
        /// </summary>
        public static void Debug(string message, string category) => Console.WriteLine("[{0}] {1}", category, message);
    }

    public static class NText
    {
        /// <summary>
        /// Takes the title first, unlike MsgBoxRunInfo. It shows one OK button with a warning icon
        /// and blocks until the box is closed.
        /// </summary>
        public static void MsgBoxWanRunIndo(string title, string message) =>
            MessageBox.Show(message, title, MessageBoxButtons.OK, MessageBoxIcon.Warning);

        /// <summary>
        /// Takes the message first, then the title. AxScrape.ExportData uses it to show the written
        /// file path under the Export to Excel caption.
        /// </summary>
        public static void MsgBoxRunInfo(string message, string title) =>
            MessageBox.Show(message, title, MessageBoxButtons.OK, MessageBoxIcon.Information);
    }

    public class Account
    {
        public string Code { get; set; }
        public int Id { get; set; }
    }

    /// <summary>
    /// These texts are compile-time constants, so they stay in English and do not follow
    /// TranslationTexts.
    /// </summary>
    public static class R
    {
        public const string MsgMyListEmpty = "Choose a list to save to first.";
        public const string MsgResultsEmpty = "There are no results to save.";
        public const string ByEntry = "By entry";
    }

    public static class Lang
    {
        /// <summary>
        /// A two-slot format: string.Format(lkgotopage, "Go to page", 3) gives "Go to page 3".
        /// </summary>
        public const string lkgotopage = "{0} {1}";
    }

    /// <summary>XPaths of the list page: its scrolling list and the items in it.</summary>
    public static class XpDiv
    {
        /// <summary>
        /// ListItems repeats List's path and adds the item selector, so the two must be changed
        /// together if the page markup changes.
        /// </summary>
        public const string List = "//div[@id='listing-results']";
        public const string ListItems = "//div[@id='listing-results']//div[@class='listing-item']";
    }

    /// <summary>
    /// Property names double as lookup keys. AxGrid.Translate uses a grid column's DataPropertyName
    /// as the property name here, so a column bound to Category gets this class's Category text as
    /// its header. Renaming a property breaks that match.
    /// </summary>
    public class TranslationTexts : BaseConfig<TranslationTexts>
    {
        public string Actions { get; set; } = "Actions";
        public string ActionProcessed { get; set; } = "The action is done.";
        public string Category { get; set; } = "Category";
        public string ClearCache { get; set; } = "Clear cache";
        /// <summary>
        /// $PluginName is a placeholder that DetailV2 replaces with ToolName before logging.
        /// </summary>
        public string Completed { get; set; } = "$PluginName: the process is completed.";
        public string Continue { get; set; } = "Continue";
        public string Data { get; set; } = "data";
        /// <summary>
        /// This text, DuplicateData and LinkToUserNotFound begin with " - " because DetailV2
        /// appends them directly after a step number and a URL.
        /// </summary>
        public string DetailDataNotFound { get; set; } = " - detail data not found";
        public string DuplicateData { get; set; } = " - duplicate data";
        public string ExportToExcel { get; set; } = "Export to Excel";
        /// <summary>
        /// Describes the syntax InitFilterUrl accepts: each line is trimmed, blank lines are
        /// dropped, and * matches any text.
        /// </summary>
        public string FilterBlockedUrls { get; set; } = "Blocked URLs (one pattern a line, * for any text)";
        public string Filters { get; set; } = "Filters";
        public string GetDetail { get; set; } = "Get detail ";
        public string GetList { get; set; } = "Get list";
        public string GoToPage { get; set; } = "Go to page";
        public string Interval { get; set; } = "Interval";
        public string IsDebug { get; set; } = "Debug";
        public string IsLoadImages { get; set; } = "Load images";
        public string IsSaveOnlyHasPhone { get; set; } = "Save only those with a phone";
        public string LimitResults { get; set; } = "Limit results";
        public string LinkNextPageNotFound { get; set; } = "The link to the next page is not found.";
        public string LinkToUserNotFound { get; set; } = " - link to the user not found";
        public string Login { get; set; } = "Login";
        public string Logs { get; set; } = "Logs";
        public string NextPage { get; set; } = "Next page";
        public string NoResultStop { get; set; } = "No result: the process stops.";
        public string Options { get; set; } = "Options";
        public string OtherOptions { get; set; } = "Other options";
        public string Password { get; set; } = "Password";
        public string PhoneInitial { get; set; } = "phone initials";
        public string Process { get; set; } = "Process";
        public string ReachedLimitList { get; set; } = "The end of the list is reached.";
        public string ReachedLimitScroll { get; set; } = "The scroll limit is reached:";
        public string ReachedLimitTarget { get; set; } = "The target limit is reached:";
        public string ReadyToStart { get; set; } = "Ready to start.";
        public string ResetDefault { get; set; } = "Reset default";
        public string Results { get; set; } = "Results";
        public string SaveToList { get; set; } = "Save to list";
        public string Seconds { get; set; } = "seconds";
        /// <summary>
        /// Uses the same $PluginName placeholder as Completed.
        /// </summary>
        public string SessionNotCompleted { get; set; } = "The last session of $PluginName is not completed. Continue it?";
        public string SiteAddress { get; set; } = "Site address";
        public string Start { get; set; } = "Start";
        public string Stop { get; set; } = "Stop";
        public string StopByUser { get; set; } = "Stopped by the user.";
        public string Successfully { get; set; } = "Done successfully.";
        public string Test { get; set; } = "Test";
        public string Username { get; set; } = "Username";
    }
}
