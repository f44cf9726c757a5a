using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace Smart
{
	public class SmartClass
	{

		public delegate void RILNOTIFYCALLBACK (uint dwCode, IntPtr lpData, uint cbData, uint dwParam);

		public delegate void RILRESULTCALLBACK (uint dwCode, IntPtr hrCmdID, IntPtr lpData, uint cbData, uint dwParam);
		// dwCode of a result that carries its data; any other result carries none.
		const uint RIL_RESULT_OK = 1;
		[DllImport ("ril.dll")]
		static extern IntPtr RIL_Initialize (uint dwIndex,RILRESULTCALLBACK pfnResult,RILNOTIFYCALLBACK pfnNotify,uint dwNotificationClasses,uint dwParam, out IntPtr lphRil);

		[DllImport ("ril.dll")]
		static extern IntPtr RIL_GetCellTowerInfo (IntPtr hRil);

		[DllImport ("ril.dll")]
		static extern IntPtr RIL_Hangup (IntPtr hRil);

		[DllImport ("ril.dll")]
		static extern IntPtr RIL_Deinitialize (IntPtr hRil);

		[DllImport ("ril.dll")]
		static extern IntPtr RIL_GetCurrentSystemType (IntPtr hRil);

		public static IntPtr hRil = IntPtr.Zero;
		/// <summary>
		/// Auto-reset, so each Set releases exactly one wait and then clears itself for the next
		/// request.
		/// </summary>
		static AutoResetEvent waithandle = new AutoResetEvent(false);
		static RILCELLTOWERINFO _towerDetails;
		static RILOPERATORNAMES _currentoperator;
		CellInfo _currentTower;

		[StructLayout (LayoutKind.Explicit)]
		class RILOPERATORNAMES
		{
			// DWORD    dwSize;                 // in - size of the struct
			[FieldOffset(0)]
			uint dwSize;
			// DWORD    dwParams;               // out - which of the below are available
			[FieldOffset(4)]
			uint dwParams;
			// LPTSTR   szLongName;
			[FieldOffset(8)]
			public char szLongName;
			// LPTSTR   szShortName;
			[FieldOffset(12)]
			public char szShortName;
			// LPTSTR   szNumericName;
			[FieldOffset(16)]
			public char szNumName;
			// LPTSTR   szCountryCode;         // "310"
			[FieldOffset(20)]
			public char szCountryCode;
		}

		/// <summary>
		/// Managed mirror of the native cell tower record, with every field a 4-byte DWORD. Each
		/// offset is four times the field's position, for example dwCellID as the sixth field at
		/// 20. The neighbour channel list that dwNumBCCH counts is not mapped here.
		/// </summary>
		[StructLayout(LayoutKind.Explicit)]
		class RILCELLTOWERINFO
		{
			// DWORD    dwSize;                   // in - size of the struct
			[FieldOffset(0)]
			uint dwSize;
			// DWORD    dwParams;                 // out - which of the below are available
			[FieldOffset(4)]
			uint dwParams;
			// DWORD    dwMobileCountryCode;
			[FieldOffset(8)]
			public uint dwMobileCountryCode;
			// DWORD    dwMobileNetworkCode;
			[FieldOffset(12)]
			public uint dwMobileNetworkCode;
			// DWORD    dwLocationAreaCode;
			[FieldOffset(16)]
			public uint dwLocationAreaCode;
			// DWORD    dwCellID;
			[FieldOffset(20)]
			public uint dwCellID;
			// DWORD    dwBaseStationID;
			[FieldOffset(24)]
			public uint dwBaseStationID;
			// DWORD    dwBroadcastControlChannel;
			[FieldOffset(28)]
			public uint dwBroadcastControlChannel;
			// DWORD    dwRxLevel;
			[FieldOffset(32)]
			public uint dwRxLevel;
			// DWORD    dwRxLevelFull;
			[FieldOffset(36)]
			public uint dwRxLevelFull;
			// DWORD    dwRxLevelSub;
			[FieldOffset(40)]
			public uint dwRxLevelSub;
			// DWORD    dwRxQuality;
			[FieldOffset(44)]
			public uint dwRxQuality;
			// DWORD    dwRxQualityFull;
			[FieldOffset(48)]
			public uint dwRxQualityFull;
			// DWORD    dwRxQualitySub;
			[FieldOffset(52)]
			public uint dwRxQualitySub;
			// DWORD    dwIdleTimeSlot;
			[FieldOffset(56)]
			public uint dwIdleTimeSlot;
			// DWORD    dwTimingAdvance;
			[FieldOffset(60)]
			public uint dwTimingAdvance;
			// DWORD    dwGPRSCellID;             // GPRS cell ID
			[FieldOffset(64)]
			public uint dwGPRSCellID;
			// DWORD    dwGPRSBaseStationID;      // GPRS base station ID
			[FieldOffset(68)]
			public uint dwGPRSBaseStationID;
			// DWORD    dwNumBCCH;                // number of elements in BCCHList
			[FieldOffset(72)]
			public uint dwNumBCCH;
		}


		/// <summary>
		/// Opens a RIL session, requests the current tower and waits for the reply. It then closes
		/// the session and copies every numeric field as decimal text. The reply travels through
		/// static fields, so only one call should run at a time.
		/// </summary>
		public static CellInfo GetCellInfo()
		{

			IntPtr ril_handle = IntPtr.Zero;

			IntPtr result = IntPtr.Zero;

			// The RIL session handle comes back through the out parameter, and it is the
			// value passed to every later RIL call. CellDataCallback is the result callback, and
			// no notify callback or notification classes are registered.
			result = RIL_Initialize (1, CellDataCallback, null, 0, 0, out ril_handle);

			// RIL_Initialize returns a result code rather than a handle, and any nonzero code
			// means failure, so the method gives back null without querying or waiting.
			if(result != IntPtr.Zero)
			{
				return null;
			}

			// The request completes asynchronously, and its data arrives later through
			// CellDataCallback.
			result = RIL_GetCellTowerInfo (ril_handle);

			// A negative code means the request failed and no reply will come, so the session
			// is closed and the method gives back null without waiting.
			if(result.ToInt64 () < 0)
			{
				RIL_Deinitialize (ril_handle);
				return null;
			}

			// Blocks with no timeout until CellDataCallback signals. If the result callback never
			// fires, this call never returns.
			waithandle.WaitOne();

			// Deinitialize only runs after the wait, so the result callback has already delivered
			// its data before the session closes.
			RIL_Deinitialize (ril_handle);

			// An error result brings no tower.
			if(_towerDetails == null)
			{
				return null;
			}

			CellInfo ret = new CellInfo ();

			ret.CELLID = Convert.ToString(_towerDetails.dwCellID);
			ret.LAC = Convert.ToString(_towerDetails.dwLocationAreaCode);
			ret.MCC = Convert.ToString(_towerDetails.dwMobileCountryCode);
			ret.MNC  = Convert.ToString(_towerDetails.dwMobileNetworkCode);
			ret.BTS_ID  = Convert.ToString(_towerDetails.dwBaseStationID);
			ret.BCCH = Convert.ToString(_towerDetails.dwBroadcastControlChannel);
			ret.RXLEVEL  =Convert.ToString(_towerDetails.dwRxLevel);
			ret.RXLEVEL_FULL = Convert.ToString(_towerDetails.dwRxLevelFull);
			ret.RXLEVEL_SUB  = Convert.ToString(_towerDetails.dwRxLevelSub);
			ret.RX_QUAL  = Convert.ToString(_towerDetails.dwRxQuality);
			ret.RX_QUAL_FULL = Convert.ToString(_towerDetails.dwRxQualityFull);
			ret.RX_QUAL_SUB  = Convert.ToString(_towerDetails.dwRxQualitySub);
			ret.IDLE_TIMESLOT  = Convert.ToString(_towerDetails.dwIdleTimeSlot);
			ret.TIMING_ADVANCE  = Convert.ToString  (_towerDetails.dwTimingAdvance);
			ret.GPRS_CELLID  = Convert.ToString(_towerDetails.dwGPRSCellID);
			ret.GPRS_BTSID  = Convert.ToString(_towerDetails.dwGPRSBaseStationID);
			ret.NUM_BCCH = Convert.ToString(_towerDetails.dwNumBCCH);

			return ret;
		}
		/// <summary>
		/// Plain text holder for one tower reading, with each property holding the decimal form of
		/// the matching native field.
		/// </summary>
		public class CellInfo
		{

			private string _CELLID;
			private string _LAC;
			private string _MCC;
			private string _MNC;
			private string _BTS_ID;
			private string _BCCH;
			private string _RXLEVEL;
			private string _RXLEVEL_FULL;
			private string _RXLEVEL_SUB;
			private string _RX_QUAL;
			private string _RX_QUAL_FULL;
			private string _RX_QUAL_SUB;
			private string _IDLE_TIMESLOT;
			private string _TIMING_ADVANCE;
			private string _GPRS_CELLID;
			private string _GPRS_BTSID;
			private string _NUM_BCCH;

			public string CELLID
			{
				get{ return _CELLID;}
				set{ _CELLID = value;}
			}

			public string LAC
			{
				get{ return _LAC;}
				set{_LAC = value;}
			}

			public string MCC
			{
				get{ return _MCC;}
				set{ _MCC = value;}
			}

			public string MNC
			{
				get{ return _MNC;}
				set{ _MNC = value;}
			}

			public string BTS_ID
			{
				get{ return _BTS_ID;}
				set{ _BTS_ID = value;}
			}

			public string BCCH
			{
				get{ return _BCCH;}
				set{ _BCCH = value;}
			}

			public string RXLEVEL
			{
				get{ return _RXLEVEL;}
				set{_RXLEVEL = value;}
			}

			public string RXLEVEL_FULL
			{
				get{ return _RXLEVEL_FULL;}
				set{ _RXLEVEL_FULL = value;}
			}

			public string RXLEVEL_SUB
			{
				get{ return _RXLEVEL_SUB;}
				set{ _RXLEVEL_SUB = value;}
			}

			public string RX_QUAL
			{
				get{ return _RX_QUAL;}
				set{ _RX_QUAL = value;}
			}

			public string RX_QUAL_FULL
			{
				get{ return _RX_QUAL_FULL;}
				set{ _RX_QUAL_FULL = value;}
			}

			public string RX_QUAL_SUB
			{
				get{ return _RX_QUAL_SUB;}
				set{ _RX_QUAL_SUB = value;}
			}

			public string IDLE_TIMESLOT
			{
				get{ return _IDLE_TIMESLOT;}
				set{ _IDLE_TIMESLOT = value;}
			}

			public string TIMING_ADVANCE
			{
				get{ return _TIMING_ADVANCE;}
				set{ _TIMING_ADVANCE = value;}
			}

			public string GPRS_CELLID
			{
				get{return _GPRS_CELLID;}
				set{ _GPRS_CELLID = value;}
			}

			public string GPRS_BTSID
			{
				get{return _GPRS_BTSID;}
				set{ _GPRS_BTSID = value;}
			}

			public string NUM_BCCH
			{
				get{return _NUM_BCCH;}
				set{ _NUM_BCCH = value;}
			}
		}
		/// <summary>
		/// Runs on the radio layer's thread, not the caller's. It copies the reply into
		/// _towerDetails before setting the event, so the waiting thread sees complete data.
		/// </summary>
		public static void CellDataCallback (uint dwCode, IntPtr hrCmdID, IntPtr lpData, uint cbData, uint dwParam)
		{
			// A fresh object is made for each successful result, so the fields read back in
			// GetCellInfo come only from this reply; any other result leaves null.
			_towerDetails = null;
			if(dwCode == RIL_RESULT_OK)
			{
				_towerDetails = new RILCELLTOWERINFO ();
				Marshal.PtrToStructure (lpData, _towerDetails);
			}
			waithandle.Set ();
		}
	}
}
