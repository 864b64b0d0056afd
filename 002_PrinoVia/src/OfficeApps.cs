using SMARTInkBase;
using System.Windows;
using System.Windows.Controls;

namespace PrinoVia
{
    // enumeration that indicates the different Office apps we can host over
    public enum OfficeApps
    {
        /// <summary>
        /// These members are named by value elsewhere; adding members or reordering them changes
        /// their underlying numbers.
        /// </summary>
        OFFICE_PPT,
        OFFICE_WORD,
        OFFICE_EXCEL
    };
}
