/*
 * Lets the plug-in query and watch the Media Center TV recording schedule, halt playback, and
 * check whether the Media Center receiver service is running. All scheduling calls share one
 * static EventSchedule, created on first use, and the last query result, which isRecording and
 * GetSchedule both overwrite. When a scheduled event becomes Active or Miss, the state-change
 * handler warns the user and exits the plug-in through Root. The service check runs a console
 * command through Execute and searches its captured output.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.Win32;
using Microsoft.MediaCenter;
using Microsoft.MediaCenter.Hosting;
using Microsoft.MediaCenter.UI;
using Microsoft.MediaCenter.Playback;
using Microsoft.MediaCenter.TV;
using Microsoft.MediaCenter.TV.Scheduling;
using GarriRix;

namespace GarriRix
{
    class MediaCenter
    {
        /// <summary>
        /// Created lazily by whichever scheduling method runs first; a failure to create it is
        /// rethrown to that caller.
        /// </summary>
        static private EventSchedule myScheduler;
        /// <summary>
        /// Holds the last query result; if a query throws, it keeps the value from the previous
        /// call.
        /// </summary>
        static private ICollection<ScheduleEvent> myScheduleEvents;

        static public bool isRecording()
        {
            if (myScheduler == null)
            {
                try
                {
                    myScheduler = new EventSchedule();
                }
                catch (Exception e)
                {
                    throw (e);
                }
            }

            try
            {
                // The window runs from 24 hours before now to one day after now, converted to UTC;
                // for example, at noon it covers noon yesterday to noon tomorrow.
                myScheduleEvents = myScheduler.GetScheduleEvents(DateTime.Now.Subtract(new TimeSpan(24, 0, 0)).ToUniversalTime(), DateTime.Now.AddDays(1).ToUniversalTime(), ScheduleEventStates.Miss);
            }
            catch (Exception e) { }
            return (myScheduleEvents != null && myScheduleEvents.Count > 0);
        }

        /// <summary>
        /// Returns events in the Miss state if any exist in the window, otherwise the result of a
        /// second query for Active events.
        /// </summary>
        static public ICollection<ScheduleEvent> GetSchedule(DateTime begin, DateTime end)
        {
            if (myScheduler == null)
            {
                try
                {
                    myScheduler = new EventSchedule();
                }
                catch (Exception e)
                {
                    throw (e);
                }
            }
            try
            {
                myScheduleEvents = myScheduler.GetScheduleEvents(begin.ToUniversalTime (), end.ToUniversalTime(), ScheduleEventStates.Miss);
            }
            catch (Exception e) { }
            if (myScheduleEvents != null && myScheduleEvents.Count > 0) return myScheduleEvents;

            try
            {
                myScheduleEvents = myScheduler.GetScheduleEvents(begin.ToUniversalTime(), end.ToUniversalTime(), ScheduleEventStates.Active);
            }
            catch (Exception e) { }
            if (myScheduleEvents != null && myScheduleEvents.Count > 0) return myScheduleEvents;

            // This may be an empty collection, or, if both queries threw, whatever an earlier call
            // stored, which is null if nothing was ever stored.
            return myScheduleEvents;
        }

        /// <summary>
        /// Every call attaches the handler again, so one call is enough for it to run once per
        /// change.
        /// </summary>
        static public void monitorScheduleEvent()
        {
            if (myScheduler == null)
            {
                try
                {
                    myScheduler = new EventSchedule();
                }
                catch (Exception e)
                {
                    throw (e);
                }
            }
            if (myScheduler != null)
            {
                myScheduler.ScheduleEventStateChanged += new Microsoft.MediaCenter.TV.Scheduling.EventSchedule.EventStateChangedEventHandler(OnScheduleEventStateChanged);
            }
        }

        protected static void OnScheduleEventStateChanged(object sender, ScheduleEventChangedEventArgs e)
        {
            // Each change whose new state is Active or Miss shows a 10-second warning and exits
            // the plug-in, once per matching entry.
            for (int i = e.Changes.Length, j = 0; j < i; j++)
            {
                if ((e.Changes[j].NewState == ScheduleEventStates.Active) || (e.Changes[j].NewState == ScheduleEventStates.Miss))
                {
                    Root.myMCEnv.Dialog("Media Center TV recording will start, Plug-in will stop now.", "Warning", DialogButtons.Cancel, 10, true);
                    Root.exitPlugIn();                    
                }
            }
        }

        static public bool stopMediaCenter()
        {
            // Up to 15 passes; each pass sleeps once and then polls up to 10 more times at 50 ms,
            // so one pass waits at most 550 ms and all passes together about 8.25 seconds.
            int loopTime = 15, waittingTime = 50, retryTime = 10;
            for (int i = loopTime, j = 0; j < i; j++)
            {
                // If nothing is playing or Root.myExperience is null, the pass does nothing and
                // the loop continues.
                if (Root.myExperience != null && Root.myExperience.Transport.PlayState != PlayState.Undefined)
                {
                    if (Root.myExperience.Transport.PlayRate > 0.0)
                    {
                        Root.myExperience.Transport.PlayRate = 0f;

                        Thread.Sleep(waittingTime);
                        for (int k = 0; k < retryTime; k++)
                        {
                            if (Root.myExperience.Transport.PlayState == PlayState.Undefined) break;
                            Thread.Sleep(waittingTime);
                        }

                        // Only the final pass (j equals 14) gives up, warns and exits; earlier
                        // passes retry.
                        if (j == (loopTime-1) && Root.myExperience.Transport.PlayState != PlayState.Undefined)
                        {
                            Root.myMCEnv.Dialog("Can't stop Live TV, please stop it before entering Gaming plug in.", "Warning", DialogButtons.Cancel, 10, true);
                            Root.exitPlugIn();
                            return false;
                        }
                    }
                    else break;
                }
            }

            return true;
        }

        static public bool isEhrecvrRunning()
        {
            // Waits up to 10 seconds for the command and returns true when the service's display
            // name appears among the started services it lists.
            string strOutput = Execute("net", "start", 10000);
            if (strOutput.Contains("Windows Media Center Receiver Service")) return true;
            else return false;
        }

        /// <summary>
        /// Returns the command's standard output, or "" when the command is null or empty, when
        /// milliseconds is -1, or when starting or reading throws; 0 waits without limit.
        /// </summary>
        static public string Execute(string dosCommand, string dosArguments, int milliseconds)
        {
            string output = "";
            if (dosCommand != null && dosCommand != "")
            {
                Process process = new Process();
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.FileName = (dosCommand);
                startInfo.Arguments = dosArguments;
                startInfo.UseShellExecute = false;
                startInfo.RedirectStandardInput = false;
                startInfo.RedirectStandardOutput = true;
                startInfo.CreateNoWindow = true;
                process.StartInfo = startInfo;
                try
                {
                    if (process.Start())
                    {
                        // The output is read while the process runs, so a full pipe does not hold
                        // it up, and all of it is kept.
                        System.Threading.Tasks.Task<string> reading = process.StandardOutput.ReadToEndAsync();
                        if (milliseconds == 0)
                            process.WaitForExit();
                        else
                        {
                            // The process is started and then left unwaited; the finally block
                            // still closes the handle.
                            if (milliseconds == -1) return "";
                            process.WaitForExit(milliseconds);
                        }
                        try
                        {
                            // Ends the process if it is still running after the timeout; the
                            // exception thrown when it has already exited is ignored.
                            process.Kill();
                        }
                        catch (Exception e)
                        {}

                        // Blocks until the reader reaches end of stream, which the kill or the
                        // normal exit guarantees.
                        output = reading.Result;
                    }
                }
                catch (Exception e)
                {}
                finally
                {
                    if (process != null)
                        process.Close();
                }
            }
            return output;
        }
    }
}
