namespace GALVATRA.ShotAnalyzer.BLL.TargetSystem
{
    /// <summary>
    /// The WPF message box of the target systems, shown from a method of its own. Mono has no
    /// PresentationFramework and its JIT refuses a whole method that names one of its types, so
    /// AnlagenProvider.Start, AnlagenWorker.SetBravorio and BravorioClubProvider.IsDbAvailable
    /// failed before their first line; the calls in this namespace resolve to this class, and only
    /// showing the box itself fails there.
    /// </summary>
    internal static class MessageBox
    {
        public static void Show(string messageBoxText, string caption)
        {
            System.Windows.MessageBox.Show(messageBoxText, caption);
        }
    }
}
