// Stand-in for the Windows Media Center host: the UI framework's model items and timer. The timer
// ticks on the UI thread through a Windows Forms timer.
using System;

namespace Microsoft.MediaCenter.UI
{
    public interface IPropertyObject
    {
    }

    public delegate void PropertyChangedEventHandler(IPropertyObject sender, string property);

    public class ModelItem : IPropertyObject
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void FirePropertyChanged(string property)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, property);
        }
    }

    public class Timer : IDisposable
    {
        private readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();

        public int Interval
        {
            get { return timer.Interval; }
            set { timer.Interval = value; }
        }

        public event EventHandler Tick
        {
            add { timer.Tick += value; }
            remove { timer.Tick -= value; }
        }

        public void Start()
        {
            timer.Start();
        }

        public void Stop()
        {
            timer.Stop();
        }

        public void Dispose()
        {
            timer.Dispose();
        }
    }
}
