using System.Runtime.InteropServices;
using System.Windows.Forms;
using Application = System.Windows.Application;

namespace ScreenMark
{
    /// <summary>
    /// 系统托盘图标：双击打开设置，退出程序，显示/隐藏桌面图标
    /// </summary>
    public class SystemTray
    {
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);
        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
        private const int SW_HIDE = 0;
        private const int SW_SHOW = 5;

        public MainWindow MainWindow;
        private readonly NotifyIcon _notifyIcon;

        public SystemTray(MainWindow mainWindow)
        {
            MainWindow = mainWindow;
            _notifyIcon = new NotifyIcon
            {
                Icon = System.Drawing.Icon.ExtractAssociatedIcon(Environment.ProcessPath),
                Text = APPInterface.软件名称,
                Visible = true
            };
            // 双击托盘图标打开设置（设有安全口令时先输入口令）
            _notifyIcon.DoubleClick += (sender, e) => MainWindow.打开设置();
        }

        /// <summary>
        /// 移除托盘图标并退出程序
        /// </summary>
        public void ExitApplication()
        {
            _notifyIcon.Visible = false;
            _notifyIcon.Dispose();
            Application.Current.Shutdown();
        }

        /// <summary>
        /// 显示/隐藏桌面图标（专业版功能）
        /// </summary>
        public void ISShowDesktopIcons(bool show, bool gmai)
        {
            if (!gmai)
            {
                AutoStartHelper.专业版提示();
                return;
            }
            // 桌面图标列表在 Progman 或某个 WorkerW 下的 SHELLDLL_DefView 中
            IntPtr defView = FindWindowEx(FindWindow("Progman", null), IntPtr.Zero, "SHELLDLL_DefView", null);
            IntPtr workerW = IntPtr.Zero;
            while (defView == IntPtr.Zero && (workerW = FindWindowEx(IntPtr.Zero, workerW, "WorkerW", null)) != IntPtr.Zero)
            {
                defView = FindWindowEx(workerW, IntPtr.Zero, "SHELLDLL_DefView", null);
            }
            IntPtr listView = FindWindowEx(defView, IntPtr.Zero, "SysListView32", null);
            if (listView != IntPtr.Zero)
            {
                ShowWindow(listView, show ? SW_SHOW : SW_HIDE);
            }
        }
    }
}
