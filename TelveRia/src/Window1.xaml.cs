/*
 * Acts as the tray-icon host window. It routes tray clicks and menu items, pen callbacks, a global
 * keyboard hook and window messages arriving through WndProc to a few shared windows, each kept in
 * a static slot: main bookshelf, note page, settings, guide and Bluetooth dialogs. Most entry
 * points run the first-run guide check, then take a one-slot process-wide semaphore without
 * waiting, open or reactivate a window, and release the slot; an entry that finds the slot busy
 * does nothing. Timers re-check the page-state record after startup and after a session change,
 * and the session hook stops recording. Quitting writes exit details to Config before shutdown.
 */
using KTCore.MVVM;
using KTPenEngine;
using KTPenEngine.Configs;
using LeNoteApi;
using TelveRia.SoundClass;
using TelveRia.Helpers;
using TelveRia.NotePage;
using TelveRia.Setting;
using Microsoft.Win32;
using H.NotifyIcon.Core;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Keys = System.Windows.Forms.Keys;

namespace TelveRia
{
    /// <summary>
    /// LeNote主窗口
    /// </summary>
    public partial class Window1 : Window
    {
        /// <summary>
        /// Set by WndProc when WM_UPDATE_CHECKED arrives: true when App.GCanUpdate is set, false
        /// otherwise, switching together with the tray icon image.
        /// </summary>
        public bool HasUpdate { get; set; } = false;
        public static Window s_DialogWindow = null;
        /// <summary>
        /// Static window slots shared by all routing code here; a non-null slot counts as an open
        /// window, so the open routines reuse, raise or close it instead of creating a second one,
        /// and clear it after closing so the null checks stay meaningful.
        /// </summary>
        internal static MainWindow s_mainWindow;
        internal static NotePageWin s_notePageWin;
        internal static Guide s_UserGuideWindow;
        internal static WinUserExp s_UserExpWindow;
        /// <summary>
        /// Set in the constructor; _CloseLeNote reaches the tray icon through it.
        /// </summary>
        internal static Window1 s_HostWindow;
        internal static WinSetting s_winsetting;

		/// <summary>
		/// Started only from WndProc on the session-change message with wParam 0x8, and stopped by
		/// its own tick, so each start yields one editing check 2 s later.
		/// </summary>
		private readonly DispatcherTimer m_timerEditingLSNCheck;
		/// <summary>
		/// One-shot 100 ms timer started in Window1_OnLoaded; its tick stops it and runs the
		/// page-state check once after startup.
		/// </summary>
		private readonly DispatcherTimer m_timerEditingLSNCheck_Loaded;
		/// <summary>
		/// Fires every 10 s on a thread-pool thread from construction on; OnTimerCheckUpdate
		/// decides whether the update-check window has come.
		/// </summary>
		private readonly System.Timers.Timer m_timerCheckUpdate;

        /// <summary>
        /// Started in the constructor on BlueToothHelpManager methods and kept reachable in these
        /// static fields.
        /// </summary>
        public static Thread BlueToothCheckThread;
        public static Thread HaveNewBluetoothPairThread;
        /// <summary>
        /// Pen entry for a single click: after the first-run check it opens or raises a quick note
        /// page through _OpenLeNoteEditWindow, but only if the operating semaphore is free at that
        /// instant; otherwise the click is dropped.
        /// </summary>
        public void OnPenSingleClick()
        {
            _CheckFirstStartup();

            if (!RequestOperating())
            {
                return;
            }
            _OpenLeNoteEditWindow();
            ReleaseOperating();

            return;
        }
        /// <summary>
        /// Same guarded sequence as OnPenSingleClick, but aimed at the bookshelf main window; an
        /// open note page wins and is maximized instead.
        /// </summary>
        public void ShowMainWindow()
        {
            _CheckFirstStartup();

            if (!RequestOperating())
            {
                return;
            }

            _OpenLeNoteMainWindow();
            ReleaseOperating();

            return;
        }

        /// <summary>
        /// Stores the window in the shared slot that every routing method here checks before
        /// creating a main window.
        /// </summary>
        public void SetMainWindow(MainWindow mainWindow)
        {
            s_mainWindow = mainWindow;
        }

        public void SetNotePageWin(NotePageWin notePageWin)
        {

            s_notePageWin = notePageWin;
        }

        /// <summary>
        /// Unlike the pen and tray entries, this reaches _OpenNoteBook without the first-run check
        /// and without taking the operating semaphore.
        /// </summary>
        public void OpenNoteBookById(Int64 id)
        {
            _OpenNoteBook(id);
        }

       
        /// <summary>
        /// Takes the Bluetooth popup control and its "BluetoothSBShow" storyboard from the main
        /// window first, falling back to the note page window; both outputs stay null when neither
        /// window exists, and the storyboard is null when that resource is not a Storyboard.
        /// </summary>
        public static void GetBluetoothToastResource(out UserControl userControl, out Storyboard storyboard)
        {
            userControl = null;
            storyboard = null;

            if (s_mainWindow != null)
            {
                userControl = s_mainWindow.BluetoothPopup;
                storyboard = s_mainWindow.FindResource("BluetoothSBShow") as Storyboard;
            }
            else if (s_notePageWin != null)
            {
                userControl = s_notePageWin.BluetoothPopup;
                storyboard = s_notePageWin.FindResource("BluetoothSBShow") as Storyboard;
            }
            return;
        }

