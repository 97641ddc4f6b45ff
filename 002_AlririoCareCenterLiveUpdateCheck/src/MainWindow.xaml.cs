/*
 * Shows a small notification window when an update check finds visible updates. The constructor
 * uses the stored interval and last check time to decide whether to check at all. If it checks,
 * LiveUpdateManager runs the check, and its completion callback runs on the window's dispatcher.
 * The callback drops hidden items, fills in the message, anchors the window to a bottom corner of
 * the work area and makes it visible. Clicking the message sends a 12-byte command over a local
 * named pipe, or starts the executable when the pipe cannot be reached. The exit button updates
 * per-item ignore counters, and user steps are passed to Report as "User behavior" results.
 */
using System;
using System.Windows;
using System.Diagnostics;
using System.Globalization;
using System.Security;
using System.IO;
using System.IO.Pipes;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using LogDebug;
using Alririo.CareCenter.LiveUpdate;

namespace Alririo.CareCenter.LiveUpdateChecker
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Constants
        public const int WM_SIZE = 0x0005;
        private const int WM_QUERYENDSESSION = 0x0011;
        #endregion

        #region Structs
        /// <summary>
        /// Field order left, top, right, bottom matches the Win32 RECT that GetWindowRect fills in
        /// screen coordinates; the struct's default sequential layout keeps that order.
        /// </summary>
        private struct Rect
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }

        /// <summary>
        /// Three 4-byte ints, so StructToBytes turns one instance into 12 bytes in field order.
        /// </summary>
        public struct NAMEDPIPE_COMMAND
        {
            public int Command;
            public int State;
            public int Data;
        }

        /// <summary>
        /// Values count up from MySystem = 0, so Update is 3, the number SendMessage puts in
        /// Command.
        /// </summary>
        public enum PluginType
        {
            MySystem=0,
            CheckUp,
            TuneUp,
            Update,
            Support,
            SystemInfo,
            ControlPanel,
            NewsCenter,
            AppCenter,
            QuickLaunch,
            SoftwareAssembler
        }
        #endregion

        #region Members
        /// <summary>
        /// Resolved from the current working directory when the window is constructed, not from the
        /// location of this program's own file.
        /// </summary>
        string _strAlririoCareCenterPath = Path.Combine(Directory.GetCurrentDirectory(), "CareCenter.exe");
        /// <summary>
        /// The command-line argument that Launch passes to the executable.
        /// </summary>
        string _strArgs = "Update";
        /// <summary>
        /// Kept in a field, so the manager and its CheckUpdatesCompleted subscription stay
        /// referenced until the callback arrives.
        /// </summary>
        private LiveUpdateManager _pLiveUpdateManager;
        /// <summary>
        /// Set by the completion callback after hidden items are removed. SetNotification and
        /// ExitButton_Click read it, and the window is made visible only after it is set.
        /// </summary>
        private Updates _pUpdates = null;
        /// <summary>
        /// The neutral UI language, read once in the constructor. The value "ar" switches both the
        /// flow direction and the corner that SetPosition uses.
        /// </summary>
        string strLocalizationCulture = string.Empty;
        #endregion

        #region Win32API Definition
        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

       [DllImport("user32.dll")]
       [return: MarshalAs(UnmanagedType.Bool)]
       private static extern bool GetWindowRect(IntPtr hwnd, out Rect rect);
        #endregion 

        #region Methods        
        /// <summary>
        /// PresentationSource is only available once the window handle exists, which is why the
        /// hook is added here and not in the constructor. Any failure is swallowed, and the window
        /// then runs without the hook.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            try
            {
                base.OnSourceInitialized(e);

                System.Windows.Interop.HwndSource source = PresentationSource.FromVisual(this) as System.Windows.Interop.HwndSource;
                source.AddHook(WndProc);
            }
            catch (Exception)
            {
            }
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            try
            {
                // Setting handled to true stops WPF's own processing of WM_SIZE for this window.
                if (msg == WM_SIZE)
                {
                    handled = true;
                    return IntPtr.Zero;
                }
                else if (msg == WM_QUERYENDSESSION)
                {
                    // This only records the event. handled stays false, so the message still gets
                    // default processing.
                    //When shutting down or rebooting, report FP-Status to ALRIRIO            
                    Report report = new Report();
                    report.AddFPToResult(new Result(string.Empty, string.Empty, "User behavior", string.Empty, "0", "Shutdown/Reboot without closing notification"));
                }

                return IntPtr.Zero;
            }
            catch (Exception)
            {
                // Exceptions are kept out of the message loop, and zero is returned as for an
                // unhandled message.
                return IntPtr.Zero;
            }
        }

        private void Window_Initialized(object sender, EventArgs e)
        {
            LogDebug.Log.t("LiveUpdateChecker.MainWindow::Window_Initialized()");

            try
            {
                // Get the size of the primary screen. 
                int scrWidth = System.Windows.Forms.SystemInformation.PrimaryMonitorSize.Width;
                int scrHeight = System.Windows.Forms.SystemInformation.PrimaryMonitorSize.Height;

                // Get the active window. 
                IntPtr foregroundHwnd = GetForegroundWindow();

                // Get the size of the active window.                    
                if ((foregroundHwnd != IntPtr.Zero) && (GetWindowRect(foregroundHwnd, out Rect rect)))
                {
                    // Example: on a 1920x1080 primary screen, a foreground rect of 0,0,1920,1080
                    // gives 1920x1080 and counts as full screen. A window only 1040 high does not.
                    var width = rect.right - rect.left;
                    var height = rect.bottom - rect.top;

                    // Determine if window takes up the whole screen
                    if ((scrWidth <= width) && (scrHeight <= height))
                    {
                        LogDebug.Log.d("LiveUpdateChecker.MainWindow::Window_Initialized(): Full screen detected.");

                        // The window is neither topmost nor activated on show, so the notification
                        // does not cover a full-screen program or take its focus.
                        Topmost = false;
                        ShowActivated = false;
                    }
                }
            }
            catch (Exception ex)
            {
                LogDebug.Log.d("LiveUpdateChecker.MainWindow::Window_Initialized()", ex);
            }
        }

        public MainWindow()
        {
            LogDebug.Log.t("LiveUpdateChecker.MainWindow::MainWindow()");

            InitializeComponent();

            // The parent of the UI culture is used, so ar-SA becomes ar and triggers the
            // right-to-left layout below.
            strLocalizationCulture = CultureInfo.CurrentUICulture.Parent.Name;

            if (strLocalizationCulture.ToLower() == "ar")
            {
                this.FlowDirection = System.Windows.FlowDirection.RightToLeft;
            }

            // Display changes re-run SetPosition; OnClosed removes the handler.
            SystemEvents.DisplaySettingsChanged += ScreenRotation;            

            // Runs from the constructor, so Close may be called before the window is ever shown.
            InitializeCheckUpdates();
        }

        private void InitializeCheckUpdates()
        {
            LogDebug.Log.t("LiveUpdateChecker.MainWindow::InitializeCheckUpdates()");

            try
            {
                DateTime updateTime = DateTime.Now.Subtract(new TimeSpan(1, 0, 0));
                // TimeSpan.MaxValue means checks are switched off. It is tested first, because
                // adding it to LastUpdateTime would overflow DateTime and throw.
                if (UpdaterEnvironment.UpdateTimeInterval != TimeSpan.MaxValue)
                    updateTime = UpdaterEnvironment.LastUpdateTime.Add(UpdaterEnvironment.UpdateTimeInterval);

                // Example: a last update at 10:00 and a 4-hour interval give 14:00. At 12:00 with
                // a good last status the window closes; at 15:00, or after a bad last status, a
                // check starts.
                if ((UpdaterEnvironment.IsLastCheckStatusGood && updateTime > DateTime.Now) || 
                    UpdaterEnvironment.UpdateTimeInterval == TimeSpan.MaxValue)
                {
                    LogDebug.Log.d("LiveUpdateChecker.MainWindow::InitializeCheckUpdates(): No need to be checked.");

                    Close();
                }
                else
                {
                    _pLiveUpdateManager = new LiveUpdateManager();
                    // Subscribing before CheckUpdates ensures that a completion raised during the
                    // call is not missed.
                    _pLiveUpdateManager.CheckUpdatesCompleted += CheckUpdatesCompletedCallback;
                    _pLiveUpdateManager.CheckUpdates();
                                       
                    Report report = new Report();
                    report.AddFPToResult(new Result(string.Empty, string.Empty, "User behavior", string.Empty, "0", "Auto-check updates"));

                }
            }
            catch (Exception ex)
            {
                LogDebug.Log.e("LiveUpdateChecker.MainWindow::InitializeCheckUpdates()", ex);
            }
        }


        private void CheckUpdatesCompletedCallback(CheckUpdatesCompletedEventArgs e)
        {
            LogDebug.Log.t("LiveUpdateChecker.MainWindow::CheckUpdatesCompletedCallback()");

            try
            {
                Dispatcher mainDispatcher = this.Dispatcher;
                // BeginInvoke queues the work on the window's dispatcher thread, so the window and
                // _pUpdates are only touched on that thread, whichever thread raises the
                // completion.
                mainDispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        // Only SUCCESS and UNKNOWNERROR are acted on; any other code leaves the
                        // window neither shown nor closed here.
                        if (e.GetErrorCode() == CheckUpdatesCompletedEventArgs.CheckUpdatesErrorCode.SUCCESS)
                        {
                            _pUpdates = e.GetUpdates();

                            // Keys are gathered first and removed afterwards, because removing
                            // entries while enumerating the collection would invalidate the
                            // enumerator.
                            List<object> hiddenKeys = new List<object>();

                            foreach (System.Collections.DictionaryEntry de in _pUpdates)
                            {
                                UpdateItem ui = (UpdateItem)de.Value;

                                if (ui.IsHidden == true)
                                {
                                    hiddenKeys.Add(de.Key);
                                }
                            }

                            lock (_pUpdates)
                            {
                                foreach (object key in hiddenKeys)
                                {
                                    _pUpdates.Remove(key);
                                }
                            }

                            // Only a list that is still non-empty after hiding shows the window;
                            // an empty one closes it.
                            if (_pUpdates.Count > 0)
                            {
                                LogDebug.Log.d("LiveUpdateChecker.MainWindow::CheckUpdatesCompletedCallback(): There are " + _pUpdates.Count + " new critical updates are ready to download.");

                                // SetNotification queues its work again on the same dispatcher, so
                                // the text is filled in after this callback returns, just after
                                // the window becomes visible.
                                SetNotification();
                                SetPosition();

                                Visibility = Visibility.Visible;

                                Report report = new Report();
                                report.AddFPToResult(new Result(string.Empty, string.Empty, "User behavior", string.Empty, "0", "After showing notification"));

                            }
                            else
                            {
                                LogDebug.Log.d("LiveUpdateChecker.MainWindow::CheckUpdatesCompletedCallback(): There is no update.");

                                Close();
                            }
                        }
                        else if (e.GetErrorCode() == CheckUpdatesCompletedEventArgs.CheckUpdatesErrorCode.UNKNOWNERROR)
                        {
                            LogDebug.Log.w("LiveUpdateChecker.MainWindow::CheckUpdatesCompletedCallback(): Unknown error.");

                            Close();
                        }
                    }
                    catch (Exception ex)
                    {
                        LogDebug.Log.e("LiveUpdateChecker.MainWindow::CheckUpdatesCompletedCallback()", ex);
                    }
                }));
            }
            catch (Exception ex)
            {
                LogDebug.Log.e("LiveUpdateChecker.MainWindow::CheckUpdatesCompletedCallback()", ex);
            }
        }

        private void SetNotification()
        {
            LogDebug.Log.t("LiveUpdateChecker.MainWindow::SetNotification()");

            try
            {
                Dispatcher mainDispatcher = this.Dispatcher;
                mainDispatcher.BeginInvoke(new Action(() =>
                {
                    string _strNotification = (string)App.Current.FindResource("NotificationMessage");
                    // Every "2" character in the localized text is replaced by the update count,
                    // so with 3 updates each "2" becomes "3".
                    _strNotification = _strNotification.Replace("2", _pUpdates.Count.ToString());

                    tblk_NotificationMessage.Text = _strNotification;

                    TextDecorationCollection _tdc = new TextDecorationCollection();
                    TextDecoration _td = new TextDecoration();
                    _td.Location = TextDecorationLocation.Underline;
                    // The underline is opaque dark gray (64, 64, 64), and its thickness is scaled
                    // by the font's recommended value.
                    _td.Pen = new Pen(new SolidColorBrush(Color.FromArgb(255, 64, 64, 64)), 1);
                    _td.PenThicknessUnit = TextDecorationUnit.FontRecommended;
                    _tdc.Add(_td);
                    tblk_NotificationMessage.TextDecorations = _tdc;
                }));
            }
            catch (Exception ex)
            {
                LogDebug.Log.e("LiveUpdateChecker.MainWindow::SetNotification()", ex);
            }
        }

        private void SetPosition()
        {
            LogDebug.Log.t("LiveUpdateChecker.MainWindow::SetPosition()");

            try
            {
                // Right-to-left layout anchors the window to the bottom-left of the work area, and
                // other languages to the bottom-right. The work area excludes the taskbar.
                if (strLocalizationCulture.ToLower() == "ar")
                {
                    System.Windows.Rect workingArea = SystemParameters.WorkArea;
                    this.Left = workingArea.Left;
                    this.Top = workingArea.Bottom - this.Height;
                }
                else
                {
                    System.Windows.Rect workingArea = SystemParameters.WorkArea;
                    // Example: a work area from 0,0 to 1920,1040 and a 300x120 window give Left
                    // 1620 and Top 920. Width and Height must hold numbers for this arithmetic to
                    // place the window.
                    this.Left = workingArea.Right - this.Width;
                    this.Top = workingArea.Bottom - this.Height;
                }
            }
            catch (Exception ex)
            {
                LogDebug.Log.e("LiveUpdateChecker.MainWindow::SetPosition()", ex);
            }
        }

        /// <summary>
        /// Fires on display setting changes such as rotation or a new resolution, and re-anchors
        /// the window to the new work area.
        /// </summary>
        private void ScreenRotation(object sender, EventArgs e)
        {
            LogDebug.Log.t("LiveUpdateChecker.MainWindow::ScreenRotation()");

            SetPosition();
        }

        /// <summary>
        /// Marshals the struct into unmanaged memory and copies it out byte by byte; the finally
        /// block frees the buffer on success and on error alike. For NAMEDPIPE_COMMAND with Command
        /// 3 and the other fields 0, the result is 12 bytes: the int 3 in the platform's byte
        /// order, then eight zero bytes.
        /// </summary>
        internal static byte[] StructToBytes(object structObj)
        {
            int size = System.Runtime.InteropServices.Marshal.SizeOf(structObj);
            IntPtr structPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(size);
            try
            {
                System.Runtime.InteropServices.Marshal.StructureToPtr(structObj, structPtr, false);
                byte[] bytes = new byte[size];
                System.Runtime.InteropServices.Marshal.Copy(structPtr, bytes, 0, size);
                return bytes;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                System.Runtime.InteropServices.Marshal.FreeHGlobal(structPtr);
            }
        }

        private void SendMessage()
        {
            LogDebug.Log.t("LiveUpdateChecker.MainWindow::SendMessage()");

            NAMEDPIPE_COMMAND nPipe_Cmd = new NAMEDPIPE_COMMAND();
            // An output-only client for the named pipe on the local machine ("."). It is created
            // before the try, so the finally block can dispose it on every path through the try.
            NamedPipeClientStream pipeClient = new NamedPipeClientStream(".", "CareCenter", PipeDirection.Out, PipeOptions.Asynchronous);

            nPipe_Cmd.Command = (int)PluginType.Update;
            byte[] data = StructToBytes(nPipe_Cmd);

            try
            {
                LogDebug.Log.d("LiveUpdateChecker.MainWindow::SendMessage(): Send message for navigating to Update page");

                // Waits up to 1000 ms for the server. A timeout, or any failure here or in Write,
                // falls to the catch, which starts the executable instead.
                pipeClient.Connect(1000);
                pipeClient.Write(data, 0, data.Length);
            }
            catch
            {
                LogDebug.Log.d("LiveUpdateChecker.MainWindow::SendMessage(): ACC doesn't exist. Launch ACC now.");

                Launch();
            }
            finally
            {
                pipeClient.Dispose();
            }
        }

        private void Launch()
        {
            LogDebug.Log.t("LiveUpdateChecker.MainWindow::Launch()");

            try
            {
                Process proc = new Process();
                proc.StartInfo.FileName = _strAlririoCareCenterPath;
                // The executable is started with the "Update" argument; a failure to start is only
                // logged.
                proc.StartInfo.Arguments = _strArgs;
                proc.Start();
            }
            catch (Exception ex)
            {
                LogDebug.Log.e("LiveUpdateChecker.MainWindow::Launch()", ex);
            }
        }

        /// <summary>
        /// Hides Window.Close with a logged version. Calls made through a Window-typed reference
        /// reach the base method directly and skip the log.
        /// </summary>
        public new void Close()
        {
            LogDebug.Log.t("LiveUpdateChecker.MainWindow::Close()");

            base.Close();
        }

        /// <summary>
        /// However the window closes, the static display event lets go of it.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            SystemEvents.DisplaySettingsChanged -= ScreenRotation;
            base.OnClosed(e);
        }
        #endregion


        #region Event Handler
        /// <summary>
        /// Reports first, then sends the pipe command or launches the executable, then closes.
        /// SendMessage handles its own connection failure, so Close still runs after that case.
        /// </summary>
        private void NotificationMessage_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            LogDebug.Log.t("LiveUpdateChecker.MainWindow::NotificationMessage_MouseLeftButtonUp()");

            try
            {
                Report report = new Report();
                report.AddFPToResult(new Result(string.Empty, string.Empty, "User behavior", string.Empty, "0", "Click notification message"));

                SendMessage();

                Close();
            }
            catch (Exception ex)
            {
                LogDebug.Log.e("LiveUpdateChecker.MainWindow::NotificationMessage_MouseLeftButtonUp()", ex);
            }
        }

        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            LogDebug.Log.t("LiveUpdateChecker.MainWindow::ExitButton_Click()");

            try
            {
                //Get updates' info
                List<string> pGuidString = new List<string>();
                List<string> pObjectId = new List<string>();
                List<string> pFpName = new List<string>();

                // Runs over the items left after hidden ones were removed; the window is only
                // visible once _pUpdates is set.
                foreach (System.Collections.DictionaryEntry de in _pUpdates)
                {
                    UpdateItem ui = (UpdateItem)de.Value;

                    pObjectId.Add(ui.ObjectId);
                    pGuidString.Add(ui.Guid.ToString());
                    pFpName.Add(ui.DisplayName);

                    //If user ignore the FP more than maximum ignore times, report the FP               
                    if (ui.FPStatus == UpdateItem.FixpackStatus.IdleTorRebootR)
                    {
                        // Example: with MaximumIgnoreTimes 3, a CurrentIgnoreTimes of 3 becomes 4,
                        // which exceeds 3, so the item is reported and its counter reset to 0.
                        // Items with other statuses keep their counters.
                        ui.CurrentIgnoreTimes = ui.CurrentIgnoreTimes + 1;

                        if (ui.CurrentIgnoreTimes > ui.MaximumIgnoreTimes)
                        {
                            Report report = new Report();
                            report.AddFPToResult(new Result(ui.ObjectId, ui.Guid.ToString(), ui.DisplayName, ui.FPBRemoteFilePath, "0", "user ignore the fixpack"));

                            ui.CurrentIgnoreTimes = 0;
                        }
                    }
                }

                //Report result
                Report pReport = new Report();
                // One summary entry covers all items: ids, GUIDs and names are each joined with
                // commas, and the item count is appended, as in "Close notification window: 2".
                pReport.AddFPToResult(new Result(String.Join(",", pObjectId),
                                                 String.Join(",", pGuidString),
                                                 "User behavior",
                                                 String.Join(",", pFpName),
                                                 "0",
                                                 "Close notification window: " + _pUpdates.Count));
                Close();
            }
            catch (Exception ex)
            {
                LogDebug.Log.e("LiveUpdateChecker.MainWindow::ExitButton_Click()", ex);
            }
        }
        #endregion
    }
}
