/*
 * Tracks Windows device arrival and removal for WPF code. DeviceChnageInstance is a lazily created
 * singleton that keeps one DeviceChangeDetector per device interface class GUID. Each detector
 * registers the application's main window for device notifications of its class and adds a message
 * hook to that window. When an arrival or removal of a matching interface comes in, it raises
 * DevicesChangeEvent on a new thread. Detectors need the main window to have a window handle when
 * they are created, and Release removes both the registration and the hook.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32;


using LogDebug;
using Alririo.CareCenter.DiagnosticPlugin;

namespace Alririo.CareCenter.ACCUtilities
{ 
    public class DeviceChnageInstance
    {
        private static DeviceChnageInstance _pDeviceChnageInstance = null;
        private static readonly object _pInstanceLock = new object();

        //NV NC add: to instance device change
        private static Dictionary<Guid, DeviceChangeDetector> _dicDeviceChange = new Dictionary<Guid, DeviceChangeDetector>();

        private static string NAME = "[DeviceChnageInstance] ";
        /// <summary>
        /// Double-checked locking: the outer null test skips the lock once the instance exists, and
        /// the inner test stops two threads that both saw null from creating two instances.
        /// </summary>
        public static DeviceChnageInstance Instance
        {
            get
            {
                if(_pDeviceChnageInstance == null)
                {
                    lock(_pInstanceLock)
                    {
                        if(_pDeviceChnageInstance == null)
                        {
                            _pDeviceChnageInstance = new DeviceChnageInstance();
                        }
                    }
                }

                return _pDeviceChnageInstance;
            }
        }


        public DeviceChnageInstance() { }

        #region instance device change

        // NV NC add: instance new device change
        public DeviceChangeDetector GetDeviceChangeInstance(Guid Target_DeviceGuid)
        {
            // Returns the cached detector for the GUID, creating and registering it on first
            // request. Later calls with the same GUID return that same object, including one whose
            // Release was already called, because nothing here removes entries. If Add throws, the
            // error is logged and the lookup below throws KeyNotFoundException.
            try
            {
                lock(_dicDeviceChange)
                {
                    //NV NC add: Get instance for device change
                    if(!_dicDeviceChange.ContainsKey(Target_DeviceGuid))
                    {
                        _dicDeviceChange.Add(Target_DeviceGuid, new DeviceChangeDetector(Target_DeviceGuid));
                    }
                }
            }
            catch(Exception _ex)
            {
                Log.e(NAME + "[GetDeviceChangeInstance] can't get instance.", _ex);
            }
            lock(_dicDeviceChange)
            {
                return _dicDeviceChange[Target_DeviceGuid];
            }
        }
        #endregion
    }

    public class DeviceChangeDetector
    {
        /// <summary>
        /// deviceEventHandle holds the handle from RegisterDeviceNotification; IntPtr.Zero means
        /// nothing is registered.
        /// </summary>
        private IntPtr deviceEventHandle;
        /// <summary>
        /// _bFlag_AppUIThreadRegister is only ever set to true, in the constructor, so the event is
        /// always raised on a new thread.
        /// </summary>
        private bool _bFlag_AppUIThreadRegister;
        private Guid _TargetDeviceGuid;
        private System.Windows.Interop.HwndSource _source;

        #region Constructor
        /// <summary>
        /// Registration happens inside the constructor and its success value is discarded, so a
        /// failed registration shows up only in the log.
        /// </summary>
        public DeviceChangeDetector(Guid Target_DeviceGuid)
        {
            _bFlag_AppUIThreadRegister = true;
            _TargetDeviceGuid = Target_DeviceGuid;
            RegisterForDeviceChange(Target_DeviceGuid);
        }
        public void Release()
        {
            UnRegisterDeviceChange();
        }
        #endregion

        #region private
        /// <summary>
        /// Builds a DEV_BROADCAST_DEVICEINTERFACE filter in unmanaged memory, hooks the main
        /// window's messages and registers that window's handle for notifications of the class.
        /// Guid.Empty switches to DEVICE_NOTIFY_ALL_INTERFACE_CLASSES, so every interface class is
        /// reported. Returns false when registration yields a zero handle or when anything throws,
        /// for example when the main window has no HwndSource yet and _source is null.
        /// </summary>
        private bool RegisterForDeviceChange(Guid _DevClassGuid)
        {
            LogDebug.Log.e("[DeviceChangeDetector] RegisterForDeviceChange(): To register device notification => DeviceGuid = " + _DevClassGuid.ToString());
            bool bResult = true;
            IntPtr _DevBroadcastObjectPtr = IntPtr.Zero;

            try
            {
                Win32Wrapper.DEV_BROADCAST_DEVICEINTERFACE _DevBroadcastObject = new Win32Wrapper.DEV_BROADCAST_DEVICEINTERFACE();

                int _objDevBroadcastObject_size = Marshal.SizeOf(_DevBroadcastObject);
                // dbcc_size must hold the marshaled size of the structure for the filter to be
                // accepted.
                _DevBroadcastObject.dbcc_size = _objDevBroadcastObject_size;
                _DevBroadcastObject.dbcc_devicetype = (int)Win32Wrapper.DBTDEVTYP.DBT_DEVTYP_DEVICEINTERFACE;
                _DevBroadcastObject.dbcc_classguid = _DevClassGuid;

                _DevBroadcastObjectPtr = Marshal.AllocHGlobal(_objDevBroadcastObject_size);
                Marshal.StructureToPtr(_DevBroadcastObject, _DevBroadcastObjectPtr, true);

                // The hook is added before registering, so it stays on the window even if
                // registration then fails.
                _source = System.Windows.PresentationSource.FromVisual(System.Windows.Application.Current.MainWindow) as System.Windows.Interop.HwndSource;
                _source.AddHook(ParserWinProcMessageWPF);

                if(_DevClassGuid != Guid.Empty)
                {
                    deviceEventHandle = Win32Wrapper.RegisterDeviceNotification(_source.Handle, _DevBroadcastObjectPtr, Win32Wrapper.DEVICE_NOTIFY_WINDOW_HANDLE);
                }
                else
                {
                    deviceEventHandle = Win32Wrapper.RegisterDeviceNotification(_source.Handle, _DevBroadcastObjectPtr, Win32Wrapper.DEVICE_NOTIFY_ALL_INTERFACE_CLASSES);
                }
                bResult = (deviceEventHandle != IntPtr.Zero);
                if(bResult == false)
                {
                    long lastError = Marshal.GetLastWin32Error();

                    LogDebug.Log.e("[DeviceChangeDetector] RegisterForDeviceChange(): Failed to register device notification => ErrorCode = 0x" + lastError.ToString("X"));

                }
            }
            catch(Exception _ex)
            {
                LogDebug.Log.e("[DeviceChangeDetector] RegisterForDeviceChange(): Exception => " + _ex.ToString());
                bResult = false;
            }
            finally
            {
                // The filter block is needed only during the registration call, so it is freed on
                // every path. If allocation never happened, the pointer is IntPtr.Zero and
                // FreeHGlobal does nothing.
                Marshal.FreeHGlobal(_DevBroadcastObjectPtr);
            }
            return bResult;
        }

        private void UnRegisterDeviceChange()
        {
            try
            {
                bool bResult = true;
                if(deviceEventHandle != IntPtr.Zero)
                {
                    bResult = Win32Wrapper.UnregisterDeviceNotification(deviceEventHandle);

                    if(bResult == false)
                    {
                        long LastError = Marshal.GetLastWin32Error();
                        LogDebug.Log.e("[DeviceChangeDetector] UnRegisterDeviceChange(): Failed to UnRegister => ErrorCode = 0x" + LastError.ToString("X"));

                    }
                }
                // The handle is cleared even if unregistering failed, so a second Release makes no
                // further API call.
                deviceEventHandle = IntPtr.Zero;
                _source?.RemoveHook(ParserWinProcMessageWPF);
            }
            catch(Exception _ex)
            {
                LogDebug.Log.e("[DeviceChangeDetector] UnRegisterDeviceChange(): Exception => " + _ex.ToString());
            }
        }

        private const int WM_DEVICECHANGE = 0x0219;
        public IntPtr ParserWinProcMessageWPF(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // handled stays false so that the window and any other hooks, including other
            // detectors hooked into the same main window, still see every message.
            handled = false;

            if(msg == WM_DEVICECHANGE)
            {
                LogDebug.Log.i("[ACCUtilities] {ParserWinProcMessageWPF WM_DEVICECHANGE} entering");
                switch(wParam.ToInt32())
                {
                    case Win32Wrapper.DBT_DEVICEARRIVAL:
                        // The second 32-bit field of the broadcast header is its device type. Only
                        // device-interface broadcasts go on to IsTargetClass, which reads them as
                        // the interface structure.
                        Win32Wrapper.DBTDEVTYP devType = (Win32Wrapper.DBTDEVTYP)Marshal.ReadInt32(lParam, 4);
                        if(devType == Win32Wrapper.DBTDEVTYP.DBT_DEVTYP_DEVICEINTERFACE && IsTargetClass(lParam))
                        {
                            if(_bFlag_AppUIThreadRegister == true)
                            {
                                //20140505, use thread to solve the UI/CC restart issue
                                Thread DoRestartThread = new Thread(new ThreadStart(Thread_TriggerDeviceChangeEvent));
                                // Each change starts its own thread, so subscribers run off the UI
                                // thread and must use the dispatcher for UI work. Several quick
                                // changes can run handlers at the same time.
                                DoRestartThread.Start();
                            }
                            else
                            {
                                Thread_TriggerDeviceChangeEvent();
                            }
                        }
                        break;
                    // Removal is handled exactly like arrival, and the event arguments are empty,
                    // so a handler cannot tell which of the two happened.
                    case Win32Wrapper.DBT_DEVICEREMOVECOMPLETE:
                        Win32Wrapper.DBTDEVTYP devType2 = (Win32Wrapper.DBTDEVTYP)Marshal.ReadInt32(lParam, 4);
                        if(devType2 == Win32Wrapper.DBTDEVTYP.DBT_DEVTYP_DEVICEINTERFACE && IsTargetClass(lParam))
                        {
                            if(_bFlag_AppUIThreadRegister == true)
                            {
                                //20140505, use thread to solve the UI/CC restart issue
                                Thread DoRestartThread = new Thread(new ThreadStart(Thread_TriggerDeviceChangeEvent));
                                DoRestartThread.Start();
                            }

                            else
                            {
                                Thread_TriggerDeviceChangeEvent();
                            }
                        }
                        break;
                }
            }
            return IntPtr.Zero;
        }
        // The window is shared by every detector: only the class this one registered (or all, for
        // Guid.Empty) raises its event.
        private bool IsTargetClass(IntPtr lParam)
        {
            return _TargetDeviceGuid == Guid.Empty || Marshal.PtrToStructure<Win32Wrapper.DEV_BROADCAST_DEVICEINTERFACE>(lParam).dbcc_classguid == _TargetDeviceGuid;
        }

        private void Thread_TriggerDeviceChangeEvent()
        {
            if(DevicesChangeEvent != null)
            {
                LogDebug.Log.i("[ACCUtilities] {Thread_TriggerDeviceChangeEvent} is triggered");      
                // The detector is passed as sender, so a handler subscribed to several detectors
                // can tell which class changed.
                DevicesChangeEvent(this, EventArgs.Empty);
            }      
        }
        #endregion



        #region Event Handler

        public event DeviceChangeEventHandler DevicesChangeEvent;

        #endregion
    }

}
