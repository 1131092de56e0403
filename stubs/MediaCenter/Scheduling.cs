// Stand-in for the Windows Media Center host: the TV scheduler. The host (the host example or a
// test) fills the schedule and changes the state of its events.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.MediaCenter.TV.Scheduling
{
    public enum ScheduleEventStates
    {
        Miss,
        Active,
        Airing,
        Recording
    }

    public class ScheduleEvent
    {
        public ScheduleEvent(DateTime startTime, ScheduleEventStates state)
        {
            StartTime = startTime.ToUniversalTime();
            State = state;
        }

        public DateTime StartTime { get; private set; }

        internal ScheduleEventStates State { get; set; }
    }

    public class ScheduleEventChange
    {
        public ScheduleEventStates NewState { get; internal set; }
    }

    public class ScheduleEventChangedEventArgs : EventArgs
    {
        public ScheduleEventChange[] Changes { get; internal set; }
    }

    public class EventSchedule
    {
        public delegate void EventStateChangedEventHandler(object sender, ScheduleEventChangedEventArgs e);

        /// <summary>
        /// The events the host holds, shared by every EventSchedule as the host's database is.
        /// </summary>
        public static readonly List<ScheduleEvent> Events = new List<ScheduleEvent>();

        private static event EventStateChangedEventHandler stateChanged;

        public event EventStateChangedEventHandler ScheduleEventStateChanged
        {
            add { stateChanged += value; }
            remove { stateChanged -= value; }
        }

        /// <summary>
        /// The events whose start time lies in [begin, end] and whose state is the one asked for.
        /// </summary>
        public ICollection<ScheduleEvent> GetScheduleEvents(DateTime begin, DateTime end, ScheduleEventStates state)
        {
            return Events.Where(e => e.State == state && e.StartTime >= begin.ToUniversalTime() && e.StartTime <= end.ToUniversalTime()).ToList();
        }

        /// <summary>
        /// The host changes an event's state and tells every schedule's listeners.
        /// </summary>
        public static void ChangeState(ScheduleEvent scheduleEvent, ScheduleEventStates state)
        {
            scheduleEvent.State = state;
            Console.WriteLine("Host: schedule event at " + scheduleEvent.StartTime + " is now " + state);
            if (stateChanged != null)
                stateChanged(null, new ScheduleEventChangedEventArgs { Changes = new[] { new ScheduleEventChange { NewState = state } } });
        }
    }
}
