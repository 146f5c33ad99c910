/*
 * Tests for the launcher's main window, each running its body in a separate process through
 * Child.Run so that its registry, settings and flight files live in a throwaway folder. Each test
 * first writes the launcher's stored settings with Settings, builds the window with Start, then
 * drives private controls found by reflection through Get, Text and Type and checks what the
 * window shows, saves or writes. Dialogs that would block are answered by a timer from Answer, and
 * the lobby's console report is captured to check what the launch handed over.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace CSFSLaunch2.Tests
{
	public class JobTests
	{
		/// <summary>
		/// The paths stored under it only need to look like real program paths.
		/// </summary>
		static readonly string Squawkbox = Path.Combine(Child.Stubs, "Squawkbox");

		/// <summary>
		/// The settings that an earlier run left, so that the start asks for no file.
		/// </summary>
		static RegistryKey Settings()
		{
			// Writes under LocalMachine, which inside the child process is the test folder's own
			// registry directory, so nothing outside the test is touched.
			RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE", true).CreateSubKey("FSLaunch");
			key.SetValue("SquawkboxPath", Path.Combine(Squawkbox, "Squawkbox.exe"));
			key.SetValue("SBRelayPath", Path.Combine(Squawkbox, "SBRelay12.exe"));
			key.SetValue("StartSB", "False");
			return key;
		}

		/// <summary>
		/// The main window, built and shown as Main builds and shows it.
		/// </summary>
		static MainForm Start()
		{
			MainForm form = new MainForm();
			form.Show();
			return form;
		}

		/// <summary>
		/// Answers the next dialog that opens, as its user would, with the given button. The timer
		/// stops once it has answered.
		/// </summary>
		static Timer Answer(DialogResult result)
		{
			// A Windows Forms timer ticks on the UI thread, and a modal dialog's message loop
			// keeps it ticking while that dialog is open.
			Timer timer = new Timer();
			timer.Interval = 100;
			timer.Tick += delegate
			{
				foreach (Form dialog in Application.OpenForms)
					if (dialog.Modal)
					{
						// The timer is stopped before the result is set, so a test can read
						// Enabled afterwards: false means a modal dialog did open and was
						// answered.
						timer.Stop();
						dialog.DialogResult = result;
						return;
					}
			};
			timer.Start();
			return timer;
		}

		static T Get<T>(MainForm form, string name)
		{
			// Reads a private field of MainForm by name; a misspelt name makes GetField return
			// null, and the call then fails with a NullReferenceException.
			return (T)typeof(MainForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
		}

		static string Text(MainForm form, string name)
		{
			return Get<Control>(form, name).Text;
		}

		static void Type(MainForm form, string name, string text)
		{
			Get<Control>(form, name).Text = text;
		}

		[Fact]
		public void StartRestoresTheLastSettingsAndListsThePlanes()
		{
			// Every test must start this way: in the runner this returns true once the same test
			// has passed in its own process, and only the child runs the rest.
			if (Child.Run()) return;
			RegistryKey key = Settings();
			key.SetValue("LastAirport", "KSEA");
			key.SetValue("LastGate", 2);
			key.SetValue("LastFlight", "/flights/base.flt");
			key.SetValue("LastTimeout", "4");
			key.SetValue("LastCallsign", "DAL123");
			// The time is stored as its ToString text, and the test expects it back as the same
			// value, to the minute.
			key.SetValue("LastTime", new DateTime(2026, 3, 14, 9, 26, 0).ToString());
			key.SetValue("LastComments", "/V/ FIRST");
			key.SetValue("LastDest", "KPDX");
			key.SetValue("LastReplaceRoute", "SEA J1 KPDX");
			// Indexes are zero-based: gate 2 in A1, A2, B4 is B4, and plane 2 in B738, A320, C172,
			// DH8D is C172, as asserted below.
			key.SetValue("LastPlane", 2);

			MainForm form = Start();

			ComboBox planes = Get<ComboBox>(form, "sbPlane");
			Assert.Equal(new[] { "B738", "A320", "C172", "DH8D" }, planes.Items.Cast<string>());
			Assert.Equal("C172", planes.Text);
			Assert.Equal("KSEA", Text(form, "airport"));
			Assert.Equal("B4", Get<ComboBox>(form, "gates").Text);
			Assert.Equal("/flights/base.flt", Text(form, "baseFlight"));
			Assert.Equal(4m, Get<NumericUpDown>(form, "nudTimeout").Value);
			Assert.False(Get<CheckBox>(form, "chkStartSB").Checked);
			Assert.Equal("DAL123", Text(form, "callsign"));
			Assert.Equal(new DateTime(2026, 3, 14, 9, 26, 0), Get<DateTimePicker>(form, "ctrlTime").Value);
			Assert.Equal("/V/ FIRST", Text(form, "replaceComments"));
			Assert.Equal("KPDX", Text(form, "plnDest"));
			Assert.Equal("SEA J1 KPDX", Text(form, "replaceRoute"));
		}

		[Fact]
		public void TypingAnAirportListsItsGatesAndAnUnknownOneNone()
		{
			if (Child.Run()) return;
			Settings();
			MainForm form = Start();
			ComboBox gates = Get<ComboBox>(form, "gates");

			Type(form, "airport", "KSEA");
			// Items are compared through ToString, since the test does not rely on their type
			// being string.
			Assert.Equal(new[] { "A1", "A2", "B4", "C9", "D2" }, gates.Items.Cast<object>().Select(g => g.ToString()));
			Assert.Equal(0, gates.SelectedIndex);
			Assert.Equal("KSEA", Text(form, "plnFrom"));

			// A text that matches no known airport empties the gate list, while plnFrom still
			// follows whatever was typed.
			Type(form, "airport", "KSE");
			Assert.Empty(gates.Items);
			Assert.Equal("KSE", Text(form, "plnFrom"));
		}

		[Fact]
		public void TypingADestinationFillsTheRouteFromItsPlan()
		{
			if (Child.Run()) return;
			Settings();
			MainForm form = Start();
			Type(form, "airport", "KSEA");
			Type(form, "plnDest", "KPDX");
			// The line with fewer than three fields ends the route.
			Assert.Equal("SEA OLM UBG KPDX ", Text(form, "replaceRoute"));
		}

		[Fact]
		public void NowSetsThePickerToTheCurrentTime()
		{
			if (Child.Run()) return;
			Settings();
			MainForm form = Start();
			DateTimePicker time = Get<DateTimePicker>(form, "ctrlTime");
			time.Value = new DateTime(2004, 1, 1);
			Get<Button>(form, "btnNow").PerformClick();
			// The upper bound is read after the click, so any time the button set lies within the
			// last minute.
			Assert.InRange(time.Value, DateTime.Now.AddMinutes(-1), DateTime.Now);
		}

		[Fact]
		public void ASavedSituationLoadsBackEveryField()
		{
			if (Child.Run()) return;
			Settings();
			MainForm form = Start();
			Type(form, "callsign", "UAL7");
			Type(form, "airport", "KSEA");
			Get<ComboBox>(form, "gates").SelectedIndex = 1;
			Get<DateTimePicker>(form, "ctrlTime").Value = new DateTime(2026, 12, 24, 14, 30, 0);
			Type(form, "baseFlight", "/flights/base.flt");
			Type(form, "replaceComments", "/V/ XMAS");
			Type(form, "plnDest", "KPDX");
			Type(form, "replaceRoute", "SEA OLM KPDX");
			Get<ComboBox>(form, "sbPlane").SelectedIndex = 3;
			string file = Path.Combine(Child.Dir, "situation.lnc");
			Get<SaveFileDialog>(form, "saveSituationDlg").FileName = file;
			// Calls the private FileOk handler directly with a null sender, after setting
			// FileName, so no file dialog is shown.
			typeof(MainForm).GetMethod("OnSaveSituationOK", BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(form, new object[] { null, new CancelEventArgs() });

			// A second, fresh window loads the file, so the asserts show the file carried the
			// values and not the first window.
			MainForm loaded = Start();
			Get<OpenFileDialog>(loaded, "loadSituationDlg").FileName = file;
			typeof(MainForm).GetMethod("OnLoadSituationOK", BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(loaded, new object[] { null, new CancelEventArgs() });

			Assert.Equal("UAL7", Text(loaded, "callsign"));
			Assert.Equal("KSEA", Text(loaded, "airport"));
			Assert.Equal("A2", Get<ComboBox>(loaded, "gates").Text);
			Assert.Equal(new DateTime(2026, 12, 24, 14, 30, 0), Get<DateTimePicker>(loaded, "ctrlTime").Value);
			Assert.Equal("/flights/base.flt", Text(loaded, "baseFlight"));
			Assert.Equal("/V/ XMAS", Text(loaded, "replaceComments"));
			Assert.Equal("KPDX", Text(loaded, "plnDest"));
			Assert.Equal("SEA OLM KPDX", Text(loaded, "replaceRoute"));
			Assert.Equal("DH8D", Get<ComboBox>(loaded, "sbPlane").Text);
		}

		[Fact]
		public void ExitClosesTheWindowAndTheNextStartFindsTheSettings()
		{
			if (Child.Run()) return;
			Settings();
			MainForm form = Start();
			Type(form, "airport", "KSEA");
			Get<ComboBox>(form, "gates").SelectedIndex = 3;
			Type(form, "callsign", "ASA42");
			Type(form, "plnDest", "KPDX");
			Type(form, "replaceRoute", "SEA V23 KPDX");
			Get<DateTimePicker>(form, "ctrlTime").Value = new DateTime(2026, 11, 2, 7, 5, 0);

			// Clicking menuItem5 must dispose the window and save its fields, which the next
			// window then reads at start.
			Get<MenuItem>(form, "menuItem5").PerformClick();
			Assert.True(form.IsDisposed);

			MainForm next = Start();
			Assert.Equal("KSEA", Text(next, "airport"));
			// Gate index 3 of A1, A2, B4, C9, D2 is C9.
			Assert.Equal("C9", Get<ComboBox>(next, "gates").Text);
			Assert.Equal("ASA42", Text(next, "callsign"));
			Assert.Equal("SEA V23 KPDX", Text(next, "replaceRoute"));
			Assert.Equal(new DateTime(2026, 11, 2, 7, 5, 0), Get<DateTimePicker>(next, "ctrlTime").Value);
		}

		[Fact]
		public void LaunchWritesTheFlightPointsFS9AtItAndHandsTheCallsignToTheLobby()
		{
			if (Child.Run()) return;
			string flights = Path.Combine(Child.Dir, "Flight Simulator Files");
			RegistryKey key = Settings();
			key.SetValue("LastFlight", Path.Combine(flights, "Seattle Cessna.flt"));
			key.SetValue("LastAirport", "KSEA");
			key.SetValue("LastGate", 2);
			key.SetValue("LastDest", "KPDX");
			key.SetValue("LastCallsign", "DAL123");
			key.SetValue("LastTime", new DateTime(2026, 7, 4, 18, 45, 0).ToString());
			MainForm form = Start();
			StringWriter lobby = new StringWriter();
			// From here the lobby's console report goes to this writer, so the callsign handed to
			// the lobby can be checked.
			Console.SetOut(lobby);

			Get<Button>(form, "btnLaunchFS").PerformClick();

			string flight = File.ReadAllText(Path.Combine(flights, "GeneratedFlight.flt"));
			Assert.Contains("Title=Generated Flight", flight);
			Assert.Contains("Latitude=N47° 26' 32.50\"", flight);
			Assert.Contains("Longitude=W122° 18' 04.80\"", flight);
			Assert.Contains("Heading=90.0", flight);
			Assert.DoesNotContain("27' 54.00", flight);
			Assert.Contains("Day=185", flight);
			Assert.Contains("Year=2026", flight);
			Assert.Contains("Season=Summer", flight);
			Assert.Contains("Hours=18", flight);
			Assert.Contains("Minutes=45", flight);
			string cfg = File.ReadAllText(Path.Combine(Child.Dir, "config/Microsoft/FS9/FS9.cfg"));
			// The expected path joins the test folder and the flight file name with backslashes.
			Assert.Contains("SITUATION=" + Child.Dir + "\\Flight Simulator Files\\GeneratedFlight", cfg);
			Assert.Contains("DAL123", lobby.ToString());

			// An airport with no gates stops the launch with a message; cancelling the dialog that
			// asks for the relay, which isn't running, stops it too.
			string generated = Path.Combine(flights, "GeneratedFlight.flt");
			// Deleting the generated flight first lets the last assert show that neither stopped
			// launch wrote a new one.
			File.Delete(generated);
			Type(form, "airport", "KXYZ");
			Type(form, "plnDest", "");
			// Only the timer's stop proves a message dialog opened for the airport without gates.
			Timer answer = Answer(DialogResult.OK);
			Get<Button>(form, "btnLaunchFS").PerformClick();
			Assert.False(answer.Enabled);
			// With SBRelayPath gone, a new window is needed, since settings are read when the
			// window starts.
			key.DeleteValue("SBRelayPath");
			form = Start();
			answer = Answer(DialogResult.Cancel);
			Get<Button>(form, "btnLaunchFS").PerformClick();
			Assert.False(answer.Enabled);
			// Both stopped launches left no flight file.
			Assert.False(File.Exists(generated));
		}
	}
}