        /// <summary>
        /// Tries to take the single slot of _semaphore_Operating, waiting up to wait milliseconds;
        /// the default 0 makes it a non-blocking test, so callers return at once when another
        /// operation holds the slot. Each true result is to be paired with one ReleaseOperating.
        /// </summary>
        public static bool RequestOperating(string from ="unknown" , int wait = 0)
        {
            if (_semaphore_Operating.WaitOne(wait))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Gives the slot back. Releasing a Semaphore already at its maximum count of 1 throws
        /// SemaphoreFullException, which is swallowed here, so an extra release leaves the count at
        /// 1.
        /// </summary>
        public static void ReleaseOperating(string from = "unknown")
        {
            try
            {
                _semaphore_Operating.Release(1);
            }
            catch
            {

            }
        }

		/// <summary>
		/// Reloads the shelf from Consts.PictureFolder and reuses the first quick note book (booklx
		/// 1) with fewer than 100 pages. If none qualifies, it creates a quick note book with an
		/// unused title and an unused id, plus a .Lnk shortcut to it in the same folder. It returns
		/// a new NotePageWin on that book that is not yet shown; callers show it and store it in
		/// s_notePageWin.
		/// </summary>
		private static NotePageWin CreateNewQuickNoteWindow()
		{
            BookshelfUtilitis.LoadBooks(Consts.PictureFolder);

			var bkList = BookshelfUtilitis.BookListNew;

			var bNoBooks = true;
			BookConfig config = null;
			foreach (var bk in bkList)
			{
				// A quick note book at 99 pages is still chosen; one at 100 pages counts as full
				// and is skipped.
				if (bk.booklx == 1 && bk.pagenum < 100)
				{
					config = bk;
					bNoBooks = false;
					break;
				}
			}

			if (bNoBooks)
			{
				// 如果一个快速笔记本都没有,那么创造一个....

				var str = App.GetResString("QuickNote");
				var newTitle = str;
				int count = 1;
				int newId = 1;

				// Title and id are searched independently. Example with resource string R,
				// existing titles R and R2 and ids 1 and 2: R is taken so count 2 gives R2, R2 is
				// taken so count 3 gives R3, then ids 1 and 2 are found taken and the loop breaks
				// at id 3.
				while (true)
				{
					if (bkList.Any(notebook => notebook.title == newTitle))
					{
						count++;
						newTitle = str + count;
                    }
					else if (!bkList.Any(notebook => notebook.id == newId))
					{
						break;
					}
                    else
                    {
                        newId++;
                    }

                }

				config = new BookConfig
				{
					title = newTitle,
					coverid = 0,
					id = newId,
					isdesk = 0,
					pagebkid = 0,
					colorid = 0,
					pagenum = 0,
					booklx = 1
				};
				
				// The book is written before its shortcut; the .Lnk is named after the unique
				// title and passes the new id as text to LeNote.exe in the application base
				// folder, with icon_book_0.ico as its icon.
				BookshelfUtilitis.CreateBook(config, newId); // 创建空白笔记本
				var shortcut = System.IO.Path.Combine(Consts.PictureFolder, config.title + ".Lnk");
				var target = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LeNote.exe");

				string iconFile = AppDomain.CurrentDomain.BaseDirectory + "icon_book_0.ico";

				Shortcut.CreateShortcut(
					shortcut, target, newId.ToString(), Consts.PictureFolder, newId.ToString(), iconFile
					);
			}

			// The last constructor argument is 1 here, while _OpenNoteBook passes 0.
			return new NotePageWin(config.id, 0, config.pagebkid, config, 1);
		}

		/// <summary>
		/// Opens keypath under HKEY_CURRENT_USER for reading and reports whether a value of exactly
		/// this name exists; the name comparison is ordinal and case-sensitive, a missing subkey
		/// gives false, and the opened subkey is disposed by the using declaration.
		/// </summary>
		private static bool IsRegisterItemExist(string keypath, string value)
		{
			var currentUserKey = Registry.CurrentUser;
			// A string that contains the requested subkey. This parameter can be null.
			// 要打开项的名称
			using var registryKey = currentUserKey.OpenSubKey(keypath);

			if (registryKey != null)
			{
				var rValue = registryKey.GetValueNames();
				// 枚举所有的注册表值.
				foreach (var val in rValue)
				{
					if (val == value)
					{
						currentUserKey.Close();
						return true;
					}
				}
			}
			currentUserKey.Close();
			return false;
		}

		/// <summary>
		/// Writes quick-note defaults into the fields set below: booklx 1, zero pages, and cover,
		/// color and page background 0. The title is the QuickNote resource string, with sid
		/// appended only when sid is above 1, so sid 1 gives the bare string and sid 3 gives the
		/// string followed by 3.
		/// </summary>
		public void FillQuickNoteConfig(BookConfig bookcg, Int64 bookid, Int64 sid)
		{
			bookcg.coverid = 0;
			bookcg.id = bookid;
			bookcg.isdesk = 0;
			bookcg.pagebkid = 0;

            if (sid > 1)
            {
                var str = App.GetResString("QuickNote");
                bookcg.title = str + sid;
            }
            else
            {

                bookcg.title = App.GetResString("QuickNote");
            }

            bookcg.colorid = 0;
			bookcg.pagenum = 0;
			bookcg.booklx = 1;
		}

        /// <summary>
        /// Builds a quick note book whose title suffix equals its id, writes it with
        /// BookshelfUtilitis.CreateBook, and adds a .Lnk in Consts.PictureFolder that passes the id
        /// to LeNote.exe with icon_book_3.ico. No check for a free id or title is made here, so the
        /// caller supplies an unused id.
        /// </summary>
        public BookConfig CreateNotebook(Int64 bookId)
        {
            var bookcg = new BookConfig();
            FillQuickNoteConfig(bookcg, bookId, bookId);
            BookshelfUtilitis.CreateBook(bookcg, bookId);

            var path = Consts.PictureFolder;
           
            var shortcut = System.IO.Path.Combine(path, bookcg.title + ".Lnk");
            var target = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LeNote.exe");

            string iconFile = AppDomain.CurrentDomain.BaseDirectory  + "icon_book_3.ico";

            Shortcut.CreateShortcut(
              shortcut, target, Convert.ToString(bookId), path, Convert.ToString(bookId), iconFile
              );
            return bookcg;
        }

		/// <summary>
		/// Runs the first-run guide at most once per process. If App.g_bFirstRun is set, it clears
		/// the flag, shows Guide modally, then shows WinUserExp for the EN-US language only, and
		/// writes the first-start flags to Config. The whole body holds the operating semaphore, so
		/// while the modal guide pumps messages, other entries fail RequestOperating and do
		/// nothing; bInUserGuiding and the hidden tray menu keep Close from quitting. If the slot
		/// is busy, the check is skipped and g_bFirstRun stays set for a later call.
		/// </summary>
		private void _CheckFirstStartup()
		{
			if (!RequestOperating())
			{
				// 在启动阶段, 或 OnWm_show_Win 阶段, 这个时候. 不允许打开 窗口
				return;
			}

			bInUserGuiding = true;
			if (TaskbarIcon1.ContextMenu != null)
			{
				TaskbarIcon1.ContextMenu.Visibility = Visibility.Hidden;
			}
			if (App.g_bFirstRun)
			{
				// 避免_check重入.
				App.g_bFirstRun = false;

				if (s_UserGuideWindow == null)
				{
					s_UserGuideWindow = new Guide();
					s_UserGuideWindow.Owner = this;
					s_UserGuideWindow.ShowDialog();
				}
				else
				{
					s_UserGuideWindow.Activate();
				}
				// Cleared once the dialog returns, so OnLeNoteTrayIconSingleClick and
				// OnTrayMenu_Close only find a guide window while it is showing.
				s_UserGuideWindow = null;

                if (string.Equals(App.SLangname, "EN-US", StringComparison.InvariantCultureIgnoreCase))
				{
					s_UserExpWindow = new WinUserExp();
					s_UserExpWindow.Owner = this;
					s_UserExpWindow.ShowDialog();
				}

				// 避免无限递归 (loaded after WinUserExp, which saves the consent itself)
				var cg = Config.Load();
				cg.IsFirstStart = false;

				// 送完虚拟笔记本后，还没有第一次打开“笔记本”
				// 那么，此时的友好性就是 直接进入书架。
				cg.IsFristOpenBookRack = true;

				// Value 4 marks the state right after the guide. BluetoothHelp next turns it into
				// 1 and skips the Bluetooth guide that once; _CloseLeNote then turns 1 into 2, and
				// BluetoothHelp turns 2 into 3 while showing the guide.
				cg.IsFirstSystemOut = 4;

				Config.Save(cg);
			}
			bInUserGuiding = false;
			if (TaskbarIcon1.ContextMenu != null)
			{
				TaskbarIcon1.ContextMenu.Visibility = Visibility.Visible;
			}

			ReleaseOperating();
		}

        /// <summary>
        /// Closes and forgets the note page, main, continue-editing, user-experience and guide
        /// windows, but not settings or the Bluetooth dialogs; _CloseWindow ignores null, so empty
        /// slots pass through.
        /// </summary>
        private void _CleanupAllWindows()
        {
            _CloseWindow(s_notePageWin);
            s_notePageWin = null;

            _CloseWindow(s_mainWindow);
            s_mainWindow = null;

            _CloseWindow(_editContinueWin);
            _editContinueWin = null;

            _CloseWindow(s_UserExpWindow);
            s_UserExpWindow = null;

            _CloseWindow(s_UserGuideWindow);
            s_UserGuideWindow = null;
        }

        /// <summary>
        /// Picks what to bring forward in priority order: an open note page (maximized), then an
        /// open Bluetooth pairing or pen-enable dialog (flickered, nothing opened), then the main
        /// window. A continue-editing window is closed first, and any settings window is closed
        /// before the main window is shown.
        /// </summary>
        private void _OpenLeNoteMainWindow()
        {
            _CloseWindow(_editContinueWin);
            _editContinueWin = null;
           
            if (s_notePageWin != null) //笔记本笔记窗口已经打开
            {
                s_notePageWin.WindowState = WindowState.Maximized;                                                
                s_notePageWin.Activate();
                return;
            }

            // BluetoothPairWin and BluetoothPenEnable are non-null only while ShowBluetoothGuide
            // has their modal dialog open; the dialog's bluetoothHelp child is flickered when
            // present, otherwise the dialog itself.
            if (BluetoothPairWin?.bluetoothHelp != null)
            {
                var bp = BluetoothPairWin;
                if (bp == null)
                {
                    return;
                }

                bp.bluetoothHelp.FlickerWindow();
                return;
            }

            if (BluetoothPenEnable?.bluetoothHelp != null)
            {
                var bp = BluetoothPenEnable;
                if (bp == null)
                {
                    return;
                }

                bp.bluetoothHelp.FlickerWindow();
                return;
            }

            if (BluetoothPairWin != null)
            {
                BluetoothPairWin.FlickerWindow();
                return;
            }
            else if (BluetoothPenEnable != null)
            {
                BluetoothPenEnable.FlickerWindow();
                return;
            }

            //主窗口已经打开
            if (s_mainWindow != null && s_winsetting!=null)
            {
                _CloseWindow(s_winsetting);
                s_winsetting = null;
                s_mainWindow.Activate();
                return;
            }
            //打开主窗口的时候，如果笔记本或者系统设置窗口已经打开，则关闭之。
            _CloseWindow(s_winsetting);
            s_winsetting = null;

            if (s_mainWindow != null)
            {
                // A main window that exists but is not visible is replaced by a fresh instance
                // rather than shown again.
                if (s_mainWindow.Visibility != Visibility.Visible) //从抽屉打开，单颗魔法笔
                {
                    s_mainWindow.Close();
                    s_mainWindow = null;
                    s_mainWindow = new MainWindow();
                }
            }
            else //正常状态下主动打开
            {
                s_mainWindow = new MainWindow();
               
            }
            s_mainWindow.WindowState = WindowState.Maximized;
            s_mainWindow.IsEnabled = true;
            s_mainWindow?.Show();
            s_mainWindow?.Activate();
            // In tablet mode a second, delayed activation follows 1500 ms later.
            if (BookshelfUtilitis.IsTabletMode())
            {
                s_mainWindow?.DelayActivate(this, 1500);
            }
        }

        /// <summary>
        /// Opens the book with this id in the note page window. With no note page open, it reloads
        /// the shelf, opens the book and closes the main window; if the id is not on the shelf, it
        /// closes the main window and shows a modal notice instead. With a note page open, the same
        /// book is only refocused. For another book a modal ConfirmBox asks first, and on confirm
        /// the current page is closed through its view model before the new one opens.
        /// </summary>
        private void _OpenNoteBook(Int64 notebookid)
        {
            //窗口根本没有打开
            if (s_notePageWin ==null)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("notbookid:{0}", notebookid));
                BookshelfUtilitis.LoadBooks(Consts.PictureFolder);
                System.Diagnostics.Trace.WriteLine(string.Format("Consts.PictureFolder:{0}", Consts.PictureFolder));
                List<BookConfig> blist = BookshelfUtilitis.BookListNew;
                bool found = false;
                for (int j = 0; j < blist.Count; j++)
                {
                    if (blist[j].id == notebookid)
                    {
                        BookConfig bkconfig = blist[j];
                        BookClass.LoadBook(notebookid);
                        s_notePageWin = new NotePageWin(notebookid, 0, blist[j].pagebkid, bkconfig,0);
                        s_notePageWin?.Show();
                        s_notePageWin?.Activate();
                        s_mainWindow?.Close();
                        
                        found = true;
                        break;
                    }
                }

                if (!found) //針對新建立的書，書架沒加進去
                {
                    s_mainWindow?.Close();
                    LnNotifyBox notify = new LnNotifyBox(0);
                    notify.TextBlockCreateShortcutDone.Visibility = System.Windows.Visibility.Hidden;
                    notify.nobookid.Visibility = System.Windows.Visibility.Visible;
                    notify.ShowActivated = true;
                    notify.Topmost = true;
                    notify.Activate();
                    notify.ShowDialog();

                }
            }
            else   //有显示的多主题快速笔记窗口或者笔记本笔记窗口或多主题小录制窗口
            {
                BookshelfUtilitis.LoadBooks(Consts.PictureFolder); //此容易会导致崩溃，感觉需要同步
                List<BookConfig> blist = BookshelfUtilitis.BookListNew;
                if (s_notePageWin._NoteBookId == notebookid) //点击是当前点开的笔记本
                {
                    s_notePageWin.WindowState = WindowState.Maximized; //捷径打开时还原
                    s_notePageWin.Activate();
                }
                else //不同笔记本
                {
                   
                    s_notePageWin.WindowState = WindowState.Maximized; //捷径打开时还原
                    s_notePageWin.Activate();
                    //创建提示框
                    ConfirmBox confirmBox = new ConfirmBox(1);
                    confirmBox.issavepagetext.Visibility = Visibility.Visible;
                    if (s_notePageWin != null)
                    {
                        confirmBox.Owner = s_notePageWin;
                    }
                        
                    confirmBox.ShowDialog();  //窗口打开
                    if (confirmBox.IsConfirmed)  //需要关闭当前的窗口后在打开需要的窗口
                    {
                        // OnCloseCommand runs on the old window's view model before s_notePageWin
                        // is pointed at the new window.
                        s_notePageWin._vm.OnCloseCommand();  //先保存，删除
                        foreach (BookConfig bookConfig in blist)//打开捷径窗口
                        {

                            if (bookConfig.id == notebookid)
                            {
                                BookClass.LoadBook(notebookid);
                                s_notePageWin = new NotePageWin(notebookid, 0, bookConfig.pagebkid, bookConfig,0);
                                s_notePageWin?.Show();
                                s_notePageWin?.Activate();
                                return;
                            }
                        }
                    }
                    else //不能关闭窗口什么都不做
                    {
                        return;
                    }

                }

            }
        }

