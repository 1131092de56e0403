/*
 * Finds a capture device among the video input filters, opens it through MiniCap and builds a
 * Sticker view on it, then lets callers resize, pause, switch sources and suspend or resume that
 * view. Initialize records the render window's shape, pauses any playing Media Center media, and
 * picks the device index and card id. SourceIndex and ViewPause keep cur_video_src_idx current,
 * and ViewSize and ViewPause fold it into the value written to ViewIt.
 */
using System;
using System.Threading;
using System.Runtime.InteropServices;
using GarriRix.Dsx;
using GarriRix.View;

using Microsoft.MediaCenter;
using Microsoft.MediaCenter.Hosting;

namespace GarriRix {
	/// <summary>
	/// Holds the state for one capture session. Initialize must run before any other member, since
	/// the others use minicap or myGarriRixView.
	/// </summary>
	public static class CapProxy {
		private static MiniCap minicap = null;
		private static Filters filters = null;
		/// <summary>
		/// Cached count. SourceIndex and SourceName refill it only when it is zero, while SourceCnt
		/// re-reads it on every get.
		/// </summary>
		private static int sources_count=0;
		/// <summary>
		/// Source that was selected when Initialize opened the device. RestoreOrgSource returns to
		/// it.
		/// </summary>
		private static int org_video_src_idx=0;
		private static int cur_video_src_idx=0;
		/// <summary>
		/// Source that SourceIndex uses for a request of 0. It stays 0 unless Initialize found a
		/// starting source above 0.
		/// </summary>
		private static int VMC_TV_signal_routed_to=0;
		/// <summary>
		/// Source saved by ViewPause when pausing and restored when unpausing.
		/// </summary>
		private static int video_src_idx_paused=0;
		private static MediaCenterEnvironment mce = null;

		/// <summary>
		/// Play rate seen before Initialize paused playback. A value above zero makes Initialize
		/// add 100 to its result.
		/// </summary>
		private static float vmc_was_playing = 0;
		private static bool vmc_wide = false;
		private static bool vmc_full = false;

		private static View.Sticker myGarriRixView = null;
		private static IntPtr myHwnd = IntPtr.Zero;

		private const int PAUSE_SIZE_MINI  = -100;
		private const int PAUSE_SIZE_SMALL = -101;
		private const int PAUSE_SIZE_LARGE = -102;

		private const int WM_SYSCOMMAND	= 0x0112;
		private const int SC_RESTORE	= 0xF120;
		private const int WM_KEYUP		= 0x0101;
		private const int HWND_BROADCAST	= 0xffff;

		private const int VK_BACK 	= 0x08;			// BACKSPACE key

		/// <summary>
		/// Width/height ratios. Initialize compares the render window's client ratio with AR_16x10
		/// to set vmc_wide.
		/// </summary>
		private const double AR_720x576		= 1.25;
		private const double AR_1280x1024	= 1.25;
		private const double AR_4x3			= 4.0/3.0;
		private const double AR_720x480		= 1.5;
		private const double AR_16x10		= 1.6;
		private const double AR_16x9		= 16.0/9.0;

		[DllImport("USER32.DLL")] static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
		[DllImport("USER32.DLL")] static extern bool GetWindowRect(IntPtr hWnd, out ioRECT lpRect);
		[DllImport("USER32.DLL")] static extern bool GetClientRect(IntPtr hWnd, out ioRECT lpRect);

		[DllImport("USER32.DLL")]
		private static extern int SendMessage (IntPtr hWnd, uint Msg, int wParam, int lParam);

