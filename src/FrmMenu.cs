/*
 * Starts the application and hosts the tool window. Main may take the site address from the first
 * argument. It then runs FrmMenu, which opens a FrmDoplimEc for a fixed local account once it is
 * first shown. The tool reports its result count back through SetText, called dynamically.
 * FrmOptDoplimEc changes App.SiteUrl, and ReloadTool copies that value into a newly created tool.
 */
using System;
using System.Windows.Forms;
using Sunny.UI;

namespace Obsalin
{
    internal static class Program
    {
        public static int cStatus;

        /// <summary>Starts the host window; the first argument is the site's address.</summary>
        [STAThread]
        private static void Main(string[] args)
        {
            if (args.Length > 0)
                App.SiteUrl = args[0];
            Application.EnableVisualStyles();
            Application.Run(new FrmMenu());
        }
    }

    /// <summary>The host window: it opens the tool window and shows the account's result count.</summary>
    public class FrmMenu : UIForm
    {
        private readonly Account Account = new Account { Code = "local", Id = 1 };
        private readonly UILabel Info = new UILabel { Dock = DockStyle.Fill };

        public FrmMenu()
        {
            Text = "Obsalin";
            Controls.Add(Info);
            // The tool window is only created after the host is visible, because Show(this) makes
            // the host its owner.
            Shown += (s, e) => ReloadTool(843);
        }

        public FrmDoplimEc Tool { get; private set; }

        public void ReloadTool(int toolId)
        {
            Tool = new FrmDoplimEc(Account, this) { ToolCode = "DoplimEc", ToolName = "DoplimEc" };
            // The address is read each time a tool window is made, so a value set in
            // FrmOptDoplimEc applies from the next ReloadTool.
            if (App.SiteUrl != null)
                Tool.UrlUtama = App.SiteUrl;
            // Closing the tool window calls its Stop.
            Tool.FormClosed += (s, e) => ((FrmDoplimEc)s).Stop();
            Tool.Show(this);
        }

        /// <summary>
        /// For example, an account with Code "local" and a count of "12" shows as "local: 12".
        /// </summary>
        public void SetText(Account account, string count) => Info.Text = $"{account.Code}: {count}";

        public void AddLogWithData(Account account, string count) => SetText(account, count);
    }

    /// <summary>The tool's other options, which take effect when the tool window opens again.</summary>
    public class FrmOptDoplimEc : UIEditForm
    {
        private readonly UITextBox SiteUrl = new UITextBox { Dock = DockStyle.Top, Text = App.SiteUrl };

        public FrmOptDoplimEc(int toolId)
        {
            Text = TranslationTexts.Current.OtherOptions;
            Size = new System.Drawing.Size(420, 140);
            Controls.Add(SiteUrl);
            Controls.Add(new UILabel { Dock = DockStyle.Top, Text = TranslationTexts.Current.SiteAddress });
            // App.SiteUrl changes only when the dialog is closed with OK.
            FormClosing += (s, e) =>
            {
                if (IsOK)
                    App.SiteUrl = SiteUrl.Text;
            };
        }

        public object FrmMenu { get; set; }
        public Account Account { get; set; }
    }
}
