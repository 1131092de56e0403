// Stand-in for the Windows Media Center host: its environment (dialogs, playback). Dialogs are
// written on standard output and answered with the answer the host was given; play rates are
// written there too.
using System;
using Microsoft.MediaCenter.UI;

namespace Microsoft.MediaCenter
{
    [Flags]
    public enum DialogButtons
    {
        Ok = 1,
        Cancel = 2,
        Yes = 4,
        No = 8
    }

    /// <summary>
    /// Each answer has the value of the DialogButtons flag of its button.
    /// </summary>
    public enum DialogResult
    {
        None = 0,
        Ok = 1,
        Cancel = 2,
        Yes = 4,
        No = 8
    }

    public enum PlayState
    {
        Undefined,
        Playing
    }

    /// <summary>
    /// The host sets the state; each play rate given is written on standard output.
    /// </summary>
    public class MediaTransport
    {
        private float playRate;

        public PlayState PlayState { get; set; }

        public float PlayRate
        {
            get { return playRate; }
            set
            {
                playRate = value;
                Console.WriteLine("Host: play rate " + value);
            }
        }
    }

    public class MediaExperience
    {
        public MediaTransport Transport { get; set; }
    }

    public class MediaCenterEnvironment
    {
        /// <summary>
        /// The answer the host was given for dialogs; None answers Yes where Yes is offered, else
        /// the one button offered.
        /// </summary>
        public DialogResult DialogAnswer { get; set; }

        /// <summary>
        /// Null while nothing plays.
        /// </summary>
        public MediaExperience MediaExperience { get; set; }

        // Nothing in the stand-in changes an environment property.
#pragma warning disable 67
        public event PropertyChangedEventHandler PropertyChanged;
#pragma warning restore 67

        public DialogResult Dialog(string text, string caption, DialogButtons buttons, int timeout, bool isModal)
        {
            DialogResult answer;
            if (DialogAnswer != DialogResult.None && (buttons & (DialogButtons)DialogAnswer) != 0)
                answer = DialogAnswer;
            else if ((buttons & DialogButtons.Yes) != 0)
                answer = DialogResult.Yes;
            else
                answer = (DialogResult)buttons;
            Console.WriteLine("Host dialog: " + caption + ": " + text + " [" + buttons + "] -> " + answer);
            return answer;
        }
    }
}

namespace Microsoft.MediaCenter.Playback
{
    // The add-in imports this namespace and uses none of its types.
    internal class NamespaceMarker
    {
    }
}