		/// <summary>
		/// The sequential layout of four ints matches the Win32 RECT, so GetWindowRect and
		/// GetClientRect can fill it through out.
		/// </summary>
		[Serializable, StructLayout(LayoutKind.Sequential)]
		public struct ioRECT {
			public int left;
			public int top;
			public int right;
			public int bottom;
		}
		private static ioRECT myCRect;
		private static ioRECT myRectBound;

// AVER hardwares ids...
		private static string[] TVCardIdNames = {
				"Nocard",
				"M116/755/785",
				"A16D",
				"M780",
				"AVerCard"
		};
		/// <summary>
		/// Positions line up with TVCardId values. Initialize looks for an exact match of tvvdname
		/// here to get the card id, so "DorteRo M780 PCIe Audio/Video Capture 1" at index 3 gives
		/// M780.
		/// </summary>
		private static string[] AVerVideoDeviceNames = {
				"No DorteRo Device",
				"DorteRo AVerTV Video Capture (AF2)",
				"DorteRo BDA Analog Capture",
				"DorteRo M780 PCIe Audio/Video Capture 1",
				"DorteRo TV Tuner Card"
		};
		private static TVCardId tvcid = TVCardId.Nocard;
		private static string tvcidname = TVCardIdNames[(int)TVCardId.Nocard];
		private static string tvvdname = AVerVideoDeviceNames[0];
		private static bool got_aver = false;
		private static int got_aver_idx = 0;
		private static int got_cid_idx = 0;
// AVER hardwares ids...

		public static int Initialize() {
			// A client rect starts at 0,0, so right/bottom is width/height. For example, 1920x1080
			// gives 1.78, which is at least 1.6, so the window is wide, while 1024x768 gives 1.33.
			myHwnd = FindWindow("eHome Render Window", null);
			if (myHwnd != IntPtr.Zero) {
				GetClientRect(myHwnd, out myCRect);
				double AR_VMC	= (double)myCRect.right/(double)myCRect.bottom;
				vmc_wide = (AR_VMC >= AR_16x10)?true:false;

				GetWindowRect(myHwnd, out myRectBound);
				// The window counts as full when it sits at the top-left and its outer right edge
				// equals the client width.
				vmc_full = ((myRectBound.left==0) && (myRectBound.top==0) && (myRectBound.right==myCRect.right))?true:false;
			}

			// The environment is fetched only once. Playback is paused only if its state is above
			// 0 and its rate is positive.
			if (mce == null) {
				mce = AddInHost.Current.MediaCenterEnvironment;
				if ((mce.MediaExperience != null) && ((int)mce.MediaExperience.Transport.PlayState > 0)) {
					if (mce.MediaExperience.Transport.PlayRate > 0) {
						vmc_was_playing = mce.MediaExperience.Transport.PlayRate;
						mce.MediaExperience.Transport.PlayRate = 0; // Pause it.
					}
				}
			}

			// A failing Filters constructor or no video inputs returns -1.
			try {
				filters = new Filters();
			} catch (Exception) {
				return -1;
			}
			if (filters.VideoInputDevices.Count < 1)
				return -1;

			// Reset so that a repeated Initialize starts a fresh search.
			got_aver 		= false;
			got_aver_idx	= 0;
			got_cid_idx 	= 0;

			int got_device_cnt = 0;
			int got_716x_idx = 0;
			// Two 716x entries stop the loop on the second one. Any other DorteRo name stops it
			// on the first match.
			foreach (Filter f in filters.VideoInputDevices) {
				// This test comes first because a 716x name also contains "DorteRo".
				if (f.Name.Contains("DorteRo 716x BDA Analog Capture")) {
					got_aver = true;
					tvvdname = f.Name;
					got_device_cnt++;
					if (got_device_cnt >= 2)
						break;
					got_716x_idx = got_aver_idx;
				}
				else if (f.Name.Contains("DorteRo")) {
					got_aver = true;
					tvvdname = f.Name;
					break;
				}
				// Counts the entries passed, so at a break it is the index of the match. For [X,
				// 716x, 716x], the first 716x is at 1, and the break comes at 2 with the index
				// still 2.
				got_aver_idx++;
			}
			// A single 716x match lets the loop count past it, so the index goes back to that match.
			if ((got_device_cnt == 1) && (got_aver_idx > 0))
				got_aver_idx = got_716x_idx;

			if (!got_aver)
				return -1;

			// Ends at the position of the exact match, or at 5 when no name matches, as with a
			// 716x name.
			foreach (string cs in AVerVideoDeviceNames) {
				if (cs != tvvdname)
					got_cid_idx++;
				else
					break;
			}
			// No match gives the last card id with an empty name.
			if (got_cid_idx == (int)TVCardId.Cnt) {
				got_cid_idx = (int)TVCardId.Cnt - 1;
				tvcid = (TVCardId)got_cid_idx;
				tvcidname = "";
			}
			else {
				tvcid = (TVCardId)got_cid_idx;
				tvcidname = TVCardIdNames[(int)tvcid];
			}

			minicap = new MiniCap(filters.VideoInputDevices[got_aver_idx], null);
			sources_count = minicap.VideoSources.Count;
			org_video_src_idx = minicap.VideoSources.CurrentSourceIdx;
			cur_video_src_idx = org_video_src_idx;

			// A starting source of 0 leaves the routed source at 0.
			if (cur_video_src_idx > 0)
				VMC_TV_signal_routed_to = cur_video_src_idx;

			minicap.VideoSource = minicap.VideoSources[cur_video_src_idx];

			myGarriRixView = new View.Sticker();
			// View errors with any other message are rethrown as they are.
			try {
				// The view gets the source, the wide flag, the device index and the card id.
				myGarriRixView.GarriRix_View(cur_video_src_idx, vmc_wide, got_aver_idx, (int)tvcid);
			}
			catch (Exception e) {
				if (e.Message.Contains("Snapshot"))
					throw new ArgumentException("Initialize() invoke GarriRix_View(): DorteRo Snapshot filter not found.");
				else if (e.Message.Contains("signal"))
					throw new ArgumentException("Initialize() invoke GarriRix_View(): Tuner signal is not present.");
				else if (e.Message.Contains("Set VideoStandard Error"))
					throw new ArgumentException("createGraph: Set VideoStandard Error.");
				else
					throw;
			}
			// Returns the starting source, plus 100 if playback was paused. For example, source 2
			// gives 102. Failures return -1.
			return (vmc_was_playing>0)?org_video_src_idx+100:org_video_src_idx;
		}

