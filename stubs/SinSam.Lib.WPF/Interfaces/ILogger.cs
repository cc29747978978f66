// Replacement for the maker's SinSam.Lib.WPF (not served): see README, "Stand-ins".
using System;

namespace SinSam.Lib.WPF.Interfaces
{
    /// <summary>
    /// Where LibHelper.LogFatal sends errors: the program hands one to LibHelper.Logger.
    /// </summary>
    public interface ILogger
    {
        void LogFatal(Exception ex, string title = "");
    }
}
