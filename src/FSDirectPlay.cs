/*
 * Launches a simulator through a DirectPlay lobby client, then drives a separate multiplayer
 * client program by finding its windows and sending them fake clicks, keystrokes and text.
 * LaunchFS starts the simulator with loopback TCP/IP connection settings. When the lobby reports
 * Connected and m_bStartSB is set, FlightSimulatorStatusChanged starts a thread running
 * StartSBThread. That thread launches the client from m_SquawkboxPath and walks it through its
 * connect, session and optional flight-plan dialogs. It then releases the lobby connection. The
 * public fields must be set before LaunchFS, and nTimeout sets the length of most waits in the
 * thread.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Net.Sockets;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using Microsoft.DirectX.DirectPlay;
using AMS.Profile;

namespace CSFSLaunch2
{
public class FSDirectPlay
{
    /// <summary>
    /// Attempt limits for AttemptToFindWindow, and for the untitled-window search and the plan's Open
    /// dialog in StartSBThread.
    /// </summary>
    private const int MAX_TRIES = 50;
    private const int MAX_SB_TRIES = 20;

    /// <summary>
    /// Standard Win32 message codes in decimal; the mouse and key messages fake input on one
    /// control without moving the real cursor.
    /// </summary>
    private const int WM_SETTEXT = 12;
    private const int WM_KEYDOWN = 256;
    private const int WM_KEYUP = 257;
    private const int WM_SYSKEYDOWN = 260;
    private const int WM_SYSKEYUP = 261;
    private const int WM_COMMAND = 273;
    private const int WM_LBUTTONDOWN = 513;
    private const int WM_LBUTTONUP = 514;

    /// <summary>
    /// Virtual-key codes for Enter and Alt.
    /// </summary>
    private const int VK_RETURN = 13;
    private const int VK_MENU = 18;

    /// <summary>
    /// ShowWindow commands; the code minimizes and then restores the simulator window as a pair in
    /// several places.
    /// </summary>
    private const int SW_SHOWNORMAL = 1;
    private const int SW_MINIMIZE = 6;

    /// <summary>
    /// IDOK is the standard OK button; the other IDs are control IDs inside the client's dialogs,
    /// looked up with GetDlgItem.
    /// </summary>
    private const int IDOK = 1;
    private const int IDC_ROUTE = 1026;
    private const int IDC_EDIT_COMMENT = 1028;
    private const int IDC_CALLSIGN = 1168;
    private const int IDC_EDIT_AIRCRAFT = 1175;
    private const int IDC_BSTART = 41002;
    private const int IDC_NETWORK_BUTTON = 41013;

    /// <summary>
    /// Menu command IDs sent as WM_COMMAND to the client's main window.
    /// </summary>
    private const int CONNECT = 32785;
    private const int SKIP_TO_PLAN = 32861;
    private const int SEND_PLAN = 32863;

    public FSDirectPlay()
    {
        this.theClient = new Microsoft.DirectX.DirectPlay.Lobby.Client();
        // Subscribed in the constructor, before LaunchFS can run, so the Connected status is not
        // missed.
        this.theClient.SessionStatus += new Microsoft.DirectX.DirectPlay.Lobby.SessionStatusEventHandler(FlightSimulatorStatusChanged);
    }

    ~FSDirectPlay()
    {
        // A nonzero handle means a lobby connection is still held; StartSBThread releases it and
        // sets it to zero, so this check skips a second release.
        if (connectionHandle != 0) {
            this.theClient.ReleaseApplication(connectionHandle);
        }
    }

    public void LaunchFS()
    {
        Microsoft.DirectX.DirectPlay.Lobby.ConnectInformation info = new Microsoft.DirectX.DirectPlay.Lobby.ConnectInformation();
        Microsoft.DirectX.DirectPlay.Lobby.ConnectionSettings settings = new Microsoft.DirectX.DirectPlay.Lobby.ConnectionSettings();
        // Loopback address on port 23456, given as both the only device address and the host
        // address.
        Microsoft.DirectX.DirectPlay.Address address = new Microsoft.DirectX.DirectPlay.Address("127.0.0.1", 23456);

        address.ServiceProvider = Address.ServiceProviderTcpIp;
        Microsoft.DirectX.DirectPlay.Address[] addresses = new Microsoft.DirectX.DirectPlay.Address[1];
        addresses[0] = address;
        settings.SetDeviceAddresses(addresses);

        settings.HostAddress = address;
        // m_Callsign must already be set, because it becomes the player name here.
        settings.PlayerName = this.m_Callsign;

        Guid applicationGuid = new Guid("0808caa5-e62c-4691-8957-5d4524b922da");
        // LaunchNew starts a new instance of the application with this GUID instead of joining one
        // that is running.
        info.Flags = Microsoft.DirectX.DirectPlay.Lobby.ConnectFlags.LaunchNew;
        info.GuidApplication = applicationGuid;
        info.ConnectionSettings = settings;
        info.UseConnectionSettings = true;

        // Waits up to 120000 ms; the returned handle is kept so it can be released later in
        // StartSBThread or the finalizer.
        this.connectionHandle = this.theClient.ConnectApplication( info, 120000, this );
        return;
    }

    public void FlightSimulatorStatusChanged( object sender, Microsoft.DirectX.DirectPlay.Lobby.SessionStatusEventArgs e )
    {
        Microsoft.DirectX.DirectPlay.Lobby.SessionStatusFlags status = e.Message.Status;
        // Only Connected has an effect; each Connected report with m_bStartSB set starts another
        // thread.
        switch (status) {
        case Microsoft.DirectX.DirectPlay.Lobby.SessionStatusFlags.Connected: //we've connected
            if (this.m_bStartSB == true) {
                this.connectThread = new Thread(new ThreadStart(StartSBThread));
                this.connectThread.Start();
            }
            break;

        default:
            return;
        }
    }
    /// <summary>
    /// wndClass is ignored and only the title is matched; tries runs from 0 to MAX_TRIES inclusive,
    /// so there are 51 lookups and up to 51 sleeps of 200 ms, about 10.2 s.
    /// </summary>
    public IntPtr AttemptToFindWindow(string wndClass, string title)
    {
        int tries = 0;
        IntPtr hWnd = System.IntPtr.Zero;
        while(tries <= MAX_TRIES) {
            hWnd = FindWindow(null, title);
            if (hWnd != IntPtr.Zero)
                break;

            System.Threading.Thread.Sleep(200);
            ++tries;
        }

        // The message box blocks this thread until it is dismissed; callers treat IntPtr.Zero as a
        // signal to abort.
        if (hWnd == IntPtr.Zero) {
            MessageBox.Show("Could not find Window with title: " + title, "Error", MessageBoxButtons.OK);
            return IntPtr.Zero;
        }

        return hWnd;
    }

    public void StartSBThread()
    {
        // Looked up once with no retry; this handle is used for every later step on the simulator.
        IntPtr hwnd = FindWindow("FS98Main", "Microsoft Flight Simulator 2004 - A Century of Flight");

        // With nTimeout = 1000 this waits 2000 ms, and the later half waits are 500 ms.
        Thread.Sleep(this.nTimeout * 2);

        PostMessage(hwnd, WM_SYSKEYDOWN, VK_MENU, 0);
        PostMessage(hwnd, WM_SYSKEYUP, VK_MENU, 0);

        Thread.Sleep(this.nTimeout);

        // Sent synchronously, so the simulator handles this command before it is minimized.
        SendMessage(hwnd, WM_COMMAND, 27010, 0);
        Thread.Sleep(this.nTimeout);

        ShowWindow(hwnd, SW_MINIMIZE);

        Process p = new Process();
        // The client runs with its own folder as working directory; Start does not wait for it to
        // open.
        p.StartInfo.WorkingDirectory = System.IO.Path.GetDirectoryName(m_SquawkboxPath);
        p.StartInfo.FileName = m_SquawkboxPath;
        p.Start();

        Thread.Sleep(this.nTimeout);

        IntPtr StartWnd = AttemptToFindWindow(null, "Squawkbox Multiplayer - Multiplayer Connect");
        if (StartWnd == IntPtr.Zero)
            return;

        // SendMessage returns only after the button has handled each message.
        IntPtr DialogItemID = GetDlgItem(StartWnd, IDOK) ;
        SendMessage(DialogItemID, WM_LBUTTONDOWN, 0, 0);
        SendMessage(DialogItemID, WM_LBUTTONUP, 0, 0);

        IntPtr GamesWnd = AttemptToFindWindow(null, "Squawkbox Multiplayer - Multiplayer Games");
        if (GamesWnd == IntPtr.Zero)
            return;

        // Both buttons are fetched now, because Play on this same window is clicked after the
        // session dialog closes.
        IntPtr NetworkButtonWnd = GetDlgItem(GamesWnd, IDC_NETWORK_BUTTON);
        IntPtr PlayButtonWnd = GetDlgItem(GamesWnd, IDC_BSTART);

        PostMessage(NetworkButtonWnd, WM_LBUTTONDOWN, 0, 0);
        PostMessage(NetworkButtonWnd, WM_LBUTTONUP, 0, 0);

        IntPtr FindWnd = AttemptToFindWindow(null, "Locate Session");
        if (FindWnd == IntPtr.Zero)
            return;

        IntPtr FindOk = GetDlgItem(FindWnd, IDOK);
        PostMessage(FindOk, WM_LBUTTONDOWN, 0, 0);
        PostMessage(FindOk, WM_LBUTTONUP, 0, 0);

        Thread.Sleep(this.nTimeout);

        PostMessage(PlayButtonWnd, WM_LBUTTONDOWN, 0, 0);
        PostMessage(PlayButtonWnd, WM_LBUTTONUP, 0, 0);

        Thread.Sleep(this.nTimeout / 2);

        //See if we're already at the FS Connect Window
        IntPtr FSConnectWnd = new IntPtr(0);

        // Walks top-level windows with empty titles, looking for one that holds the action button;
        // when the walk ends at Zero, the next pass restarts from the first window.
        int tries = 0;
        while (true) {
            FSConnectWnd = FindWindowEx(IntPtr.Zero, FSConnectWnd, null, "");
            IntPtr OKWnd = FindWindowEx(FSConnectWnd, IntPtr.Zero, "Button", "Click Here to Get into the Action");
            if (OKWnd != IntPtr.Zero) {
                PostMessage(OKWnd, WM_LBUTTONDOWN, 0, 0);
                PostMessage(OKWnd, WM_LBUTTONUP, 0, 0);
                break;
            }

            if (FSConnectWnd == IntPtr.Zero) {
                // A try is counted only at the end of a full pass, so the search gives up after 22
                // passes with an nTimeout sleep between them.
                if (tries > MAX_SB_TRIES) {
                    MessageBox.Show("Could not find SB Window");
                    return;
                }

                tries++;
                Thread.Sleep(this.nTimeout);
            }
        }

        ShowWindow(hwnd, SW_MINIMIZE);
        ShowWindow(hwnd, SW_SHOWNORMAL);

        // Looked up once; the search below relies on this host window's children.
        IntPtr HostWnd = FindWindow( null, "SB Host" );

        //we should have the Squawkbox Window now
        IntPtr SBWindow = new IntPtr( 0 );
        IntPtr widget;
        // Looks for a child with an empty title that has a child titled with a single space;
        // unlike the earlier search, there is no retry.
        while (true) {
            SBWindow = FindWindowEx( HostWnd, SBWindow, null, "" );
            widget = FindWindowEx( SBWindow, System.IntPtr.Zero, null, " " );
            if (widget != System.IntPtr.Zero)
                break;

            if (SBWindow == IntPtr.Zero) {
                MessageBox.Show("Could not find SB Window");
            	return;
			}
        }

        // planpath must not be null; an empty path skips the whole flight-plan step.
        if (this.planpath.Length > 0 ) {
	        //choose a flight plan from the menu
	        PostMessage(SBWindow, WM_COMMAND, SKIP_TO_PLAN, 0);
        	IntPtr OpenWnd = AttemptToFindWindow(null, "Open");
        	if (OpenWnd == IntPtr.Zero)
                return;

	        // Keeps entering the plan path and pressing OK for as long as a window titled "Open"
	        // still exists, waiting nTimeout * 2 before each attempt. If the dialog is still open
	        // after more than MAX_SB_TRIES attempts, the thread reports it and stops.
	        tries = 0;
	        while (OpenWnd != IntPtr.Zero) {
	            // Post-increment means the check passes for tries 0 to 20, so there are at most 21
	            // attempts.
	            if (tries++ > MAX_SB_TRIES) {
	                MessageBox.Show("Could not open the flight plan: " + this.planpath);
	                return;
	            }
    	        Thread.Sleep(this.nTimeout * 2);
        	    // Controls are looked up again on each pass, because OpenWnd is found again at the
        	    // end of each pass.
        	    IntPtr OpenEdit = GetDlgItem(OpenWnd, 1152);
            	IntPtr OpenOk = GetDlgItem(OpenWnd, IDOK);

	            // Sets the path text, presses Enter, then also clicks OK, in case Enter alone does
	            // not close the dialog.
	            SendMessage(OpenEdit, WM_SETTEXT, 0, this.planpath);
			    SendMessage(OpenEdit, WM_KEYDOWN, VK_RETURN, 0);
	    	    SendMessage(OpenEdit, WM_KEYUP, VK_RETURN, 0);
			    SendMessage(OpenOk, WM_LBUTTONDOWN, 0, 0);
			    SendMessage(OpenOk, WM_LBUTTONUP, 0, 0);
            	OpenWnd = FindWindow(null, "Open");
			}

    	    //fill the data into the flight plan fields
        	IntPtr FlightPlanWnd = AttemptToFindWindow(null, "Flight Plan");
        	if (FlightPlanWnd == IntPtr.Zero)
                return;

	        IntPtr AircraftWnd = GetDlgItem(FlightPlanWnd, IDC_EDIT_AIRCRAFT);
    	    IntPtr RouteWnd = GetDlgItem(FlightPlanWnd, IDC_ROUTE);
        	IntPtr CommentWnd = GetDlgItem(FlightPlanWnd, IDC_EDIT_COMMENT);

	        // Each field is overwritten only when its value is non-empty; an empty string keeps
	        // the dialog's own text, and a null throws.
	        if (this.m_SBPlane.Length > 0) {
    		    SendMessage(AircraftWnd, WM_SETTEXT, 0, this.m_SBPlane);
		    }

		    if (this.m_replaceRoute.Length > 0) {
			   SendMessage(RouteWnd, WM_SETTEXT, 0, this.m_replaceRoute);
		   	}

		    if (this.m_replaceComments.Length > 0) {
			    SendMessage(CommentWnd, WM_SETTEXT, 0, this.m_replaceComments);
		    }

		    Thread.Sleep(this.nTimeout / 2);
        
		    IntPtr FlightPlanOk = GetDlgItem(FlightPlanWnd, IDOK);
		    SendMessage(FlightPlanOk, WM_LBUTTONDOWN, 0, 0);
		    SendMessage(FlightPlanOk, WM_LBUTTONUP, 0, 0);

            //re-minimize and restore the FS window, since ATC asks for a message be sent
            ShowWindow(hwnd, SW_MINIMIZE);
            ShowWindow(hwnd, SW_SHOWNORMAL);

		    Thread.Sleep(this.nTimeout);
		}

        //FIRST, go into the connection window so that we can make sure the DP connection closes properly
		PostMessage(SBWindow, WM_COMMAND, CONNECT, 0);
		// The callsign goes into this dialog as well as into the lobby player name.
		IntPtr ConnectWnd = AttemptToFindWindow(null, "Connect To PC/SB Server");
		if (ConnectWnd == IntPtr.Zero)
			return;

		IntPtr CallsignWnd = GetDlgItem(ConnectWnd, IDC_CALLSIGN);

		SendMessage(CallsignWnd, WM_SETTEXT, 0, this.m_Callsign);

		IntPtr Ok = GetDlgItem(ConnectWnd, IDOK);
		SendMessage(Ok, WM_LBUTTONDOWN, 0, 0);
		SendMessage(Ok, WM_LBUTTONUP, 0, 0);

        //#############  FLIGHT IS AT TIME 0  ########################
        //NOW close the DP connection
        this.theClient.ReleaseApplication(this.connectionHandle);
        // Zeroed so the finalizer does not release the same handle again.
        this.connectionHandle = 0;

        Thread.Sleep(this.nTimeout/2);
        //########### NOW connect via local network ##################

        ShowWindow(hwnd, SW_MINIMIZE);
        ShowWindow(hwnd, SW_SHOWNORMAL);

        //you don't seem to lose the opening aircraft unless you wait at some period in here.
        Thread.Sleep(this.nTimeout/2);

        if (this.planpath.Length > 0) {
        	// The plan is sent only when one was loaded above.
        	SendMessage(SBWindow, WM_COMMAND, SEND_PLAN, 0);
        }

        // lParam 0 puts the fake click at client point (0,0) of the simulator window.
        PostMessage(hwnd, WM_LBUTTONDOWN, 0, 0);
        PostMessage(hwnd, WM_LBUTTONUP, 0, 0);
    }

    /// <summary>
    /// Overload for messages whose lParam is a plain integer.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint="SendMessage", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
    public static extern int SendMessage(IntPtr hWnd, // handle to destination window
      [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)] int Msg, // message
      int wParam, // first message parameter
      int lParam // second message parameter
    );

    /// <summary>
    /// A null class name matches windows of any class.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("User32.dll", EntryPoint="FindWindow", CharSet=System.Runtime.InteropServices.CharSet.Auto, SetLastError=true)]
    public static extern IntPtr FindWindow(
      [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPTStr)] string lpClassName, // class name
      [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPTStr)] string lpWindowName // window name
    );

    /// <summary>
    /// Returns the next window after hwndChildAfter under hwndParent, with a Zero parent meaning
    /// top-level windows, or Zero when none remain; the search loops rely on this order.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("User32.dll")]
    private static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

    /// <summary>
    /// Queues the message and returns at once, unlike SendMessage.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint="PostMessage", CharSet=System.Runtime.InteropServices.CharSet.Auto, SetLastError=true)]
    public static extern bool PostMessage(IntPtr hWnd, // handle to destination window
      [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)] int Msg, // message
      int wParam, // first message parameter
      int lParam // second message parameter
    );

    [System.Runtime.InteropServices.DllImport("user32.dll")]
    public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

    /// <summary>
    /// Overload that passes a pointer to the string, used for WM_SETTEXT.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint="SendMessage", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
    public static extern int SendMessage(IntPtr hWnd, // handle to destination window
      [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)] int Msg, // message
      int wParam, // first message parameter
      [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPTStr)] string lParam // second message parameter
    );

    [System.Runtime.InteropServices.DllImport("user32.dll")]
    public static extern IntPtr GetDlgItem(IntPtr hDlg, int nDialogItemID);

    Microsoft.DirectX.DirectPlay.Lobby.Client theClient;
    /// <summary>
    /// Zero means no lobby connection is held.
    /// </summary>
    int connectionHandle = 0;
  	/// <summary>
  	/// Base wait in milliseconds; it is doubled and halved in places and should be zero or more.
  	/// </summary>
  	public int nTimeout;
	
	/// <summary>
	/// Settings read by LaunchFS and StartSBThread; the strings must be non-null before the thread
	/// reaches their Length checks.
	/// </summary>
	public string m_SquawkboxPath;
   	public string m_replaceRoute;
   	public string m_SBPlane;
   	public string m_replaceComments;
	public string m_Callsign;
    public string planpath;
    public bool   m_bStartSB;

    /// <summary>
    /// Holds the most recently started automation thread; it is assigned but not read in this
    /// class.
    /// </summary>
    Thread connectThread;
}
}
