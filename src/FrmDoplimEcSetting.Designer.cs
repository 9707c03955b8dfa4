using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Mapster;
using Sunny.UI;

namespace Obsalin
{
    public partial class FrmDoplimEcSetting
    {
        private AppSettings CfgBefore;

        private void InitializeComponent()
        {
            components = new Container();
            Tab1 = new UITabControl { Dock = DockStyle.Fill };
            TabOptions = new TabPage();
            TabFilters = new TabPage();
            LblLogin = new UILabel();
            LblUsername = new UILabel();
            Username = new UITextBox { Width = 200 };
            LblPassword = new UILabel();
            Password = new UITextBox { Width = 200, UseSystemPasswordChar = true };
            LblOptions = new UILabel();
            LblPhoneFormat = new UILabel { Text = "Phone format" };
            PhoneFormat = new UIComboBox { Width = 200, DropDownStyle = ComboBoxStyle.DropDownList };
            LblFilterPhoneInitial = new UILabel { Text = "Phone initials" };
            FilterPhoneInitial = new UITextBox { Width = 200 };
            FilterPhoneInitialInfo = new UILabel { AutoSize = true };
            IsSaveOnlyHasPhone = new UICheckBox { Width = 300 };
            LblInterval = new UILabel();
            LblIntervalList = new UILabel();
            IntervalListMin = new UITextBox { Width = 50 };
            LblTo1 = new UILabel { Text = "-", Width = 15 };
            IntervalListMax = new UITextBox { Width = 50 };
            LblSecond1 = new UILabel();
            LblIntervalNextPage = new UILabel();
            IntervalNextPageMin = new UITextBox { Width = 50 };
            LblTo2 = new UILabel { Text = "-", Width = 15 };
            IntervalNextPageMax = new UITextBox { Width = 50 };
            LblSecond2 = new UILabel();
            LblIntervalDetail = new UILabel();
            IntervalDetailMin = new UITextBox { Width = 50 };
            LblTo3 = new UILabel { Text = "-", Width = 15 };
            IntervalDetailMax = new UITextBox { Width = 50 };
            LblSecond3 = new UILabel();
            BtnReset = new UISymbolButton { Width = 150 };
            LblFilterUrls = new UILabel { Dock = DockStyle.Top };
            FilterUrls = new UITextBox { Dock = DockStyle.Fill, Multiline = true, ScrollBars = ScrollBars.Vertical };
            PhoneFormat.Items.Add(new AppSettings().PhoneFormat);

            var rows = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoScroll = true };
            foreach (var row in new[]
            {
                new Control[] { LblLogin }, new Control[] { LblUsername, Username }, new Control[] { LblPassword, Password },
                new Control[] { LblOptions }, new Control[] { LblPhoneFormat, PhoneFormat }, new Control[] { LblFilterPhoneInitial, FilterPhoneInitial },
                new Control[] { FilterPhoneInitialInfo }, new Control[] { IsSaveOnlyHasPhone }, new Control[] { LblInterval },
                new Control[] { LblIntervalList, IntervalListMin, LblTo1, IntervalListMax, LblSecond1 },
                new Control[] { LblIntervalNextPage, IntervalNextPageMin, LblTo2, IntervalNextPageMax, LblSecond2 },
                new Control[] { LblIntervalDetail, IntervalDetailMin, LblTo3, IntervalDetailMax, LblSecond3 },
                new Control[] { BtnReset },
            })
            {
                rows.Controls.AddRange(row);
                rows.SetFlowBreak(row[row.Length - 1], true);
            }
            TabOptions.Controls.Add(rows);
            TabFilters.Controls.Add(FilterUrls);
            TabFilters.Controls.Add(LblFilterUrls);
            Tab1.TabPages.AddRange(new[] { TabOptions, TabFilters });
            Controls.Add(Tab1);
            Tab1.BringToFront();

            Load += (s, e) => CfgBefore = Session.Cfg.Adapt<AppSettings>();
            Load += FrmDoplimEcSetting_Load;
            PhoneFormat.SelectedIndexChanged += PhoneFormat_SelectedIndexChanged;
            IsSaveOnlyHasPhone.CheckedChanged += IsSaveOnlyHasPhone_CheckedChanged;
            FilterPhoneInitial.TextChanged += FilterPhoneInitial_TextChanged;
            BtnReset.Click += BtnReset_Click;
            ClientSize = new Size(480, 520);
        }

        /// <summary>OK writes every field back into the session's settings; Cancel keeps them as they were.</summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (IsOK)
                WriteBack(Session.Cfg);
            else
                Session.Cfg = CfgBefore;
            base.OnFormClosing(e);
        }

        private void WriteBack(AppSettings cfg)
        {
            cfg.Username = Username.Text;
            cfg.Password = string.IsNullOrEmpty(Password.Text) ? "" : Password.Text.EncryptRSA(App.AuthorPrivKey);
            cfg.PhoneFormat = PhoneFormat.Text;
            cfg.FilterPhoneInitial = FilterPhoneInitial.Text;
            cfg.IsSaveOnlyHasPhone = IsSaveOnlyHasPhone.Checked;
            cfg.IntervalListMin = Seconds(IntervalListMin, cfg.IntervalListMin);
            cfg.IntervalListMax = Seconds(IntervalListMax, cfg.IntervalListMax);
            cfg.IntervalNextPageMin = Seconds(IntervalNextPageMin, cfg.IntervalNextPageMin);
            cfg.IntervalNextPageMax = Seconds(IntervalNextPageMax, cfg.IntervalNextPageMax);
            cfg.IntervalDetailMin = Seconds(IntervalDetailMin, cfg.IntervalDetailMin);
            cfg.IntervalDetailMax = Seconds(IntervalDetailMax, cfg.IntervalDetailMax);
            cfg.FilterUrls = FilterUrls.Text;
        }

        private static int Seconds(UITextBox box, int before) => int.TryParse(box.Text, out int seconds) ? seconds : before;
    }
}
