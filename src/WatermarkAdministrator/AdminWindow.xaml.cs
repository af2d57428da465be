/*
 * Shows a borderless, draggable password dialog that guards the settings screen and program exit.
 * On load it asks the Desktop Window Manager to draw its frame across the window, falls back to a
 * WPF drop shadow if dwmapi.dll is missing, and puts 标题 into the anqkl label. The caller sets 加密
 * before showing the window. "加密" saves the typed password joined with the "key" entry of
 * APPInterface.授权数据() to the registry. "解密设置" and "解密退出" compare that same joined string with the
 * stored value, then either open settings on MainUI or exit through its tray.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace ScreenMark.WatermarkAdministrator;

/// <summary>
/// AdminWindow.xaml 的交互逻辑
/// </summary>
public partial class AdminWindow : Window
{
    /// <summary>
    /// Owner window that 确定_Click uses to open settings or reach the tray. The "解密设置" mode calls it
    /// without a null check, so it must be assigned first.
    /// </summary>
    public MainWindow MainUI;
    /// <summary>
    /// Optional link back to the settings window; when present, 关闭_Click clears its 全口令配置 check
    /// box.
    /// </summary>
    public @set set;

    public AdminWindow()
    {
        InitializeComponent();
        // 窗口加载完成后再设置效果
        this.Loaded += Window_Loaded;
    }
    [StructLayout(LayoutKind.Sequential)]
    public struct MARGINS
    {
        public int leftWidth;
        public int rightWidth;
        public int topHeight;
        public int bottomHeight;
    }

    public const int DWMWA_USE_IMMERSIVE_DARK_MODE = 20;

    public enum DwmWindowAttribute
    {
        DWMWA_WINDOW_CORNER_PREFERENCE = 33
    }

    public enum DWM_WINDOW_CORNER_PREFERENCE
    {
        DWMWCP_ROUND = 2
    }

    [DllImport("dwmapi.dll")]
    public static extern int DwmExtendFrameIntoClientArea(
        IntPtr hWnd,
        ref MARGINS pMarInset);

    [DllImport("dwmapi.dll")]
    public static extern int DwmSetWindowAttribute(
        IntPtr hwnd,
        int attr,
        ref int attrValue,
        int attrSize);
    /// <summary>
    /// 加密 / 解密设置 / 解密退出
    /// </summary>
    public string 加密 = "";
    /// <summary>
    /// Copied into the anqkl label by Window_Loaded, so a caller must assign it before the window
    /// loads.
    /// </summary>
    public string 标题 = "输入安全口令";
    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        try
        {
            // 启用窗口投影
            var hwnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            var hwndSource = System.Windows.Interop.HwndSource.FromHwnd(hwnd);
            // A transparent composition background lets the DWM-extended frame show through
            // instead of a solid fill.
            hwndSource.CompositionTarget.BackgroundColor = System.Windows.Media.Colors.Transparent;

            var attrValue = 2;
            DwmSetWindowAttribute(hwnd, 2, ref attrValue, 4);

            // Negative margins on all four sides extend the frame over the whole client area.
            MARGINS margins = new MARGINS { leftWidth = -1, rightWidth = -1, topHeight = -1, bottomHeight = -1 };
            DwmExtendFrameIntoClientArea(hwnd, ref margins);
        }
        catch (DllNotFoundException)
        {
            // 如果 dwmapi.dll 不可用，回退到默认效果
            this.Effect = new DropShadowEffect
            {
                BlurRadius = 20,
                ShadowDepth = 0,
                Opacity = 0.3,
                Color = Colors.Black
            };
        }
        anqkl.Content=标题;
    }

    /// <summary>
    /// 输入口令点击确定
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void 确定_Click(object sender, RoutedEventArgs e)
    {
        // Only the professional edition may use passwords; other editions get a notice and the
        // dialog closes without saving or checking anything.
        if (!Procedure.Hardware.IsProfessionalEdition())
        {
            AutoStartHelper.专业版提示();
            Close();
            return;
        }

        var 授权数据 = APPInterface.授权数据();
        string 授权 = 授权数据["key"] as string;

        string 输入口令 = srkPasswordBox.Password;
        if (加密 == "加密")
        {
            // Password "abc" with key "K1" is saved as "abcK1", so the check below must rebuild
            // the same concatenation.
            Procedure.RegistryHelper.SaveToRegistry(APPInterface.安全口令名称, 输入口令 + 授权);
            Close();
            return;
        }

        string 原始密文 = Procedure.RegistryHelper.ReadFromRegistry(APPInterface.安全口令名称);
        // A missing registry value reads as null and passes, so before any password is saved both
        // decrypt modes accept any input.
        if (原始密文 == 输入口令 + 授权 || 原始密文 == null)
        {
            if (加密 == "解密设置")
            {
                MainUI.设置();
                Close();
                return;
            }
            else if (加密 == "解密退出")
            {
                // The dialog is not closed here, and nothing happens if MainUI or its tray is
                // null.
                MainUI?._systemTray?.ExitApplication();
                return;
            }
        }

        // Reached when the comparison fails, and also when it succeeds but 加密 holds neither
        // decrypt mode.
        MessageBox.Show("口令不对！重新输入", "口令错误", MessageBoxButton.OK, MessageBoxImage.Error);
    }
    /// <summary>
    /// 点击x----关闭
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void 关闭_Click(object sender, RoutedEventArgs e)
    {
        if (set != null)
        {
            set.全口令配置.IsChecked = false;
        }

        this.Close();
    }

    private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        if (e.ChangedButton == MouseButton.Left)
        {
            // 拖动窗口
            this.DragMove();
        }
    }
    /// <summary>
    /// 对长短进行判断调用
    /// </summary>
    /// <param name="value"></param>
    /// <param name="targetType"></param>
    /// <param name="parameter"></param>
    /// <param name="culture"></param>
    /// <returns></returns>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is string stringValue)
        {
            // A non-int parameter falls back to 10 characters. For example, "abcdefghijkl" becomes
            // "abcdefghij...", while a 10-character string is returned unchanged.
            int maxLength = parameter is int ? (int)parameter : 10;
            return stringValue.Length <= maxLength ? stringValue : stringValue.Substring(0, maxLength) + "...";
        }
        return value;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Truncation discards text, so there is no reverse conversion.
        throw new NotSupportedException();
    }

    private bool isDragging = false;
    // 处理拖动
    private void Window_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        // Releases mouse capture only when isDragging is set; the drag itself is done by DragMove
        // on button down.
        if (isDragging)
        {
            isDragging = false;
            this.ReleaseMouseCapture();
        }
    }
}
