/*
 * Declares enums for capture errors, TV card ids, video sizes and crossbar source types.
 */
using System.Windows.Forms;
using Microsoft.Win32;

namespace GarriRix
{
    enum ProxyErr
    {
        NoErr = 0,
        NoSnapshotFilter,
        NoSignal
    }

    /// <summary>
    /// Cnt equals 5, the number of entries before it.
    /// </summary>
    enum TVCardId { Nocard = 0, M116, A16D, M780, WelbeNo, Cnt };

    enum VideoSize
    {
        MINI = 0,
        SMALL,
        LARGE
    }

    public enum CrossbarSourceType
    {
        Video_Tuner = 1,
        Video_Composite,
        Video_SVideo,
        Video_RGB,
        Video_YRYBY,
        Video_SerialDigital,
        Video_ParallelDigital,
        Video_SCSI,
        Video_AUX,
        Video_1394,
        Video_USB,
        Video_VideoDecoder,
        Video_VideoEncoder,
        Video_SCART,
        /// <summary>
        /// Video entries count up from 1 (Video_SCART is 14); audio entries restart at 0x1000, so
        /// Audio_Line is 0x1001.
        /// </summary>
        Audio_Tuner = 0x1000,
        Audio_Line,
        Audio_Mic,
        Audio_AESDigital,
        Audio_SPDIFDigital,
        Audio_SCSI,
        Audio_AUX,
        Audio_1394,
        Audio_USB,
        Audio_AudioDecoder
    };
}
