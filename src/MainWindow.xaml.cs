/*
 * Runs a full-screen, topmost overlay window on the primary screen that draws a text or image
 * watermark, optionally over a painted desktop background. The constructor compares the data from
 * APPInterface.授权数据() with the hardware serial and sets gmai, which later decides whether image
 * watermarks and backgrounds from the config are applied and which start-up path
 * MainWindow_OnLoaded takes. That handler either loads the saved JSON config through OpenCSH or
 * opens the settings window, and a global keyboard hook opens settings on Ctrl+Shift+O from any
 * application. The single watermark can bounce around the screen on a one-second DispatcherTimer.
 * Full-screen mode hides it and fills an ItemsControl with a staggered grid built from the shared
 * public style fields (水印, 大小, 透明度, 颜色, 字体, 旋转度), so those fields must be set before
 * MeasureWatermarkSize, GenerateWatermarkPattern or UpdateWatermarkItems run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows.Controls;
using Gma.System.MouseKeyHook;
using Newtonsoft.Json;
using ScreenMark.Procedure;
using System.Collections.ObjectModel;
using MessageBox = System.Windows.MessageBox;
using Application = System.Windows.Application;

namespace ScreenMark
{
    public partial class MainWindow : Window
    {
        // 平铺水印集合（x,y坐标）
        public ObservableCollection<WatermarkItem> WatermarkItems { get; } = new ObservableCollection<WatermarkItem>();
        #region Win32 API 句柄
        /// <summary>
        /// SetWindowPos, SetWindowLong and GetWindowLong are used together in OnSourceInitialized
        /// and Window_SourceInitialized to read the extended style, OR new flags into it and pin
        /// the window above other windows.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SetWindowPos")]
        private static extern bool SetWindowPos(nint hWnd, nint hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);
        [DllImport("user32.dll", EntryPoint = "SetWindowLong")]
        private static extern uint SetWindowLong(nint hWnd, int nIndex, uint dwNewLong);
        [DllImport("user32.dll", EntryPoint = "GetWindowLong")]
        private static extern uint GetWindowLong(nint hWnd, int nIndex);
        /// <summary>
        /// HWND_TOPMOST (-1) as the insert-after handle places the window above all non-topmost
        /// windows; the SWP_ flags are combined so SetWindowPos keeps the current position and
        /// size.
        /// </summary>
        private static readonly nint HWND_TOPMOST = new IntPtr(-1);
        private const int GWL_EXSTYLE = -20;
        private const uint WS_EX_TOOLWINDOW = 0x00000080;
        private const uint WS_EX_TOPMOST = 0x00000008;
        private const uint SWP_NOMOVE = 0x0002;
        private const uint SWP_NOSIZE = 0x0001;
        private const uint SWP_SHOWWINDOW = 0x0040;
        #endregion
        /// <summary>
        /// Set from config only when gmai is true; MeasureWatermarkSize and
        /// GenerateWatermarkPattern treat it as on only if 图片水印路径 also exists on disk.
        /// </summary>
        public bool 使用图片水印 = false;     // 是否启用图片水印
        public string 图片水印路径 = "";      // 水印图片路径
        /// <summary>
        /// Both default sizes are overwritten with the config FontSize whenever a config is loaded,
        /// so an image watermark is drawn in a FontSize-by-FontSize box.
        /// </summary>
        public double 图片水印默认宽度 = 150d;   // 默认图片宽度
        public double 图片水印默认高度 = 150d;   // 默认图片高度
        /// <summary>
        /// True only when the constructor finds a non-null key equal to the decoded hardware serial
        /// and matching tool name and post; it gates the image watermark, the background handling,
        /// the Escape key and the start-up path in MainWindow_OnLoaded.
        /// </summary>
        private bool gmai = false;
        /// <summary>
        /// Global keyboard hook created in the constructor and released in OnClosed; it delivers
        /// key events while other applications are focused.
        /// </summary>
        private IKeyboardMouseEvents _hook;
        public SystemTray _systemTray;
        /// <summary>
        /// Created in the constructor with a one-second interval; started and stopped only through
        /// SetAnimation.
        /// </summary>
        private DispatcherTimer moveTimer;
        /// <summary>
        /// Each direction is +1 or -1 and is flipped by CalculateNewPosition when the watermark
        /// reaches an edge.
        /// </summary>
        private int directionX = 1; //移动方向
        private int directionY = 1;
        /// <summary>
        /// Blur radius for the black DropShadowEffect used whenever 阴影 is true.
        /// </summary>
        public int 阴影软化 = 3;
        public bool 阴影 = false;
        /// <summary>
        /// The per-tick step is moveDistance * speed, so speed 2 moves the watermark two units each
        /// second.
        /// </summary>
        public double moveDistance = 1.0; //移动距离
        public double speed = 1.0; //移动速度
        /// <summary>
        /// Mirrors the last argument passed to 全屏事件; UpdateWatermarkItems does nothing while it is
        /// false.
        /// </summary>
        public bool isFullscreen = false;
        public bool animateX = false, animateY = false;
        private const int WS_EX_TRANSPARENT = 0x20;
        /// <summary>
        /// Text for the single watermark and for every tile; replaced with config.WatermarkText
        /// when a config loads.
        /// </summary>
        public string 水印 = "捷键“Ctrl+Shift+o”设置水印";
        /// <summary>
        /// Parsed with ColorConverter; a string that cannot be parsed gives white in OpenCSH and in
        /// GenerateWatermarkPattern.
        /// </summary>
        public string 颜色 = "#ffffff";
        public double 大小 = 15d;
        public double 透明度 = 0.5;
        public bool 显示第二行 = false;
        public bool 安全口令 = false;
        /// <summary>
        /// Either 0 or 45 after a config load, chosen by Rotate45Degrees.
        /// </summary>
        public double 旋转度 = 0d;
        public FontFamily 字体 = new("Arial");
        /// <summary>
        /// Set to true only at the end of a successful OpenCSH.
        /// </summary>
        public bool isShow = false;
        /// <summary>
        /// Tracks whether moveTimer is running so SetAnimation can ignore a request for the state
        /// it is already in.
        /// </summary>
        public bool isAnimating = false;

        /// <summary>
        /// DataContext is set before InitializeComponent so bindings created from the markup, such
        /// as one to WatermarkItems, see this window from the start. A null user_id or post becomes
        /// 0 and a missing ToolName becomes a placeholder before the comparison below.
        /// </summary>
        public MainWindow()
        {
            DataContext = this;
            InitializeComponent();
            ScreenMark.Procedure.Hardware Hardware = new Procedure.Hardware();
            Dictionary<string, object>? dict = ScreenMark.APPInterface.授权数据();
            // 安全获取各个字段
            string? key = dict["key"] as string;
            int user_id = dict["user_id"] != null ? Convert.ToInt32(dict["user_id"]) : 0;
            int post = dict["post"] != null ? Convert.ToInt32(dict["post"]) : 0;
            string toolName = dict["ToolName"] as string ?? "未知工具";
            string serial = Hardware.DEdecode(Hardware.GetTheSerialNumber()) ?? "未知";
            // gmai stays false when key is null, which sends start-up down the non-gmai path in
            // MainWindow_OnLoaded.
            if (!(key is null))
            {
                if (key == serial && toolName == APPInterface.软件名称 && APPInterface.post == post)
                {
                    gmai = true;
                }
            }
            // 初始化系统托盘
            _systemTray = new SystemTray(this);
            _systemTray.MainWindow = this;

            //打开快捷键获取
            _hook = Hook.GlobalEvents();
            // OnKeyDown runs for keys pressed anywhere in the session, so the hotkey works even
            // though the overlay is not the focused window.
            _hook.KeyDown += OnKeyDown;
            // 设置窗口启动位置为屏幕中心
            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            //更新水印
            WatermarkText.Text = "";
            // 设置水印的字体
            WatermarkText.FontFamily = 字体;
            // 创建计时器，用于控制文本移动
            moveTimer = new DispatcherTimer();
            // One tick per second means one movement step per second; the timer only starts later
            // through SetAnimation.
            moveTimer.Interval = TimeSpan.FromMilliseconds(1000);
            moveTimer.Tick += MoveTimer_Tick;
            // The window is placed at the origin and sized to the primary screen's bounds;
            // OnSourceInitialized repeats this once the window handle exists.
            var screen = Screen.PrimaryScreen;
            this.Width = screen.Bounds.Width;
            this.Height = screen.Bounds.Height;
            this.Left = 0;
            this.Top = 0;
            // Starting position of the text watermark until a config supplies PositionX and
            // PositionY.
            Canvas.SetLeft(WatermarkText, 100);
            Canvas.SetTop(WatermarkText, 100);
        }

        /// <summary>
        /// 设置窗口样式 - 穿透桌面
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // The native handle only exists from SourceInitialized on, so the extended style can
            // only be changed here, not in the constructor.
            var hwnd = new WindowInteropHelper(this).Handle;

            // 设置扩展窗口样式
            uint exStyle = GetWindowLong(hwnd, GWL_EXSTYLE);
            // WS_EX_TOOLWINDOW keeps the overlay off the taskbar and the Alt+Tab list; OR-ing into
            // the value read back keeps every existing style bit.
            exStyle |= WS_EX_TOOLWINDOW | WS_EX_TOPMOST;
            SetWindowLong(hwnd, GWL_EXSTYLE, exStyle);

            // 设置窗口在TOP层级，但不获取焦点
            SetWindowPos(hwnd, HWND_TOPMOST, 0, 0, 0, 0,
                        SWP_NOSIZE | SWP_NOMOVE | SWP_SHOWWINDOW);

            // 设置窗口位置和大小
            var screen = Screen.PrimaryScreen;
            // Bounds are reapplied after the style change; the primary screen's bounds start at
            // 0,0, so the window covers it exactly.
            Left = screen.Bounds.Left;
            Top = screen.Bounds.Top;
            Width = screen.Bounds.Width;
            Height = screen.Bounds.Height;
        }
        private void Window_SourceInitialized(object sender, EventArgs e)
        {
            // Adds WS_EX_TRANSPARENT to whatever extended style the window already has, which on a
            // layered window lets mouse input pass through to the windows underneath.
            var hwnd = new WindowInteropHelper(this).Handle;
            uint exStyle = GetWindowLong(hwnd, GWL_EXSTYLE);
            SetWindowLong(hwnd, GWL_EXSTYLE, exStyle | WS_EX_TRANSPARENT);
        }
        /// <summary>
        /// 快捷键
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // The Ctrl+Shift+O check and the Escape check are independent, so both are evaluated
            // for every key event from the hook.
            if (e.Control && e.Shift && e.KeyCode == Keys.O)
            {
                打开设置();
            }
            // Escape calls SetDesktopBackground with no arguments, which takes its transparent
            // branch and removes any image or colour background; without gmai the key does
            // nothing.
            if (e.KeyCode == Keys.Escape)
            {
                if (gmai)
                {
                    SetDesktopBackground();
                }
            }
        }
        public void 打开设置()
        {
            // When 安全口令 is set, settings go through AdminWindow with 加密 set to "解密设置" and MainUI
            // pointing back here; otherwise the settings window opens directly. Each call creates
            // a new window instance.
            if (安全口令)
            {
                WatermarkAdministrator.AdminWindow adminWindow = new WatermarkAdministrator.AdminWindow();
                adminWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                adminWindow.加密 = "解密设置";
                adminWindow.MainUI = this;
                adminWindow.Topmost = true;
                adminWindow.Show();
            }
            else
            {
                设置();
            }
        }
        public void 设置()
        {
            // Unlike OpenNewWindow, this resets WindowState and calls Activate so the new settings
            // window is brought forward after the hotkey opens it.
            @set settingsWindow = new @set();
            settingsWindow.MainUI = this;
            settingsWindow.Topmost = true;
            settingsWindow.Show();
            settingsWindow.WindowState = WindowState.Normal; // 确保窗口正常
            settingsWindow.Activate(); // 激活窗口
        }
        protected override void OnClosed(EventArgs e)
        {
            if (_hook != null)
            {
                // Unsubscribing before Dispose detaches OnKeyDown so no further key events reach
                // this window after it closes.
                _hook.KeyDown -= OnKeyDown;
                _hook.Dispose();
            }
            base.OnClosed(e);
        }
        private async void MainWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Chooses the start-up path. With gmai, an existing config file is loaded through
            // OpenCSH and 提示设置字符串 shows the setup tip if the returned text is the default prompt
            // or empty; with no config file the settings window opens after one second. Without
            // gmai the default prompt is shown first; when APPInterface.网络() is true the config is
            // loaded if present, then the serial and the watermark text go to APPInterface.用户登录
            // and its result to LoadNewVersion. Offline, it follows the same steps as the gmai
            // path.
            ScreenMark.APPInterface appInterface = new APPInterface();
            ScreenMark.Procedure.Hardware hardware = new Procedure.Hardware();
            string? logo = "";
            e.Handled = false;
            WatermarkText.Text = "";
            if (gmai)
            {
                if (System.IO.File.Exists(ScreenMark.APPInterface.本地配置路径))
                {
                    logo = await OpenCSH();

                    if (提示设置字符串(logo))
                    {
                    }
                    logo = "无";
                }
                else
                {
                    // OpenCSH is not called on this path, so the current 阴影 setting is applied
                    // here before the settings window opens.
                    if (阴影)
                    {
                        WatermarkText.Effect = new DropShadowEffect
                        {
                            Color = Colors.Black,
                            BlurRadius = 阴影软化 // 阴影模糊程度
                        };
                    }
                    OpenWindowDelayed_Click(sender, e);
                }
            }
            else
            {
                WatermarkText.Text = "快捷键“Ctrl+Shift+o”设置水印";
                if (ScreenMark.APPInterface.网络())
                {
                    if (System.IO.File.Exists(ScreenMark.APPInterface.本地配置路径))
                    {
                        logo = await OpenCSH();
                        WatermarkText.Text = logo;
                    }
                    // The serial is passed undecoded here, while the constructor compares the
                    // decoded value; an empty serial is replaced by a fixed fallback name.
                    string? 用户名 = hardware.GetTheSerialNumber();
                    if (string.IsNullOrEmpty(用户名))
                    {
                        用户名 = "GARROLIA";
                    }
                    //实时获取
                    if (提示设置字符串(logo))
                    {
                        // Example: with no config file logo stays "", 提示设置字符串 shows the tip and
                        // returns false, so the else branch logs in with an empty text; a failed
                        // OpenCSH returns text containing "Ctrl+Shift+o", which also takes the
                        // else branch.
                        await appInterface.LoadNewVersion(await ScreenMark.APPInterface.用户登录(用户名, logo));
                    }
                    else
                    {
                        //取第一次
                        await appInterface.LoadNewVersion(await ScreenMark.APPInterface.用户登录(用户名, ""));
                    }
                }
                else
                {
                    if (System.IO.File.Exists(ScreenMark.APPInterface.本地配置路径))
                    {
                        logo = await OpenCSH();
                        if (提示设置字符串(logo))
                        {
                        }
                        logo = "无";
                    }
                    else
                    {
                        if (阴影)
                        {
                            WatermarkText.Effect = new DropShadowEffect
                            {
                                Color = Colors.Black,
                                BlurRadius = 阴影软化 // 阴影模糊程度
                            };
                        }
                        OpenWindowDelayed_Click(sender, e);
                    }
                }
            }
        }
        private bool 提示设置字符串(string logo)
        {
            // Returns true only for text that looks like a real watermark: text containing
            // "Ctrl+Shift+o" (the default prompt, which OpenCSH also returns on failure) or "无",
            // or an empty string, shows the same setup tip and returns false. Example:
            // "Confidential" returns true with no message.
            if (logo.Contains("Ctrl+Shift+o"))
            {
                MessageBox.Show("快捷键“Ctrl+Shift+o”设置水印,也可在系统图标栏双击图标设置，设置完成记得保存！", "提示");
                return false;
            }
            else if (logo.Contains("无"))
            {
                MessageBox.Show("快捷键“Ctrl+Shift+o”设置水印,也可在系统图标栏双击图标设置，设置完成记得保存！", "提示");
                return false;
            }
            else if (logo == null)
            {
                MessageBox.Show("快捷键“Ctrl+Shift+o”设置水印,也可在系统图标栏双击图标设置，设置完成记得保存！", "提示");
                return false;
            }
            else if (logo == "")
            {
                MessageBox.Show("快捷键“Ctrl+Shift+o”设置水印,也可在系统图标栏双击图标设置，设置完成记得保存！", "提示");
                return false;
            }
            return true;
        }
        protected override void OnClosing(CancelEventArgs e)
        {
            // 关闭应用程序
            Application.Current.Shutdown();
        }

        private async void OpenWindowDelayed_Click(object sender, RoutedEventArgs e)
        {
            // 使用await来异步等待
            await Task.Delay(1000); // 延迟1000毫秒

            OpenNewWindow();
        }
        // 从配置加载并更新水印样式
        public async Task<string> OpenCSH()
        {
            // Returns the watermark text on success, or the default prompt when the config is
            // empty, cannot be parsed or any step throws. Only with gmai are the image watermark
            // and desktop background settings taken from the config; without it the text watermark
            // is shown. UI elements are updated directly, the fields are copied next, and
            // full-screen mode or animation is started last because 全屏事件 measures from the fields
            // set here.
            try
            {
                // 等待0.5秒
                await Task.Delay(500);

                // 读取解密后的JSON配置
                string? jsonConfig = APPInterface.解密读取();

                // Throwing here sends control to the catch below, which returns the default prompt
                // instead of applying a partial style.
                if (string.IsNullOrEmpty(jsonConfig))
                {
                    throw new Exception("配置文件为空！请重新设置并保存");
                }

                // 反序列化JSON配置
                WatermarkConfig? config = JsonConvert.DeserializeObject<WatermarkConfig>(jsonConfig);

                if (config == null)
                {
                    throw new Exception("配置文件解析失败！请重新设置并保存");
                }

                // 更新水印文本
                水印 = config.WatermarkText;

                // 更新图片水印相关配置 - 在更新UI前先获取配置
                bool useImageWatermark = false;
                string imageWatermarkPath = string.Empty;

                // Local copies keep 使用图片水印 unchanged until the image has actually loaded or
                // failed.
                if (gmai)
                {
                    // 更新图片水印相关配置
                    useImageWatermark = config.UseImageWatermark;
                    imageWatermarkPath = config.ImageWatermarkPath;

                    // 更新桌面背景
                    if (config.UseBackground)
                    {
                        string? 背景颜色ColorString = config.BackgroundColor;

                        // BackgroundOption 0 selects the image; any other value uses
                        // BackgroundColor when it is non-empty and parses to a Color, and a string
                        // that cannot be parsed throws to the outer catch.
                        if (config.BackgroundOption == 0)
                        {
                            // 使用图片背景
                            SetDesktopBackground(config.BackgroundImagePath);
                        }
                        else if (!string.IsNullOrEmpty(背景颜色ColorString))
                        {
                            // 使用颜色背景
                            object? color = ColorConverter.ConvertFromString(背景颜色ColorString);

                            if (color is Color 背景颜色)
                            {
                                SetDesktopBackground(solidColor: 背景颜色);
                            }
                        }
                    }
                }

                // 主动更新图片水印显示元素 - 立即应用而不是依赖绑定
                if (useImageWatermark && !string.IsNullOrEmpty(imageWatermarkPath) && File.Exists(imageWatermarkPath))
                {
                    // The file is read into a byte array and decoded with CacheOption.OnLoad, so
                    // all pixels are decoded at EndInit, the MemoryStream can be disposed right
                    // after and the file is not held open; Freeze makes the bitmap read-only and
                    // usable from other threads.
                    try
                    {
                        // 确保清除之前的图像
                        if (WatermarkImage.Source != null)
                        {
                            WatermarkImage.Source = null;
                        }

                        // 先读取图像文件到内存，然后再从内存加载
                        byte[] imageBytes;
                        using (FileStream fs = new FileStream(imageWatermarkPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                        {
                            imageBytes = new byte[fs.Length];
                            await fs.ReadAsync(imageBytes, 0, imageBytes.Length);
                        }

                        using (MemoryStream ms = new MemoryStream(imageBytes))
                        {
                            BitmapImage bitmap = new BitmapImage();
                            bitmap.BeginInit();
                            bitmap.StreamSource = ms;
                            bitmap.CacheOption = BitmapCacheOption.OnLoad;
                            bitmap.EndInit();
                            bitmap.Freeze(); // 冻结以提高性能并避免线程问题

                            // 设置图片水印的属性
                            WatermarkImage.Source = bitmap;
                        }
                        // Exactly one of the image and the single text watermark is visible; the
                        // tile grid stays hidden until 全屏事件 shows it.
                        WatermarkImage.Visibility = Visibility.Visible;
                        WatermarkText.Visibility = Visibility.Collapsed;
                        WatermarkItemsControl.Visibility = Visibility.Collapsed; // 确保平铺水印被隐藏
                    }
                    catch (Exception ex)
                    {
                        // 如果图片加载失败，回退到文本水印
                        System.Diagnostics.Debug.WriteLine($"图片水印加载失败: {ex.Message}");
                        // On a read or decode failure the text watermark is shown instead and the
                        // local flag is cleared so the field copied below matches what is on
                        // screen.
                        WatermarkImage.Visibility = Visibility.Collapsed;
                        WatermarkText.Visibility = Visibility.Visible;
                        useImageWatermark = false; // 确保状态同步
                    }
                }
                else
                {
                    // 没有启用图片水印时，确保文本水印可见，图片水印隐藏
                    WatermarkText.Visibility = Visibility.Visible;
                    WatermarkImage.Visibility = Visibility.Collapsed;
                    WatermarkItemsControl.Visibility = Visibility.Collapsed; // 确保平铺水印被隐藏
                }

                // 现在更新属性以触发UI更新
                使用图片水印 = useImageWatermark;
                图片水印路径 = imageWatermarkPath;

                // 更新水印文本
                WatermarkText.Text = 水印;
                大小 = config.FontSize;
                WatermarkText.FontSize = config.FontSize;
                // The image watermark reuses FontSize as both its width and its height, so
                // FontSize 150 gives a 150×150 image, and MeasureWatermarkSize later reads these
                // same values.
                图片水印默认宽度 = config.FontSize;
                图片水印默认高度 = config.FontSize;
                WatermarkImage.Width = config.FontSize;
                WatermarkImage.Height = config.FontSize;
                安全口令 = config.PasswordConfiguration;
                透明度 = config.Opacity;
                WatermarkText.Opacity = config.Opacity;
                WatermarkImage.Opacity = config.Opacity;
                // 初始化移动速度
                speed = config.AnimationSpeed;
                animateX = config.AnimationXEnabled;
                animateY = config.AnimationYEnabled;
                // 设置字体
                WatermarkText.FontFamily = new FontFamily(config.SelectedFont ?? "Segoe UI");
                字体 = WatermarkText.FontFamily; // 保存到全局变量以供其他方法使用

                // 设置文本颜色
                颜色 = config.TextColor ?? "#FFFFFFFF"; // 默认为白色          
                try
                {
                    object? color = ColorConverter.ConvertFromString(颜色);

                    if (color is Color textColor)
                    {
                        WatermarkText.Foreground = new SolidColorBrush(textColor);
                    }
                }
                catch
                {
                    // 转换失败时使用白色
                    WatermarkText.Foreground = new SolidColorBrush(Colors.White);
                }
                // 设置阴影
                if (阴影)
                {
                    // 阴影 is not read from the config in this method, so the shadow follows
                    // whatever value the field already holds.
                    WatermarkText.Effect = new DropShadowEffect
                    {
                        Color = Colors.Black,
                        BlurRadius = 阴影软化 // 阴影模糊程度
                    };
                }
                else
                {
                    WatermarkText.Effect = null;
                }

                // 设置水印位置
                Canvas.SetLeft(WatermarkText, config.PositionX);
                // Text and image share the saved position, so switching between them keeps the
                // watermark in place.
                Canvas.SetTop(WatermarkText, config.PositionY);
                Canvas.SetLeft(WatermarkImage, config.PositionX);
                Canvas.SetTop(WatermarkImage, config.PositionY);

                // 设置旋转角度
                旋转度 = config.Rotate45Degrees ? 45 : 0;
                WatermarkText.RenderTransform = new RotateTransform(旋转度);
                WatermarkImage.RenderTransform = new RotateTransform(旋转度);

                // 设置全屏模式
                if (config.FullScreenMode)
                {
                    // Full-screen mode stops the bounce before building the tile grid; otherwise
                    // the timer starts only when at least one axis is enabled, and SetAnimation
                    // leaves a timer that is already running alone.
                    SetAnimation(false);
                    全屏事件(true); // 调用全屏事件
                }
                else if (animateX || animateY)
                {
                    SetAnimation(true); // 非全屏模式，启动动画
                }
                isShow = true;
                return 水印;
            }
            catch (Exception ex)
            {
                // 记录错误信息以便调试
                Debug.WriteLine($"OpenCSH 错误: {ex.Message}");

                // 转到默认状态
                return "捷键“Ctrl+Shift+o”设置水印";
            }
        }
        private void OpenNewWindow()
        {
            // 打开设置窗口
            @set settingsWindow = new @set();
            // Used by the delayed start-up path; compared with 设置, it centres the window and
            // neither resets WindowState nor calls Activate.
            settingsWindow.MainUI = this;
            settingsWindow.Topmost = true;
            settingsWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            settingsWindow.Show();

            // 不关闭当前窗口，使水印继续显示
        }
        private void MoveTimer_Tick(object sender, EventArgs e)
        {
            // Each tick reads the text watermark's Canvas position as the current point and writes
            // the result to both text and image, so the two stay together whichever one is
            // visible. The limit on each axis is the screen size minus the watermark's size: a
            // 1920-wide screen and a 300-wide text give a right limit of 1620. Exceptions are only
            // logged, so the timer keeps running.
            try
            {
                // 获取当前位置
                double currentX = Canvas.GetLeft(WatermarkText);
                double currentY = Canvas.GetTop(WatermarkText);
                int screenWidth = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
                int screenHeight = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;
                // 计算新的位置
                if (animateX)
                {
                    currentX = CalculateNewPosition(currentX, ref directionX, speed, screenWidth - Math.Max(WatermarkText.ActualWidth, WatermarkImage.ActualWidth), 0); // 文字与图片水印只有一个可见，另一个尺寸为 0
                    Canvas.SetLeft(WatermarkText, currentX);
                    Canvas.SetLeft(WatermarkImage, currentX);
                }
                if (animateY)
                {
                    currentY = CalculateNewPosition(currentY, ref directionY, speed, screenHeight - Math.Max(WatermarkText.ActualHeight, WatermarkImage.ActualHeight), 0); // 文字与图片水印只有一个可见，另一个尺寸为 0
                    Canvas.SetTop(WatermarkText, currentY);
                    Canvas.SetTop(WatermarkImage, currentY);
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"移动水印时出错: {ex.Message}");
            }
        }
        private double CalculateNewPosition(double currentPos, ref int direction, double speed, double maxBoundary, double minBoundary)
        {
            // 根据移动速度计算新位置
            double moveAmount = moveDistance * speed; // 根据移动速度调整移动量

            // 计算基于速度的新位置
            double newPosition = currentPos + (direction * moveAmount);

            // 检查是否碰到屏幕边界，确保文本不超出屏幕
            if (newPosition >= maxBoundary)
            {
                newPosition = maxBoundary;
                direction = -1; // 改变方向
            }
            else if (newPosition <= minBoundary)
            {
                newPosition = minBoundary;
                direction = 1; // 改变方向
            }

            return newPosition;
        }
        public void SetSpeed(double newSpeed)
        {
            // Only stores the value; the next tick uses it without restarting the timer.
            speed = newSpeed;
        }
        public void SetAnimation(bool animate)
        {
            // Returning early when the requested state matches isAnimating means repeated calls
            // neither restart nor re-stop the timer.
            if (isAnimating == animate)
                return;
            isAnimating = animate;
            if (animate)
            {
                moveTimer.Start();
            }
            else
            {
                moveTimer.Stop();
            }
        }
        /// <summary>
        /// 计算水印大小
        /// </summary>
        /// <returns></returns>
        private Size MeasureWatermarkSize()
        {
            // Returns the footprint used to space the full-screen tiles, scaled by 1.1 in both
            // dimensions. An image counts only if its file exists and uses the default width and
            // height. Text is measured on a throwaway bold TextBlock given unlimited space, so it
            // never wraps. With a rotation the rotated rectangle's bounding box is used: 100×20 at
            // 45° has bounds of about 84.9×84.9, giving about 93.3×93.3.
            if (使用图片水印 && System.IO.File.Exists(图片水印路径))
            {
                // 图片水印尺寸
                return new Size(图片水印默认宽度 * 1.1, 图片水印默认高度 * 1.1);
            }
            else
            {
                // 文本水印尺寸
                var textBlock = new TextBlock
                {
                    Text = 水印,
                    FontSize = 大小,
                    FontWeight = FontWeights.Bold,
                    FontFamily = 字体,
                    Padding = new Thickness(5) // 添加5px的padding确保文字完全显示
                };

                // 测量文本块所需的大小
                textBlock.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                // DesiredSize already includes the 5-unit padding on every side, so a padded text
                // is 10 units wider and taller than its glyphs.
                textBlock.Arrange(new Rect(0, 0, textBlock.DesiredSize.Width, textBlock.DesiredSize.Height));

                // 考虑旋转变换
                if (旋转度 != 0)
                {
                    var rotateTransform = new RotateTransform(旋转度);
                    var rotatedBounds = rotateTransform.TransformBounds(
                        new Rect(0, 0, textBlock.DesiredSize.Width, textBlock.DesiredSize.Height));

                    return new Size(rotatedBounds.Width * 1.1, rotatedBounds.Height * 1.1);
                }

                return new Size(
                    textBlock.DesiredSize.Width * 1.1,
                    textBlock.DesiredSize.Height * 1.1
                );
            }
        }
        /// <summary>
        /// 全屏事件
        /// </summary>
        /// <param name="isScreen"></param>
        public void 全屏事件(bool isScreen)
        {
            try
            {
                // true hides the single watermark, stops the bounce and rebuilds the tile grid
                // from the current fields. false hides the grid and, if the config file exists,
                // reloads it through RestoreSettingsFromConfig and restarts the bounce when an
                // axis is enabled; without a file it shows the default prompt. Any exception,
                // including the one RestoreSettingsFromConfig rethrows, is logged and the single
                // text watermark is forced visible with the default prompt.
                this.Topmost = true;
                isFullscreen = isScreen;
                if (isScreen)
                {
                    // 隐藏普通水印
                    WatermarkText.Visibility = Visibility.Collapsed;
                    WatermarkImage.Visibility = Visibility.Collapsed;
                    // 显示平铺水印
                    WatermarkItemsControl.Visibility = Visibility.Visible;

                    // 停止文本移动动画
                    SetAnimation(false);

                    // 获取屏幕尺寸
                    var screen = System.Windows.Forms.Screen.PrimaryScreen;
                    var bounds = screen.Bounds;

                    // 设置ItemsControl大小为全屏
                    WatermarkItemsControl.Width = bounds.Width;
                    WatermarkItemsControl.Height = bounds.Height;

                    // 生成平铺坐标
                    Size watermarkSize = MeasureWatermarkSize();
                    // Example: a 1920×1080 screen and a measured 220×55 watermark give 1920 / 242
                    // = 7.9, so 7 columns, and 1080 / 60.5 = 17.9, so 17 rows; the minimums of 3
                    // columns and 2 rows only apply to very large watermarks.
                    int optimalColumns = CalculateOptimalColumns(bounds.Width, watermarkSize.Width);
                    int optimalRows = CalculateOptimalRows(bounds.Height, watermarkSize.Height);

                    // 清除旧的水印项
                    WatermarkItems.Clear();

                    // 生成水印网格
                    GenerateWatermarkPattern(optimalColumns, optimalRows, watermarkSize);

                    // 记录调试信息
                    System.Diagnostics.Debug.WriteLine($"进入全屏模式，生成 {optimalColumns}x{optimalRows} 共 {optimalColumns * optimalRows} 个水印");
                }
                else
                {
                    // 隐藏平铺水印
                    WatermarkItemsControl.Visibility = Visibility.Collapsed;

                    // 显示常规水印
                    WatermarkText.Visibility = Visibility.Visible;
                    // The image watermark stays hidden here even when configured;
                    // RestoreSettingsFromConfig switches it back on if the image loads.
                    WatermarkImage.Visibility = Visibility.Collapsed; // 默认隐藏图片水印

                    // 恢复普通水印设置
                    if (System.IO.File.Exists(APPInterface.本地配置路径))
                    {
                        // 从保存的配置恢复设置
                        RestoreSettingsFromConfig();

                        // 如果配置中启用了动画，则启动动画
                        if (animateX || animateY)
                        {
                            SetAnimation(true);
                        }
                    }
                    else
                    {
                        // 如果没有配置，使用默认设置
                        WatermarkText.Text = "快捷键“Ctrl+Shift+o”设置水印";

                        // 如果配置中启用了阴影效果，则应用
                        if (阴影)
                        {
                            WatermarkText.Effect = new DropShadowEffect
                            {
                                Color = Colors.Black,
                                BlurRadius = 阴影软化
                            };
                        }
                    }
                    System.Diagnostics.Debug.WriteLine("退出全屏模式，恢复单水印显示");
                }
            }
            catch (Exception ex)
            {
                // 错误处理，确保状态一致性
                System.Diagnostics.Debug.WriteLine($"全屏切换时发生错误: {ex.Message}");

                // 确保UI状态一致
                WatermarkItemsControl.Visibility = Visibility.Collapsed;
                WatermarkText.Visibility = Visibility.Visible;
                WatermarkText.Text = "捷键“Ctrl+Shift+o”设置水印";
            }
        }

        /// <summary>
        /// 生成水印网格
        /// </summary>
        /// <param name="columns"></param>
        /// <param name="rows"></param>
        /// <param name="watermarkSize"></param>
        private void GenerateWatermarkPattern(int columns, int rows, Size watermarkSize)
        {
            // 确保清除之前的所有项
            WatermarkItems.Clear();
            // Tiles are placed directly into WatermarkItemsControl.Items as ContentPresenters
            // positioned by their Margin, so both Items and WatermarkItems are emptied first to
            // avoid stacking a second grid on the old one.
            WatermarkItemsControl.Items.Clear();
            // 计算网格布局参数
            double horizontalSpacing = watermarkSize.Width * 1.2;  // 添加额外的水平间距
            double verticalSpacing = watermarkSize.Height * 1.2;  // 添加额外的垂直间距

            // 从16进制颜色值转换为Color结构
            System.Windows.Media.Color textColor;
            try
            {
                // A 颜色 string that fails to parse or convert throws here, and every tile then uses
                // white.
                textColor = (Color)System.Windows.Media.ColorConverter.ConvertFromString(颜色);
            }
            catch
            {
                textColor = System.Windows.Media.Colors.White;
            }

            // 创建错行坐标点列表（蜂窝状布局）
            for (int row = 0; row < rows + 2; row++)  // 额外添加行数
            {
                // Two rows and two columns beyond the computed counts are generated, and even rows
                // shift right by half a cell for the staggered layout. Example with 264×66 cells:
                // row 0, column 0 sits at (132, 0); row 1, column 0 at (0, 66); row 1, column 2 at
                // (528, 66).
                for (int col = 0; col < columns + 2; col++)  // 额外添加列数
                {
                    // 计算错行偏移量
                    double offsetX = (row % 2 == 0) ? horizontalSpacing * 0.5 : 0;

                    // 计算列坐标添加额外的间距
                    double x = col * horizontalSpacing + offsetX;

                    // 计算行坐标添加额外的间距
                    double y = row * verticalSpacing;

                    // 检查坐标是否在屏幕范围内
                    if (x < WatermarkItemsControl.Width && y < WatermarkItemsControl.Height)
                    {
                        // Points whose top-left corner lies at or beyond the control's width or
                        // height are skipped, so the extra rows and columns only add tiles that
                        // start on screen. The image-or-text choice, including File.Exists, is
                        // checked again for each tile; image tiles load the path through
                        // ImageSourceConverter every time, rotate about their centre and are not
                        // added to WatermarkItems.
                        if (使用图片水印 && System.IO.File.Exists(图片水印路径))
                        {
                            // 创建图片水印平铺元素
                            var watermarkImage = new Image
                            {
                                Source = new ImageSourceConverter().ConvertFromString(图片水印路径) as ImageSource,
                                Width = 图片水印默认宽度,
                                Height = 图片水印默认高度,
                                Stretch = Stretch.Uniform,
                                Opacity = 透明度,
                                RenderTransformOrigin = new Point(0.5, 0.5),
                                RenderTransform = new RotateTransform(旋转度)
                            };

                            // 包装在ContentPresenter中并设置位置
                            var presenter = new ContentPresenter
                            {
                                Content = watermarkImage,
                                Margin = new Thickness(x, y, 0, 0)
                            };

                            // 添加到ItemsControl实现平铺显示
                            WatermarkItemsControl.Items.Add(presenter);
                        }
                        else
                        {
                            // 创建文本水印平铺元素
                            var watermarkText = new TextBlock
                            {
                                Text = 水印,
                                FontSize = 大小,
                                FontWeight = FontWeights.Bold,
                                FontFamily = 字体,
                                Foreground = new SolidColorBrush(textColor),
                                Opacity = 透明度,
                                RenderTransformOrigin = new Point(0.5, 0.5),
                                RenderTransform = new RotateTransform(旋转度),
                                Effect = null,  // 确保全屏模式下不应用阴影效果
                                TextWrapping = TextWrapping.Wrap
                            };

                            // 包装在ContentPresenter中并设置位置
                            var presenter = new ContentPresenter
                            {
                                Content = watermarkText,
                                Margin = new Thickness(x, y, 0, 0)
                            };

                            // 添加到ItemsControl实现平铺显示
                            WatermarkItemsControl.Items.Add(presenter);

                            // 添加到水印集合
                            WatermarkItems.Add(new WatermarkItem
                            {
                                Text = 水印,
                                X = x,
                                Y = y,
                                FontSize = 大小,
                                Color = textColor,
                                Opacity = 透明度,
                                Rotation = 旋转度,
                                ShadowColor = Colors.Transparent, // 设置为透明，确保阴影不显示
                                Shadow = 阴影,
                                ShadowBlur = 阴影软化,
                                FontFamily = 字体
                            });
                        }
                    }
                }
            }

            // 强制刷新所有UI元素确保及时显示
            Dispatcher.Invoke(() =>
            {
                // UpdateLayout forces measure and arrange of the new tiles, and InvalidateVisual
                // requests a redraw of the control.
                WatermarkItemsControl.UpdateLayout();
                WatermarkItemsControl.InvalidateVisual();
            }, System.Windows.Threading.DispatcherPriority.Render);
        }

        /// <summary>
        /// 更新水印内容
        /// </summary>
        public void UpdateWatermarkItems()
        {
            // Rebuilds the tile grid from the current fields only while full-screen mode is
            // active; otherwise it returns at once and the single watermark is untouched. Errors
            // are only logged.
            if (!isFullscreen || WatermarkItemsControl == null) return;

            try
            {
                // 获取屏幕尺寸
                var screen = System.Windows.Forms.Screen.PrimaryScreen;
                var bounds = screen.Bounds;

                // 设置ItemsControl大小为全屏
                WatermarkItemsControl.Width = bounds.Width;
                WatermarkItemsControl.Height = bounds.Height;

                // 生成平铺坐标
                Size watermarkSize = MeasureWatermarkSize();
                int optimalColumns = CalculateOptimalColumns(bounds.Width, watermarkSize.Width);
                int optimalRows = CalculateOptimalRows(bounds.Height, watermarkSize.Height);

                // 清除旧的水印项
                WatermarkItems.Clear();

                // 生成水印网格
                GenerateWatermarkPattern(optimalColumns, optimalRows, watermarkSize);

                System.Diagnostics.Debug.WriteLine($"已更新全屏水印，当前配置：文本='{水印}', 大小={大小}, 透明度={透明度}, 旋转度={旋转度}");
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"更新水印时发生错误: {ex.Message}");
            }
        }

        /// <summary>
        /// 计算最佳列数
        /// </summary>
        /// <param name="screenWidth">屏幕宽度</param>
        /// <param name="watermarkWidth">水印宽度</param>
        /// <returns>列数</returns>
        private int CalculateOptimalColumns(double screenWidth, double watermarkWidth)
        {
            // 确保至少有3列
            return Math.Max(3, (int)(screenWidth / (watermarkWidth * 1.1)));
        }

        /// <summary>
        /// 计算最佳行数
        /// </summary>
        /// <param name="screenHeight">屏幕高度</param>
        /// <param name="watermarkHeight">水印高度</param>
        /// <returns>行数</returns>
        private int CalculateOptimalRows(double screenHeight, double watermarkHeight)
        {
            // 确保至少有2行
            return Math.Max(2, (int)(screenHeight / (watermarkHeight * 1.1)));
        }
        /// <summary>
        /// Reapplies the saved config to the single watermark when leaving full-screen mode. It
        /// follows OpenCSH but runs synchronously, reads the image with File.ReadAllBytes, reports
        /// an image failure in a MessageBox, also sets 显示第二行 and starts neither animation nor
        /// full-screen mode; 全屏事件 does that afterwards. Any exception is rethrown with a prefixed
        /// message and caught by 全屏事件.
        /// </summary>
        private void RestoreSettingsFromConfig()
        {
            // 从配置文件恢复设置
            try
            {
                // 读取解密后的JSON配置
                string? jsonConfig = APPInterface.解密读取();

                if (string.IsNullOrEmpty(jsonConfig))
                {
                    throw new Exception("配置文件为空！请重新设置并保存");
                }

                // 反序列化JSON配置
                WatermarkConfig? config = JsonConvert.DeserializeObject<WatermarkConfig>(jsonConfig);

                if (config == null)
                {
                    throw new Exception("配置文件解析失败！请重新设置并保存");
                }

                // 更新图片水印相关配置 - 在更新UI前先获取配置
                使用图片水印 = false;

                // 使用图片水印 is cleared just before this, so without gmai the image watermark stays
                // off even if it was on before; 图片水印路径 then keeps its old value.
                if (gmai)
                {
                    // 更新图片水印相关配置
                    使用图片水印 = config.UseImageWatermark;
                    图片水印路径 = config.ImageWatermarkPath;

                    // 更新桌面背景
                    if (config.UseBackground)
                    {
                        string? 背景颜色ColorString = config.BackgroundColor;

                        if (config.BackgroundOption == 0)
                        {
                            // 使用图片背景
                            SetDesktopBackground(config.BackgroundImagePath);
                        }
                        else if (!string.IsNullOrEmpty(背景颜色ColorString))
                        {
                            // 使用颜色背景
                            object? color = ColorConverter.ConvertFromString(背景颜色ColorString);

                            if (color is Color 背景颜色)
                            {
                                SetDesktopBackground(solidColor: 背景颜色);
                            }
                        }
                    }
                }

                // 主动更新图片水印显示元素 - 立即应用而不是依赖绑定
                if (使用图片水印 && !string.IsNullOrEmpty(图片水印路径) && File.Exists(图片水印路径))
                {
                    try
                    {
                        // 确保清除之前的图像
                        if (WatermarkImage.Source != null)
                        {
                            WatermarkImage.Source = null;
                        }

                        // 先读取图像文件到内存，然后再从内存加载
                        byte[] imageBytes = File.ReadAllBytes(图片水印路径);
                        // OnLoad caching decodes everything at EndInit, so disposing the
                        // MemoryStream afterwards leaves the bitmap intact and the file unlocked.
                        using (MemoryStream ms = new MemoryStream(imageBytes))
                        {
                            BitmapImage bitmap = new BitmapImage();
                            bitmap.BeginInit();
                            bitmap.StreamSource = ms;
                            bitmap.CacheOption = BitmapCacheOption.OnLoad;
                            bitmap.EndInit();
                            bitmap.Freeze(); // 冻结以提高性能并避免线程问题
                            // 设置图片水印的属性
                            WatermarkImage.Source = bitmap;
                        }
                        WatermarkText.Visibility = Visibility.Collapsed;
                        WatermarkItemsControl.Visibility = Visibility.Collapsed;
                        WatermarkImage.Visibility = Visibility.Visible;
                    }
                    catch (Exception ex)
                    {
                        // 记录更详细的错误信息并提供给用户
                        MessageBox.Show($"图片水印加载失败: {ex.Message}", "加载错误", MessageBoxButton.OK, MessageBoxImage.Error);

                        // 如果图片加载失败，回退到文本水印
                        使用图片水印 = false;
                        WatermarkImage.Visibility = Visibility.Collapsed;
                        WatermarkText.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    // 没有启用图片水印时，确保文本水印可见，图片水印隐藏
                    WatermarkText.Visibility = Visibility.Visible;
                    WatermarkItemsControl.Visibility = Visibility.Collapsed;
                    WatermarkImage.Visibility = Visibility.Collapsed;
                }

                // 更新水印文本
                水印 = config.WatermarkText;
                // Here the fields are assigned before the UI, and the UI is then set from those
                // fields.
                WatermarkText.Text = 水印;

                // 更新水印位置
                Canvas.SetLeft(WatermarkText, config.PositionX);
                Canvas.SetTop(WatermarkText, config.PositionY);
                Canvas.SetLeft(WatermarkImage, config.PositionX);
                Canvas.SetTop(WatermarkImage, config.PositionY);

                // 更新所有文本属性
                大小 = config.FontSize;
                透明度 = config.Opacity;
                颜色 = config.TextColor;
                字体 = new FontFamily(config.SelectedFont ?? "Segoe UI");
                旋转度 = config.Rotate45Degrees ? 45 : 0;

                // 更新UI
                WatermarkText.FontSize = 大小;
                WatermarkText.Opacity = 透明度;
                WatermarkText.FontFamily = 字体;

                // 更新图片水印属性
                图片水印默认宽度 = 大小;
                // As in OpenCSH, FontSize doubles as the image watermark's width and height.
                图片水印默认高度 = 大小;
                WatermarkImage.Opacity = 透明度;
                WatermarkImage.Width = 图片水印默认宽度;
                WatermarkImage.Height = 图片水印默认高度;

                // 更新颜色
                if (!string.IsNullOrEmpty(颜色))
                {
                    // A null or empty 颜色 leaves the current foreground unchanged, while a value
                    // that cannot be parsed throws into the outer catch.
                    WatermarkText.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(颜色));
                }


                // 应用阴影效果
                if (阴影)
                {
                    WatermarkText.Effect = new DropShadowEffect
                    {
                        Color = Colors.Black,
                        BlurRadius = 阴影软化
                    };
                }
                // 更新移动动画参数
                speed = config.AnimationSpeed;

                // The axis flags only take effect when 全屏事件 calls SetAnimation after this method
                // returns; speed is read by the next tick.
                animateX = config.AnimationXEnabled;
                animateY = config.AnimationYEnabled;
                显示第二行 = config.ShowPcUsername;
            }
            catch (Exception ex)
            {
                throw new Exception($"更新版本原因配置信息不完整！"+ex.Message);
            }
        }

        public void SetDesktopBackground(string imagePath = null, Color? solidColor = null)
        {
            // 确保在UI线程执行
            Dispatcher.Invoke(() =>
            {
                // 释放之前的图像资源
                if (DesktopBackground.Background is ImageBrush oldBrush)
                {
                    // The old brush's ImageSource is cleared before the brush is dropped, so that
                    // brush no longer holds the previous bitmap.
                    oldBrush.ImageSource = null;
                }

                // 直接设置背景而不是动画（避免冲突）
                DesktopBackground.Background = null;

                if (!string.IsNullOrEmpty(imagePath) && System.IO.File.Exists(imagePath))
                {
                    try
                    {
                        // 以流的方式加载图片，避免文件锁定问题
                        byte[] imageData;
                        // The file is copied into memory and decoded from there, so it is closed
                        // before decoding, and FileShare.Read lets other readers open it
                        // meanwhile.
                        using (FileStream fs = new FileStream(imagePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                        {
                            imageData = new byte[fs.Length];
                            fs.Read(imageData, 0, imageData.Length);
                        }

                        using (MemoryStream ms = new MemoryStream(imageData))
                        {
                            BitmapImage bitmap = new BitmapImage();
                            bitmap.BeginInit();
                            bitmap.StreamSource = ms;
                            bitmap.CacheOption = BitmapCacheOption.OnLoad;
                            bitmap.EndInit();
                            bitmap.Freeze(); // 冻结以提高性能并避免线程问题

                            // UniformToFill keeps the aspect ratio and crops so the whole area is
                            // covered; TileMode.None draws the image once.
                            ImageBrush brush = new ImageBrush
                            {
                                ImageSource = bitmap,
                                Stretch = Stretch.UniformToFill,
                                TileMode = TileMode.None
                            };

                            DesktopBackground.Background = brush;
                        }
                    }
                    catch (Exception ex)
                    {
                        // 图片加载失败时的回退方案
                        Debug.WriteLine($"加载背景图片失败: {ex.Message}");
                        DesktopBackground.Background = solidColor.HasValue ?
                            new SolidColorBrush(solidColor.Value) :
                            Brushes.Transparent;
                    }
                }
                else if (solidColor.HasValue)
                {
                    DesktopBackground.Background = new SolidColorBrush(solidColor.Value);
                }
                else
                {
                    DesktopBackground.Background = Brushes.Transparent;
                }

                // 确保背景图层覆盖全屏
                var screen = System.Windows.Forms.Screen.PrimaryScreen;
                // Size and position are reapplied on every call, so the layer follows the primary
                // screen's current bounds.
                DesktopBackground.Width = screen.Bounds.Width;
                DesktopBackground.Height = screen.Bounds.Height;
                Canvas.SetLeft(DesktopBackground, 0);
                Canvas.SetTop(DesktopBackground, 0);
            });
        }
    }
}
