/*
 * Plain data types passed between the scraping steps. A LeadTarget carries a profile found on a
 * list page until its detail page is read, and a Lead holds what that page gave plus a Progres
 * counter. The tests keep LeadTargets in JSON session files and read Leads back from exported
 * workbooks. Log is one dated message entry and MyList one saved list entry. The last two classes
 * declare no members.
 */
using System;

namespace Obsalin
{
    /// <summary>A profile found on a list page, waiting for its detail page to be read.</summary>
    public class LeadTarget
    {
        /// <summary>
        /// The parameterless constructor lets deserialisers such as Json.NET build a target and
        /// then fill the settable properties one by one.
        /// </summary>
        public LeadTarget() { }

        public LeadTarget(string extId, string name, string url, string toolCode, string search)
        {
            ExtId = extId;
            Name = name;
            Url = url;
            ToolCode = toolCode;
            Search = search;
        }

        public string ExtId { get; set; }
        public string Name { get; set; }
        public string Url { get; set; }
        public string ToolCode { get; set; }
        public string Search { get; set; }
    }

    public class Lead
    {
        public string Url { get; set; }
        public string ExtId { get; set; }
        public string ToolCode { get; set; }
        public string Name { get; set; }
        public string Phone { get; set; }
        public string Phone2 { get; set; }
        public string Website { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Country { get; set; }
        public string Photo { get; set; }
        public string Category { get; set; }
        public string Search { get; set; }
        /// <summary>Below 2 until the lead is saved to the database.</summary>
        public int Progres { get; set; }
    }

    public class Log
    {
        /// <summary>
        /// Stamped from local time when the entry is created, unless an initialiser or a
        /// deserialiser sets it afterwards.
        /// </summary>
        public DateTime Date { get; set; } = DateTime.Now;
        public string ToolName { get; set; }
        public string Category { get; set; }
        public string Message { get; set; }
    }

    public class MyList
    {
        public string Url { get; set; }
        public int ToolId { get; set; }
        public string Category { get; set; }
        public int Rank { get; set; }
        public string ProfileName { get; set; }
        public string PicPath { get; set; }
        public string Status { get; set; }
        public DateTime UpdatedDate { get; set; }
        public int Category2 { get; set; }
    }

    public class ZooplaCoUkUserImages { }

    public class ZooplaCoUkShowroomAddress { }
}