        /// <summary>
        /// Hides the window, then closes it; null is ignored, so callers can pass empty slots.
        /// </summary>
        private static void _CloseWindow(Window wnd)
        {
            if (wnd != null)
            {
                wnd.Visibility = Visibility.Hidden;
                wnd.Close();
            }
        }
        

        /// <summary>
        /// Counterpart of _OpenLeNoteMainWindow for the quick note page: an open note page is
        /// maximized and focused, and an open Bluetooth dialog is flickered. Otherwise
        /// continue-editing and settings are closed and a quick note page is created.
        /// </summary>
        private void _OpenLeNoteEditWindow()
        {
            if (s_notePageWin != null)
            {
                s_notePageWin.WindowState = WindowState.Maximized;
                s_notePageWin.Activate();
                return;
            }

            if (BluetoothPairWin?.bluetoothHelp != null)
            {
                var bp = BluetoothPairWin;
                if (bp == null)
                {
                    return;
                }

                bp.bluetoothHelp.FlickerWindow();
                return;
            }

            if (BluetoothPenEnable?.bluetoothHelp != null)
            {
                var bp = BluetoothPenEnable;
                if (bp == null)
                {
                    return;
                }

                bp.bluetoothHelp.FlickerWindow();
                return;
            }

            if (BluetoothPairWin != null)
            {
                BluetoothPairWin.FlickerWindow();
                return;
            }
            else if (BluetoothPenEnable != null)
            {
                BluetoothPenEnable.FlickerWindow();
                return;
            }

            _CloseWindow(_editContinueWin);
            _editContinueWin = null;
            _CloseWindow(s_winsetting);
            s_winsetting = null;

            // 如果一个笔记本窗口也没有,那么初建一个,并显示出来;
            s_notePageWin = CreateNewQuickNoteWindow();

			// An existing main window is handed to RegisterLastWindow and its slot is cleared, so
			// it is no longer tracked here while the note page is up.
			if (s_mainWindow != null)
			{
				s_notePageWin.RegisterLastWindow(s_mainWindow);
				s_mainWindow = null;
			}
			s_notePageWin.Show();
            s_notePageWin.WindowState = WindowState.Maximized;
            s_notePageWin.Activate();
        }

        /// <summary>
        /// Closes any continue-editing window and shows settings, creating it with (null, 0) only
        /// when the slot is empty.
        /// </summary>
        private void _OpenLeNoteSettingsWindow()
        {
            // 如果编辑窗口是开着的,关了它
            if (_editContinueWin != null)
            {
                _editContinueWin.Close();
                _editContinueWin = null;
            }

            if (s_winsetting == null)
            {
                s_winsetting = new WinSetting(null, 0);
                s_winsetting.Show();
            }
            else
            {
                s_winsetting.Show();  
            }
            return;
        }

        /// <summary>
        /// Quits from the tray. It closes tracked windows, hides the tray icon, records the exit in
        /// Config, stops the page cache loader, closes this window, ends the application with exit
        /// code 1, and then closes the log.
        /// </summary>
        private void _CloseLeNote()
        {
            _CleanupAllWindows();

            s_HostWindow.TaskbarIcon1.Visibility = Visibility.Hidden;
            Config cg = Config.Load();
            // Advances the first-run sequence from 1 to 2 so the next BluetoothHelp run shows the
            // guide; on a very first start the value is left unchanged.
            if (cg.IsFirstSystemOut == 1 && !cg.IsFirstStart)
            {
                cg.IsFirstSystemOut = 2;
            }
            // BluetoothHelp compares against this time stamp to decide whether a new day has
            // begun.
            cg.BluetoothNoticeLastTime = System.DateTime.Now;
            cg.ExitCount++;
            cg.ExitStatus = Config.EnumExitStatus.TrayiconQuit;
            Config.Save(cg);
            NotePage.PageCacheLoader.Instance.Stop();

            this.Close();
            App.Current.Shutdown(1);
            EvritraLogUtil.CloseLog();
        }

        

        /// <summary>
        /// Registers itself as s_HostWindow before InitializeComponent and becomes its own
        /// DataContext, so bindings on this window resolve to members such as LeftClickCommand. It
        /// creates the three timers but starts only the update timer, loads Config once into
        /// BlueToothPenEnableConfig, starts both Bluetooth watcher threads, and copies the
        /// recording reminder flags from that config.
        /// </summary>
        public Window1()
        {
            s_HostWindow = this;   //初始化窗口变量
            DataContext = this;
            InitializeComponent();

            TaskbarIcon1.IconSource = new BitmapImage( new Uri("pack://application:,,,/Resources;component/Images/LeNote_Icon_A.ico", UriKind.RelativeOrAbsolute));

           
            // Delay between the session-change message and the editing check.
            const int kIntervalMs = 2000;

			m_timerEditingLSNCheck = new DispatcherTimer();
			m_timerEditingLSNCheck.Interval = TimeSpan.FromMilliseconds(kIntervalMs);
			m_timerEditingLSNCheck.Tick += OnTimerEditingLSNCheck;

            m_timerEditingLSNCheck_Loaded = new DispatcherTimer();
            m_timerEditingLSNCheck_Loaded.Interval = TimeSpan.FromMilliseconds(100);
            m_timerEditingLSNCheck_Loaded.Tick+=OnTimerEditingLSNCheckLoaded;

			// No SynchronizingObject is set, so Elapsed runs on a thread-pool thread, not the UI
			// thread.
			m_timerCheckUpdate = new System.Timers.Timer(10 * 1000);
            m_timerCheckUpdate.Elapsed += OnTimerCheckUpdate;
            m_timerCheckUpdate.Start();

            BlueToothPenEnableConfig = Config.Load();

            BlueToothCheckThread = new Thread(BlueToothHelpManager.BlueToothHasNewPair);
            // The paired-pen count is stored before the watcher thread starts, so the value is
            // already set when the thread begins.
            BlueToothHelpManager.LastPairedPenCount = BlueToothHelpManager.PairedPenCount();
            BlueToothCheckThread.Start();

            HaveNewBluetoothPairThread = new Thread(BlueToothHelpManager.HaveNewBluetoothPair);
            HaveNewBluetoothPairThread.Start();

            RecordTurnPageFlag.DonotRemindCloseRecord = BlueToothPenEnableConfig.ISDonotRemindCloseRecord;  //关闭录制时，是否有弹框提醒
            RecordTurnPageFlag.DonotRemindNewRecord = BlueToothPenEnableConfig.IsDonotRemindNewRecord;   //新建录制时，是否有弹框提醒
            RecordTurnPageFlag.DonotRemindStopRecording = BlueToothPenEnableConfig.IsDonotRemindStopRecording;     //结束录制时，是否有弹框提醒
        }

