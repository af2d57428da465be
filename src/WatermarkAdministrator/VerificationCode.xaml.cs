/*
 * Shows a borderless, draggable dialog that asks the user to retype a random four-character code
 * before a feedback action on the linked set window runs. It sets up the same DWM frame or
 * fallback shadow as AdminWindow, borrowing that class's interop declarations and margins struct.
 * VerificationCode_OnLoaded draws a code from GenerateRandomString into 验证码 and shows it in the
 * anqkl label. 确定_Click compares the typed text with 验证码; on a match it calls set.反馈() and closes,
 * otherwise it shows an error and keeps the dialog open.
 */
using System;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace ScreenMark.WatermarkAdministrator;
/// <summary>
/// VerificationCode.xaml 的交互逻辑
/// </summary>
public partial class VerificationCode : Window
{
    /// <summary>
    /// Must be assigned before a correct code is confirmed, because 确定_Click calls its 反馈 method
    /// without a null check.
    /// </summary>
    public @set set;
    /// <summary>
    /// A single static instance is reused for every code rather than creating a generator per call.
    /// </summary>
    private static readonly Random _random = new Random();

    /// <summary>
    /// Stays empty until VerificationCode_OnLoaded runs, so confirming before then only succeeds
    /// with an empty text box.
    /// </summary>
    public string 验证码 = "";

    public VerificationCode()
    {
        InitializeComponent();

        this.Loaded += Window_Loaded;
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        try
        {
            // 启用窗口投影
            var hwnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            var hwndSource = System.Windows.Interop.HwndSource.FromHwnd(hwnd);
            hwndSource.CompositionTarget.BackgroundColor = System.Windows.Media.Colors.Transparent;

            var attrValue = 2;
            AdminWindow.DwmSetWindowAttribute(hwnd, 2, ref attrValue, 4);

            AdminWindow.MARGINS margins =
                new AdminWindow.MARGINS { leftWidth = -1, rightWidth = -1, topHeight = -1, bottomHeight = -1 };
            AdminWindow.DwmExtendFrameIntoClientArea(hwnd, ref margins);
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
    }

    private void VerificationCode_OnLoaded(object sender, RoutedEventArgs e)
    {
        // The same value is stored and displayed, so the prompt and the later comparison always
        // agree.
        验证码 = GenerateRandomString(4);
        anqkl.Content = "请在输入框输入:" + 验证码;
    }

    public static string GenerateRandomString(int length, string customChars = null)
    {
        // Zero or negative lengths are rejected before any characters are drawn.
        if (length <= 0) throw new ArgumentException("长度必须大于0", nameof(length));

        string defaultChars = "abcdefghijklmnopqrstuvwxyz0123456789";
        // A null or empty customChars falls back to the 26 lowercase letters and 10 digits.
        string charSet = string.IsNullOrEmpty(customChars) ? defaultChars : customChars;
        if (charSet.Length == 0) throw new ArgumentException("字符集不能为空", nameof(customChars));

        StringBuilder result = new StringBuilder(length);
        for (int i = 0; i < length; i++)
        {
            // Next(n) returns 0 to n-1, so every index is in range, and characters may repeat.
            // Length 4 over the default set gives 36^4 = 1,679,616 possible codes.
            int index = _random.Next(charSet.Length);
            result.Append(charSet[index]);
        }
        return result.ToString();
    }

    // 使用示例
    public static void Example()
    {
        // 默认字符集生成10位
        string code1 = GenerateRandomString(10);
        // Writes each sample code to the console.
        Console.WriteLine("默认字符集生成: " + code1);

        // 自定义字符集生成15位
        string code2 = GenerateRandomString(15, "abcdefghijklmnopqrstuvwxyz");
        Console.WriteLine("小写字母生成: " + code2);

        // 包含特殊字符
        string code3 = GenerateRandomString(8, "!@#$%^&*()_+-=");
        Console.WriteLine("特殊字符生成: " + code3);
    }
    /// <summary>
    /// 输入口令点击确定
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void 确定_Click(object sender, RoutedEventArgs e)
    {
        // String equality here is ordinal and case-sensitive, and the input is not trimmed, so an
        // uppercase letter or a trailing space fails.
        if (验证码 == srkTextBox.Text)
        {
            set.反馈();
            Close();
        }
        else
            MessageBox.Show("验证码错误");
    }
    /// <summary>
    /// 点击x----关闭
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void 关闭_Click(object sender, RoutedEventArgs e)
    {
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
            int maxLength = parameter is int ? (int)parameter : 10;
            // With parameter 3, "hello" becomes "hel..."; non-string values pass through
            // untouched.
            return stringValue.Length <= maxLength ? stringValue : stringValue.Substring(0, maxLength) + "...";
        }
        return value;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // The shortened text cannot be restored, so converting back always throws.
        throw new NotSupportedException();
    }

    private bool isDragging = false;
    // 处理拖动
    private void Window_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        // Only acts when isDragging is set; DragMove on button down performs the actual move.
        if (isDragging)
        {
            isDragging = false;
            this.ReleaseMouseCapture();
        }
    }
}
