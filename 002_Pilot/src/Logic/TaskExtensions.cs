/*
 * Runs a task without awaiting it and reports any exception through AppCenter Crashes.
 */
using Microsoft.AppCenter.Crashes;
using System;
using System.Threading.Tasks;

namespace Pilot.Logic
{
    public static class TaskExtensions
    {
        /// <summary>
        /// Because the method is async void, callers cannot await it or see whether it finished.
        /// </summary>
        public static async void SafeAwait(this Task task)
        {
            try
            {
                await task;
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }
    }
}
