// Stand-in for the Sunny.UI control library, which no registry here serves: thin subclasses of the
// Windows Forms controls with the members that src/ calls, and plain message boxes for its dialogs.
using System;
using System.Windows.Forms;

namespace Sunny.UI
{
    public enum UIStyle { Blue, Orange }

    public class BaseConfig<T> where T : new()
    {
        public static T Current { get; } = new T();
    }

    public class UIButton : Button
    {
        public void ShowWaiting()
        {
            Enabled = false;
            UseWaitCursor = true;
        }

        public void HideWaiting()
        {
            Enabled = true;
            UseWaitCursor = false;
        }

        public void ShowContextMenuStrip(ContextMenuStrip menu, int x, int y) => menu.Show(this, x, y);
    }

    public class UISymbolButton : UIButton { }
    public class UICheckBox : CheckBox { }
    public class UILabel : Label { }
    public class UITextBox : TextBox { }
    public class UIComboBox : ComboBox { }
    public class UIComboTreeView : ComboBox { }
    public class UIProcessBar : ProgressBar { }
    public class UITabControl : TabControl { }
    public class UISplitContainer : SplitContainer { }
    public class UIContextMenuStrip : ContextMenuStrip { }

    public class UIProgressIndicator : ProgressBar
    {
        public UIProgressIndicator() => Style = ProgressBarStyle.Marquee;
    }

    public class UIForm : Form
    {
        public bool ShowAskDialog(string title, string message, UIStyle style, bool showMask) =>
            MessageBox.Show(this, message, title, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;

        public void ShowSuccessDialog(string message, bool showMask) =>
            MessageBox.Show(this, message, Text, MessageBoxButtons.OK, MessageBoxIcon.Information);

        public void ShowWarningDialog(string message, bool showMask) =>
            MessageBox.Show(this, message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
    }

    /// <summary>A dialog with OK and Cancel at its foot; IsOK tells which one closed it.</summary>
    public class UIEditForm : UIForm
    {
        public UIEditForm()
        {
            var bar = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            bar.Controls.AddRange(new Control[] { cancel, ok });
            Controls.Add(bar);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public bool IsOK => DialogResult == DialogResult.OK;

        /// <summary>Applies the library's theme: the plain controls have none.</summary>
        public void Render() { }
    }

    public static class UIMessageTip
    {
        public static void ShowOk(string text, int delay, object style, object point, bool floating) => Console.WriteLine(text);
    }
}
