/*
 * Builds a flat list of display names for the capture card's video inputs, lazily, on the first
 * read of Info. getTypeName turns a crossbar connector type into text, and UpdateInfo searches
 * that text for tuner, composite, component and S-Video markers. Two passes run over the sources:
 * the first counts each kind, and the second names them, adding a number only when a kind occurs
 * more than once. NEWUI_XBarInfo also uses the static getTypeName for its own grouping.
 */
using System;
using System.Text;
using System.Collections;

namespace GarriRix
{
    public class XBarInfo
    {
        //set once the source list has been built
        private bool is_init = false;
        /// <summary>
        /// Display names in source order that skip inputs of other kinds, so a position here need
        /// not equal a crossbar source index.
        /// </summary>
        ArrayList SourcesArray;

        public XBarInfo()
        {
            SourcesArray = new ArrayList();
            SourcesArray.Clear();
        }

        public IList Info
        {
            get
            {
                // is_init is set only when a build finishes, so a build that threw is retried on
                // the next read.
                if (!is_init)
                    UpdateInfo();
                return SourcesArray;
            }
        }

        /// <summary>
        /// Callers search the uppercased result for COMPOSITE, YRYBY, S-VIDEO or TUNER, so editing
        /// these strings changes how inputs are grouped.
        /// </summary>
        public static string getTypeName(CrossbarSourceType connectorType)
        {
            switch (connectorType)
            {
                case CrossbarSourceType.Video_Tuner:
                    return "Video Tuner";
                case CrossbarSourceType.Video_Composite:
                    return "Video Composite";
                case CrossbarSourceType.Video_SVideo:
                    return "Video S-Video";
                case CrossbarSourceType.Video_RGB:
                    return "Video RGB";
                case CrossbarSourceType.Video_YRYBY:
                    return "Video YRYBY";
                case CrossbarSourceType.Video_SerialDigital:
                    return "Video Serial Digital";
                case CrossbarSourceType.Video_ParallelDigital:
                    return "Video Parallel Digital";
                case CrossbarSourceType.Video_SCSI:
                    return "Video SCSI";
                case CrossbarSourceType.Video_AUX:
                    return "Video AUX";
                case CrossbarSourceType.Video_1394:
                    return "Video Firewire";
                case CrossbarSourceType.Video_USB:
                    return "Video USB";
                case CrossbarSourceType.Video_VideoDecoder:
                    return "Video Decoder";
                case CrossbarSourceType.Video_VideoEncoder:
                    return "Video Encoder";
                case CrossbarSourceType.Video_SCART:
                    return "Video SCART";
                case CrossbarSourceType.Audio_Tuner:
                    return "Audio Tuner";
                case CrossbarSourceType.Audio_Line:
                    return "Audio Line In";
                case CrossbarSourceType.Audio_Mic:
                    return "Audio Mic";
                case CrossbarSourceType.Audio_AESDigital:
                    return "Audio AES Digital";
                case CrossbarSourceType.Audio_SPDIFDigital:
                    return "Audio SPDIF Digital";
                case CrossbarSourceType.Audio_SCSI:
                    return "Audio SCSI";
                case CrossbarSourceType.Audio_AUX:
                    return "Audio AUX";
                case CrossbarSourceType.Audio_1394:
                    return "Audio Firewire";
                case CrossbarSourceType.Audio_USB:
                    return "Audio USB";
                case CrossbarSourceType.Audio_AudioDecoder:
                    return "Audio Decoder";
                // Any value not listed, including any number cast from the native source type that
                // matches no member, gives this text, which matches no category.
                default:
                    return "Unknown Connector";
            }
        }
        public void exitPlugIn()
        {
            Root.exitPlugIn();
        }

        // 获取图像源信息
        protected void UpdateInfo()
        {
            try
            {
                int sourceCout = Root.averGraphAPI.getVideoSourceCount();
                SourcesArray.Clear();
                // Totals per kind from the first pass, used only to decide whether names get
                // numbers.
                int tuner = 0, composite = 0, component = 0, svideo = 0;
                string name, showName;
                long sourceType;
                for (int i = 0; i < sourceCout; i++)
                {
                    Root.averGraphAPI.getVideoSourceName(i, out sourceType);
                    name = getTypeName((CrossbarSourceType)sourceType);

                    // The checks run in this order, so a name is counted under the first marker it
                    // contains; the second pass uses the same order.
                    if (name.ToUpper().Contains("TUNER"))
                        tuner++;
                    else if (name.ToUpper().Contains("COMPOSITE"))
                        composite++;
                    else if (name.ToUpper().Contains("YRYBY"))
                        component++;
                    else if (name.ToUpper().Contains("S-VIDEO"))
                        svideo++;
                }

                // Running counters for the second pass: with one tuner and two composite inputs,
                // the names are "TV Signal", "Composite Video 1" and "Composite Video 2", in
                // source order.
                int ntuner = 0, ncomposite = 0, ncomponent = 0, nsvideo = 0;
                for (int i = 0; i < sourceCout; i++)
                {
                    Root.averGraphAPI.getVideoSourceName(i, out sourceType);
                    name = getTypeName((CrossbarSourceType)sourceType);
                    if (name.ToUpper().Contains("TUNER"))
                    {
                        ntuner++;
                        if (tuner > 1)
                            showName = "TV Signal " + ntuner;
                        else
                            showName = "TV Signal";
                    }
                    else if (name.ToUpper().Contains("COMPOSITE"))
                    {
                        ncomposite++;
                        if (composite > 1)
                            showName = "Composite Video " + ncomposite;
                        else
                            showName = "Composite Video";
                    }
                    else if (name.ToUpper().Contains("YRYBY"))
                    {
                        ncomponent++;
                        if (component > 1)
                            showName = "Y-Pb-Pr " + ncomponent;
                        else
                            showName = "Y-Pb-Pr";
                    }
                    else if (name.ToUpper().Contains("S-VIDEO"))
                    {
                        nsvideo++;
                        if (svideo > 1)
                            showName = "S-Video " + nsvideo;
                        else
                            showName = "S-Video";
                    }
                    else
                        continue;
                    // Connector kinds other than the four recognised ones were skipped above, so
                    // only those four are ever added.
                    SourcesArray.Add(showName);

                }
                // Reached only when every source was read; the empty catch below leaves is_init
                // false and the list possibly partial.
                is_init = true;
            }
            catch (Exception)
            {
            }
        }
    }
}