        /// <summary>
        /// The window handle exists only once the window is loaded, so the message hook and the
        /// session notification registration happen here rather than in the constructor, followed
        /// by the one-shot 100 ms startup check.
        /// </summary>
        private void Window1_OnLoaded(object sender, RoutedEventArgs e)
        {
            (PresentationSource.FromVisual(this) as HwndSource)?.AddHook(WndProc);
            PInvoke.WTSRegisterSessionNotification(new WindowInteropHelper(this).Handle, PInvoke.NOTIFY_FOR_THIS_SESSION); //锁屏时收到 0x02B1，停止录音

            m_timerEditingLSNCheck_Loaded?.Start();
		}

        /// <summary>
        /// Undoes the Loaded steps: stops the startup timer, removes the message hook and
        /// unregisters session notifications.
        /// </summary>
        private void Window1_OnClosing(object sender, CancelEventArgs e)
        {
            m_timerEditingLSNCheck_Loaded?.Stop();
            (PresentationSource.FromVisual(this) as HwndSource)?.RemoveHook(WndProc);
            PInvoke.WTSUnRegisterSessionNotification(new WindowInteropHelper(this).Handle);
		}


        /// <summary>
        /// Checked every 10 s. It calls App.CheckUpdate only on Friday between 10:00 and 10:10
        /// local time, and m_NewUpdatePoped then blocks further calls for the rest of the process.
        /// Example: a tick on Friday at 10:07 calls it; a tick at 10:11, or on any later Friday,
        /// does nothing.
        /// </summary>
        private void OnTimerCheckUpdate(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (DateTime.Now.DayOfWeek == DayOfWeek.Friday)  //星期五
            {
                if (DateTime.Now.Hour == 10)
                {
                    if (DateTime.Now.Minute >= 0)
                    {
                        if (DateTime.Now.Minute <= 10)
                        {
                            if (m_NewUpdatePoped == false)
                            {
                                App.CheckUpdate();
                                m_NewUpdatePoped = true;
                            }
                        }
                    }
                }
            }
        }

        //静默在线升级安装完成后这个弹录制继续窗。
        private void OnTimerEditingLSNCheckLoaded(object sender, EventArgs e)
        {
            // Stopping first makes this a single check. A page state whose pagestate is false is
            // set back to true, so it is handled once. Then the main and continue-editing windows
            // close and the user is offered to continue: a tray balloon in tablet mode, the
            // Editcontinue window otherwise.
            m_timerEditingLSNCheck_Loaded?.Stop();
            BookshelfUtilitis.LoadBooks(Consts.PictureFolder);

			BookClass.PageState ps = BookClass.GetPageState();
            if (ps!=null)
            {
                if (!ps.pagestate)  //页面状态已经被关闭
                {

                    BookClass.SetPageState(ps.bookid, ps.pageid,true);
                    s_mainWindow?.Close();
                    if (_editContinueWin != null)
                    {
                        _editContinueWin.Close();
                        _editContinueWin = null;
                    }
                    if (BookshelfUtilitis.IsTabletMode())
                    {
                        HelloPageState = ps;
                        string sContinueToEdit = Application.Current.Resources["StrContinueToEdit"].ToString();
                        ShowLeNoteNotification(sContinueToEdit, OnContinueEditingNotificationClick);
                    }
                    else
                    {
                        Editcontinue.ShowAndFlash(0, ps);
                    }

                }
            }
        }

        /// <summary>
        /// Runs once per timer start. If the page state shows a closed page, it is marked open
        /// again. With a note page window open, only IsWindowsHello and HelloPageState are set and
        /// the main window closes; otherwise the continue-editing offer appears and the method
        /// returns. On the remaining paths the matching book in the main window's list gets PageNum
        /// refreshed from BookClass.LoadBook. Exceptions are logged and swallowed.
        /// </summary>
        private void OnTimerEditingLSNCheck(object sender, EventArgs e)
		{
		    try
		    {
				m_timerEditingLSNCheck?.Stop();

				BookshelfUtilitis.LoadBooks(Consts.PictureFolder);

				var ps = BookClass.GetPageState();
				if (ps != null)
				{
					if (!ps.pagestate)  //页面状态已经被关闭
					{
						BookClass.SetPageState(ps.bookid, ps.pageid, true);

						if (s_notePageWin != null)
						{
                            //进入笔记编辑窗口时候锁屏了~~
                            IsWindowsHello = true;

                            HelloPageState = ps;
                            
                            s_mainWindow?.Close();
						}
						else
						{
                            if (_editContinueWin != null)
                            {
                                _editContinueWin.Close();
                                _editContinueWin = null;
                            }

                            if (BookshelfUtilitis.IsTabletMode())
                            {
                                HelloPageState = ps;
                                var sContinueNotice = Application.Current.Resources["StrLSNContinueEditNotice"].ToString();
                                ShowLeNoteNotification(sContinueNotice, OnContinueEditingNotificationClick);
                            }
                            else
                            {
                                Editcontinue.ShowAndFlash(0, ps);
                            }

                            s_mainWindow?.Close();
							return;
						}
					}
				}

				var wnd = s_mainWindow;
				if (wnd != null)
				{
                    var books = wnd.BooksListBox.ItemsSource;
                    if (books != null)
                    {
                        foreach (var ob in books)
                        {
                            var bk = ob as Book;
                            // ps is null when no page state exists, and then no page count is
                            // refreshed.
                            if (ps != null && bk != null)
                            {
                                if (bk?.NoteBookId == ps.bookid)
                                {
                                    var pages = BookClass.LoadBook(ps.bookid);
                                    bk.PageNum = pages.Count.ToString();
                                }
                            }
                        }
                    }
                }
			}
			catch (Exception ex)
			{
				EvritraLogUtil.Log(ex.ToString(), false);
			}
        }

		/// <summary>
		/// Loads the balloon icon from the application resources on first use. If the stream is
		/// missing or loading throws, the field stays null, ShowLeNoteNotification falls back to
		/// the Info icon, and the next call tries again.
		/// </summary>
		private void InitializeNotificationIcon()
		{
			if (_notificationIcon == null)
			{
				try
				{
					var streamResourceInfo = Application.GetResourceStream(new Uri("pack://application:,,,/LeNote_Icon_A.ico", UriKind.RelativeOrAbsolute))?.Stream;
					if (streamResourceInfo != null)
					{
						_notificationIcon = new System.Drawing.Icon(streamResourceInfo);
					}
				}
				catch (Exception)
				{
					_notificationIcon = null;
				}
			}
		}

		/// <summary>
		/// A null handler leaves the earlier click handler stored, so a later balloon click runs
		/// whichever handler was set last; OnLeNoteTrayIconNotificationClick reads this field.
		/// </summary>
		private void ShowLeNoteNotification(string strNotice, RoutedEventHandler handler)
		{
			if (handler != null)
			{
				_notificationClickEventHandler = handler;
			}

			InitializeNotificationIcon();

			//LeNote Infomation
			string sTitle = Application.Current.Resources["StrNotificationTitle"].ToString();

			if (_notificationIcon != null)
			{
				TaskbarIcon1.ShowNotification(sTitle, strNotice, NotificationIcon.None, _notificationIcon.Handle, true);
			}
			else
			{
				TaskbarIcon1.ShowNotification(sTitle, strNotice, NotificationIcon.Info);
			}
		}

		/// <summary>
		/// Activates wnd. Only in tablet mode, when Activate reports failure, it remembers the
		/// window and shows a balloon whose click shows and activates it; the text falls back to
		/// StrWindowActivateFailedNotice when strNotice is empty. Any other outcome clears the
		/// remembered window.
		/// </summary>
		private void ActiveWindow(Window wnd, string strNotice)
		{
			if (wnd == null)
			{
				return;
			}

			var bSuccess = wnd.Activate();

			if (
				BookshelfUtilitis.IsTabletMode()
				&& !bSuccess
				)
			{
				_windowNotificationToCall = wnd;
				if (string.IsNullOrEmpty(strNotice))
				{
					strNotice = Application.Current.Resources["StrWindowActivateFailedNotice"].ToString();
				}
				ShowLeNoteNotification(strNotice, OnCallMainWindowNotificationClick);
			}
			else
			{
				_windowNotificationToCall = null;
			}
		}

		/// <summary>
		/// Shows the window stored by ActiveWindow; with nothing stored, the click does nothing.
		/// </summary>
		private void OnCallMainWindowNotificationClick(object sender, RoutedEventArgs e)
		{
			if (_windowNotificationToCall != null)
			{
				_windowNotificationToCall.Show();
				_windowNotificationToCall.Activate();
			}
		}

        /// <summary>
        /// Creates a continue-editing window without showing it and runs its confirm handler
        /// directly, so the balloon click acts like pressing confirm.
        /// </summary>
        private static void OnContinueEditingNotificationClick(object sender, RoutedEventArgs e)
        {
            var ctn = new Editcontinue(0);
            
            ctn.OnBtnConfirmClick(sender, e);
        }

        /// <summary>
        /// ClickWinSettingBtn turns true when the enable button opens the pairing dialog, and false
        /// after a successful pen enable; closing that dialog leaves it as it is.
        /// </summary>
        public static bool ClickWinSettingBtn = false;
        public static bool ClickWinSettingNewPairBtn = false;
        /// <summary>
        /// Each of these holds its Bluetooth dialog only while ShowDialog runs; the open routines
        /// check them to flicker a pending dialog.
        /// </summary>
        public static Bluetooth BluetoothPenEnable = null;
        public static BluetoothPair BluetoothPairWin = null;