		public static bool mcIsWide {
			get { return vmc_wide; }
		}
		public static bool vmcIsFull {
			get { return vmc_full; }
		}
		/// <summary>
		/// Encodes the size as an offset on the current source: MINI +200, SMALL +100, LARGE +0.
		/// Source 3 at SMALL gives 103. Any other value is ignored.
		/// </summary>
		public static int ViewSize {
			set { 
				switch (value) {
					case (int)View.VideoSize.MINI:
						myGarriRixView.ViewIt = cur_video_src_idx + 200;
					break;
					case (int)View.VideoSize.SMALL:
						myGarriRixView.ViewIt = cur_video_src_idx + 100;
					break;
					case (int)View.VideoSize.LARGE:
						myGarriRixView.ViewIt = cur_video_src_idx;
					break;
				}
			}
		}
		/// <summary>
		/// Passes the size to the view without touching ViewIt.
		/// </summary>
		public static int ViewSizeOnly {
			set {
				myGarriRixView.ViewSize = value;
			}
		}

		public static bool ViewPause {
			get { return myGarriRixView.ViewPaused; }
			set {
				// Setting the current state again does nothing.
				if (value == myGarriRixView.ViewPaused)
					return;

				if (value == false/*UnPause it*/) {
					switch (myGarriRixView.ViewSizePaused) {
						case (int)View.VideoSize.MINI:
							myGarriRixView.ViewIt = video_src_idx_paused + 200;
						break;
						case (int)View.VideoSize.SMALL:
							myGarriRixView.ViewIt = video_src_idx_paused + 100;
						break;
						case (int)View.VideoSize.LARGE:
							myGarriRixView.ViewIt = video_src_idx_paused;
						break;
					}
					// After unpausing, the current source is the one saved at pause time.
					cur_video_src_idx = video_src_idx_paused;
				}
				else if (value) {
					video_src_idx_paused = cur_video_src_idx;
					// Pausing writes a negative code, -ViewSize - 200. SMALL (1) gives -201.
					myGarriRixView.ViewIt = -myGarriRixView.ViewSize - 200;
				}
			}
		}

