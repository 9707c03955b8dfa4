using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Sunny.UI;

namespace Obsalin
{
    public partial class FrmDoplimEc
    {
        private UIButton btnLoadSetting;
        private UIButton ClearCacheButton;

        private void InitializeComponent()
        {
            components = new Container();
            MainContainer = new UISplitContainer { Size = new Size(900, 600), SplitterDistance = 630, FixedPanel = FixedPanel.Panel2, Dock = DockStyle.Fill };
            Tab1 = new UITabControl { Dock = DockStyle.Fill };
            TabProcess = new TabPage();
            TabResult = new TabPage();
            TabLogs = new TabPage();
            LblCategory = new UILabel();
            Category = new UIComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
            LblLimitResults = new UILabel();
            LimitResults = new UITextBox();
            LblOptions = new UILabel();
            IsDebug = new UICheckBox();
            IsLoadImages = new UICheckBox();
            BtnProses = new UIButton { Enabled = false };
            BtnContinue = new UIButton { Visible = false };
            Progres = new UIProcessBar { Visible = false };
            Waiting = new UIProgressIndicator { Visible = false };
            BtnActions = new UIButton { Enabled = false };
            BtnOtherOptions = new UIButton();
            btnLoadSetting = new UIButton { Text = "Settings" };
            ClearCacheButton = new UIButton { Text = "Clear cache and reload" };
            LblData = new UILabel();
            LblSaveToList = new UILabel();
            SaveToList = new UIComboTreeView();
            BtnAddList = new UISymbolButton();
            BtnRefreshList = new UISymbolButton();
            BtnExportToExcel = new UIButton();
            MnActions = new UIContextMenuStrip();
            MnClearCache = new ToolStripMenuItem();
            MnTest = new ToolStripMenuItem();
            TimerWaiting = new Timer(components);

            var flow = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true };
            flow.Controls.AddRange(new Control[] { LblCategory, Category, LblLimitResults, LimitResults, LblOptions, IsDebug, IsLoadImages,
                BtnProses, BtnContinue, Progres, Waiting, BtnActions, BtnOtherOptions, btnLoadSetting, ClearCacheButton,
                LblData, LblSaveToList, SaveToList, BtnAddList, BtnRefreshList, BtnExportToExcel });
            foreach (Control control in flow.Controls)
                control.Width = 240;
            BtnAddList.Text = "+";
            BtnRefreshList.Text = "↻";
            TabProcess.Controls.Add(flow);
            Tab1.TabPages.AddRange(new[] { TabProcess, TabResult, TabLogs });
            MainContainer.Panel2.Controls.Add(Tab1);
            MnActions.Items.AddRange(new ToolStripItem[] { MnClearCache, MnTest });

            BtnProses.Click += BtnProses_Click;
            BtnContinue.Click += BtnContinue_Click;
            BtnAddList.Click += BtnAddList_Click;
            BtnRefreshList.Click += BtnRefreshList_Click;
            BtnExportToExcel.Click += BtnExportToExcel_Click;
            BtnActions.Click += BtnActions_Click;
            BtnOtherOptions.Click += BtnOtherOptions_Click;
            btnLoadSetting.Click += btnLoadSetting_Click;
            ClearCacheButton.Click += ClearCacheButton_Click;
            MnClearCache.Click += MnClearCache_Click;
            MnTest.Click += MnTest_Click;
            Category.SelectedIndexChanged += Category_SelectedIndexChanged;
            LimitResults.KeyDown += LimitResults_KeyDown;
            LimitResults.TextChanged += LimitResults_TextChanged;
            IsDebug.CheckedChanged += IsDebug_CheckedChanged;
            IsLoadImages.CheckedChanged += IsLoadImages_CheckedChanged;
            TimerWaiting.Tick += TimerWaiting_Tick;
            Load += FrmDoplimEc_Load;

            Text = "DoplimEc";
            ClientSize = new Size(900, 600);
            Controls.Add(MainContainer);
        }
    }
}
