/*
 * Retains one LogEntry across configuration changes in an AndroidX ViewModel.
 */
using AndroidX.Lifecycle;
using Pilot.Logic.Models;

namespace Pilot
{
    public class LogEntryViewModel : ViewModel
    {
        public LogEntry LogEntry { get; set; }
    }
}