        /// <summary>
        /// 蓝牙巡逻，引导蓝牙配对
        /// </summary>
        /// <param name="cg"></param>
        /// <param name="ownerWindow">拥有蓝牙提示窗口的父窗口，Z序关系</param>
        /// <param name="storyboard">开启系统设置蓝牙选项卡顶部的蓝牙引导气泡</param>
        /// <param name="userControl">开启系统设置蓝牙选项卡顶部的蓝牙引导气泡</param>
        /// <returns></returns>
        public static bool ShowBluetoothGuide(Config cg, Window ownerWindow, Storyboard storyboard = null, UserControl userControl = null, bool clickEnableBtn = false)
        {
            // Returns true only when clickEnableBtn is set and a paired pen is enabled
            // successfully. Every other path returns false, including a failed enable, which opens
            // nothing.
            if (clickEnableBtn)
            {
                if (BlueToothHelpManager.BlueToothHasPair())//已配对，且启用
                {
                    if (BlueToothHelpManager.EnablePen())
                    {
                        ClickWinSettingBtn = false;
                        return true;
                    }
                   
                }
                else //开启蓝牙配对配置窗
                {
                    // Without a pairing, the enable button opens the pairing dialog in its true
                    // mode, with the static slot filled only while it is modal.
                    BluetoothPairWin = new BluetoothPair(true)
                    {
                        ShowInTaskbar = false,
                        OwnerWindow = ownerWindow,
                        Owner = ownerWindow,
                        Topmost = false
                    };

                    ClickWinSettingBtn = true;
                    BluetoothPairWin.ShowDialog();
                    BluetoothPairWin = null;
                    return false;
                }

            }
            else
            {
                // Without the button, a paired pen gets the enable dialog only if the user has not
                // opted out, the pen is not already enabled and no pen dialog is flagged. An
                // unpaired system gets the pairing dialog unless DontShowBluetoothMainWin is set.
                if (BlueToothHelpManager.BlueToothHasPair()) //已经配对
                {
                
                    if (!cg.DontShowBluetoothPenEnableWin) //不再显示
                    {
                        if (!cg.BluetoothPenHasEnableWin) //0,并没生效
                        {
                            if (!BlueToothHelpManager.BluetoothPenDialogFlag)				// 标志位说明，已有笔绘窗口
                            {
                                // The guide bubble needs both storyboard and control; with either
                                // one missing, the dialog gets neither.
                                if (storyboard != null && userControl != null)
                                {
                                    BluetoothPenEnable = new Bluetooth(storyboard, userControl);
                                }
                                else
                                {
                                    BluetoothPenEnable = new Bluetooth(null, null);
                                }
                                BluetoothPenEnable.ShowInTaskbar = false;
                                BluetoothPenEnable.Owner = ownerWindow;
                                BluetoothPenEnable.Topmost = false;
                                BluetoothPenEnable.HelpOwnerWindow = ownerWindow;
                                BluetoothPenEnable.ShowDialog();				//蓝牙提示窗口
                                BluetoothPenEnable = null;
                            }
                        }
                    }
                }
                else
                {
                    if (!cg.DontShowBluetoothMainWin)					//主启程序时是否跳出蓝牙引导环节
                    {
                        BluetoothPairWin = new BluetoothPair(false)
                        {
                            ShowInTaskbar = false,
                            OwnerWindow = ownerWindow,				// 只是为了保证蓝牙引导没有使用魔法笔时的floatwindow窗口对策
                            Owner = ownerWindow,
                            Topmost = false
                        };
                        BluetoothPairWin.ShowDialog();				//第一次安装避免被其他窗口盖住
                        BluetoothPairWin = null;
                    }
                }
            }
           

            return false;
        }

