// Stand-in for the Windows Media Center host: the add-in hosting API. Media Center itself is not
// rebuilt; the host example and the tests do the host's part through these classes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Resources;
using Microsoft.MediaCenter.UI;

namespace Microsoft.MediaCenter.Hosting
{
    public interface IAddInModule
    {
        void Initialize(Dictionary<string, object> appInfo, Dictionary<string, object> entryPointInfo);
        void Uninitialize();
    }

    public interface IAddInEntryPoint
    {
        void Launch(AddInHost host);
    }

    public class AddInHost
    {
        public AddInHost()
        {
            MediaCenterEnvironment = new MediaCenterEnvironment();
            ApplicationContext = new ApplicationContext();
        }

        public MediaCenterEnvironment MediaCenterEnvironment { get; private set; }

        public ApplicationContext ApplicationContext { get; private set; }

        // Nothing in the stand-in changes a host property.
#pragma warning disable 67
        public event PropertyChangedEventHandler PropertyChanged;
#pragma warning restore 67
    }

    public class ApplicationContext
    {
        public ApplicationContext()
        {
            IsForegroundApplication = true;
        }

        /// <summary>
        /// True until the host says otherwise.
        /// </summary>
        public bool IsForegroundApplication { get; set; }

        /// <summary>
        /// Raised when the add-in closes the application; the host then ends its run and calls
        /// Uninitialize.
        /// </summary>
        public event EventHandler Closed;

        public void CloseApplication()
        {
            Console.WriteLine("Host: application closed");
            if (Closed != null)
                Closed(this, EventArgs.Empty);
        }
    }

    public class HistoryOrientedPageSession
    {
        private readonly Stack<string> history = new Stack<string>();

        public string CurrentPage { get; private set; }

        /// <summary>
        /// Resolves resx://ASSEMBLY/BASENAME/NAME against that loaded assembly's resources.
        /// </summary>
        public void GoToPage(string source)
        {
            string[] parts = source.Substring("resx://".Length).Split('/');
            Assembly assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == parts[0]);
            if (assembly == null || parts.Length != 3 || !(new ResourceManager(parts[1], assembly).GetObject(parts[2]) is byte[]))
                throw new ArgumentException("No page at " + source);
            if (CurrentPage != null)
                history.Push(CurrentPage);
            CurrentPage = source;
            Console.WriteLine("Host: page " + source);
        }

        public void BackPage()
        {
            if (history.Count == 0)
                return;
            CurrentPage = history.Pop();
            Console.WriteLine("Host: back to page " + CurrentPage);
        }
    }
}
