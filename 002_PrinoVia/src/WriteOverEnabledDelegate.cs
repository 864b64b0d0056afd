using System;

namespace PrinoVia
{
    /// <summary>
    /// A delegate used to notify a the SMART Ink DLL of the write-over enabled setting 
    /// inside PowerPoint.
    /// </summary>
    /// <param name="bSMARTInkEnabled">Boolean value that indicates if SMART Ink is enabled.</param>
    public delegate void WriteOverEnabledHandler(bool bSMARTInkEnabled);
}
