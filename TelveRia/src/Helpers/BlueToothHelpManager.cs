/*
 * Counts paired Bluetooth pens, routes the pen button's single and double click to the app's
 * shortcut files through per-user registry keys, and watches for new pairings. The two endless
 * loops are meant to run each on its own thread: one sets BluetoothPenEnableWillShow when the
 * paired-pen count grows, the other enables the pen once one is paired after the settings window
 * asked for it. EnablePen writes through Window1.s_HostWindow, then reads the registry back to
 * report success.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using InTheHand.Net.Bluetooth;
using InTheHand.Net.Sockets;
using KTCore;
using KTPenEngine;
using KTPenEngine.Configs;
using Microsoft.Win32;

namespace TelveRia.Helpers
{
    /// <summary>
    /// 蓝牙笔：查已配对的笔（32feet），启用笔（笔键单击/双击路由到乐笔记的快捷方式），巡逻新配对
    /// </summary>
    public static class BlueToothHelpManager
    {
        /// <summary>
        /// HKCU keys whose Override and CustomAppPath values IsRoutedTo checks for the single-click
        /// and double-click routes.
        /// </summary>
        private const string KeyPathSingle = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\ClickNote\\UserCustomization\\SingleClickBelowLock";
        private const string KeyPathDouble = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\ClickNote\\UserCustomization\\DoubleClickBelowLock";

        /// <summary>
        /// 上次巡逻时已配对的笔数
        /// </summary>
        public static int LastPairedPenCount;

        /// <summary>
        /// 启用笔的窗口已打开
        /// </summary>
        public static bool BluetoothPenDialogFlag;

        /// <summary>
        /// 有新配对的笔，书架下次出现时弹出启用窗口
        /// </summary>
        public static bool BluetoothPenEnableWillShow;

        public static Config BluetoothConfig;

        /// <summary>
        /// 已配对的笔数
        /// </summary>
        public static int PairedPenCount()
        {
            // With no radio the count is 0; any exception from the Bluetooth stack is logged and
            // the count reached so far is returned.
            int count = 0;
            try
            {
                if (BluetoothRadio.Default == null) //没有蓝牙
                {
                    return count;
                }
                using (var client = new BluetoothClient())
                {
                    foreach (var device in client.PairedDevices)
                    {
                        if (IsPen(device))
                        {
                            count++;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
            return count;
        }

        public static bool BlueToothHasPair()
        {
            return PairedPenCount() > 0;
        }

        /// <summary>
        /// 启用笔：把笔键单击(F20)、双击(F19)路由到乐笔记
        /// </summary>
        public static bool EnablePen()
        {
            try
            {
                // A missing host window throws here; the error is only logged, and the registry
                // check below decides the result.
                var host = Window1.s_HostWindow;
                host.PenWriteRegistry(host.CreateRouteF20Shortcut());
                host.PenWriteRegistryDoubleClick(host.CreateRouteF19Shortcut());
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
            // Success is judged by reading both keys back, so a partial write or a missing
            // shortcut file gives false.
            return IsPenEnabled();
        }

        public static bool IsPenEnabled()
        {
            return IsRoutedTo(KeyPathSingle, "LeNote_F20.Lnk") && IsRoutedTo(KeyPathDouble, "LeNote_F19.Lnk");
        }

        public static void LaunchSystemBluetoothUi()
        {
            try
            {
                // UseShellExecute is needed to open an ms-settings: URI; a failure to launch is
                // only logged.
                Process.Start(new ProcessStartInfo("ms-settings:bluetooth") { UseShellExecute = true });
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
        }

        /// <summary>
        /// BlueToothCheckThread：新配对了笔，记下要弹出启用窗口
        /// </summary>
        public static void BlueToothHasNewPair()
        {
            // A background thread, so the endless loop does not keep the process alive at exit.
            Thread.CurrentThread.IsBackground = true;
            while (true)
            {
                Thread.Sleep(2000);
                int count = PairedPenCount();
                // Only growth raises the flag. Example: with 1 pen recorded, an unpair gives 0 and
                // no flag, and pairing again gives 1 and sets it. Nothing here clears the flag.
                if (count > LastPairedPenCount)
                {
                    BluetoothPenEnableWillShow = true;
                }
                LastPairedPenCount = count;
            }
        }

        /// <summary>
        /// HaveNewBluetoothPairThread：设置窗口点了启用而当时没有配对的笔，配对后启用并更新设置窗口的按钮
        /// </summary>
        public static void HaveNewBluetoothPair()
        {
            Thread.CurrentThread.IsBackground = true;
            while (true)
            {
                // Polls once a second; the pair check runs on this thread and only the enabling is
                // marshalled to the UI thread, which Invoke waits for.
                Thread.Sleep(1000);
                try
                {
                    if (Window1.ClickWinSettingBtn && BlueToothHasPair())
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            // Cleared before EnablePen, so the request is consumed even when
                            // enabling fails and is not retried on the next poll.
                            Window1.ClickWinSettingBtn = false;
                            if (EnablePen())
                            {
                                // The settings are saved only when EnablePen reports success.
                                var cfg = Config.Load();
                                cfg.BluetoothPenHasEnableWin = true;
                                cfg.IsClickEnableBtn = false;
                                Config.Save(cfg);
                                // The settings window may be closed, in which case only the saved
                                // settings change.
                                if (Window1.s_winsetting != null)
                                {
                                    Window1.s_winsetting.ChangePenEnabelBtn();
                                }
                            }
                        });
                    }
                }
                catch (Exception e)
                {
                    Log.Error(e);
                }
            }
        }

        private static bool IsPen(BluetoothDeviceInfo device)
        {
            var cod = device.ClassOfDevice;
            var minor = (DeviceClass)((int)cod.Device & ~0xC0); //去掉键盘/指点设备位
            if (minor == DeviceClass.PeripheralDigitalPen || minor == DeviceClass.PeripheralDigitizerTablet)
            {
                return true;
            }
            // Fallback by name: any peripheral-class device whose name contains "pen" in any case
            // counts, so "Pencil" or "PEN-01" match too.
            return cod.MajorDevice == DeviceClass.Peripheral && device.DeviceName != null &&
                   device.DeviceName.IndexOf("Pen", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private static bool IsRoutedTo(string keyPath, string lnkName)
        {
            // A missing key means the route was never written.
            using (var key = Registry.CurrentUser.OpenSubKey(keyPath))
            {
                if (key == null)
                {
                    return false;
                }
                var path = key.GetValue("CustomAppPath") as string;
                // All three must hold: Override is the DWORD 3, CustomAppPath names the shortcut
                // in Consts.PictureFolder (compared ignoring case), and that file exists.
                return key.GetValue("Override") is int ov && ov == 3 &&
                       string.Equals(path, Path.Combine(Consts.PictureFolder, lnkName), StringComparison.OrdinalIgnoreCase) &&
                       File.Exists(path);
            }
        }
    }
}
