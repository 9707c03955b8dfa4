/*
 * Grids that display the program's in-memory records. AxGrid<T> keeps a Datas list and rebinds it
 * on the UI thread whenever AdaPerubahan is set to true. AxLog appends log rows and can echo them
 * through App.Debug. AxScrape appends leads, rewrites the whole list as JSON in the results folder
 * on every refresh, sends a lead's URL out on double-click, and exports to .xlsx.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using MiniExcelLibs;
using Newtonsoft.Json;

namespace Obsalin
{
    /// <summary>A read-only grid of Datas; setting AdaPerubahan shows the rows again.</summary>
    public class AxGrid<T> : DataGridView
    {
        /// <summary>
        /// Set by Stop. Once true, setting AdaPerubahan no longer refreshes the grid.
        /// </summary>
        private bool stopped;

        public AxGrid()
        {
            Dock = DockStyle.Fill;
            ReadOnly = true;
            AllowUserToAddRows = false;
            SelectionMode = DataGridViewSelectionMode.FullRowSelect;
        }

        public List<T> Datas { get; set; } = new List<T>();

        public bool AdaPerubahan
        {
            // Always reads false; the property only acts as a trigger.
            get => false;
            set
            {
                if (value && !stopped && !IsDisposed)
                    if (InvokeRequired) BeginInvoke(new Action(ShowDatas)); else ShowDatas();
            }
        }

        protected virtual void ShowDatas()
        {
            // Binds an array copy of the list, so items added later appear only after the next
            // refresh.
            DataSource = Datas.ToArray();
            Translate();
        }

        /// <summary>Column headers in the current language, where a text of that name exists.</summary>
        public void Translate()
        {
            foreach (DataGridViewColumn column in Columns)
                column.HeaderText = typeof(TranslationTexts).GetProperty(column.DataPropertyName)?.GetValue(TranslationTexts.Current) as string ?? column.DataPropertyName;
        }

        public void Stop() => stopped = true;
    }

    public class AxLog : AxGrid<Log>
    {
        public void AddData(string toolName, string message, string category, bool addToDebug)
        {
            Datas.Add(new Log { ToolName = toolName, Message = message, Category = category });
            if (addToDebug)
                App.Debug(message, category);
            AdaPerubahan = true;
        }
    }

    public class AxScrape : AxGrid<Lead>
    {
        public AxScrape(string fileName)
        {
            FileName = fileName;
            CellDoubleClick += (s, e) =>
            {
                if (e.RowIndex >= 0)
                    OpenUrl?.Invoke(this, ((Lead)Rows[e.RowIndex].DataBoundItem).Url);
            };
        }

        /// <summary>The results file that the grid writes under GetPath() once it holds results.</summary>
        public string FileName { get; }
        public bool StopSave { get; set; }
        public event EventHandler<string> OpenUrl;

        public void AddData(Lead lead)
        {
            Datas.Add(lead);
            AdaPerubahan = true;
        }

        protected override void ShowDatas()
        {
            base.ShowDatas();
            if (Datas.Count > 0)
                File.WriteAllText(GetPath() + FileName, JsonConvert.SerializeObject(Datas));
        }

        /// <summary>
        /// Creates the Results folder under PathSessions, including any missing parents, and
        /// returns it with a trailing separator.
        /// </summary>
        public string GetPath() => Directory.CreateDirectory(App.PathSessions + "Results").FullName + Path.DirectorySeparatorChar;

        /// <summary>Writes the results to an .xlsx file, a row a lead, and tells the user where.</summary>
        public void ExportData(string name)
        {
            // The timestamp keeps exports apart: the name "Leads" exported at 14:05:09 gives
            // Leads_yyyyMMdd_140509.xlsx in the results folder.
            string file = GetPath() + name + DateTime.Now.ToString("_yyyyMMdd_HHmmss") + ".xlsx";
            MiniExcel.SaveAs(file, Datas);
            NText.MsgBoxRunInfo(file, TranslationTexts.Current.ExportToExcel);
        }
    }
}