        /// <summary>
        /// 蓝牙引导，在主界面和系统设置界面都能调用
        /// </summary>
        public static void BluetoothHelp(Window ownerWindow, Storyboard storyboard = null, UserControl userControl = null)
        {
            // Refreshes the shared BluetoothConfig with the live pen-enabled state and saves it,
            // then decides whether to run ShowBluetoothGuide. Any exception is swallowed and ends
            // the remaining steps.
            try
            {
                BlueToothHelpManager.BluetoothConfig = Config.Load();
                BlueToothHelpManager.BluetoothConfig.BluetoothPenHasEnableWin = BlueToothHelpManager.IsPenEnabled();
                Config.Save(BlueToothHelpManager.BluetoothConfig);

                //判断用户上次直接退出系统的时间距离现在是否一天或一天以上
                DateTime time = BlueToothHelpManager.BluetoothConfig.BluetoothNoticeLastTime;

                // daynum is 1 when the current calendar day is later than the stored one. Example:
                // stored day 5, now day 7 of the same month gives year 0, month 0, day 2, so
                // daynum is 1. The same day gives day 0 and falls through to daynum = 0. A later
                // month or year sets 1 whatever the day numbers.
                int yearnum = System.DateTime.Now.Year - time.Year;
                int monthnum = System.DateTime.Now.Month - time.Month;
                int day = System.DateTime.Now.Day - time.Day;

                int daynum;

                if (yearnum > 0 || (yearnum == 0 && monthnum > 0) ||
                    (monthnum == 0 && day > 0))
                {
                    daynum = 1;
                }
                else
                {
                    daynum = day;
                }

                // The first run after the first-run guide only advances 4 to 1 and returns, so the
                // Bluetooth guide does not follow the first-run guide directly.
                if (BlueToothHelpManager.BluetoothConfig.IsFirstSystemOut == 4)
                {
                    BlueToothHelpManager.BluetoothConfig.IsFirstSystemOut = 1;
                    Config.Save(BlueToothHelpManager.BluetoothConfig);
                    return;
                }

                // The guide runs after the quit that moved 1 to 2, once a new day has begun since
                // the last notice, or after an update install. State 2 becomes 3 and the time
                // stamp is renewed before the dialog, and Config is saved after the dialog
                // returns.
                if ((BlueToothHelpManager.BluetoothConfig.IsFirstSystemOut == 2 || daynum >= 1) || BlueToothHelpManager.BluetoothConfig.IsUpdateInstalled) //非常规退出
                {
					BlueToothHelpManager.BluetoothConfig.IsUpdateInstalled = false;

					if (BlueToothHelpManager.BluetoothConfig.IsFirstSystemOut == 2)
					{
						BlueToothHelpManager.BluetoothConfig.IsFirstSystemOut = 3;
					}

					BlueToothHelpManager.BluetoothConfig.BluetoothNoticeLastTime = DateTime.Now;
                    ShowBluetoothGuide(BlueToothHelpManager.BluetoothConfig, ownerWindow, storyboard, userControl);
                    Config.Save(BlueToothHelpManager.BluetoothConfig);
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Same guarded sequence as ShowMainWindow.
        /// </summary>
        private void OnTrayMenu_Open(object sender, RoutedEventArgs e)
        {
            _CheckFirstStartup();

            if (!RequestOperating())
            {
                return;
            }
            _OpenLeNoteMainWindow();
            ReleaseOperating();

            return;
        }
        /// <summary>
        /// Settings opens only through the guarded sequence; a busy semaphore drops the click.
        /// </summary>
        private void OnTrayMenu_Settings(object sender, RoutedEventArgs e)
        {
            _CheckFirstStartup();
            
            if (!RequestOperating())
            {
                return;
            }

           
			_OpenLeNoteSettingsWindow();
            ReleaseOperating();
        }
        /// <summary>
        /// While the first-run guide is up, quitting is refused and the guide windows flicker
        /// instead; otherwise the app shuts down through _CloseLeNote.
        /// </summary>
        private void OnTrayMenu_Close(object sender, RoutedEventArgs e)
        {
            if (bInUserGuiding)
            {
                s_UserGuideWindow?.FlickerWindow();
                s_UserExpWindow?.FlickerWindow();
                return;
            }
            _CloseLeNote();
        }

        /// <summary>
        /// True only while the body of _CheckFirstStartup runs.
        /// </summary>
        private volatile bool bInUserGuiding;
        /// <summary>
        /// Set after the one update check OnTimerCheckUpdate makes, and not cleared here.
        /// </summary>
        private bool m_NewUpdatePoped;
        //路由关系的变量放入xaml.cs代码中。
        private readonly static Semaphore _semaphore_Operating = new Semaphore(1, 1);

        //FirstShowSmartRecordConfig,第一次显示智能录制的标志
        public static Config FirstShowSmartRecordConfig;

        /// <summary>
        /// Closed and cleared by the open routines, the editing checks and WM_SHOW_WIN handling
        /// before they show their own window.
        /// </summary>
        public SoundClass.Editcontinue _editContinueWin;              //单指笔编辑窗口

        public static bool IsWindowsHello; //用于解决非企业锁屏，切换回来不强制性取消编辑的问题
        public static BookClass.PageState HelloPageState;//保存状态，自动改变rgc文件状态

        /// <summary>
        /// Loaded once in the constructor; here only its recording reminder flags are read.
        /// </summary>
        public static Config BlueToothPenEnableConfig;

        private volatile bool _bOperating;
        private Window _windowNotificationToCall;

        private System.Drawing.Icon _notificationIcon;

        private RoutedEventHandler _notificationClickEventHandler;

        // PEN 单击事件开启主窗口,进入分页预览界面
        private ICommand _leftClickCommand;

        /// <summary>
        /// Created on first read and cached, so every binding gets the same command, which runs
        /// OnLeNoteTrayIconSingleClick.
        /// </summary>
        public ICommand LeftClickCommand
        {
            get
            {
                return _leftClickCommand ?? (_leftClickCommand = new DelegateCommand(OnLeNoteTrayIconSingleClick));
            }
        }

        /// <summary>
        /// A showing guide window is raised first. The guarded open that follows finds the
        /// semaphore held by the guide and does nothing, so during the guide the click only
        /// refocuses it.
        /// </summary>
        private void OnLeNoteTrayIconSingleClick()
        {
            if (s_UserGuideWindow != null)
            {
                s_UserGuideWindow.WindowState = WindowState.Maximized;
                s_UserGuideWindow?.Activate();
            }
            if (s_UserExpWindow != null)
            {
                s_UserExpWindow.WindowState = WindowState.Maximized;
                s_UserExpWindow?.Activate();
            }
            _CheckFirstStartup();
            
            if (!RequestOperating())
            {
                return;
            }

            _OpenLeNoteMainWindow();
            ReleaseOperating();

            return;
        }

        /// <summary>
        /// Opens the quick note page through the guarded sequence, like OnPenSingleClick.
        /// </summary>
        private void OnLeNoteTrayIconDoubleClick(object sender, RoutedEventArgs e)
        {
            _CheckFirstStartup();
            
            if (!RequestOperating())
            {
                return;
            }
            _OpenLeNoteEditWindow();
            ReleaseOperating();

            return;
        }

        /// <summary>
        /// Marks the balloon click handled and forwards it to the handler stored by the last
        /// ShowLeNoteNotification call that passed one; with none stored, the event is left
        /// unhandled.
        /// </summary>
        private void OnLeNoteTrayIconNotificationClick(object sender, RoutedEventArgs e)
        {
            if (_notificationClickEventHandler != null)
			{
				e.Handled = true;
				_notificationClickEventHandler(sender, e);
			}
		}

        /// <summary>
        /// Opens or creates the SingleClickBelowLock key under HKEY_CURRENT_USER with write access,
        /// then sets CustomAppPath to mpath and Override to 3 as a DWORD. CreateSubKey runs before
        /// the try, so its exceptions reach the caller, while those from the writes are swallowed.
        /// </summary>
        internal void PenWriteRegistry(string mpath) //注册机写注册表实现路由
        {

            RegistryKey CurrentUserKey = Registry.CurrentUser;

            string KeyPath_single = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\ClickNote\\UserCustomization\\SingleClickBelowLock";

            // 打开指定的subkey并且获得对该项的写访问权限
            using RegistryKey RegistryKey = CurrentUserKey.CreateSubKey(KeyPath_single);

            try
            {
                if (RegistryKey != null)
                {
                    RegistryKey.SetValue("CustomAppPath", mpath);
                    RegistryKey.SetValue("Override", 3);
                }
                CurrentUserKey.Close();
            }
            catch (Exception e)
            {

            }
        }

        /// <summary>
        /// Same writes as PenWriteRegistry, for the DoubleClickBelowLock key.
        /// </summary>
        internal void PenWriteRegistryDoubleClick(string mpath)
        {
            RegistryKey CurrentUserKey = Registry.CurrentUser;
            string KeyPath_double = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\ClickNote\\UserCustomization\\DoubleClickBelowLock";
            using RegistryKey RegistryKey = CurrentUserKey.CreateSubKey(KeyPath_double);

            try
            {
                RegistryKey.SetValue("CustomAppPath", mpath);
                RegistryKey.SetValue("Override", 3);
                CurrentUserKey.Close();
            }
            catch (Exception e)
            {

            }
        }

        /// <summary>
        /// When LeNote_F20.Lnk already exists in Consts.PictureFolder, its path is returned and
        /// nothing else changes. Otherwise the current single-click CustomAppPath and Override are
        /// copied into CustomAppPathCopy and OverrideCopy, an empty string standing for a missing
        /// value. Then the shortcut to LeNote.exe beside the entry assembly is created with
        /// argument "0", the same number WndProc's value == 0 branch tests.
        /// </summary>
        internal string CreateRouteF20Shortcut()  //home键没有捷径情况下关机后再把路由建起来
        {
            var strpath = Consts.PictureFolder;
            string[] filePaths = System.IO.Directory.GetFiles(strpath);
            var filepath = System.IO.Path.Combine(strpath, "LeNote_F20.Lnk");
            if (File.Exists(filepath))
            {
                return filepath;

            }

            RegistryKey CurrentUserKey = Registry.CurrentUser;
            // A string that contains the requested subkey. This parameter can be null.
            // 要打开项的名称
            string KeyPath_single = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\ClickNote\\UserCustomization\\SingleClickBelowLock";


            // 打开指定的subkey并且获得对该项的写访问权限
            using RegistryKey RegistryKey = CurrentUserKey.CreateSubKey(KeyPath_single);
            // IsRegisterItemExist opens the key again for reading; its answer decides whether the
            // value itself or an empty string is stored as the copy.
            try //复制现有单击路由
            {

                if (IsRegisterItemExist(KeyPath_single, "CustomAppPath"))
                {
                    object value = RegistryKey.GetValue("CustomAppPath");
                    RegistryKey.SetValue("CustomAppPathCopy", value);
                }
                else
                {
                    RegistryKey.SetValue("CustomAppPathCopy", "");
                }
                if (IsRegisterItemExist(KeyPath_single, "Override"))
                {
                    object value = RegistryKey.GetValue("Override");
                    RegistryKey.SetValue("OverrideCopy", value);
                }
                else
                {
                    RegistryKey.SetValue("OverrideCopy", "");
                }

                CurrentUserKey.Close();

            }
            catch (Exception e)
            {

            }
            var target = System.IO.Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "LeNote.exe");
            Shortcut.CreateShortcut(
                filepath, target, "0", strpath, "0", System.IO.Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "LeNote_Folder.ico")
                );

            return filepath;
        }

        /// <summary>
        /// Same steps as CreateRouteF20Shortcut for the DoubleClickBelowLock key and
        /// LeNote_F19.Lnk; its argument is the same number WndProc compares for its camera case.
        /// </summary>
        internal string CreateRouteF19Shortcut()
        {
            var strpath = Consts.PictureFolder;
            var filepath = System.IO.Path.Combine(strpath, "LeNote_F19.Lnk");
            if (File.Exists(filepath))
            {
                return filepath;
            }
            RegistryKey CurrentUserKey = Registry.CurrentUser;
            string KeyPath_double = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\ClickNote\\UserCustomization\\DoubleClickBelowLock";
            // 打开指定的subkey并且获得对该项的写访问权限
            using RegistryKey RegistryKey = CurrentUserKey.CreateSubKey(KeyPath_double);
            try //复制现有单击路由
            {

                if (IsRegisterItemExist(KeyPath_double, "CustomAppPath"))
                {
                    object value = RegistryKey.GetValue("CustomAppPath");
                    RegistryKey.SetValue("CustomAppPathCopy", value);
                }
                else
                {
                    RegistryKey.SetValue("CustomAppPathCopy", "");
                }
                if (IsRegisterItemExist(KeyPath_double, "Override"))
                {
                    object value = RegistryKey.GetValue("Override");
                    RegistryKey.SetValue("OverrideCopy", value);
                }
                else
                {
                    RegistryKey.SetValue("OverrideCopy", "");
                }

                CurrentUserKey.Close();

            }
            catch (Exception e)
            {

            }
            var target = System.IO.Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "LeNote.exe");
            Shortcut.CreateShortcut(
                filepath, target, "20170000000000000", strpath, "20170000000000000", System.IO.Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "LeNote_Folder.ico")
                );

