// Replacement for the maker's SinSam.Lib.WPF (not served): see README, "Stand-ins".
namespace SinSam.Lib.WPF.Models
{
    /// <summary>
    /// Base of the view models, raising PropertyChanged; handed on to MVVM Light's.
    /// </summary>
    public class ObservableObject : GalaSoft.MvvmLight.ObservableObject
    {
    }
}