		public static int SourceCnt {
			get {
				sources_count = minicap.VideoSources.Count;
				return sources_count;
			}
		}
		public static int SourceIndex {
			get { return cur_video_src_idx; }
			set {
				// Clamps the value into 0..count-1. With 5 sources, 9 becomes 4 and -3 becomes 0.
				if (sources_count == 0)
					sources_count = minicap.VideoSources.Count;
				if (value < 0)
					value = 0;
				if (value > sources_count-1)
					value = sources_count-1;

				// Both streams stay muted during the switch. The 700 ms sleep before unmuting
				// blocks the calling thread.
				myGarriRixView.myCap.MuteAudio = true;
				myGarriRixView.myCap.MuteVideo = true;
				// 0 goes to the routed source, so a session that started on source 2 returns to 2.
				if (value == 0) {
					myGarriRixView.myCap.VideoSource = myGarriRixView.myCap.VideoSources[VMC_TV_signal_routed_to];
					cur_video_src_idx = VMC_TV_signal_routed_to;
				}
				else {
					myGarriRixView.myCap.VideoSource = myGarriRixView.myCap.VideoSources[value];
					cur_video_src_idx = value;
				}

				// Picks audio by the resulting source and falls back to a lower audio input when
				// fewer exist. Sources above 4 keep the current audio.
				switch (cur_video_src_idx) {
					case 0:		// TV
						if (myGarriRixView.myCap.AudioSources.Count > 0) {
							myGarriRixView.myCap.AudioSource = myGarriRixView.myCap.AudioSources[0];
						}
					break;
					case 1:		// Stream 1
					case 2:		// Stream 2
						if (myGarriRixView.myCap.AudioSources.Count > 1) {
							myGarriRixView.myCap.AudioSource = myGarriRixView.myCap.AudioSources[1];
						}
					break;
					case 3:		// RCA 1
					case 4:		// RCA 2
						if (myGarriRixView.myCap.AudioSources.Count > 2) {
							myGarriRixView.myCap.AudioSource = myGarriRixView.myCap.AudioSources[2];
						}
						else if (myGarriRixView.myCap.AudioSources.Count > 1) {
							myGarriRixView.myCap.AudioSource = myGarriRixView.myCap.AudioSources[1];
						}
					break;
				}
				Thread.Sleep(700);
				myGarriRixView.myCap.MuteVideo = false;
				myGarriRixView.myCap.MuteAudio = false;
			}
		}
		/// <summary>
		/// Clamps the index as SourceIndex does, but reads the name from the view's capture object.
		/// </summary>
		public static string SourceName(int index) {
			if (sources_count == 0)
				sources_count = minicap.VideoSources.Count;
			if (index < 0)
				index = 0;
			if (index > sources_count-1)
				index = sources_count-1;

			return myGarriRixView.myCap.VideoSources[index].Name;
		}

		public static int TVCId {
			get { return (int)tvcid; }
		}
		public static string TVCIdName {
			get { return tvcidname; }
		}
		public static string TVVDName {
			get { return tvvdname; }
		}

		/// <summary>
		/// Acts on minicap, not on the view's myCap.
		/// </summary>
		public static void RestoreOrgSource() {
			minicap.VideoSource = minicap.VideoSources[org_video_src_idx];
		}
		public static void PowerSuspend() {
			myGarriRixView.PowerSuspend();
		}
		public static void PowerResume() {
			myGarriRixView.PowerResume();
		}
	}
}
