using System;

namespace JalvoRa.DataGridView
{
    /// <summary>
    /// For calendar-based column controls which allow users to select a range
    /// </summary>
    public interface IDateRangeColumn
    {
        /// <summary>
        /// The first date of the range the user selected in the calendar column.
        /// </summary>
        DateTime StartRange { get; set; }
        /// <summary>
        /// The last date of the selected range; no ordering against StartRange is enforced here.
        /// </summary>
        DateTime EndRange { get; set; }
    }
}
