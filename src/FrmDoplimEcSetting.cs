/*
 * A settings form that shows an AppSettings object in its controls and writes phone-related
 * changes back into the session's config as they happen. On load, SetCfg fills the controls from
 * the session config, and only then is IsLoaded set so the phone-prefix preview is built. Reset
 * fills the controls from a fresh AppSettings instead. SetFilterPhoneInitial turns the selected
 * phone format and the typed initials into the preview text shown beside the field.
 */
using Sunny.UI;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace Obsalin
{
    public partial class FrmDoplimEcSetting : UIEditForm
    {
        AppSession Session;
        /// <summary>
        /// Stays false while SetCfg first fills the controls, so the change handlers skip the
        /// preview until loading has finished.
        /// </summary>
        bool IsLoaded = false;
        private IContainer components = null;
        private UITabControl Tab1;
        private TabPage TabOptions;
        private TabPage TabFilters;
        private UITextBox FilterUrls;
        private UILabel LblFilterUrls;
        private UILabel LblSecond1;
        private UITextBox IntervalListMin;
        private UILabel LblIntervalList;
        private UILabel LblTo1;
        private UITextBox IntervalListMax;
        private UILabel LblTo2;
        private UITextBox IntervalNextPageMax;
        private UILabel LblSecond2;
        private UITextBox IntervalNextPageMin;
        private UILabel LblIntervalNextPage;
        private UILabel LblTo3;
        private UITextBox IntervalDetailMax;
        private UILabel LblSecond3;
        private UITextBox IntervalDetailMin;
        private UILabel LblIntervalDetail;
        private UISymbolButton BtnReset;
        private UITextBox Password;
        private UILabel LblPassword;
        private UITextBox Username;
        private UILabel LblUsername;
        private UILabel LblLogin;
        private UILabel LblInterval;
        private UILabel LblOptions;
        private UICheckBox IsSaveOnlyHasPhone;
        private UILabel FilterPhoneInitialInfo;
        private UITextBox FilterPhoneInitial;
        private UILabel LblPhoneFormat;
        private UILabel LblFilterPhoneInitial;
        private UIComboBox PhoneFormat;

        public FrmDoplimEcSetting(AppSession session)
        {
            InitializeComponent();
            Session = session;
            TabOptions.BackColor = this.BackColor;
            TabFilters.BackColor = this.BackColor;
            // Registering the form lets it be retranslated later; TranslateForm is also called
            // here so the first display is already in the current language.
            App.TranslateForms.Add(this);
            TranslateForm();

        }

        private void PhoneFormat_SelectedIndexChanged(object sender, EventArgs e)
        {
            // This also runs when SetCfg sets SelectedIndex, so loading or resetting writes the
            // shown format straight back into Session.Cfg.
            Session.Cfg.PhoneFormat = PhoneFormat.Text;
            if (IsLoaded) SetFilterPhoneInitial();
        }

        private void FrmDoplimEcSetting_Load(object sender, EventArgs e)
        {
            // Filling the controls before IsLoaded is set avoids building the preview once per
            // change event; the preview is then built once explicitly.
            SetCfg(Session.Cfg);
            IsLoaded = true;
            SetFilterPhoneInitial();
        }

        private void BtnReset_Click(object sender, EventArgs e)
        {
            // A new AppSettings supplies the defaults. Because SetCfg raises the phone format and
            // checkbox handlers, those two defaults reach Session.Cfg at once.
            AppSettings cfg = new AppSettings();
            SetCfg(cfg);
        }

        private void IsSaveOnlyHasPhone_CheckedChanged(object sender, EventArgs e)
        {
            Session.Cfg.IsSaveOnlyHasPhone = IsSaveOnlyHasPhone.Checked;
        }

        private void FilterPhoneInitial_TextChanged(object sender, EventArgs e)
        {
            if (IsLoaded) SetFilterPhoneInitial();
        }

        public void SetCfg(AppSettings cfg)
        {
            Username.Text = cfg.Username;
            // The stored password is encrypted; a null or empty value shows as blank without
            // attempting decryption.
            Password.Text = string.IsNullOrEmpty(cfg.Password) ? "" : cfg.Password.DecryptRSA(App.AuthorPubKey);
            FilterPhoneInitial.Text = cfg.FilterPhoneInitial;
            // FindStringExact gives -1 when no item matches the stored format.
            PhoneFormat.SelectedIndex = PhoneFormat.FindStringExact(cfg.PhoneFormat);
            IsSaveOnlyHasPhone.Checked = cfg.IsSaveOnlyHasPhone;
            IntervalListMin.Text = cfg.IntervalListMin.ToString();
            IntervalListMax.Text = cfg.IntervalListMax.ToString();
            IntervalNextPageMin.Text = cfg.IntervalNextPageMin.ToString();
            IntervalNextPageMax.Text = cfg.IntervalNextPageMax.ToString();
            IntervalDetailMin.Text = cfg.IntervalDetailMin.ToString();
            IntervalDetailMax.Text = cfg.IntervalDetailMax.ToString();
            FilterUrls.Text = cfg.FilterUrls;
        }

        public void TranslateForm()
        {
            var item = TranslationTexts.Current;
            Text = item.Options;
            TabOptions.Text = item.Options;
            TabFilters.Text = item.Filters;
            LblLogin.Text = item.Login;
            LblUsername.Text = item.Username;
            LblPassword.Text = item.Password;
            LblOptions.Text = item.Options;
            IsSaveOnlyHasPhone.Text = item.IsSaveOnlyHasPhone;
            LblInterval.Text = item.Interval;
            LblIntervalList.Text = item.GetList;
            LblIntervalNextPage.Text = item.NextPage;
            LblIntervalDetail.Text = item.GetDetail;
            LblSecond1.Text = item.Seconds;
            LblSecond2.Text = item.Seconds;
            LblSecond3.Text = item.Seconds;
            LblFilterUrls.Text = item.FilterBlockedUrls;
            BtnReset.Text = item.ResetDefault;
        }
        public void SetFilterPhoneInitial()
        {
            string info = "";
            try
            {
                // The marker character is removed from the input before the text is saved into the
                // config.
                FilterPhoneInitial.Text = FilterPhoneInitial.Text.Replace("餑", "");
                Session.Cfg.FilterPhoneInitial = FilterPhoneInitial.Text;
                if (!string.IsNullOrEmpty(PhoneFormat.Text) && !string.IsNullOrEmpty(FilterPhoneInitial.Text))
                {
                    // The prefix is the part of the selected format's text between the two
                    // delimiters.
                    string prefix = StringHelper.GetBetween(PhoneFormat.Text, "킰", "⚄");
                    if (!string.IsNullOrEmpty(FilterPhoneInitial.Text))
                    {
                        // StringSplitOptions.None keeps empty entries, so two separators in a row
                        // still add an entry made of only the prefix and the suffix. For example,
                        // with prefix P, "a" separator "b" gives two entries, P+a+suffix and
                        // P+b+suffix.
                        var initials = FilterPhoneInitial.Text.Split("Ɜ", StringSplitOptions.None);
                        List<string> list = new List<string>();
                        foreach (var initial in initials)
                        {
                            list.Add(prefix + initial + "䎐䎐");
                        }
                        // The entries are joined into a single line of text for the info label.
                        info = string.Join("⋀⋌", list);
                    }
                }
            }
            catch (Exception ex)
            {
                // On any error the exception message is logged, and info stays empty or partly
                // built.
                App.Debug("꜃ꜵꜤ꜖ꜹꜼꜤꜵꜢ꜀ꜸꜿꜾꜵꜙꜾꜹꜤꜹꜱꜼꝪꝰ" + ex.Message, "튫튜튜튁튜");
            }
            // The label is updated in every case, so an empty format or empty initials show only
            // the translated hint.
            FilterPhoneInitialInfo.Text = info + "䚮䚠" + TranslationTexts.Current.PhoneInitial;
        }

        protected override void Dispose(bool disposing)
        {
            // Only the designer container is disposed here; the base form disposes its own
            // resources.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
