/*
 * Supplies the plug-in page with a full-window flag, a left offset for the view part that depends
 * on the window's aspect ratio, and a version label. The constructor stores each new instance in a
 * static field so Root's timer can prompt a re-read of the offset when the window size changes.
 */
namespace GarriRix
{
    using System;
    using Microsoft.Win32;
    using Microsoft.MediaCenter;
    using Microsoft.MediaCenter.UI;
    using DorteRo.SystemTool;

    public class AVerTVCinfo : ModelItem
    {
        public static AVerTVCinfo instance;
        private static Boolean enterFullWindowPage = false;

        public AVerTVCinfo()
        {
            instance = this;
        }

        public Boolean EnterFullWindowPage
        {
            get
            {
                return enterFullWindowPage;
            }
            set
            {
                try
                {
                    // The flag is stored before the graph calls, so the getter reports the new
                    // value even if those calls throw; leaving full-window mode does not reinstall
                    // the keyboard hook.
                    enterFullWindowPage = value;
                    if (value)
                        Root.averGraphAPI.UnInstallKeyboardHook();
                    Root.averGraphAPI.setViewPart(value);
                }
                catch (System.Exception)
                {
                }
            }
        }

        public string ViewPortLeftPosition
        {
            set
            {
                // The assigned value is ignored; any assignment, such as Root's null, only raises
                // the change notice so the page re-reads the getter.
                FirePropertyChanged("ViewPortLeftPosition");
            }

            get
            {
                System.String shiftRight = "Parent, 0.07";
                try
                {
                    int canvas_width, canvas_height;
                    AVerGraphAPI.GetWindowSize(out canvas_width, out canvas_height);
                    
                    // Example: 1920x1080 gives 1.78 and returns 0.17, while 1024x768 gives 1.33
                    // and keeps 0.07.
                    double ratio = ((double)canvas_width) / ((double)canvas_height);
                    if( ratio >= 1.6)
                    {
                        // 1907/1080 = 1.76574074 16:9, if the width is larger than 1.6*height, we need shift View part to right 17% 
                        shiftRight = "Parent, 0.17";
                        return shiftRight;
                    }
                }
                catch (System.Exception)
                {
                }
                return shiftRight;
            }
        }

        public int TVCId
        {
            get
            {
                return 0;
            }
        }

        public string TVCIdName
        {
            get
            {
                return "";
            }
        }

        public string TVVDName
        {
            get
            {
                return "";
            }
        }

        public string Version
        {
            get
            {
                // Adds a "V" prefix to the file version of the running assembly.
                return "V" + ProgramInformation.GetVersion();
            }
        }

    }
}