            return filepath;
        }
        /// <summary>
        /// 设置步骤一: 安装键盘钩子
        /// </summary>
        public void SetHook()
        {
            //键盘钩子回调函数  
            KeyboardHookDelegate = new Win32Api.HookProc(KeyboardHookProc);
            // The callback delegate is kept in a field so it stays reachable while unmanaged code
            // calls it. Thread id 0 with WH_KEYBOARD_LL installs a global low-level hook, whose
            // callbacks arrive on the thread that called SetHook; that thread needs a message
            // loop.
            IntPtr gModuleHandle = Win32Api.GetModuleHandle(System.Diagnostics.Process.GetCurrentProcess().MainModule.ModuleName);
            //设置SetWindowsHookEx钩子  
            hHook = Win32Api.SetWindowsHookEx(WH_KEYBOARD_LL,
                    KeyboardHookDelegate, gModuleHandle, 0);
        }
        /// <summary>
        /// 设置步骤五: 卸载钩子
        /// </summary>
        public void UnHook()
        {
            // Takes the handle SetHook stored, so it follows a SetHook call.
            Win32Api.UnhookWindowsHookEx(hHook);//调用API函数UnhookWindowsHookEx，来卸载键盘钩子  
        }

        //安装键盘钩子，当有钩子的事件发生。安装在进程中，可以捕获全局的按键事件。
        private const int WH_KEYBOARD_LL = 13;//这键盘钩子常量值  
        private const int WM_KEYDOWN = 0x100;
        private const int WM_KEYUP = 0x101;
        private const int WM_SYSKEYDOWN = 0x104;
        private const int WM_SYSKEYUP = 0x105;

        [DllImport("user32.dll", EntryPoint = "GetAsyncKeyState")]
        private static extern short GetAsyncKeyState(int nVirtKey);

        //设置步骤二: 定义一个键盘钩子过程
        private int KeyboardHookProc(int nCode, int wParam, IntPtr lParam)
        {

            // Negative codes are passed on untouched; for the others the key struct behind lParam
            // is read to get the virtual key.
            if (nCode >= 0)  //当nCode大于等于0的时候，说明消息中包含按键信息
            {
                //lParam是一个按键消息的指针，用于存储按键信息。
                Win32Api.KeyboardHookStruct KeyDataFromHook = (Win32Api.KeyboardHookStruct)Marshal.PtrToStructure(lParam, typeof(Win32Api.KeyboardHookStruct));
                //vkCode : 表示当前按键的虚拟键代码

                System.Windows.Forms.Keys NowKeys = (System.Windows.Forms.Keys)KeyDataFromHook.vkCode;

                //WM_KEYDOWN 和 WM_KEYUP

                if (wParam == WM_KEYDOWN || wParam == WM_SYSKEYDOWN) //有键按下  
                {
                    // The first two keys pressed since the last key-up fill m_keyDataone and
                    // m_keyDatatwo, and later presses are ignored until a key-up clears both.
                    // Example: LWin down then F20 down gives the pair LWin, F20 and fires the
                    // quick note action; F20 first gives F20, LWin and fires nothing.
                    if (m_keyDataone == Keys.None)
                        m_keyDataone = NowKeys;
                    else if (m_keyDatatwo == Keys.None)
                        m_keyDatatwo = NowKeys;

                    // The callback only posts work with Dispatcher.BeginInvoke, so window code
                    // runs on the UI thread. With no note page, one is created. Otherwise the page
                    // is raised and, when _vm._win is open, it takes a photo and closes; when it
                    // is not, OnRecord(0) runs unless _IsCameraWin is set.
                    if (m_keyDataone == Keys.LWin && m_keyDatatwo == Keys.F20)  //home+F20
                    {

                        m_keyDataone = Keys.None;
                        m_keyDatatwo = Keys.None;
                        if (s_notePageWin == null)
                        {
                            this.Dispatcher.BeginInvoke(new Action(delegate 
                            {  
                                s_notePageWin = CreateNewQuickNoteWindow();
                                s_notePageWin.Show();
						        s_notePageWin.Activate();
                            }), null);
                        }
                        else
                        {
                            this.Dispatcher.BeginInvoke(new Action(delegate
                            {
                                s_notePageWin.WindowState = System.Windows.WindowState.Maximized;
                                s_notePageWin.Activate();

								if (s_notePageWin._vm._win == null)
								{
									if (s_notePageWin._vm._IsCameraWin == false)
									{
										s_notePageWin._vm.OnRecord(0);
									}
								}
								else
								{
									s_notePageWin._vm._win.TakePhoto();
									s_notePageWin._vm._win.Close();
								}
							}), null);
                        }

                    }
                    else if (m_keyDataone == Keys.LWin && m_keyDatatwo == Keys.F19)  //home+F19
                    {
                        // LWin plus F19 acts only on an open note page: the page is raised, and
                        // when at least one video input device exists and _IsCameraWin is off, the
                        // camera command runs.
                        m_keyDataone = Keys.None;
                        m_keyDatatwo = Keys.None;

                        this.Dispatcher.BeginInvoke(new Action(delegate
                        {
                            if(s_notePageWin != null)
                            {
                                s_notePageWin.WindowState = System.Windows.WindowState.Maximized;
                                s_notePageWin.Activate();
                                if(WPFMediaKit.DirectShow.Controls.MultimediaUtil.VideoInputNames.Length != 0)//摄像头启动
                                {
									if (s_notePageWin._vm._IsCameraWin == false)
									{
										s_notePageWin._vm.OnCameraCommand();
									}
								}
                            }
                           
                        }), null);
                    }
                }

                // Any key-up, not only the release of the pair, resets both slots.
                if (wParam == WM_KEYUP || wParam == WM_SYSKEYUP) //有键放开
                {
                    m_keyDataone = Keys.None; m_keyDatatwo = Keys.None;
                }
                
            }
            //如果返回1，则结束消息，这个消息到此为止，不再传递。  
            //如果返回0或调用CallNextHookEx函数则消息出了这个钩子继续往下传递，也就是传给消息真正的接受者  
            return Win32Api.CallNextHookEx(hHook, nCode, wParam, lParam);
        }
        /// <summary>
        /// 设置步骤四: 消息的处理
        /// </summary>
        /// <param name="hwnd"></param>
        /// <param name="msg"></param>
        /// <param name="wParam"></param>
        /// <param name="lParam"></param>
        /// <param name="handled"></param>
        /// <returns></returns>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)  //响应消息设计：两次Lock判断，是否需要强制Unlock，保证调用顺序性。
        {
            // App.WM_SHOW_WIN carries a number split across wParam (low 32 bits) and lParam (high
            // 32 bits) that picks the action. lParam set with wParam zero raises the main window,
            // 0 the quick note page, and 20170000000000000 the camera case; any other value is
            // opened as a notebook id. _CheckFirstStartup runs before the lock because it takes
            // and releases the same semaphore itself.
            if (msg == App.WM_SHOW_WIN)
            {

                _CheckFirstStartup();

                // Window1Lock holds the operating semaphore for the rest of this branch. Each
                // early return calls ForceUnlock first, and its finalizer releases a hold still
                // outstanding when the object is finalized.
                var wmShowWinLock = new Window1Lock("msg == App.WM_SHOW_WIN");
                if (!wmShowWinLock.Lock())
                {
                    // WM_SHOW_WIN在进入entry的openlenotemainwindow之前
                    // 同时entry本身也有lock, openlenotemainwindow中的关闭编辑窗口，必须等待 WM_SHOW_WIN响应完毕
                    return IntPtr.Zero;
                }

                //关闭单指笔编辑窗口消息
                if (_editContinueWin != null)
                {
                    _editContinueWin.Close();
                    _editContinueWin = null;
                }

                //准备数据

                int low32 = wParam.ToInt32();
                Int64 high32 = lParam.ToInt32();
                // low32 & 0xFFFFFFFF is evaluated as long, so a negative wParam does not borrow
                // from the high half. Example: wParam 5 and lParam 2 give 2 × 4294967296 + 5 =
                // 8589934597; wParam -1 and lParam 0 give 4294967295.
                Int64 value = (high32 << 32) + (low32 & 0xFFFFFFFF);
                
                // Tested before value, so a value whose low 32 bits are zero and high bits
                // non-zero lands here rather than in _OpenNoteBook.
                if (lParam != (IntPtr)0 && wParam == (IntPtr)0)
                {
                    System.Diagnostics.Trace.WriteLine("s_notePageWin.WindowState = WindowState.Maximized  +1");
                    //没有打开主窗口
                    if (s_mainWindow == null)
                    {

                        //笔记本窗口已经存在
                        if (s_notePageWin != null)
                        {
                            // An open note page takes precedence over creating a main window.
                            s_notePageWin.WindowState = WindowState.Maximized;
                            ActiveWindow(s_notePageWin, null);

                            wmShowWinLock.ForceUnlock();
                            return IntPtr.Zero;
                        }


                        s_mainWindow = new MainWindow();
                        s_mainWindow.IsEnabled = true;
                        s_mainWindow?.Show();    //主窗口没打开
                        ActiveWindow(s_mainWindow, null);
                    }
                    else //打开了主窗口
                    {
                        // With the main window open, a guide it shows is raised first, a hidden
                        // main window is shown again, and otherwise a minimized one is maximized
                        // before activation.
                        if (s_mainWindow._guide != null)
                        {
                            ActiveWindow(s_mainWindow._guide, null);
                            wmShowWinLock.ForceUnlock();
                            return IntPtr.Zero;
                        }
                        else if (s_mainWindow?.Visibility == Visibility.Hidden)
                        {
                            s_mainWindow?.Show();
                            ActiveWindow(s_mainWindow, null);
                            wmShowWinLock.ForceUnlock();
                            return IntPtr.Zero;
                        }

                        if (s_mainWindow.WindowState == WindowState.Minimized)
                        {
                            s_mainWindow.WindowState = WindowState.Maximized;
                        }
                        ActiveWindow(s_mainWindow, null);
                    }


                }

                else if (value == 0)
                {
                    //没有打开主窗口
                    if (s_notePageWin == null)
                    {
                        // Zero with no note page closes all tracked windows and opens a quick note
                        // page. In tablet mode the page is activated again after 1500 ms, and a
                        // 500 ms one-shot timer minimizes it, waits 200 ms, then activates,
                        // focuses and shows it.
                        _CleanupAllWindows();
                        s_notePageWin = CreateNewQuickNoteWindow();

						if (s_notePageWin != null)
                        {
                            s_notePageWin.Show();
                            s_notePageWin.Activate();

                            if (BookshelfUtilitis.IsTabletMode())
                            {
                                s_notePageWin.DelayActivate(this, 1500);

                                DispatcherTimer _timer = new DispatcherTimer();
                                _timer.Interval = TimeSpan.FromMilliseconds(500);
                                _timer.Tick += (sender, args) =>
                                {
                                    _timer.Stop();
                                    s_notePageWin.WindowState = WindowState.Minimized;
                                    System.Threading.Thread.Sleep(200);
                                    s_notePageWin.Activate();
                                    s_notePageWin.Focus();

                                    s_notePageWin.Visibility = Visibility.Visible;
                                };
                                _timer.Start();
                            }
                            
                        }
                       

                        wmShowWinLock.ForceUnlock();
                        return IntPtr.Zero;
                    }
                    else if (s_notePageWin.WindowState == WindowState.Minimized)
                    {
                        // With a note page open, the ladder matches the F20 key: restore a
                        // minimized page, else start recording when no _win exists and
                        // _IsCameraWin is off, else take a photo with _win.
                        s_notePageWin.WindowState = WindowState.Maximized;
                        s_notePageWin.Activate();
                    }
                    else if (s_notePageWin._vm._win == null)
                    {
                        if (s_notePageWin._vm._IsCameraWin == false)
                        {
                            s_notePageWin._vm.OnRecord(0);
                        }
                    }
                    else
                    {
                        // Close is posted to the dispatcher, so it runs after this handler
                        // returns, following TakePhoto.
                        s_notePageWin._vm._win.TakePhoto();
                        //bug727 投影始终在前置。
                        this.Dispatcher.BeginInvoke((Action)(() =>
                        {
                            s_notePageWin._vm._win.Close();
                        }));
                    }
                }

                else if (value == 20170000000000000)
                {
                    // Camera case: a minimized page is only restored. Otherwise, where WMI.IsYoga
                    // is false and a video input exists, pictures are deactivated and the lock is
                    // released before OnCameraCommand runs.
                    if (s_notePageWin != null)
                    {
                        if (s_notePageWin.WindowState == WindowState.Minimized)
                        {
                            s_notePageWin.WindowState = WindowState.Maximized;
                            s_notePageWin.Activate();
                            wmShowWinLock.ForceUnlock();
                            return IntPtr.Zero;
                        }
                        else if (!WMI.IsYoga())
                        {

                            if (WPFMediaKit.DirectShow.Controls.MultimediaUtil.VideoInputNames.Length != 0)
                            {
                                if (s_notePageWin._vm._IsCameraWin == false)
                                {
                                    s_notePageWin.UnactivatePictures();
                                    wmShowWinLock.ForceUnlock();
                                    s_notePageWin._vm.OnCameraCommand();
                                    return IntPtr.Zero;
                                }


                            }
                        }
                    }
                }
                else
                {
                    // Any other value goes to _OpenNoteBook as a book id while the lock is still
                    // held.
                    _OpenNoteBook(value);
                }
                wmShowWinLock.ForceUnlock();
            }


            // This message quits the whole app through _CloseLeNote, without the guide check that
            // OnTrayMenu_Close makes.
            if (msg == 17768) //关闭win8级联的 窗口
            {
				//是否有金山词霸的Close消息，而且该消息来源ShowLenoteEdit还是？
				//我们转换为关闭窗口是不合理的
				_CloseLeNote();
            }

            // A positive update result switches the tray to the B icon, notifies the main window
            // and has the settings window, created first if its slot is empty, run
            // ShowRealUpdateWin(1); otherwise the A icon is restored.
            if (msg == App.WM_UPDATE_CHECKED) //升级提示消息
            {
                if (App.GCanUpdate)
                {
                    HasUpdate = true;
                    TaskbarIcon1.IconSource = new BitmapImage(new Uri("pack://application:,,,/Resources;component/Images/LeNote_Icon_B.ico", UriKind.RelativeOrAbsolute));
                    s_mainWindow?.NotifyUpdateStatus();
                    if (s_winsetting == null)
                    {
                        s_winsetting = new WinSetting(null, 0);
                        s_winsetting.ShowRealUpdateWin(1);
                    }
                    else
                    {
                        s_winsetting.ShowRealUpdateWin(1);
                    }

                }
                else
                {
                    HasUpdate = false;
                    TaskbarIcon1.IconSource = new BitmapImage(new Uri("pack://application:,,,/Resources;component/Images/LeNote_Icon_A.ico", UriKind.RelativeOrAbsolute));
                }
            }

            // Session-change message registered in Window1_OnLoaded. wParam 0x8 starts the 2 s
            // editing check, and 0x7 stops recording on an open note page, with
            // LockScreenStopPlayRecord set only around the StopRecording call.
            if (msg == 0x02B1)
            {
                var st = DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss.fff");

                //platform sdk表明lparam包含session ID  
                //如果锁屏
                //将wparam传给系统检测
                if (wParam == (IntPtr) 0x8)
                {
                    m_timerEditingLSNCheck?.Start();
                    
                }
                else if (wParam == (IntPtr) 0x7)
                {
					//锁屏时，立刻停止录制.
                    if (s_notePageWin != null)
                    {
                        s_notePageWin._vm.BookPage.LockScreenStopPlayRecord = true;
                        s_notePageWin._vm.BookPage.StopRecording();
                        s_notePageWin._vm.BookPage.LockScreenStopPlayRecord = false;
                    }
				}

				// After either case the UI thread sleeps 500 ms. Then the visible note page, or
				// else the visible main window, is widened by one and narrowed back, which makes
				// WPF run a fresh layout pass on it.
				if (s_notePageWin != null && s_notePageWin.Visibility == Visibility.Visible)
                {
                    Thread.Sleep(500);
                    s_notePageWin.Width = s_notePageWin.Width+1;
                    s_notePageWin.Width = s_notePageWin.Width-1;
                    return IntPtr.Zero;
                }
                if (s_mainWindow != null && s_mainWindow.Visibility == Visibility.Visible)
                {
                    Thread.Sleep(500);
                    s_mainWindow.Width = s_mainWindow.Width + 1;
                    s_mainWindow.Width = s_mainWindow.Width - 1;
                    return IntPtr.Zero;
                }


            }
            //刚醒来显示太阳，从休眠中显示的用户名界面
            if (msg == 0x001A)
            {
                // Sleeps 200 ms on the UI thread, re-activates a visible note page and forces it
                // to the foreground, then toggles the tray icon's visibility off and on.
                Thread.Sleep(200);
                if (s_notePageWin != null)
                {
                    if (s_notePageWin.Visibility == Visibility.Visible)
                    {
                        s_notePageWin.Activate();
                        System.Windows.Interop.WindowInteropHelper Helper =
                            new System.Windows.Interop.WindowInteropHelper(s_notePageWin);
                        EvritraCommonUtil.SetForegroundWindow(Helper.Handle);
                    }
                }
                TaskbarIcon1.Visibility = System.Windows.Visibility.Collapsed;
                TaskbarIcon1.Visibility = System.Windows.Visibility.Visible;
            }
            // 响应单支笔快捷键
            if ((msg == 0xBD0) && (lParam ==(IntPtr)0x00000000))
            {
                // Message 0xBD0 with lParam 0: wParam 0x83 follows the same note page ladder as
                // WM_SHOW_WIN value 0, but without closing other windows or the tablet timer; 0x82
                // follows the camera case without the IsYoga check. Neither path takes the
                // operating semaphore.
                if (wParam == (IntPtr)0x00000083)
                {
                    if (s_notePageWin == null)
                    {

                        s_notePageWin = CreateNewQuickNoteWindow();

						if (s_notePageWin != null)
                        {
                            s_notePageWin.Show();
                            s_notePageWin.Activate();
                        }
						return IntPtr.Zero;
                    }
                    else if (s_notePageWin.WindowState == WindowState.Minimized)
                    {
                        s_notePageWin.WindowState = WindowState.Maximized;
                        s_notePageWin.Activate();
                    }
                    else if (s_notePageWin._vm._win == null)
					{
						if (s_notePageWin._vm._IsCameraWin == false)
						{
							s_notePageWin._vm.OnRecord(0);
						}
                    }
					else
					{
						s_notePageWin._vm._win.TakePhoto();
						//bug727 投影始终在前置。
						this.Dispatcher.BeginInvoke((Action)(() =>
						{
							s_notePageWin._vm._win.Close();
						}));
					}
                }
                else if (wParam == (IntPtr)0x00000082)
                {
                    if (s_notePageWin != null)
                    {
                        if (s_notePageWin.WindowState == WindowState.Minimized)
                        {
                            s_notePageWin.WindowState = WindowState.Maximized;
                            s_notePageWin.Activate();
                        }
                        else
                        {
                            if (WPFMediaKit.DirectShow.Controls.MultimediaUtil.VideoInputNames.Length != 0)
                            {
								if (s_notePageWin._vm._IsCameraWin == false)
								{
									s_notePageWin._vm.OnCameraCommand();
								}
							}
                        }
                    }
                }
            }
            // handled is never set, so WPF keeps processing every message this hook sees.
            return IntPtr.Zero;
        }

		public static void LockScreenNoteHelp(Window owner, Storyboard storyboard = null, UserControl userControl = null)
        {
        }

		//钩子句柄
		private int hHook;
		private Win32Api.HookProc KeyboardHookDelegate;
		private Keys m_keyDataone;
		private Keys m_keyDatatwo;

        /// <summary>
        /// Wraps one hold on the operating semaphore: Lock takes it without waiting and records
        /// success, ForceUnlock gives it back, and the finalizer releases a hold never given back
        /// when the garbage collector finalizes the object.
        /// </summary>
        public class Window1Lock
        {
            private bool _bHoldLock;
            private readonly string _lockSource;

            public Window1Lock(string source = "")
            {
                _lockSource = source;
            }

            ~Window1Lock()
            {
                if (_bHoldLock)
                {
                    Window1.ReleaseOperating(_lockSource);
                }
            }

            public bool Lock()
            {
                if (Window1.RequestOperating(_lockSource))
                {
                    _bHoldLock = true;
                }
                return _bHoldLock;
            }

            /// <summary>
            /// Later calls are ignored because _bHoldLock is cleared after the first release.
            /// </summary>
            public void ForceUnlock()
            {
                if (_bHoldLock)
                {
                    Window1.ReleaseOperating(_lockSource + " Force Unlocked.");
                    _bHoldLock = false;
                }
            }
        }
    }
}
